/*
 * Base class for a modal screen that grants one reward, paid for with tickets or with a rewarded
 * video ad. Subclasses define the reward in rewardPurchase. Enabling the screen locks every child
 * button and asks the ad manager whether to show the video button. The UIFader's fade-in end
 * unlocks the buttons and hides the game's background and floaters, and its fade-out start locks
 * them again and restores those objects. A ticket spend charges ticketsPerItem, grants the reward
 * and fades out. A finished video grants the reward through OnVideoComplete and deactivates the
 * screen directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(UIFader))]
public abstract class UIScreenMonetize : MonoBehaviour, UIFader.IFadeInEndHandler, UIFader.IFadeOutStartHandler
{
    public GameController game;
    public TicketCounter ticketCounter;
    public GameObject objVideoWarning;
    public Button buttonUseTicket;
    public Button buttonPlayVideo;

    public RuntimeAnimatorController controllerButtonNormal;
    public RuntimeAnimatorController controllerButtonPulse;

    /// <summary>
    /// Ticket price of one reward. The ticket button is usable only while the current profile holds
    /// at least this many; with the default that means 5 tickets.
    /// </summary>
    public ObscuredInt ticketsPerItem = 5;

    public AdPlacement rewardAd;
    /// <summary>
    /// Sent as the reward field of each analytics event. UIScreenOffer sets it to the offer name on
    /// enable.
    /// </summary>
    protected string rewardTag = "unknown";

    /// <summary>
    /// Grants the reward. It runs once for each ticket spend that goes through and once for each
    /// finished video, before the screen closes.
    /// </summary>
    protected abstract void rewardPurchase();

    protected virtual void OnEnable()
    {
        // Buttons stay locked until OnFadeInEnd, so nothing can be pressed while the screen fades
        // in.
        enableButtons(false);
        if (buttonPlayVideo)
        {
            // The video button appears only when the ad manager reports that the placement can be
            // requested.
            buttonPlayVideo.gameObject.SetActive(Singleton<AdManager>.Instance.Request(rewardAd));
            buttonPlayVideo.animator.runtimeAnimatorController = controllerButtonPulse;
        }
        ticketCounter.Refresh();
        // Clears a warning left over from a failed video in an earlier showing.
        objVideoWarning.SetActive(false);
    }

    #region FADER
    public virtual void OnFadeInEnd()
    {
        enableButtons(true);

        // These stay hidden while the screen is fully shown; OnFadeOutStart turns them back on.
        game.floaters.SetActive(false);
        game.background.gameObject.SetActive(false);
    }

    public virtual void OnFadeOutStart()
    {
        enableButtons(false);
        
        game.background.gameObject.SetActive(true);
        game.floaters.SetActive(true);
    }
    #endregion

    #region UI BUTTONS
    public void OnTicketButton()
    {
        int usage = ticketsPerItem;
        // Returns without charging or granting anything when the profile cannot pay; for example,
        // 3 tickets against a price of 5.
        if (Profile.current != null && Profile.current.tickets < usage) { return; }

        if (game.shouldSendLevelAnalytics)
        {
            // Send stats to Unity Analytics
            const string CustomEventName = "ticket.consume";
            var info = new Dictionary<string, System.Object>
            {
                { "level", game.level.name },
                { "amount", usage },
                { "reward", rewardTag },
                { "pid", Profile.current.id },
                { "ver", FormatBuildVersion.cached },
            };
            Analytics.CustomEvent(CustomEventName, info);
        }

        // Tickets are charged before the reward is granted. The fade-out that follows locks the
        // buttons and restores the game view through OnFadeOutStart.
        ticketCounter.ChangeValue(-usage);
        rewardPurchase();

        GetComponent<UIFader>().fadeOut();
    }

    public void OnWatchButton()
    {
        objVideoWarning.SetActive(false);
        // Locking is deferred to the end of the frame. OnVideoComplete unlocks the buttons again
        // for any result other than Finished.
        StartCoroutine(disableButtonsAtEndOfFrame());

        if (game.shouldSendLevelAnalytics)
        {
            const string CustomEventName = "ad.play";
            var info = new Dictionary<string, System.Object>
            {
                { "level", game.level.name },
                { "reward", rewardTag },
                { "pid", Profile.current.id },
                { "ver", FormatBuildVersion.cached },
            };
            Analytics.CustomEvent(CustomEventName, info);
        }

        // The ad manager reports the play result back through OnVideoComplete.
        Singleton<AdManager>.Instance.Play(rewardAd, OnVideoComplete);
    }

    /// <summary>
    /// Failed (no video could be had) shows the warning and re-enables the buttons. Finished grants
    /// the reward and closes the screen at once, without a fade. Any other result only re-enables the buttons.
    /// </summary>
    public void OnVideoComplete(AdPlacement ad, AdManager.PlayResult status)
    {
        if (status == AdManager.PlayResult.Failed)
        {
            objVideoWarning.SetActive(true);
            enableButtons(true);
        }
        else if (status == AdManager.PlayResult.Finished)
        {
            if (game.shouldSendLevelAnalytics)
            {
                const string CustomEventName = "ad.complete";
                var info = new Dictionary<string, System.Object>
                {
                    { "level", game.level.name },
                    { "reward", rewardTag },
                    { "pid", Profile.current.id },
                    { "ver", FormatBuildVersion.cached },
                };
                Analytics.CustomEvent(CustomEventName, info);
            }

            rewardPurchase();
            // Called by hand because the screen is switched off without a fade, so nothing else
            // would lock the buttons and restore the game view. Overrides run too; UIScreenOffer,
            // for example, unpauses the game here.
            OnFadeOutStart();
            gameObject.SetActive(false);
        }
        else
        {
            enableButtons(true);
        }
    }

    private IEnumerator disableButtonsAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        enableButtons(false);
    }
    #endregion

    /// <summary>
    /// First sets every child Button to en. It then narrows the ticket button: that button is
    /// usable only if en is true, a current profile exists and the profile has at least
    /// ticketsPerItem tickets. The ticket button gets the pulse controller only when it is usable
    /// and the video button is not active and enabled.
    /// </summary>
    private void enableButtons(bool en)
    {
        Button[] buttonsAvailable = gameObject.GetComponentsInChildren<Button>();
        for (int i = 0; i < buttonsAvailable.Length; i++)
        {
            buttonsAvailable[i].interactable = en;
        }

        if (buttonUseTicket)
        {
            buttonUseTicket.interactable = (en && Profile.current && Profile.current.tickets >= ticketsPerItem);
            buttonUseTicket.animator.runtimeAnimatorController =
                (buttonPlayVideo && buttonPlayVideo.isActiveAndEnabled) || !buttonUseTicket.interactable
                ? controllerButtonNormal : controllerButtonPulse;
        }
    }
}
