/*
 * Shows a fading loading overlay while an ad is fetched, and tells the ad code through static
 * properties when the minimum and maximum waits have passed. A single static instance, set in
 * Awake, backs every static member, and each of them does nothing or returns true when there is no
 * instance. Show(true) on a hidden overlay records the unscaled start time and counts the show.
 * Update then fades the spinner in after delayBeforeSpinner, and both wait checks measure from
 * that same start time.
 */
using System;
using TMPro;
using UnityEngine;
using I2.Loc;

[DisallowMultipleComponent]
public class AdLoadingOverlay : MonoBehaviour 
{
    public UIFader overlayRoot;
    public Localize messageTitle;
    public Localize messageBody;
    public TextMeshProUGUI textDebug;
    public UIFader spinner;
    public float delayBeforeSpinner = 0.7f;

    public float minTimeToFirstShow = 3.0f;
    public float minTimeToShow = 1.5f;
    public float maxTimeToShow = 15f;

    /// <summary>
    /// Unscaled time of the last change from hidden to visible; the spinner delay and both wait
    /// checks count from it.
    /// </summary>
    private float timeStart;
    /// <summary>
    /// Counts changes from hidden to visible; a value of 1 picks minTimeToFirstShow over
    /// minTimeToShow.
    /// </summary>
    private int countTimesShown = 0;

    [Header("Loading Error")]
    public UIPopupAlert popupErrorUI;
    [TermsPopup]
    public string termErrorTitle;
    [TermsPopup]
    public string termErrorBody;

    private static AdLoadingOverlay instance;

    void Awake()
    {
        instance = this;
    }

    void Update()
	{
        // Show resets the spinner alpha to 0, so the fade starts on the first frame after the
        // delay (shown at t=10 with 0.7 means just past t=10.7); the alpha check stops the fade
        // being restarted once it has begun.
        if(overlayRoot &&
            overlayRoot.gameObject.activeSelf &&
            Time.unscaledTime > timeStart + delayBeforeSpinner &&
            spinner &&
            spinner.alpha == 0)
        {
            spinner.fadeIn();
        }
    }

    public static void Show(bool show, bool withMessage = true)
    {
        if(instance == null || instance.overlayRoot == null)
        {
            return;
        }

        // Read before fadeTo, so a repeat Show(true) while already visible keeps the first start
        // time and count.
        bool alreadyVisible = instance.overlayRoot.gameObject.activeSelf;

        instance.overlayRoot.fadeTo(show ? 1f : 0f, true);
        
        if(!alreadyVisible && show)
        {
            instance.countTimesShown++;
            instance.timeStart = Time.unscaledTime;
            if(instance.spinner)
            {
                instance.spinner.alpha = 0;
            }
            instance.DebugShowAdParameters();
        }

        // The message objects are only toggled when showing; hiding leaves them as they were.
        if (show &&
            instance.messageTitle &&
            instance.messageBody)
        {
            instance.messageTitle.gameObject.SetActive(withMessage);
            instance.messageBody.gameObject.SetActive(withMessage);
        }
    }

    public static bool hasMaxTimePassed
    {
        get {
            if(instance == null)
            {
                return true;
            }
            // Example: shown at t=10 with a 15 second maximum, this turns true once t is past 25.
            return (Time.unscaledTime - instance.timeStart) > instance.maxTimeToShow;            
        }
    }

    public static bool hasMinTimePassed
    {   
        get {
            if(instance == null)
            {
                return true;
            }
            // With the defaults, a first show at t=10 passes after t=13, and a later show at t=20
            // passes after t=21.5.
            float checkTime = instance.countTimesShown == 1 ? instance.minTimeToFirstShow : instance.minTimeToShow;
            return (Time.unscaledTime - instance.timeStart) > checkTime;
        }
    }

    public static void ShowErrorPopup(Action onClosed = null)
    {
        if(instance && instance.popupErrorUI)
        {
            instance.popupErrorUI.SetText(instance.termErrorTitle, instance.termErrorBody);
            instance.popupErrorUI.Open(UIPopupAlert.Type.Error, onClosed);
        }
    }

    private void DebugShowAdParameters()
    {
        if(textDebug)
        {
            // -1 is the fallback when a remote key is absent.
            float min2first = RemoteSettings.GetFloat("ads_MinutesToFirst", -1f);
            float minBtwNormal = RemoteSettings.GetFloat("ads_MinutesBetweenNormal", -1f);
            float minBtwTutorial = RemoteSettings.GetFloat("ads_MinutesBetweenTutorial", -1f);
            float minAfterReward = RemoteSettings.GetFloat("ads_MinutesAfterRewardAd", -1f);

            textDebug.text = string.Format("M2F: {0}   MBN: {1}   MBT: {2}   MAR: {3}", min2first, minBtwNormal, minBtwTutorial, minAfterReward);
        }
    }

}
