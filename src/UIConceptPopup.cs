using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// An informational popup that "unveils" info about a level node
[DisallowMultipleComponent]
public class UIConceptPopup : UIConceptScreen,
	UIFader.IFadeOutEndHandler {
	public UIPopupMessage popup = null;
	public UILevelThumbnail thumbnail = null;

	// the node we're unveiling
	private UIMapConcept concept;
	/// <summary>
	/// Gates dismiss so a tap before the popup finishes opening does nothing.
	/// </summary>
	private bool popupIsOpen;

	// close fader plays level instead of returning to map
	private bool triggerPlayLevel;

	public float delayBeforePopup = 0.3f;

	public void Awake() {
		gameObject.SetActive(false);
	}

	public override void ShowConcept(UIMapConcept concept) {
		LevelAsset level = concept.attachToNode.puzzle;
		World world = World.FindByLevel(level);

		// apply bg sprite
		GetComponent<Image>().sprite = world.backgroundSprite;

		// setup thumbnail
		thumbnail.Setup(level, Profile.current.colorset);

		// reset
		GetComponent<CanvasGroup>().interactable = false;
		popupIsOpen = false;

		// activate goes first
		gameObject.SetActive(true);

		// kick it off - begin fade in (re-activates on awake)
		gameObject.SetActive(true);
		fader.fadeIn();

		this.concept = concept;
		triggerPlayLevel = false;

		// Runs after concept is assigned, because the coroutine reads concept.message and
		// concept.badge.
		StartCoroutine(delayBeforeOpen());
	}

	IEnumerator delayBeforeOpen() {
		popup.gameObject.SetActive(false);
		yield return new WaitForSeconds(delayBeforePopup);
		// The handler unsubscribes itself in OnPopupOpened, so each open adds exactly one
		// subscription.
		popup.eventOpened += OnPopupOpened;
		popup.Open(concept.message, null, concept.badge, true);

		// immediately disable node locks so the thumb doesn't see them
		yield return new WaitForSeconds(0.1f);
		// Hidden only after the popup has started opening, so the thumbnail never shows the node's
		// lock or ready state.
		concept.childLocked.SetActive(false);
		concept.childReady.SetActive(false);
	}

	void OnPopupOpened(UIPopupMessage popup) {
		popup.eventOpened -= OnPopupOpened;
		popupIsOpen = true;
		GetComponent<CanvasGroup>().interactable = true;
	}

	public void OnClickDismiss() {
		if (popupIsOpen) {
			popup.GetComponent<Animator>().SetTrigger("close");
			GetComponent<CanvasGroup>().interactable = false;
			fader.fadeOut();
			concept.MarkAsSeen();
			popupIsOpen = false;
		}
	}

	/// <summary>
	/// Both dismiss and play end here; triggerPlayLevel decides whether the level loads afterwards.
	/// </summary>
	public void OnFadeOutEnd() {
		// deactivate so it hides when not sliding
		gameObject.SetActive(false);

		// load the level?
		if (triggerPlayLevel) {
			concept.attachToNode.LoadLevel();
		}
	}

	public void OnClickPlay() {
		GetComponent<CanvasGroup>().interactable = false;
		fader.fadeOut();
		concept.MarkAsSeen();
		// Input stays disabled here because the level load follows the fade rather than returning
		// to the map.
		screenManager.EnableInput(false);
		popupIsOpen = false;

		// close and play
		triggerPlayLevel = true;
	}
}
