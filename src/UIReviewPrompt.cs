using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(UIFader))]
public class UIReviewPrompt : MonoBehaviour, UIFader.IFadeOutEndHandler
{
    public Animator popupInitialPrompt;
    public Animator popupSadResponse;
    public Animator popupHappyResponse;
    public Animator popupHappyFollowup;

    UIFader fader;
    Animator popupCurrent;

    enum Stage
    {
        NotPrompted,

        ResponseHappy,
        ResponseSad,
        ResponseUnknown,

        SadGetSupport,
        SadRefused,

        HappyReviewed,
        HappyLater,
        HappyRefused,
    }
    
    const string PREFKEY_PROMPTLEGACY = "ReviewPrompted";
    const string PREFKEY_PROMPTLAST = "ReviewPromptLast";
    const string PREFKEY_PROMPTSTAGE = "ReviewPromptStage";

    [Tooltip("Hours of actual in-game puzzle time before we reprompt")]
    public float hoursBeforeReprompt = 2;

    public float secondsBetweenPopups = 0.5f;


    public bool PossiblyShow()
    {
        switch (GetPromptStage())
        {
            case Stage.NotPrompted:
                if (wasShownLegacyPrompt)
                {
                    // delete key if it's outdated
                    ObscuredPrefs.DeleteKey(PREFKEY_PROMPTLEGACY);
                    // don't spam user about asking about us :/
                    SetPromptStage(Stage.ResponseUnknown);
                    // fail out
                    return false;
                }

                ShowPopup(popupInitialPrompt);
                return true;

            case Stage.HappyLater:
                var promptTime = GetLastPromptTime();
                var hoursInGame = (Singleton<AdManager>.Instance.timeNowInSec - promptTime) / 3600;
                if (hoursInGame >= hoursBeforeReprompt)
                {
                    ShowPopup(popupHappyFollowup);
                    return true;
                }
                break;

            case Stage.ResponseHappy:
                ShowPopup(popupHappyResponse);
                return true;

            case Stage.ResponseSad:
                ShowPopup(popupSadResponse);
                return true;
        }

        return false;
    }

    bool wasShownLegacyPrompt
    {
        get { return ObscuredPrefs.GetLong(PREFKEY_PROMPTLEGACY, 0L) != 0; }
    }

    bool HideCurrentPopup()
    {
        if (popupCurrent)
        {
            popupCurrent.SetBool("show", false);
            popupCurrent = null;
            return true;
        }

        return false;
    }

    void ShowPopup(Animator popup)
    {
        fader = GetComponent<UIFader>();
        fader.fadeTo(1, false);
        StartCoroutine(animateOpenPopup (popup));
    }

    IEnumerator animateOpenPopup(Animator popup)
    {
        if (HideCurrentPopup())
            yield return new WaitForSeconds(secondsBetweenPopups);

        popup.gameObject.SetActive(true);
        popup.SetBool("show", true);
        popupCurrent = popup;
    }

    public void OnFadeOutEnd()
    {
        popupInitialPrompt.gameObject.SetActive(false);
        popupHappyFollowup.gameObject.SetActive(false);
        popupHappyResponse.gameObject.SetActive(false);
        popupSadResponse.gameObject.SetActive(false);
        popupCurrent = null;
    }

    public void OnResponse_PromptHappy()
    {
        SetPromptStage(Stage.ResponseHappy);
        AnalyticsEvent("feedback.response", "happy");
        PossiblyShow();
    }

    public void OnResponse_PromptSad()
    {
        SetPromptStage(Stage.ResponseSad);
        AnalyticsEvent("feedback.response", "sad");
        PossiblyShow();
    }

    public void OnResponse_GoSupportPage()
    {
        SetPromptStage(Stage.SadGetSupport);
        AnalyticsEvent("feedback.action", "support");
        EngineUtils.openLocalizedURL("support");

        HideCurrentPopup();
        fader.fadeOut();
    }

    public void OnResponse_GoReviewProduct()
    {
        SetPromptStage(Stage.HappyReviewed);
        AnalyticsEvent("feedback.action", "reviewed");
        OpenMarketplace();

        HideCurrentPopup();
        fader.fadeOut();
    }

    public void OnResponse_HappyLater()
    {
        // Opposed to loading game, we delay the next prompt by certain in-game hours
        UpdatePromptTime();
        SetPromptStage(Stage.HappyLater);
        AnalyticsEvent("feedback.action", "later");

        HideCurrentPopup();
        fader.fadeOut();
    }

    public void OnResponse_NoThanks()
    {
        var stage = GetPromptStage();
        bool wasHappy = stage == Stage.HappyLater || stage == Stage.ResponseHappy;
        AnalyticsEvent("feedback.response", wasHappy ? "refused_happy" : "refused_sad");
        SetPromptStage(wasHappy ? Stage.HappyRefused : Stage.SadRefused);

        HideCurrentPopup();
        fader.fadeOut();
    }

    void AnalyticsEvent(string name, string state)
    {
        Analytics.CustomEvent(
            name,
            new Dictionary<string, object>
            {
                { "state", state },
                { "ver", FormatBuildVersion.cached }
            }
        );
    }

    // KeyCodes
	void Update ()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            HideCurrentPopup();
            fader.fadeOut();
        }
	}

    void OnEnable()
    {
        if (UIAchievementNotifier.instance)
            UIAchievementNotifier.instance.Pause(true);
    }

    void OnDisable()
    {
        if (UIAchievementNotifier.instance)
            UIAchievementNotifier.instance.Pause(false);
    }

    // PROMPT STAGES
    // --------------------------------------------------------------------------------------------

    float GetLastPromptTime()
    {
        return ObscuredPrefs.GetFloat(PREFKEY_PROMPTLAST, -1e+24f);
    }

    void UpdatePromptTime()
    {
        ObscuredPrefs.SetFloat(PREFKEY_PROMPTLAST, Singleton<AdManager>.Instance.timeNowInSec);
        ObscuredPrefs.Save();
    }

    Stage GetPromptStage()
    {
        var stage = Stage.NotPrompted;
        try
        {
            stage = (Stage)Enum.Parse(typeof(Stage), ObscuredPrefs.GetString(PREFKEY_PROMPTSTAGE, Stage.NotPrompted.ToString()));
        }
        catch (Exception)
        {
        }

        return stage;
    }

    void SetPromptStage(Stage stage)
    {
        ObscuredPrefs.SetString(PREFKEY_PROMPTSTAGE, stage.ToString());
        ObscuredPrefs.Save();
    }

    // OPENING MARKETPLACE
    // --------------------------------------------------------------------------------------------

    public static void OpenMarketplace()
    {
        string url = null;
#if UNITY_ANDROID
        url = "market://details?id=";
#else
        url = "";
#endif
        Application.OpenURL(url + Application.identifier);
    }
}
