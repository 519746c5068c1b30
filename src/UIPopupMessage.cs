/*
 * Shows a timed popup message. Open resets state and starts a coroutine that lays the text out
 * hidden for a frame, sizes it, triggers the animator's open state and slides the popup from home
 * to stage. The animator drives the rest through the animEvent methods: the opened event starts
 * the display timer, the start-close event cancels the coroutine and slides back home, and the
 * closed event deactivates the object. Text is either a localization term or literal text run
 * through color-markup substitution.
 */
using System.Collections;
using TMPro;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class UIPopupMessage : MonoBehaviour
{
	public delegate void OnPopupEvent(UIPopupMessage popup);

	[HideInInspector] public event OnPopupEvent eventClosing;
	[HideInInspector] public event OnPopupEvent eventClosed;
	[HideInInspector] public event OnPopupEvent eventOpened;
	[HideInInspector] public event OnPopupEvent eventOpening;

	public TextMeshProUGUI text;
	public Image badge;
	public Color colorText = Color.clear;
	public float timeToDisplay = 3f;
	public float timeExtra = 8;
	public float timeMoveOnOpen = 0.5f;
	public float timeMoveOnClose = 0.25f;
	public float widthOfTextInAnim = 512;
	public string layerNameWidthControl = "Width Control";
	public int maxLinesBeforeAutoSize = 3;

	public bool closedByUser { get; private set; }

	private Animator animator;
	private ColorSet colorset;
	private Sprite iconDefault;
	private float defaultFontSize;
	/// <summary>
	/// MaxValue marks the stage position as unset, so Awake captures the current anchored position
	/// only if SetPosAnimateFromTo has not already supplied one.
	/// </summary>
	private Vector2 posStage = new Vector2(
		float.MaxValue,
		float.MaxValue);
	private bool displaying;
	private float timeShowLonger;
	private Vector2 posHome;

	#region Unity MonoBehaviour Functions

	private void Awake()
	{
		iconDefault = badge.sprite;

		if (posStage.x == float.MaxValue)
		{
			posStage = (transform as RectTransform).anchoredPosition;
			posHome = posStage;
		}

		defaultFontSize = text.fontSize;
	}

	private void OnEnable()
	{
		StopAllCoroutines();
	}

	#endregion Unity MonoBehaviour Functions

	#region Custom Functions

	/// <summary>
	/// Converts the two world positions to anchored positions by moving the transform to each one
	/// and reading anchoredPosition back; the transform is left at the home position.
	/// </summary>
	public void SetPosAnimateFromTo(Vector2 posFromHome, Vector2 posToStage)
	{
		RectTransform rtx = transform as RectTransform;
		transform.position = new Vector3(posToStage.x, posToStage.y, transform.position.z);
		posStage = rtx.anchoredPosition;
		transform.position = new Vector3(posFromHome.x, posFromHome.y, transform.position.z);
		posHome = rtx.anchoredPosition;
	}

	/// <summary>
	/// Stopping coroutines first lets a repeat Open restart the sequence; a null colorset falls
	/// back to the one with id normal, and a null icon to the badge's initial sprite.
	/// </summary>
	public void Open(string term = null, ColorSet colorset = null, Sprite icon = null, bool stayOpenLonger = false, float startDelay = 0f)
	{
		StopAllCoroutines();
		animator = GetComponent<Animator>();
		animator.updateMode = AnimatorUpdateMode.Normal;
		gameObject.SetActive(true);
		this.colorset = colorset ? colorset : ColorSet.GetById("normal");
		badge.sprite = icon ? icon : iconDefault;
		if (colorText != Color.clear) text.color = colorText;
		closedByUser = false;
		StartCoroutine(DoOpen(term, stayOpenLonger ? timeExtra : 0, startDelay));
	}

	#endregion Custom Functions

	#region Costume Coroutine Functions

	/// <summary>
	/// Show time is timeToDisplay plus extraDelay plus any bonus from ResolveMarkup, e.g. 3 + 8
	/// (stayOpenLonger) + 2 (more than three markups) = 13 realtime seconds, counted after the open
	/// animation reports it is displayed.
	/// </summary>
	private IEnumerator DoOpen(string term, float extraDelay = 0, float delayBeforeDisplay = 0)
	{
		timeShowLonger = 0;
		float timeToShow = timeToDisplay + extraDelay;

		// Hiding the text and resetting the font before layout keeps a previous message's
		// auto-sizing from carrying over.
		text.renderMode = TextRenderFlags.DontRender;
		text.enableAutoSizing = false;
		text.fontSize = defaultFontSize;

		yield return null;    // delay showing text and matching the width

		bool setText = true;
		Localize loc = text.GetComponent<Localize>();
		// A term the localization manager knows is applied through Localize; anything else is
		// treated as literal text.
		if (loc && LocalizationManager.GetTermData(term) != null)
		{
			loc.SetTerm(term);
			setText = false;
		}

		if (setText)
		{
			term = SpecializationManager.GetSpecializedText(term);
			text.text = ResolveMarkup(term);
		}

		// This bonus is reset at the start of the coroutine and raised inside ResolveMarkup, so it
		// has to be added after the text is set.
		timeToShow += timeShowLonger;

		text.ForceMeshUpdate();    // required before we can check if we have multiple lines

		// Chinese, Japanese and Korean allow one line fewer: with the default of 3, auto-sizing
		// starts at four lines normally but at three lines for these languages.
		string lcode = LocalizationManager.CurrentLanguageCode;
		int maxLBAS = maxLinesBeforeAutoSize +
			((lcode.StartsWith("zh") || lcode.StartsWith("ja") || lcode.StartsWith("ko")) ? -1 : 0);

		if (text.textInfo.lineCount > maxLBAS)
		{
			text.enableAutoSizing = true;
			text.ForceMeshUpdate();
		}

		UIUtility.ResizeToEvenlyWrapText(text, 4);
		float width = text.GetComponent<RectTransform>().sizeDelta.x;

		SetAnimateToWidth(width);

		if (delayBeforeDisplay > 0)
		{
			yield return new WaitForSecondsRealtime(delayBeforeDisplay);
		}
		else
		{
			yield return null;
		}

		text.renderMode = TextRenderFlags.Render;
		animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
		animator.SetTrigger("open");

		yield return StartCoroutine(reposition(timeMoveOnOpen, posHome, posStage));

		// Waits for animEvent_OnPopupOpen to set displaying.
		while (!displaying)
		{
			yield return null;
		}

		yield return new WaitForSecondsRealtime(timeToShow);
		animator.SetTrigger("close");
	}

	public void OnLocalize()
	{
		if (!string.IsNullOrEmpty(Localize.MainTranslation))
		{
			Localize.MainTranslation = ResolveMarkup(Localize.MainTranslation);
		}
	}

	/// <summary>
	/// Counts &lt;m= and &lt;c= tags. With a colorset, c tags become ball_os images and m tags
	/// drop_os images, and more than three tags add 2 seconds. A trailing period is dropped only
	/// when it is the first period: "Done." becomes "Done", but "a.b." is unchanged.
	/// </summary>
	private string ResolveMarkup(string msg)
	{
		int numMarkups =
			  StringExtensions.StringExtensions.CountOccurrences(msg, "<m=")
			+ StringExtensions.StringExtensions.CountOccurrences(msg, "<c=");
		
		if ((colorset != null) && (numMarkups > 0))
		{
			msg = colorset.replaceTags(msg, "ball_os", "c");
			msg = colorset.replaceTags(msg, "drop_os", "m");
			if (numMarkups > 3)
			{
				timeShowLonger = 2.0f;
			}
		}

		int periodIndex = msg.IndexOf(".");
		if ((periodIndex >= 0) && (periodIndex == msg.Length - 1))
		{
			msg = msg.Substring(0, msg.Length - 1);
		}

		return msg;
	}

	public void OnButtonClosePopup()
	{
		closedByUser = true;
		animator.SetTrigger("close");
	}

	/// <summary>
	/// Weights the width-control layer by how much narrower the text is than the animation's width:
	/// 384 of 512 gives 0.25, and 512 or more gives 0. If the layer does not exist, nothing
	/// changes.
	/// </summary>
	private void SetAnimateToWidth(float width)
	{
		int layerIndex = animator.GetLayerIndex(layerNameWidthControl);
		if (layerIndex < 0) return;
		float normalizedWidth = Mathf.Clamp01(1f - (width / widthOfTextInAnim));
		animator.SetLayerWeight(layerIndex, normalizedWidth);
	}

	/// <summary>
	/// Eases the anchored position with SmoothStep over duration seconds of scaled time and ends
	/// exactly on end.
	/// </summary>
	private IEnumerator reposition(float duration, Vector2 start, Vector2 end)
	{
		RectTransform rxfm = transform as RectTransform;

		float timeStart = Time.time;
		while (true)
		{
			float timeNow = Time.time;
			float fract = Mathf.Min((timeNow - timeStart) / duration, 1.0f);
			rxfm.anchoredPosition = new Vector2(
				Mathf.SmoothStep(start.x, end.x, fract),
				Mathf.SmoothStep(start.y, end.y, fract));
			if (fract >= 1.0f) break;
			yield return null;
		}
	}

	#endregion Costume Coroutine Functions


	public void animEvent_OnPopupOpen()
	{
		if (eventOpened != null) eventOpened(this);

		displaying = true;
	}

	public void animEvent_OnPopupOpening()
	{
		if (eventOpening != null) eventOpening(this);
	}

	/// <summary>
	/// Stopping all coroutines also ends DoOpen, so an early close cancels the pending timer; the
	/// slide home starts from wherever the popup currently is.
	/// </summary>
	public void animEvent_OnPopupStartClose()
	{
		if (eventClosing != null) eventClosing(this);

		StopAllCoroutines();
		Vector2 pos = (transform as RectTransform).anchoredPosition;
		StartCoroutine(reposition(timeMoveOnClose, pos, posHome));
	}

	public void animEvent_OnPopupClosed()
	{
		if (eventClosed != null) eventClosed(this);

		displaying = false;
		gameObject.SetActive(false);
	}

	public void animEvent_PlayAudio(string eventName)
	{
		Fabric.EventManager.Instance.PostEvent(eventName, (GameObject)null);
	}
}
