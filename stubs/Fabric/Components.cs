// Stand-in for Fabric audio middleware components: component tree, audio components holding a clip, event listeners, and the [FabricEvent] attribute.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	[AttributeUsage(AttributeTargets.Field)]
	public class FabricEventAttribute : PropertyAttribute
	{
		public string name;

		public FabricEventAttribute()
		{
		}

		public FabricEventAttribute(string name)
		{
			this.name = name;
		}
	}

	public class Component : MonoBehaviour
	{
		private bool playing;

		public bool IsPlaying()
		{
			return playing;
		}

		public void Play(GameObject parentGameObject)
		{
			playing = true;
		}

		// The Fabric components directly below this one in the hierarchy.
		public Component[] GetChildComponents()
		{
			var children = new List<Component>();
			foreach (Transform child in transform)
			{
				Component component = child.GetComponent<Component>();
				if (component != null)
					children.Add(component);
			}
			return children.ToArray();
		}
	}

	public class GroupComponent : Component
	{
	}

	public class AudioComponent : Component
	{
		[SerializeField]
		private AudioClip _audioClip;

		public AudioClip AudioClip
		{
			get { return _audioClip; }
			set { _audioClip = value; }
		}
	}

	public class EventListener : MonoBehaviour
	{
		public string _eventName;
	}
}
