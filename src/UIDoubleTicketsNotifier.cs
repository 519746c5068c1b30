using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using I2.Loc;
using Fabric;

// After winning a level, a mini countdown pops up (in-game only)
// inviting the player to watch ads for double tickets
[RequireComponent(typeof(Animator))]
[DisallowMultipleComponent]
public class UIDoubleTicketsNotifier : MonoBehaviour {
	public float secondsToShow = 10;
	public int   numTimeChunks = 20;
	public RectTransform timer;
	public LocalizationParamsManager paramsMessage;
	public AdPlacement rewardAd;
	[FabricEvent] public string soundOnShow;
	[FabricEvent] public string soundOnTimeout;
	[FabricEvent] public string soundOnAccept;

	const string rewardTag = "ticket.double";
	/// <summary>
	/// Far below any Time.unscaledTime, so elapsed is huge and the timer reads as expired while
	/// disabled.
	/// </summary>
	const float TIME_DISABLED = -1e22f;
	static UIDoubleTicketsNotifier instance;

	Animator animator;
	Profile profileOwner;
	float timeStarted;
	float delayBeforeShow;
	float sizeFull;
	bool pauseForAdWatch;

	/// <summary>
	/// The static instance is replaced by whichever notifier woke last.
	/// </summary>
	void Awake() {
		instance = this;
		// Width captured once; later widths are fractions of this full size.
		sizeFull = timer.rect.width;

		animator = GetComponent<Animator>();
		timeStarted = TIME_DISABLED;

		pauseForAdWatch = false;
	}

	void Update() {
		// sanity check
		if (profileOwner == null) {
			return;
		}

		// profile changed?
		if (profileOwner != Profile.current) {
			Hide();
			return;
		}
		// Keeps pushing the start forward each frame, so the countdown resumes from full when the
		// ad ends.
		if (pauseForAdWatch) {
			// don't progress the timer until finished with ad. can take a sec to load
			timeStarted = Time.unscaledTime + delayBeforeShow;
		}

		float elapsed = Time.unscaledTime - timeStarted;

		// can't work out the timer until we're past the delay
		if (elapsed < delayBeforeShow) {
			return;
		}

		// timer is up?
		bool timedOut = elapsed > delayBeforeShow + secondsToShow;

		// UI visible?
		bool showing = animator.GetBool("show");

		// Fraction of time left, from 1 down to 0; with 10 seconds shown and 4 elapsed past the
		// delay, t is 0.6.
		float t = 1.0f - (elapsed - delayBeforeShow) / secondsToShow;
		if (t < 0) {
			t = 0;
		}

		// time's up?
		if (showing && timedOut) {
			EventManager.Instance.PostEvent(instance.soundOnTimeout);
			Hide();
		}

		// no timeout so make sure it's visible
		else if (!showing && !timedOut) {
			// Shows double the collected tickets, e.g. 7 collected displays 14.
			paramsMessage.SetParameterValue("TICKETS", ((int)Profile.current.ticketsCollected * 2).ToString());
			animator.SetBool("show", true);

			// sound effect
			EventManager.Instance.PostEvent(soundOnShow);
		}

		// fit the timer bar
		float width = sizeFull * Mathf.Floor(t * numTimeChunks) / numTimeChunks;
		timer.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, width);
	}

	// restart the countdown, but only when new args are given
	public static void PossiblyShow(bool restartCountdown, float delay=0) {
		// not available for this profile
		if (instance == null || Profile.current == null || Profile.current.ticketsCollected < 2 || !Singleton<AdManager>.Instance.Request(instance.rewardAd)) {
			return;
		}

		// restart?
		if (restartCountdown || instance.timeStarted <= 0) {
			instance.delayBeforeShow = delay;
			instance.timeStarted = Time.unscaledTime;
			instance.profileOwner = Profile.current;
			instance.pauseForAdWatch = false;
		}
	}

	public static bool isShowing { get { return instance != null && instance.animator.GetBool("show"); } }

	public static void Hide() {
		if (instance) {
			if (instance.animator) {
				instance.animator.SetBool("show", false);
			}

			// reset tickets collected
			if (instance.profileOwner == Profile.current && Profile.current != null) {
				Profile.current.ticketsCollected = 0;
			}
			instance.profileOwner = null;
			instance.timeStarted = TIME_DISABLED;
		}
	}

	void rewardAfterAdWatch() {
		// apply double tickets
		TicketCounter tCounter = FindObjectOfType<TicketCounter>();
		if (tCounter) {
			// Adds the collected amount once more on top of what was already earned, doubling the
			// total.
			tCounter.ChangeValue ((int)Profile.current.ticketsCollected);
		} else {
			Profile.current.tickets += Profile.current.ticketsCollected;
			Profile.current.Save(true);
		}
		Profile.current.ticketsCollected = 0;
	}

	public void OnButtonAccept() {
		EventManager.Instance.PostEvent (soundOnAccept);

		// Rechecked at tap time because the count may have changed since the popup was shown.
		if (Profile.current.ticketsCollected < 2) {
			Hide();
			return;
		}

		Analytics.CustomEvent("ad.play", new Dictionary<string, object>{
			{ "level", "infinity" },
			{ "reward", rewardTag },
			{ "pid", Profile.current.id },
			{ "ver", FormatBuildVersion.cached },
		});

		// play ad
		pauseForAdWatch = true;
		GameController.PauseGame (true);
		Singleton<AdManager>.Instance.Play(rewardAd, OnVideoComplete);
	}

	private void OnVideoComplete(AdPlacement ad, AdManager.PlayResult result) {
		// On failure the game stays paused and the timer frozen until the error popup is
		// dismissed.
		if (result == AdManager.PlayResult.Failed) {
			AdLoadingOverlay.ShowErrorPopup (delegate {
					pauseForAdWatch = false;
					GameController.PauseGame (false);
					});
			return;
		}

		pauseForAdWatch = false;
		GameController.PauseGame (false);

		// Only a finished ad grants the reward, but every non-failed result closes the popup.
		if (result == AdManager.PlayResult.Finished) {
			// analytics
			Analytics.CustomEvent ("ad.complete", new Dictionary<string, object>{
				{ "level", "infinity" },
				{ "reward", rewardTag },
				{ "pid", Profile.current.id },
				{ "ver", FormatBuildVersion.cached },
			});

			// give reward
			rewardAfterAdWatch();
		}

		// close
		Hide();
	}
}
