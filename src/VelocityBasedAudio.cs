using Fabric;
using UnityEngine;

/// <summary>
/// Plays a sound while this transform moves fast (the map's content while it is scrolled) and
/// stops it when the movement slows down.
/// </summary>
public class VelocityBasedAudio : MonoBehaviour
{
	[FabricEvent] public string soundWhileMoving;
	[Tooltip("Local units per second that start the sound")]
	public float speedToStart = 1500f;
	[Tooltip("Local units per second below which the sound stops")]
	public float speedToStop = 500f;

	private Vector3 posPrev;
	private bool playing;

	void OnEnable()
	{
		posPrev = transform.localPosition;
		playing = false;
	}

	void LateUpdate()
	{
		float dt = Time.unscaledDeltaTime;
		Vector3 pos = transform.localPosition;
		if (dt <= 0f)
		{
			return;
		}
		float speed = (pos - posPrev).magnitude / dt;
		posPrev = pos;

		// Two thresholds, so a speed near one of them does not start and stop the sound every frame.
		if (!playing && speed > speedToStart)
		{
			Post(EventAction.PlaySound);
			playing = true;
		}
		else if (playing && speed < speedToStop)
		{
			Post(EventAction.StopSound);
			playing = false;
		}
	}

	void OnDisable()
	{
		if (playing)
		{
			Post(EventAction.StopSound);
			playing = false;
		}
	}

	private void Post(EventAction action)
	{
		if (!string.IsNullOrEmpty(soundWhileMoving) && EventManager.Instance)
		{
			EventManager.Instance.PostEvent(soundWhileMoving, action, gameObject);
		}
	}
}
