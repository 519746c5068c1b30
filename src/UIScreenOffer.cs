/*
 * Offer screen whose reward is either the level's next hint or a bonus, chosen by currentOffer.
 * currentOffer must be set before the screen is enabled, because OnEnable reads it. Enabling
 * pauses the game, chooses the title and message terms, and tags analytics with the offer name;
 * the fade-out start unpauses the game. Each frame the disclaimer term is picked from the offer,
 * and the disclaimer is hidden while the video warning shows.
 */
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames.BasicApi;
using TMPro;
using System;
using I2.Loc;

public class UIScreenOffer : UIScreenMonetize
{
    public Localize localizeTitle;
    [TermsPopup][SerializeField] public string termTitleHints;
    [TermsPopup][SerializeField] public string termTitleBonus;

    public Localize localizeMessage;
    [TermsPopup][SerializeField] public string termMessageYesAds;
    [TermsPopup][SerializeField] public string termMessageNoAds;

    public GameObject objHintProgress;

    public Localize localizeDisclaimer;
    [TermsPopup][SerializeField] public string termDisclaimerHints;
    [TermsPopup][SerializeField] public string termDisclaimerBonusBorder;
    [TermsPopup][SerializeField] public string termDisclaimerBonusGoal;

    [System.NonSerialized] public int maxHintStrings;
    [System.NonSerialized] public BonusOffer currentOffer;

    protected override void OnEnable()
    {
        base.OnEnable();

        game.pauseGame(true);

        // Depends on base.OnEnable having just shown or hidden the video button, so the message
        // matches whether an ad can be watched.
        localizeMessage.SetTerm(buttonPlayVideo.gameObject.activeSelf ? termMessageYesAds : termMessageNoAds);

        // BonusOffer.None stands for a hint offer, which also shows the hint progress line.
        bool isHint = (currentOffer == BonusOffer.None);
        objHintProgress.gameObject.SetActive(isHint);
        localizeTitle.SetTerm(isHint ? termTitleHints : termTitleBonus);

        rewardTag = currentOffer.ToString();
    }

    protected void Update()
    {
        string term = null;
        switch (currentOffer)
        {
            case BonusOffer.None: term = termDisclaimerHints; break;
            case BonusOffer.BiggerGoal: term = termDisclaimerBonusGoal; break;
            case BonusOffer.ExpandBorder: term = termDisclaimerBonusBorder; break;
        }

        localizeDisclaimer.SetTerm(term);
        // An offer with no term listed above leaves term null, and that hides the disclaimer.
        localizeDisclaimer.gameObject.SetActive(term != null && !objVideoWarning.activeSelf);
    }

    /// <summary>
    /// Localization callback that formats the translated string with used and total hints, both
    /// capped at a limit. For example, with maxHintStrings 3, 5 hints in the level and 4 used, both
    /// values become 3. In FastRunAll mode the cap is 1, which gives 1 and 1.
    /// </summary>
    public void PostLocalize_HintProgress()
    {
        // While the screen is inactive the translation is left as it is.
        if (!gameObject.activeSelf) { return; }
        LevelProgress progress = Profile.current.GetProgressOrInitialize(game.level);
        int hintLimit = (game.level.hintMode == HintMode.FastRunAll) ? 1 : maxHintStrings;
        int progressUsed = Mathf.Min(progress.hints, hintLimit);
        int progressTotal = Mathf.Min(game.level.hints.Count, hintLimit);
        string progressText = String.Format(Localize.MainTranslation, progressUsed, progressTotal);

        Localize.MainTranslation = progressText;
    }

    public override void OnFadeOutStart()
    {
        base.OnFadeOutStart();
        game.pauseGame(false);
    }

    protected override void rewardPurchase()
    {
        // A hint offer unlocks the next hint first; rewardBonus still runs with None.
        if (currentOffer == BonusOffer.None)
        {
            game.level.unlockNextHint();
        }
        game.rewardBonus(currentOffer);
    }
}
