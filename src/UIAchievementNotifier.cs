using System.Collections.Generic;
using Fabric;
using UnityEngine;

/// <summary>
/// Shows a toast for each achievement update, one after another, in real time so a paused game
/// still sees them. While paused the queue waits, and a toast on screen is hidden and shown again
/// afterwards.
/// </summary>
[DisallowMultipleComponent]
public class UIAchievementNotifier : MonoBehaviour
{
	public static UIAchievementNotifier instance;

	[Tooltip("A child object; it is shown for each toast")]
	public GameObject toast;
	public UIAchievementSlot slot;
	public float secondsToShow = 3f;
	public float secondsBetween = 0.5f;
	[FabricEvent] public string soundOnShow;

	const float TIME_NEVER = -1e8f;

	private Queue<Achievement> queue = new Queue<Achievement>();
	private Achievement current;
	private float timeShown;
	private float timeLastActive = TIME_NEVER;
	private int countPaused;

	void Awake()
	{
		instance = this;
		toast.SetActive(false);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void Show(Achievement achievement)
	{
		queue.Enqueue(achievement);
	}

	/// <summary>
	/// True while a toast shows and for the given seconds after the last one went away.
	/// </summary>
	public bool WasRecentlyActive(float seconds)
	{
		return toast.activeSelf || Time.unscaledTime - timeLastActive < seconds;
	}

	/// <summary>
	/// Calls nest: the queue moves again once every Pause(true) has had its Pause(false).
	/// </summary>
	public void Pause(bool pause)
	{
		countPaused = Mathf.Max(0, countPaused + (pause ? 1 : -1));
		if (countPaused > 0 && toast.activeSelf)
		{
			// current stays, so this toast is shown again in full after the pause.
			toast.SetActive(false);
			timeLastActive = Time.unscaledTime;
		}
	}

	void Update()
	{
		float now = Time.unscaledTime;
		if (toast.activeSelf)
		{
			if (now - timeShown < secondsToShow)
			{
				return;
			}
			toast.SetActive(false);
			current = null;
			timeLastActive = now;
		}

		if (countPaused > 0 || now - timeLastActive < secondsBetween)
		{
			return;
		}

		if (current == null)
		{
			if (queue.Count == 0)
			{
				return;
			}
			current = queue.Dequeue();
		}

		// The slot fills itself as the toast is activated.
		if (slot)
		{
			slot.achievement = current;
		}
		toast.SetActive(true);
		timeShown = now;
		timeLastActive = now;

		if (!string.IsNullOrEmpty(soundOnShow) && EventManager.Instance)
		{
			EventManager.Instance.PostEvent(soundOnShow);
		}
	}
}
