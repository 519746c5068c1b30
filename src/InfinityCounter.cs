/*
 * Drives the infinite-mode button. Each frame it shows Profile.current.infinite's move count and
 * sets the Animator's Ready flag, pulsing while the pool holds at least movesWhenFull and
 * otherwise showing a countdown to the next move. A click plays the premium or free puzzle
 * depending on ownership, greys and relabels the button, and animates it toward the canvas middle
 * before deactivating it. OnDisable undoes the click's changes to animator, position, scale and
 * alpha, so the button looks normal when it is next enabled.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfinityCounter : MonoBehaviour
{
	public UIScreenMetaverse metaverse;
	public LevelAsset puzzleFreeToPlay;
	public LevelAsset puzzlePremium;
	public IAP_Product productPremium;
	public World infinityWorld;
	public TextMeshProUGUI textCount;
	public TextMeshProUGUI textTimer;
	public GameObject pointerFirstTime;
	public float timeToCenterOnPlay = 0.25f;

	private string format;
	private ShakeIt pulse;
	private Animator animator;
	private CanvasGroup cgroup;
	private Vector2 positionAtStart;
	/// <summary>
	/// Makes the first Update after each enable validate the timer and decide the first-time
	/// pointer.
	/// </summary>
	private bool firstRunAfterEnable = true;

	private void Awake()
	{
		animator = GetComponent<Animator>();
		pulse = GetComponent<ShakeIt>();
		cgroup = GetComponent<CanvasGroup>();
	}

	private void Start()
	{
		// Captured once, and used by OnDisable to put the button back after the click animation.
		positionAtStart = ((RectTransform)transform).anchoredPosition;
	}

	void OnEnable()
	{
		firstRunAfterEnable = true;
	}

	void OnDisable()
	{
		RectTransform rxfm = transform as RectTransform;
		if (rxfm && animator)
		{
			animator.enabled = true;
			rxfm.anchoredPosition = positionAtStart;
			rxfm.localScale = Vector3.one;
			cgroup.alpha = 1f;
			pointerFirstTime.SetActive(false);
		}
	}

	private void Update()
	{
		if (firstRunAfterEnable)
		{
			// Refreshes the wall-clock reference each time the button is shown.
			Profile.current.infinite.Validate();
			// The pointer shows only until either puzzle has been tried at least once.
			pointerFirstTime.SetActive(!wasInfinityPlayed);
			firstRunAfterEnable = false;
		}

		InfiniteGame infinite = Profile.current.infinite;
		int amount = infinite.remainingMoves;
		textCount.SetText("{0}", amount);

		bool ready = (amount >= InfiniteGame.movesWhenFull);
		if (animator)
		{
			animator.SetBool("Ready", ready);
		}

		if (ready)
		{
			// Starts shaking only when no shake is still running, so the pulse is not restarted
			// every frame.
			if (pulse && !pulse.anyIncompleteShakers)
			{
				pulse.StartShaking();
			}
		}
		else
		{
			// The timer text is updated only while the pool is not full.
			textTimer.SetText(UIUtility.FormatTimer(infinite.secondsToNextMove));
			if (pulse)
			{
				pulse.Stop();
			}
		}
	}

	private bool wasInfinityPlayed
	{
		get
		{
			LevelProgress progress = Profile.current.GetProgress(puzzleFreeToPlay);
			if (progress != null && progress.tries > 0)
			{
				return true;
			}

			progress = Profile.current.GetProgress(puzzlePremium);
			return progress != null && progress.tries > 0;
		}
	}

	public void OnButtonClick()
	{
		LevelAsset puzzle = (productPremium.isOwned) ? puzzlePremium : puzzleFreeToPlay;
		metaverse.PlayPuzzle(puzzle, transform);
		pointerFirstTime.SetActive(false);

		// The animator is turned off so it cannot override the alpha, position and scale set here
		// and in the coroutine.
		animator.enabled = false;
		cgroup.alpha = 0.5f;
		transform.Find("Logo").gameObject.SetActive(true);
		transform.Find("Status").gameObject.SetActive(false);
		transform.Find("Play").gameObject.SetActive(false);

		MusicManager.Preload(infinityWorld.music);

		StartCoroutine(animateButtonToCenter());
	}

	private IEnumerator animateButtonToCenter()
	{
		RectTransform rxfm = transform as RectTransform;
		Vector2 start = rxfm.anchoredPosition;

		RectTransform canvas = metaverse.transform.parent as RectTransform;
		// The target is minus half the canvas width and height, corrected by the parent's anchored
		// position.
		Vector2 target = new Vector2(canvas.rect.width * -0.5f, canvas.rect.height * -0.5f);
		target -= ((RectTransform)rxfm.parent).anchoredPosition;

		Vector3 fromScale = rxfm.localScale;
		Vector3 toScale = Vector3.one * 1.18f;

		float timeStart = Time.time;
		// timeToCenterOnPlay must be greater than zero.
		float invDuration = 1f / timeToCenterOnPlay;
		while (true)
		{
			// Yields first, so the first movement happens on the frame after the click.
			yield return null;
			float timeNow = Time.time;
			float fract = Mathf.Clamp01((timeNow - timeStart) * invDuration);
			rxfm.anchoredPosition = new Vector2(
				Mathf.SmoothStep(start.x, target.x, fract),
				Mathf.SmoothStep(start.y, target.y, fract));

			// Circular ease-out: at fract 0.5, sqrt(1 − 0.25) ≈ 0.87, so the scale is 87% of the
			// way there at half time.
			float circleCurve = Mathf.Sqrt(1f - (1f - fract) * (1f - fract));
			rxfm.localScale = Vector3.Lerp(fromScale, toScale, circleCurve);

			// Clamp01 guarantees fract reaches exactly 1, so the loop always ends.
			if (fract == 1f)
			{
				break;
			}
		}

		// Deactivating triggers OnDisable, which restores the button's look.
		gameObject.SetActive(false);
	}
}
