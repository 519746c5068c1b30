/*
 * Overlay that fades in over the map while a puzzle loads. BeginLoading sets the thumbnail,
 * background and title, then fades in. Once the overlay is opaque, UIFader calls OnFadeInEnd,
 * which runs the caller's callback, starts the spinner timer and starts the game. Disabling the
 * object stops that timer.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(UIFader))]
public class UIMapLoader : MonoBehaviour, UIFader.IFadeInEndHandler {
    public UILevelThumbnail thumbnail;
    public TMP_Text textForPuzzleName;
    public GameObject spinner;
    public float delayBeforeSpinner = 0.5f;
    
    private UIFader fader = null;
    private Transform iconToTrack = null;
    private LevelAsset puzzleToLoad;
    private Vector3 originThumbnail;
    private BackgroundForWorld background;
    public delegate void Callback();
    private Callback callbackOnFadeDone;

    private void Awake() {
        fader = GetComponent<UIFader>();
        originThumbnail = thumbnail.transform.localPosition;
        background = GetComponent<BackgroundForWorld>();
    }
    
    private void OnEnable() {
        spinner.SetActive(false);
    }

    private void OnDisable() {
        StopAllCoroutines();
    }
    
    void LateUpdate() {
        // While the fade is under way the thumbnail follows the tracked icon; once alpha reaches 1
        // or the icon is inactive, it snaps back to its stored local position.
        if (iconToTrack && iconToTrack.gameObject.activeSelf && fader.alpha < 1) {
            thumbnail.transform.position = iconToTrack.position;
        } else {
            thumbnail.transform.localPosition = originThumbnail;
        }
    }

    public void BeginLoading(UIMapNodePuzzle node, Callback onOverlayOpaque = null) {
        BeginLoading(node.puzzle, node.transform, onOverlayOpaque);
    }

    public void BeginLoading(LevelAsset puzzle, Transform trackIcon, Callback onOverlayOpaque = null) {
        this.iconToTrack = trackIcon;
        gameObject.SetActive(true);
        // A second call cancels any spinner timer left from an earlier load and replaces the
        // pending callback.
        StopAllCoroutines();
        callbackOnFadeDone = onOverlayOpaque;
        background.Refresh(World.FindByLevel(puzzle));
        thumbnail.Setup(puzzle, Profile.current.colorset);
        this.puzzleToLoad = puzzle;
        fader.fadeIn();
        if (textForPuzzleName) {
            var translation = puzzle.title_translation;
            var localization = textForPuzzleName.GetComponent<I2.Loc.Localize>();
            // The title uses the localized term when a Localize component exists and the term is
            // known; otherwise the raw term string is shown as text.
            if (localization && I2.Loc.LocalizationManager.GetTermData(translation) != null) {
                localization.SetTerm(translation);
            } else {
                textForPuzzleName.text = translation;
            }
        }
    }

    public void OnFadeInEnd() {
        if (callbackOnFadeDone != null) {
            callbackOnFadeDone();
        }
        StartCoroutine(waitToShowSpinner());
        LevelManager.StartGame(this.puzzleToLoad);
    }

    IEnumerator waitToShowSpinner() {
        float timeStart = Time.realtimeSinceStartup;
        while (!LevelManager.hasGameLoaded) {
            float secTaken = Time.realtimeSinceStartup - timeStart;
            // The spinner shows only if the game is still loading after delayBeforeSpinner seconds
            // of real time, plus four more frames; once it is shown the coroutine ends.
            if (spinner && secTaken >= this.delayBeforeSpinner) {
                for (int i = 0; i < 4; i++) { yield return null; }
                spinner.SetActive(true);
                yield break;
            }
            yield return null;
        }
    }
}
