/*
 * Shows a gate between a world and the next map area. It counts completed levels against a token
 * requirement, writes a "done/needed" label, tweens a progress bar and sets Animator bools for the
 * locked, ready and purchase-required looks. Start runs the first Refresh. Each later OnEnable
 * either refreshes again, if a refresh was skipped while a parent was inactive, or only re-sends
 * the cached animator bools. A tap or a hold opens the node info popup, and drags are passed to
 * the parent. Unlocking runs OnButtonUnlock, then OnUnlockAnimationMiddle, which unlocks and saves
 * the next world and reveals its area, then OnUnlockAnimationEnd.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
using TMPro;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class UIMapNodeGate : UIMapNode, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler
{
	/// <summary>
	/// One builder shared by every gate. Refresh sets its Length to 0 before writing, so no text
	/// carries over from another gate.
	/// </summary>
	static StringBuilder builder = new StringBuilder();

	public World world;
	public UIMapContainer nextArea;
	/// <summary>
	/// Zero means every level of the world. In play mode Refresh replaces a zero with
	/// world.levels.Length.
	/// </summary>
	public int tokensToUnlock;
	public TextMeshProUGUI textStatus;
	public Localize textWorldName;
	public Button button;
	public ParticleSystem burstOnUnlock;
	public Image imageToken;
	public Image imageProgressBar;
	public AnimationCurve tweenBar;
	public float delayBeforeTween = 0.5f;
	public float timeToTweenBar = 1f;
	public Gradient gradientBrightness;
	public Color colorNotReady = Color.gray;

	public GameObject childLocked;
	public GameObject childReady;
	public GameObject readyPartToColor;


	Animator animator;
	Color colorProgressBar;
	/// <summary>
	/// Starts true, so isVisiblyLocked reports locked until a Refresh decides otherwise.
	/// </summary>
	bool animLocked = true;
	bool animReady;
	bool animIAPRequired;
	/// <summary>
	/// OnEnable does nothing until Start has run once. Start clears firstRun and does the first
	/// Refresh.
	/// </summary>
	bool firstRun = true;
	bool initialized;

	#region animation parameters

	const float timeForHold = .4F;
	/// <summary>
	/// NaN means no press is being tracked. Dragging, a completed hold or a release resets it to
	/// NaN.
	/// </summary>
	float timeStartPress = float.NaN;

	#endregion


	#region property wrappers

	public World worldNext
	{
		get { return nextArea ? nextArea.world : null; }
	}

	public override bool isUnlocked
	{
		get { return isNextWorldUnlocked || Profile.current.isUnlocked; }
	}

	public override bool isActive
	{
		get { return conditions.Length == 0 || oneConditionUnlocked; }
	}

	/// <summary>
	/// True whenever no unlock is pending, including when no world is assigned.
	/// </summary>
	public override bool alreadyActivated
	{
		get { return !isUnlockPending; }
	}

	#endregion


	#region public properties

	public bool isNextWorldUnlocked
	{
		get { return worldNext != null && worldNext.unlocked; }
	}

	public bool isUnlockPending
	{
		get
		{
			if (world == null)
				return false;

			if (Profile.current.isUnlocked || worldNext == null)
				return false;

			// With tokensToUnlock 0 and a 12-level world with all 12 levels complete, the unlock
			// is pending only if the next world is still locked and a condition node is unlocked.
			// The Min clamp means completions above the requirement change nothing.
			int sizeOfArea = tokensToUnlock == 0 ? world.levels.Length : tokensToUnlock;
			int countCompleted = Mathf.Min(world.CountComplete(), sizeOfArea);
			return !isNextWorldUnlocked && countCompleted >= sizeOfArea && oneConditionUnlocked;
		}
	}

	public bool isVisiblyLocked
	{
		get { return animLocked; }
	}

	#endregion


	#region events

	void Awake()
	{
		if (imageProgressBar)
		{
			imageProgressBar.fillAmount = 0;
			colorProgressBar = imageProgressBar.color;
		}

		animator = GetComponent<Animator>();

		if (textWorldName && world)
			textWorldName.SetTerm("Map/World_" + world.groupID);
	}

	void OnEnable()
	{
		if (firstRun)
			return;

		// A Refresh that bailed while hidden left initialized false, so a full refresh is needed.
		// Otherwise only the cached bools are pushed back to the Animator.
		if (!initialized)
			Refresh();
		else
			realizeAnimParams();

		// Stays false in edit mode, so every enable in the editor does a full Refresh.
		initialized = Application.isPlaying;
	}

	void Start()
	{
		Refresh();

		initialized = true;
		firstRun = false;
	}

	#endregion


	#region public methods

	public override void Refresh()
	{
		// The object is active itself but a parent is inactive. Marking it uninitialized makes the
		// next OnEnable redo the whole refresh.
		if (gameObject.activeSelf && !gameObject.activeInHierarchy)
		{
			initialized = false;
			return;
		}

		if (burstOnUnlock)
			burstOnUnlock.gameObject.SetActive(false);

		// Only in play mode, so the serialized field keeps its 0 in the editor.
		if (tokensToUnlock == 0 && world && Application.isPlaying)
			tokensToUnlock = world.levels.Length;
		
		if (world == null || textStatus == null || imageToken == null)
			return;

		if (button)
		{
			Color highlight = world.tokenColor;
			ColorBlock colors = button.colors;
			colors.highlightedColor = Color.Lerp(highlight, Color.white, 0.75F);
			button.colors = colors;
		}

		int sizeOfArea = tokensToUnlock == 0 && world ? world.levels.Length : tokensToUnlock;
		// The editor always shows 0 completed.
		int countCompleted = Application.isPlaying ? Mathf.Min(world.CountComplete(), sizeOfArea) : 0;
		builder.Length = 0;
		// With a progress bar the label reads like "3/12", without one just "12".
		if (imageProgressBar)
			builder.Concat(countCompleted).Append("/");
		builder.Concat(sizeOfArea);
		textStatus.text = builder.ToString();

		animReady = false;
		animLocked = true;
		animIAPRequired = false;
		if (Application.isPlaying)
		{
			// Open when enough levels are done and a condition holds, or when the profile has
			// everything unlocked and a next world exists.
			bool unlocked = (countCompleted >= tokensToUnlock && isActive) || (Profile.current.isUnlocked && worldNext != null);

			if (button)
			{
				button.interactable = !isNextWorldUnlocked && unlocked;
				// The player still has to press the button. So the ready animation plays, but the
				// locked/ready children keep showing locked.
				if (button.interactable && !Profile.current.isUnlocked)
				{
					animReady = true;
					unlocked = false;
				}
			}

			// If the next world needs a purchase that is not owned, the button stays clickable so
			// OnButtonUnlock can open the purchase overlay. The ready look is shown if this world
			// is unlocked.
			if (worldNext != null && worldNext.productRequired != null)
			{
				animIAPRequired = !worldNext.productRequired.isOwned;
				if (animIAPRequired)
				{
					animReady |= world.unlocked;
					if (button)
						button.interactable = true;
				}
			}

			if (imageProgressBar)
				StartCoroutine(tweenProgressToNewAmount((float)countCompleted / (float)sizeOfArea));

			if (childLocked)
				childLocked.SetActive(!unlocked);
			if (childReady)
				childReady.SetActive(unlocked);

			animLocked = !unlocked && !isNextWorldUnlocked;
		}

		imageToken.color = world.tokenColor;
		if (world.tokenShape)
			imageToken.sprite = world.tokenShape;

		if (imageProgressBar)
			imageProgressBar.color = ColorUtils.SetAlpha(world.tokenColor, imageProgressBar.color.a);

		if (readyPartToColor)
		{
			Color colorParticle = ((childReady && childReady.activeSelf) || animReady) ? ColorUtils.SetAlpha(world.tokenColor * 0.8f, 1) : colorNotReady;
			UIUtility.setImageColor(readyPartToColor, colorParticle);
		}

		realizeAnimParams();
	}

	void realizeAnimParams()
	{
		// Parameters are only sent in play mode. In edit mode they stay cached in the fields.
		if (!animator || !Application.isPlaying)
			return;

		animator.SetBool("locked", animLocked);
		animator.SetBool("ready", animReady);
		animator.SetBool("iap required", animIAPRequired);
	}

	#endregion

	#region custom IEnumerators

	IEnumerator tweenProgressToNewAmount(float target)
	{
		float start = imageProgressBar.fillAmount;
		// No tween when the fill is already at the target. The "collect" trigger fires only when
		// progress grows.
		if (Mathf.Approximately(start, target))
			yield break;

		if (target > start && animator)
			animator.SetTrigger("collect");

		float timeStart = Time.time;
		float invDuration = 1f / timeToTweenBar;
		// With timeToTweenBar 1, after 0.5 s fract is 0.5 and the fill is the curve's value there,
		// mapped from start to target. The color is the stored bar color times the gradient times
		// 2, so a mid-gray gradient key gives back the original color.
		while (Time.time < timeStart + timeToTweenBar)
		{
			yield return null;

			float fract = (Time.time - timeStart) * invDuration;
			float amount = Mathf.Lerp(start, target, tweenBar.Evaluate(fract));
			imageProgressBar.fillAmount = amount;

			imageProgressBar.color = colorProgressBar * gradientBrightness.Evaluate(fract) * 2f;
		}
	}

	#endregion


	#region UI message receivers

	public void OnPointerDown(PointerEventData data)
	{
		// Press tracking only happens on gates that have a progress bar.
		if (imageProgressBar == null)
			return;

		timeStartPress = Time.time;
		StartCoroutine("WaitForHold");
	}

	/// <summary>
	/// Polls each frame. After 0.4 s held it opens the popup and clears the press, so OnPointerUp
	/// does not open it a second time.
	/// </summary>
	IEnumerator WaitForHold()
	{
		while (!float.IsNaN(timeStartPress))
		{
			if (Time.time - timeStartPress >= timeForHold)
			{
				metaverse.popupNodeInfo.OpenFor(this, World.Scoreboard.None);
				timeStartPress = float.NaN;
				yield break;
			}
			else yield return null;
		}
	}

	public void OnBeginDrag(PointerEventData data)
	{
		// A drag cancels the press. The event is re-sent up the hierarchy so dragging that starts
		// on the gate still reaches the parent's drag handlers.
		timeStartPress = float.NaN;

		if (transform.parent)
			ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.beginDragHandler);
	}

	public void OnDrag(PointerEventData data)
	{
		timeStartPress = float.NaN;

		if (transform.parent)
			ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.dragHandler);
	}

	public void OnPointerUp(PointerEventData data)
	{
		// A release before the hold fires, with no drag, also opens the popup. Clearing the press
		// ends the WaitForHold loop.
		if (!float.IsNaN(timeStartPress) && !data.dragging)
		{
			metaverse.popupNodeInfo.OpenFor(this, World.Scoreboard.None);
			timeStartPress = float.NaN;
		}
	}

	public void OnButtonUnlock()
	{
		if (isNextWorldUnlocked && Application.isPlaying)
			return;

		// An unpaid next world opens the purchase overlay instead of unlocking.
		if (worldNext != null && worldNext.productRequired != null && !worldNext.productRequired.isOwned)
		{
			metaverse.ShowOverlay(metaverse.overlayIapFullGame);
			return;
		}

		if (!world.unlocked)
			return;

		// Clears both looks at once and pushes them, before the zoom starts.
		animLocked = animReady = false;
		realizeAnimParams();

		metaverse.ZoomTo(center);
		metaverse.SetBlowfishTarget(transform);
		if (burstOnUnlock && worldNext)
		{
			var mainModule = burstOnUnlock.main;
			mainModule.startColor = worldNext.tokenColor;
		}

		metaverse.screenManager.EnableInput(false);
		metaverse.EnableElasticFence(false);
		metaverse.ToggleZoom();
	}

	public void OnUnlockAnimationMiddle()
	{
		if (isNextWorldUnlocked && Application.isPlaying)
			return;

		// Requires worldNext to be set. The unlock is saved to the profile right away.
		worldNext.Unlock();
		Profile.current.Save();

		if (burstOnUnlock)
			burstOnUnlock.gameObject.SetActive(true);
		// Moves the follow target to the node of the next world's first level.
		metaverse.SetBlowfishTarget(metaverse.FindNodeFor(worldNext.levels[0]).transform);
		nextArea.BeginReveal(this);
	}

	public void OnUnlockAnimationEnd()
	{
		if (burstOnUnlock)
			burstOnUnlock.gameObject.SetActive(false);
	}

	#endregion
}
