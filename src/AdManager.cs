/*
 * Wraps the Heyzap ad SDK. Request fetches a placement by type, and Play shows it through a
 * coroutine that keeps the loading overlay up until the ad is ready and the overlay's wait rules
 * allow it. SDK display events then report the outcome through one pending callback. Owned IAP
 * products can block single placements. The class also keeps a play-time clock advanced by
 * UpdateTiming, the time of the last ad and a watched count, saved through ObscuredPrefs on pause,
 * on destroy and whenever an ad is marked shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Heyzap;

public class AdManager : Singleton<AdManager>, IAdManager
{
    public delegate void OnAdComplete(AdPlacement ad, PlayResult status);

    private const string PREFSKEY_TIME_PLAYED = "AdManager_TimeGamePlayed";
    private const string PREFSKEY_TIME_LASTAD = "AdManager_TimeOfLast";
    private const string PREFSKEY_COUNT_WATCHED = "AdManager_CountWatched";

    /// <summary>
    /// Large negative start marker: UpdateTiming loads the saved values while this is below zero,
    /// and SaveTimingData skips saving.
    /// </summary>
    private float timeGamePlayedInSec = -999999999999;
    private float timeOfLastAdInSec;

    private const string fyber_publisherId = "YOUR_FYBER_PUBLISHER_ID";

    /// <summary>
    /// Callback of the ad now showing; while it is set, isReadyToPlay returns false, so a second ad
    /// cannot start.
    /// </summary>
    private OnAdComplete onAdShowComplete;

    /// <summary>
    /// A placement is blocked when it appears in the disableAdPlacements of any owned product; a
    /// null placement is never allowed.
    /// </summary>
    public bool isAllowed(AdPlacement ad)
    {
        if(ad == null)
        {
            return false;
        }

        IAP_Product[] ownedProducts = IAP_Product.GetOwnedProducts();

        foreach(IAP_Product product in ownedProducts)
        {
            if(System.Array.IndexOf(product.disableAdPlacements, ad) >=0 )
            {
                return false;
            }
        }
        return true;
    }

    public void Play(AdPlacement ad, OnAdComplete onComplete)
    {
        StartCoroutine(waitForAdToLoad(ad, onComplete));
    }

    IEnumerator waitForAdToLoad(AdPlacement ad, OnAdComplete onComplete)
    {
        // The message texts show only for interstitial and skippable video; other types show a
        // bare overlay.
        AdLoadingOverlay.Show(true, ad.type == AdType.Interstitial || ad.type == AdType.SkippableVideo);

        // Interstitial and skippable video always go through the wait, so the overlay stays up for
        // its minimum time even when the ad is already loaded.
        if(!isReadyToPlay(ad) || ad.type == AdType.Interstitial || ad.type == AdType.SkippableVideo)
        {
            // && binds tighter than ||, so the loop runs while (not ready and under max time) or
            // under min time. Example: ready at 0.5s on a first show keeps waiting until 3s; never
            // ready ends at 15s.
            while(!isReadyToPlay(ad) && !AdLoadingOverlay.hasMaxTimePassed || !AdLoadingOverlay.hasMinTimePassed)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }
            
            if(!isReadyToPlay(ad))
            {
                AdLoadingOverlay.Show(false);
                // A failed wait is still recorded through MarkAdShown(null), which resets the time
                // since the last ad and raises the count.
                MarkAdShown(null);
                onComplete(ad, PlayResult.Failed);
                yield break;
            }
        }

        // Recorded before the ad appears, so the timing is stored even if the app is paused during
        // playback.
        MarkAdShown(ad);

        ShowAd(ad, delegate(AdPlacement a, PlayResult status) 
        {
            onComplete(a, status);
        });
    }

    public int countAdsWatched { get;private set; }
    public AdPlacement adLastShown {get; private set;}
    public float timeSinceLastAd
    {
        // Both values come from the play-time clock, not wall time, so time spent outside the game
        // does not count.
        get { return timeGamePlayedInSec - timeOfLastAdInSec; }
    }

    public float timeNowInSec
    {
        get { return timeGamePlayedInSec; }
    }

    /// <summary>
    /// Must be called each frame for the clock to advance; the first call replaces the start marker
    /// with the saved values.
    /// </summary>
    public void UpdateTiming()
    {
        if(timeGamePlayedInSec < 0)
        {
            timeGamePlayedInSec = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat(PREFSKEY_TIME_PLAYED, 0);
            timeOfLastAdInSec = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat(PREFSKEY_TIME_LASTAD, 0);
            countAdsWatched = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(PREFSKEY_COUNT_WATCHED, 0);
        }
        // A negative saved play time is clamped so the clock restarts from 0.
        if(timeGamePlayedInSec < 0)
        {
            timeGamePlayedInSec = 0;
        }
        // Uses scaled deltaTime, so the clock slows or stops with Time.timeScale.
        timeGamePlayedInSec += Time.deltaTime;
    }

    void OnDestroy()
    {
        SaveTimingData();

        base.OnDestroy();
    }

    void OnApplicationPause(bool paused)
    {
        if(paused)
        {
            SaveTimingData();
        }
    }

    private void SaveTimingData()
    {
        // Nothing to save before UpdateTiming has read the saved values: the start marker would wipe them.
        if(timeGamePlayedInSec < 0)
        {
            return;
        }
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat(PREFSKEY_TIME_PLAYED, timeGamePlayedInSec);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat(PREFSKEY_TIME_LASTAD, timeOfLastAdInSec);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(PREFSKEY_COUNT_WATCHED, countAdsWatched);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
    }

    /// <summary>
    /// Passing null, as the failed wait does, clears adLastShown but still counts an ad and
    /// restarts the interval.
    /// </summary>
    public void MarkAdShown(AdPlacement ad)
    {
        adLastShown = ad;
        timeOfLastAdInSec = timeGamePlayedInSec;
        countAdsWatched++;

        SaveTimingData();
    }

    #region IAdManager implementation

    public string provider
    {
        get { return "Fyber FairBid (Heyzap) v9.50.0"; }
    }

    public void Start()
    {
        HeyzapAds.ShowDebugLogs();
        HeyzapAds.ShowThirdPartyDebugLogs();
        // Consent is given unless the platform reports limited ad tracking.
        HeyzapAds.SetGdprConsent(!UnityEngine.Analytics.Analytics.limitUserTracking);

    	int ageCategory = 0;// 0=Everyone; 1=Teen; 2=MatureAudience
    	HeyzapAds.Start(fyber_publisherId, ageCategory);
        
        // One handler serves all four ad kinds; it tells them apart by the tag, which ShowAd sets
        // to the placement id.
        HZIncentivizedAd.SetDisplayListener(onAdDisplayEvent);
        HZInterstitialAd.SetDisplayListener(onAdDisplayEvent);
        HZVideoAd.SetDisplayListener(onAdDisplayEvent);
        HZOfferWallAd.SetDisplayListener(onAdDisplayEvent);
    }

    public void ShowDebugger()
    {
        HeyzapAds.ShowMediationTestSuite();
    }

    void Update()
    {
        // Passes the Android back key, which Unity reports as Escape, to the SDK so it can close
        // an open ad.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            HeyzapAds.OnBackPressed();
        }
    }

    public bool Request(AdPlacement ad)
    {
        if (!isAllowed(ad))
        {
            return false;
        }

        // Drops any pending callback, so a new fetch frees isReadyToPlay even if the last ad never
        // reported back.
        onAdShowComplete = null;

        switch(ad.type)
        {
            case AdType.RewardVideo:    
                HZIncentivizedAd.Fetch(ad.id);
                break;
            case AdType.Interstitial:   
                HZInterstitialAd.Fetch(ad.id);
                break;
            case AdType.SkippableVideo: 
                HZVideoAd.Fetch(ad.id);
                break;
            case AdType.OfferWall:
                HZOfferWallAd.Fetch(ad.id);
                break;
            default:
                Debug.LogErrorFormat("Request for unsupported ad type '{0}'", ad.type);
                return false;
        }
        return true;
    }
    
    public bool isReadyToPlay(AdPlacement ad)
    {
        // Returns false while an ad is showing, since its callback is still pending.
        if(!isAllowed(ad) || onAdShowComplete != null)
        {
            return false;
        }

        switch(ad.type)
        {
            case AdType.RewardVideo:    return HZIncentivizedAd.IsAvailable(ad.id);
            case AdType.Interstitial:   return HZInterstitialAd.IsAvailable(ad.id);
            case AdType.SkippableVideo: return HZVideoAd.IsAvailable(ad.id);
            case AdType.OfferWall:      return HZOfferWallAd.IsAvailable(ad.id);

            default:                    return false;
        }
    }

    void ShowAd(AdPlacement ad, OnAdComplete onComplete)
    {
        // Set before the SDK call, so events raised during the show find the callback.
        onAdShowComplete = onComplete;

        switch(ad.type)
        {
            case AdType.RewardVideo:    
                HZIncentivizedAd.ShowWithOptions(new HZIncentivizedShowOptions{ Tag = ad.id }); 
                break;
            case AdType.Interstitial:   
                HZInterstitialAd.ShowWithOptions(new HZShowOptions { Tag = ad.id });
                break;
            case AdType.SkippableVideo: 
                HZVideoAd.ShowWithOptions(new HZShowOptions { Tag = ad.id });
                break;
            case AdType.OfferWall:
                HZOfferWallAd.ShowWithOptions(new HZOfferWallShowOptions() { Tag = ad.id });
                break;
        }
    }

    void onAdDisplayEvent(string state, string tag)
    {
        Debug.LogFormat("AdDisplayEvent '{0}' for tag '{1}'", state, tag);

        // Tags come from ShowAd as placement ids; an unknown tag yields null, and then only
        // "failed" still reports.
        AdPlacement playedAd = AdPlacement.GetById(tag);

        switch(state)
        {
            case "show":
                //  Disable the game music.
                AudioListener.pause = true;
                break;
            case "hide":
                //  Enable the game’s music again.
                AudioListener.pause = false;
                AdLoadingOverlay.Show(false);

                // Reward videos are skipped here because their outcome comes from the incentivized
                // result events; a reward video reaching hide first keeps its callback pending.
                if(onAdShowComplete != null && playedAd != null && playedAd.type != AdType.RewardVideo)
                {
                    onAdShowComplete(playedAd, PlayResult.Finished);
                    onAdShowComplete = null;
                }
                
                break;
            case "click":
                break;
            case "available":
                break;      // network has adds available
            case "fetch_failed":
                break;

            // Audio events
            case "audio_starting":
                AudioListener.pause = true;     // Disable the game’s audio.
                break;
            case "audio_finished":
                AudioListener.pause = false;    // Enable the game’s audio again.
                break;

            // Incentivized ads
            case "incentivized_result_incomplete":
                // Each result event clears the callback after the call, so an outcome is reported
                // at most once.
                if(onAdShowComplete != null && playedAd != null && playedAd.type == AdType.RewardVideo)
                {
                    onAdShowComplete(playedAd, PlayResult.Skipped);
                    onAdShowComplete = null;
                }
                break;
            case "incentivized_result_complete":
                if(onAdShowComplete != null && playedAd != null && playedAd.type == AdType.RewardVideo)
                {
                    onAdShowComplete(playedAd, PlayResult.Finished);
                    onAdShowComplete = null;
                }
                break;

            // The callback may get a null placement here, since this case does not check playedAd.
            case "failed":
                AdLoadingOverlay.Show(false);

                if(onAdShowComplete != null)
                {
                    onAdShowComplete(playedAd, PlayResult.Failed);
                    onAdShowComplete = null;
                }
                break;

            default:
                Debug.LogErrorFormat("Unknown AdDisplayEvent '{0}' for tag '{1}'", state, tag);
                break;
        }

    }

    /// <summary>
    /// Outcome passed to OnAdComplete; Failed also covers an ad that never became ready within the
    /// overlay's maximum time.
    /// </summary>
    public enum PlayResult
    {
        Failed,
        Skipped,
        Finished
    }
    #endregion
}
