// Stand-in for Fabric audio middleware EventManager: posted events are recorded in a list (no sound is played).
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		PauseSound,
		UnpauseSound,
		SequenceStep,
		SequenceReset,
		FadeInPlay,
		StopFadeOut,
		FadeOut,
		StopSoundEffect,
		SwitchPreset,
		UnloadAudio,
		UnloadBank,
	}

	public enum EventNotificationType
	{
		OnFinished,
	}

	public delegate void OnEventNotify(EventNotificationType type, string eventName, object info, GameObject gameObject);

	public class InitialiseParameter<T>
	{
		public T Value;

		public InitialiseParameter(T value)
		{
			Value = value;
		}
	}

	public class InitialiseParameters
	{
		public InitialiseParameter<float> _pitch = new InitialiseParameter<float>(1f);
	}

	public class PostedEvent
	{
		public string eventName;
		public EventAction action;
		public GameObject parentGameObject;
		public float pitch = 1f;

		public override string ToString()
		{
			return eventName + " " + action + (parentGameObject != null ? " @" + parentGameObject.name : "") + (pitch != 1f ? " pitch " + pitch : "");
		}
	}

	public class EventManager : FabricSingleton<EventManager>
	{
		// Every event posted since start, oldest first; the host shows and may clear it.
		public static readonly List<PostedEvent> postedEvents = new List<PostedEvent>();

		public bool PostEvent(string eventName)
		{
			return Record(eventName, EventAction.PlaySound, null, null);
		}

		public bool PostEvent(string eventName, GameObject parentGameObject)
		{
			return Record(eventName, EventAction.PlaySound, parentGameObject, null);
		}

		public bool PostEvent(string eventName, EventAction eventAction)
		{
			return Record(eventName, eventAction, null, null);
		}

		/// <summary>
		/// A StopSound, PauseSound or fade action is only recorded here, while Fabric would stop,
		/// pause or fade the sounds the event started on that object.
		/// </summary>
		public bool PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
		{
			return Record(eventName, eventAction, parentGameObject, null);
		}

		public bool PostEvent(string eventName, GameObject parentGameObject, InitialiseParameters initialiseParameters)
		{
			return Record(eventName, EventAction.PlaySound, parentGameObject, initialiseParameters);
		}

		// A recorded sound has no length, so it reports finishing at once.
		public bool PostEventNotify(string eventName, GameObject parentGameObject, OnEventNotify onEventNotify)
		{
			bool posted = Record(eventName, EventAction.PlaySound, parentGameObject, null);
			if (onEventNotify != null)
				onEventNotify(EventNotificationType.OnFinished, eventName, null, parentGameObject);
			return posted;
		}

		private static bool Record(string eventName, EventAction action, GameObject parentGameObject, InitialiseParameters parameters)
		{
			if (string.IsNullOrEmpty(eventName))
				return false;
			var posted = new PostedEvent { eventName = eventName, action = action, parentGameObject = parentGameObject };
			if (parameters != null)
				posted.pitch = parameters._pitch.Value;
			postedEvents.Add(posted);
			return true;
		}
	}
}
