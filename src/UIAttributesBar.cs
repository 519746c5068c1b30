/*
 * Runs a bar of attribute badges for the current level and walks the player through them with
 * popups. OnEnable hides badges for features the level lacks, shows the bar through its Animator
 * and starts readyForNextAction. That coroutine waits until the animation event sets ready, then
 * opens the popup for the next attribute not yet recorded, or pulses the offer badge. Each popup's
 * close event restarts the coroutine for the following attribute, and once none is left it waits
 * and hides the bar. Badges, buttons under btnBarOpen and the popups list are matched by index to
 * the Attribute order, with badge and button order reversed in Right orientation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using UnityEngine.Assertions;

[RequireComponent(typeof(Animator))]
public class UIAttributesBar : MonoBehaviour
{
    public enum Orientation { Bottom, Right };
    /// <summary>
    /// Values double as child indices for badges and buttons and as indices into popups, so each of
    /// those must hold six entries in this order; End is the count, not a badge.
    /// </summary>
    public enum Attribute { Goal, Tip, Wild, Bonus, Rabid, Offer, End };
    const Attribute AttributeFirst = Attribute.Goal;

    public GameController game;
    public List<UIPopupMessage> popups;
    public UIScreenOffer screenOffer;
    //
    public HorizontalLayoutGroup badgesPanel;
    public RectTransform btnBarOpen;
    public string soundOnOpen;
    public string soundOnClose;
    //
    public float minSecBetweenOffers = 60f;
    [TermsPopup] public string wildTerm;
    public LevelAsset levelWildTutorial;
    [TermsPopup] public string bonusTerm;
    public LevelAsset levelBonusTutorial;
    [TermsPopup] public string rabidTerm;
    public LevelAsset levelRabidTutorial;

    //
    public Sprite iconOfferHint;
    public string hintTermGroup;
    public Sprite[] offerIcons;
    public string offerTermGroup;
    public Sprite iconTip;
    public Color colorTip;
    public Color colorGoal;

    //
    public float delayBeforeHide = 1f;
    public float delayAfterPopup = 0.1f;
    public float delayBetweenPopups = 0.2f;
    public Color colorTextHint = Color.green;
    public Color colorTextOffer = Color.red;

    Orientation orientation = Orientation.Bottom;
    /// <summary>
    /// One flag per attribute, set when its popup opens; a set flag stops the automatic sequence
    /// from showing that attribute again on the same level.
    /// </summary>
    bool[] record = new bool[6] { false, false, false, false, false, false };
    string termOffer = string.Empty;
    /// <summary>
    /// Where readyForNextAction resumes its walk; each pass advances it past the attribute it
    /// handles.
    /// </summary>
    Attribute nextAttribute = AttributeFirst;
    /// <summary>
    /// Whether the offer badge may pulse; refreshOffer derives it from the try count and PulseOffer
    /// forces it on.
    /// </summary>
    bool pulseOffer = true;

    Animator animator = null;
    LevelAsset levelPrev = null;
    string[] hintTerms;
    string[] offerTerms;
    /// <summary>
    /// Set by animEvent_Ready once the show animation reports in; readyForNextAction waits frame by
    /// frame until then.
    /// </summary>
    bool ready = false;
    bool openedByUser = false;
    bool triggerHideBar = false;
    /// <summary>
    /// Set by SkipPopup so the next popup close jumps the sequence to End instead of continuing.
    /// </summary>
    bool skipSequence = false;
    /// <summary>
    /// countShown counts popups opened since the bar was shown; countVisible is the badge count
    /// taken by enableAllButtons. Comparing the two picks the hide delay.
    /// </summary>
    int countShown = 0;
    int countVisible = 0;
    IEnumerator automaticPopupCoroutine = null;
    /// <summary>
    /// True only while the bar object is active and the show animation has reported ready.
    /// </summary>
    public bool isActive { get { return animator && animator.gameObject.activeSelf && ready; } }

    void Awake()
    {
        animator = GetComponent<Animator>();
        // Handlers are attached once, here, so every popup in the list reports back to this bar;
        // its list position decides which attribute it stands for.
        for (int i = 0; i < popups.Count; i++)
        {
            UIPopupMessage popup = popups[i];
            popup.eventOpened += OnPopupOpen;
            popup.eventOpening += OnPopupOpening;
            popup.eventClosing += OnPopupClosing;
            popup.eventClosed += OnPopupClosed;
        }
        // Term lists are fetched once; refreshOffer indexes hintTerms by hints used and offerTerms
        // by offer bit.
        hintTerms = LocalizationManager.GetTermsList(hintTermGroup).ToArray();
        offerTerms = LocalizationManager.GetTermsList(offerTermGroup).ToArray();
    }

    void OnEnable()
    {
        // Stopping coroutines and running OnDisable first clears any sequence or popup left from a
        // previous showing before the badges are rebuilt.
        StopAllCoroutines();
        OnDisable();
        // All badges start active; the steps below hide those the level does not use.
        foreach (Transform child in badgesPanel.transform) { child.gameObject.SetActive(true); }
        LevelAsset level = game.level;
        if (level == null) { gameObject.SetActive(false); return; }

        LevelProgress progress = null;
        if (Profile.current) { progress = Profile.current.GetProgress(level); }
        bool passed = progress && progress.wins > 0;
        // Record is reset when the level changes, and set to all true once the level has a win, so
        // a passed level starts with no automatic popups and a new unpassed one shows them all.
        // Replaying the same unpassed level keeps the flags, so popups already seen are skipped.
        if (level != levelPrev || passed)
        {
            for (int i = 0; i < record.Length; i++) { record[i] = passed; }
            levelPrev = level;
        }

        // reset badges
        SetBadge(Attribute.Goal, level.iconGoal);
        // A null icon hides the badge, so a level without move bonus, wilds, a continuous spawner
        // or a tip loses the Bonus, Wild, Rabid or Tip badge.
        if (!level.enableMoveBonus) { SetBadge(Attribute.Bonus, null); }
        if (!level.enableWilds) { SetBadge(Attribute.Wild, null); }
        if (level.bubbleSpawner.trigger != BubbleSpawner.Trigger.Continuous) { SetBadge(Attribute.Rabid, null); }
        if (string.IsNullOrEmpty(level.tip)) { SetBadge(Attribute.Tip, null); }
        refreshOffer();
        // With no badge left the object is deactivated at once, without animation, and no sequence
        // starts.
        if (hideIfEmpty()) { return; }
        refreshBarOpenButton();

        // Setting show starts the open animation whose event later sets ready.
        animator.SetBool("show", true);
        enableAllButtons(true);
        Fabric.EventManager.Instance.PostEvent(soundOnOpen);
        // Forces the layout group to place the badges now, so their positions are settled before
        // any popup reads them.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(badgesPanel.transform as RectTransform);
        nextAttribute = AttributeFirst;
        // Each enable starts a fresh sequence from Goal with no popups counted.
        openedByUser = triggerHideBar = skipSequence = false;
        countShown = 0;
        ready = false;
        automaticPopupCoroutine = readyForNextAction();
        StartCoroutine(automaticPopupCoroutine);
    }

    void OnDisable()
    {
        // ensure no lingering popups
        for (int i = 0; i < popups.Count; i++)
        {
            if(popups[i].gameObject) { popups[i].gameObject.SetActive(false); }
        }
    }

    public void refreshOffer()
    {
        LevelAsset level = game.level;
        // Without a profile, or on a test level, there is no offer badge.
        if (Profile.current == null || level.isTestLevel) { SetBadge(Attribute.Offer, null); return; }

        Sprite icon = null;
        screenOffer.currentOffer = BonusOffer.None;
        LevelProgress progress = Profile.current.GetProgressOrInitialize(level);
        // The offer pulses only from the second try on; hint levels narrow this further below.
        pulseOffer = progress.tries > 1;
        if (level.hints.Count > 0)
        {
            if (level.hintMode != HintMode.Tutorial)
            {
                // progress.hints selects which hint term is offered next; once it reaches the
                // level's hint count or the term list length the icon stays null and the offer
                // badge is hidden. Hint levels in Tutorial mode also leave it hidden.
                int indexHint = progress.hints;
                if (indexHint < level.hints.Count && indexHint < hintTerms.Length)
                {
                    icon = iconOfferHint;
                    termOffer = hintTerms[indexHint];
                    screenOffer.maxHintStrings = hintTerms.Length;
                    pulseOffer &= indexHint == 0; // pulse only the first time for regular levels
                }
            }
        }
        else
        {
            float now = Time.realtimeSinceStartup;
            // A new random offer is picked when none is stored or when at least
            // minSecBetweenOffers real seconds passed since offerTime. With 60 and a stamp at 100
            // s, a refresh at 130 s keeps the offer and one at 160 s draws again.
            if (now - progress.offerTime >= minSecBetweenOffers || progress.offerMade == BonusOffer.None)
            {
                progress.offerMade = level.pickRandomOffer();
                progress.offerTime = now;
            }
            screenOffer.currentOffer = progress.offerMade;
            bool haveOffer = progress.offerMade != BonusOffer.None;
            if (haveOffer)
            {
                // The offer is taken as a single bit, and its base-2 logarithm gives the index
                // into the term and icon arrays, so a value of 4 selects index 2 and 1 selects
                // index 0.
                int offerType = (int)Mathf.Round(Mathf.Log((int)progress.offerMade, 2));
                if (offerType < offerTerms.Length && offerType < offerIcons.Length)
                {
                    icon = offerIcons[offerType];
                    termOffer = offerTerms[offerType];
                }
            }
        }
        // Shows or hides the offer badge depending on whether an icon was chosen above.
        SetBadge(Attribute.Offer, icon);
    }

    void refreshBarOpenButton()
    {
        int countActive = countActiveBadges;
        // The open button widens by 38 units per extra badge from 66 for one; three badges give 66
        // + 76 = 142.
        float width = (66f + 38f * (countActive - 1));
        btnBarOpen.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

        // Buttons are laid out 38 units apart, starting half the span to the left so the row is
        // centred: with three badges x runs -38, 0, 38.
        float x = (-19f * (countActive - 1));
        // Walks all six buttons under btnBarOpen, so it needs at least that many children; each
        // mirrors the badge at the same index and takes its visibility from it.
        for (int i = 0; i < (int)Attribute.End; i++)
        {
            RectTransform childBtn = btnBarOpen.GetChild(i) as RectTransform;
            if (childBtn && childBtn.gameObject)
            {
                GameObject attrIcon = badgesPanel.transform.GetChild(i).gameObject;
                Attribute attr = GetAttributeForButton(attrIcon);
                childBtn.gameObject.SetActive(attrIcon.activeSelf);
                if (attrIcon.activeSelf) {
                    childBtn.anchoredPosition = new Vector2(x, 0f);
                    x += (38f);
                    // The offer button is tinted by whether the badge shows the hint icon or a
                    // bonus offer, the goal button by whether it shows the tip icon.
                    if (attr == Attribute.Offer) {
                        Sprite icon = attrIcon.GetComponent<UnityEngine.UI.Image>().sprite;
                        UnityEngine.UI.Image childIcon = childBtn.GetComponent<UnityEngine.UI.Image>();
                        childIcon.color = icon == iconOfferHint ? colorTextHint : colorTextOffer;
                    } else if (attr == Attribute.Goal) {
                        Sprite icon = attrIcon.GetComponent<UnityEngine.UI.Image>().sprite;
                        UnityEngine.UI.Image childIcon = childBtn.GetComponent<UnityEngine.UI.Image>();
                        childIcon.color = icon == iconTip ? colorTip : colorGoal;
                    }
                }
            }
        }
    }

    IEnumerator readyForNextAction()
    {
        #pragma warning disable 219
        yield return null;
        // One frame is skipped first, then the walk waits for the show animation's ready event.
        while (!ready) { yield return null; }

        LevelAsset level = game.level;
        while (nextAttribute < Attribute.End)
        {
            // nextAttribute advances before any skip, so an attribute passed over here is not
            // revisited until it is reset.
            Attribute attribute = nextAttribute++;
            GameObject button = GetButtonForAttribute(attribute);
            // Hidden badges are skipped, as are attributes already recorded; Wild, Bonus and Rabid
            // popups open only on their own tutorial level.
            if (!button.activeSelf) { continue; }
            bool pulseInstead = false;
            bool shown = record[(int)attribute];
            switch (attribute)
            {
                case Attribute.Goal: if (shown) { continue; } break;
                case Attribute.Tip: if (shown) { continue; } break;
                case Attribute.Wild: if (shown || level != levelWildTutorial) { continue; } break;
                case Attribute.Bonus: if (shown || level != levelBonusTutorial) { continue; } break;
                case Attribute.Rabid: if (shown || level != levelRabidTutorial) { continue; } break;
                case Attribute.Offer:
                    if (countShown > 0 || !pulseOffer) { continue; } // only pulse offer first time and as first item!
                    // The coroutine does not open the offer popup; it gets a pulse instead, and
                    // only when it would be the first item of the run.
                    pulseInstead = true;
                    break;
                default: continue;
            }

            // Real-time wait, so it runs even while the time scale is zero.
            yield return new WaitForSecondsRealtime(delayAfterPopup);
            if (pulseInstead)
            {
                button.GetComponent<Animator>().SetTrigger("pulse");
            }
            else
            {
                ShowAttributePopup(attribute);
            }
            // The coroutine stops here; after a popup, OnPopupClosed starts a fresh run for the
            // next attribute, while after a pulse no new run is started here.
            yield break;
        }

        enableAllButtons(true);
        // When fewer popups were shown than badges are visible, or the user opened the bar, it
        // lingers delayBeforeHide; after a full sequence it closes after the short
        // delayAfterPopup. With 2 shown of 3 visible it waits 1 s by default.
        float delay = (countShown < countVisible || openedByUser) ? delayBeforeHide : delayAfterPopup;
        float timeStart = Time.time;
        // Scaled time is used here; triggerHideBar ends the wait early.
        while (Time.time - timeStart < delay && !triggerHideBar) { yield return null; }

        // Hiding clears ready and disables the badge buttons.
        ready = false;
        animator.SetBool("show", false);
        Fabric.EventManager.Instance.PostEvent(soundOnClose);
        enableAllButtons(false);
        openedByUser = false;
        #pragma warning restore 219
    }

    /// <summary>
    /// Badge click handler that toggles that attribute's popup. Opening stops the automatic run,
    /// and openedByUser keeps the popup's close from starting a new one.
    /// </summary>
    public void OnAttributeButton(GameObject button)
    {
        openedByUser = true;
        Attribute attribute = GetAttributeForButton(button);
        UIPopupMessage popup = GetPopupForAttribute(attribute);
        if (popup.gameObject.activeSelf)
        {
            ClosePopup(popup);
        }
        else
        {
            if (automaticPopupCoroutine != null)
            {
                StopCoroutine(automaticPopupCoroutine);
                automaticPopupCoroutine = null;
            }
            ShowAttributePopup(attribute);
        }
    }

    UIPopupMessage GetPopupForAttribute(Attribute type)
    {
        // Popups are indexed directly by the attribute value, so their list order must follow
        // Attribute.
        return popups[(int)type];
    }

    Attribute GetAttributeForPopup(UIPopupMessage popup)
    {
        // Inverse of the lookup above; a popup missing from the list yields -1.
        return (Attribute)popups.IndexOf(popup);
    }

    /// <summary>
    /// Translates a badge's sibling index to its attribute; in Right orientation the siblings are
    /// reversed, so index 0 is Offer and 5 is Goal.
    /// </summary>
    Attribute GetAttributeForButton(GameObject button)
    {
        int index = button.transform.GetSiblingIndex();
        if (orientation == Orientation.Right) { return (Attribute)((int)Attribute.Offer - index); } // hack: doesn't belong here, but helps keeping Attribute order consistent
        return (Attribute)index;
    }

    /// <summary>
    /// Inverse of GetAttributeForButton: in Right orientation Tip (1) maps to child 4.
    /// </summary>
    GameObject GetButtonForAttribute(Attribute type)
    {
        int index = (int)(orientation == Orientation.Bottom ? type : (Attribute)((int)Attribute.Offer - (int)type)); // hack: doesn't belong here, but helps keeping Attribute order consistent
        return badgesPanel.transform.GetChild(index).gameObject;
    }

    /// <summary>
    /// Opens the popup for one attribute next to its badge. Any popup still open is told to close
    /// and the new one is delayed by delayBetweenPopups; with none open it opens at once.
    /// </summary>
    public void ShowAttributePopup(Attribute type)
    {
        float delay = 0f;
        for (int i = 0; i < popups.Count; i++)
        {
            UIPopupMessage otherPopup = popups[i];
            if (otherPopup.gameObject.activeSelf)
            {
                ClosePopup(otherPopup);
                delay = delayBetweenPopups;
            }
        }

        GameObject button = GetButtonForAttribute(type);
        UnityEngine.UI.Image buttonImage = button.GetComponent<UnityEngine.UI.Image>();
        Sprite icon = buttonImage ? buttonImage.sprite : null;
        // Goal and tip text come from the level; the other attributes pass the configured terms on
        // to the popup.
        string text = string.Empty;
        switch (type)
        {
            case Attribute.Goal: text = game.level.goal_translation; break;
            case Attribute.Tip: text = game.level.tip_translation; break;
            case Attribute.Wild: text = wildTerm; break;
            case Attribute.Bonus: text = bonusTerm; break;
            case Attribute.Rabid: text = rabidTerm; break;
            case Attribute.Offer: text = termOffer; break;
        }
        UIPopupMessage popup = GetPopupForAttribute(type);
        // Offer popups take their text colour from whether the badge holds the hint icon.
        if (type == Attribute.Offer) {
            popup.colorText = (icon == iconOfferHint ? colorTextHint : colorTextOffer);
        }
        LocatePopup(popup, button.transform as RectTransform);
        popup.Open(text, game.colorset, icon, openedByUser, delay);

        // Marks the badge as activated after the popup's delay and locks all badge buttons.
        StartCoroutine(ActivateButton(button, delay));
        triggerHideBar = false;
        // Counted so readyForNextAction can tell whether every visible badge got a popup and
        // whether the offer would still be first.
        countShown++;
    }

    /// <summary>
    /// Places the popup in its parent's space. On a bottom bar it is centred above the bar, 10
    /// units past its top edge plus half the popup's height; on a right bar its right-hand pivot
    /// sits 10 units left of the bar at the badge's height. It then animates from the badge to that
    /// target.
    /// </summary>
    void LocatePopup(UIPopupMessage popup, RectTransform badge)
    {
        bool rotated = orientation == Orientation.Right;
        RectTransform rectPopup = popup.transform as RectTransform;
        RectTransform rectBar = transform as RectTransform;
        // The badge's world position in the popup parent's space, used for its height in Right
        // orientation.
        Vector2 pos = rectPopup.parent.InverseTransformPoint(badge.position);
        rectPopup.pivot = new Vector2(rotated ? 1f : 0.5f, 0.5f);
        Vector3 posTarget = rotated ? new Vector2(-rectBar.anchoredPosition.y - rectBar.rect.height * 0.5f - 10f, pos.y) : // hack : half height - 10
            new Vector2(0f, rectBar.anchoredPosition.y + rectBar.rect.height * 0.5f + 10f + rectPopup.rect.height * 0.5f); // half height + 10 + half popup height
        posTarget = rectPopup.parent.TransformPoint(posTarget); // works in Unity 5.4+
        Vector3[] badgeCorners = new Vector3[4];
        badge.GetWorldCorners(badgeCorners);
        // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so corners 2 and
        // 3 average to the middle of the badge's right edge.
        Vector3 posStart = rotated ? 0.5f * (badgeCorners[2] + badgeCorners[3]) : badge.position;

        popup.SetPosAnimateFromTo(posStart, posTarget);
    }

    IEnumerator ActivateButton(GameObject button, float startDelay = 0f)
    {
        // Waits the popup's open delay in scaled time plus one frame before switching the badge
        // animation.
        yield return new WaitForSeconds(startDelay);
        yield return null;
        button.GetComponent<Animator>().SetBool("activated", true);
        enableAllButtons(false);
    }

    /// <summary>
    /// Switches between bottom and right layouts by reversing badge and button order and rotating
    /// each by -90° for Right.
    /// </summary>
    public void SetOrientation(Orientation orient)
    {
        if (orient != orientation)
        {
            // Moving children 1 to 5 to the front one by one reverses the order: ABCDEF becomes
            // FEDCBA, and doing it again restores it.
            for (int i = 1; i < (int)Attribute.End; i++)
            {
                badgesPanel.transform.GetChild(i).SetAsFirstSibling();
                btnBarOpen.GetChild(i).SetAsFirstSibling();
            }
            orientation = orient;
        }
        float angle = orient == Orientation.Right ? -90f : 0f;
        for (int i = 0; i < (int)Attribute.End; i++)
        {
            Transform badge = badgesPanel.transform.GetChild(i);
            Quaternion quat = Quaternion.AngleAxis(angle, Vector3.forward);
            badge.localRotation = quat;
            btnBarOpen.GetChild(i).localRotation = quat;
            // Negating w turns the -90° rotation into +90°, cancelling the badge's turn for its
            // arrow; at 0° it stays the identity rotation.
            Transform arrow = badge.Find("Arrow");
            if (arrow)
            {
                quat.w = -quat.w; // makes arrows point towards popup
                arrow.localRotation = quat;
            }
        }
    }

    /// <summary>
    /// Skip handler: marks the run as user-driven and skipping, closes every open popup, and hides
    /// the bar directly when none was open.
    /// </summary>
    public void SkipPopup()
    {
        if (!gameObject.activeSelf) { return; }
        skipSequence = openedByUser = true;
        // trigger hiding bar BEFORE closing popup, otherwise it starts another "automatic mode" (the one for first level/app startup)
        int countClosing = 0;
        for (int i = 0; i < popups.Count; i++)
        {
            UIPopupMessage popup = popups[i];
            if (popup.gameObject.activeSelf)
            {
                triggerHideBar = true;
                ClosePopup(popup);
                countClosing++;
            }
        }
        if (countClosing == 0) { HideAttributesBar(); }
    }

    /// <summary>
    /// Closes any open popups, stops the automatic run and clears ready; the show flag is only
    /// written once the Animator is initialized.
    /// </summary>
    void HideAttributesBar()
    {
        for (int i = 0; i < popups.Count; i++)
        {
            UIPopupMessage popup = popups[i];
            if (popup.gameObject.activeSelf)
            {
                triggerHideBar = true;
                ClosePopup(popup);
            }
        }
        if (automaticPopupCoroutine != null)
        {
            StopCoroutine(automaticPopupCoroutine);
            automaticPopupCoroutine = null;
        }
        if (animator)
        {
            ready = false;
            if (animator.isInitialized)
            {
                animator.SetBool("show", false);
            }
        }
    }

    /// <summary>
    /// Removes the offer badge and its popup when the badge is shown and the filter is None or
    /// shares a bit with the current offer, then resizes the open button to the remaining badges;
    /// returns whether it did.
    /// </summary>
    public bool RevokeOffer(BonusOffer filter = BonusOffer.None)
    {
        GameObject button = GetButtonForAttribute(Attribute.Offer);
        if (button.activeSelf)
        {
            if (filter == BonusOffer.None || (filter & screenOffer.currentOffer) != 0)
            {
                SetBadge(Attribute.Offer, null);
                UIPopupMessage popup = GetPopupForAttribute(Attribute.Offer);
                if (popup.gameObject.activeSelf)
                {
                    popup.gameObject.SetActive(false);
                }
                refreshBarOpenButton();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reopens the bar just to pulse the offer badge: the resets make readyForNextAction start at
    /// Offer with nothing counted, the case where it pulses. The filter works as in RevokeOffer.
    /// </summary>
    public bool PulseOffer(BonusOffer filter = BonusOffer.None)
    {
        GameObject button = GetButtonForAttribute(Attribute.Offer);
        if (button && button.activeSelf)
        {
            if (filter == BonusOffer.None || (filter & screenOffer.currentOffer) != 0)
            {
                pulseOffer = true; // force pulsing with full timer
                record[(int)Attribute.Offer] = false;
                openedByUser = false;
                countShown = 0;
                nextAttribute = Attribute.Offer;
                ShowAttributes();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shows the bar if hidden and restarts the automatic run from nextAttribute; does nothing
    /// while the animator's object is inactive in the hierarchy.
    /// </summary>
    void ShowAttributes()
    {
        skipSequence = triggerHideBar = false;
        if (animator == null || animator.gameObject == null || !animator.gameObject.activeInHierarchy) { return; }
        if (!animator.GetBool("show"))
        {
            animator.SetBool("show", true);
            // If the animator already sits in the Showing state, ready is set here; otherwise the
            // open sound plays and ready waits for the animation event.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Showing")) { ready = true; }
            else { Fabric.EventManager.Instance.PostEvent(soundOnOpen); }
        }
        if (automaticPopupCoroutine != null) { StopCoroutine(automaticPopupCoroutine); }
        automaticPopupCoroutine = readyForNextAction();
        StartCoroutine(automaticPopupCoroutine);
    }

    /// <summary>
    /// Closing is only requested through the popup Animator's close trigger; the popup is not
    /// deactivated here.
    /// </summary>
    public void ClosePopup(UIPopupMessage popup)
    {
        Animator animatorPopup = popup.GetComponent<Animator>();
        animatorPopup.SetTrigger("close");
    }

    /// <summary>
    /// A null icon hides the badge; otherwise it is shown with that sprite.
    /// </summary>
    public void SetBadge(Attribute type, Sprite icon)
    {
        GameObject badge = GetButtonForAttribute(type);
        badge.SetActive(icon != null);
        if (icon != null)
        {
            UnityEngine.UI.Image img = badge.GetComponent<UnityEngine.UI.Image>();
            img.sprite = icon;
        }
    }

    /// <summary>
    /// Counts active badges under badgesPanel, whatever their order.
    /// </summary>
    int countActiveBadges
    {
        get
        {
            int count = 0;
            foreach (Transform child in badgesPanel.transform) { count += child.gameObject.activeSelf ? 1 : 0; } // iterate through badges
            return count;
        }
    }

    /// <summary>
    /// Returns true and hides the bar when no badge is active: doAnim selects the animated hide,
    /// otherwise the object is switched off at once.
    /// </summary>
    bool hideIfEmpty(bool doAnim = false)
    {
        int countActive = countActiveBadges;
        if (countActive > 0) { return false; }

        if (doAnim) { HideAttributesBar(); }
        else { gameObject.SetActive(false); }
        return true;
    }

    /* Popup Events */
    public void OnPopupOpen(UIPopupMessage popup)
    {
        // Opening the offer popup stamps offerTime, restarting the minSecBetweenOffers window in
        // refreshOffer; every opened popup is recorded as shown.
        Attribute attr = GetAttributeForPopup(popup);
        if (attr == Attribute.Offer && Profile.current)
        {
            LevelProgress progress = Profile.current.GetProgressOrInitialize(game.level);
            progress.offerTime = Time.realtimeSinceStartup;
        }
        record[(int)attr] = true;
        if (attr == Attribute.Goal) { game.showLevelGoal(); }
    }

    public void OnPopupOpening(UIPopupMessage popup)
    {
    }

    /// <summary>
    /// Buttons stay locked and the hide trigger is cleared while a popup closes.
    /// </summary>
    public void OnPopupClosing(UIPopupMessage popup)
    {
        enableAllButtons(false);
        triggerHideBar = false;
    }

    /// <summary>
    /// Resets the closed popup's badge, and unless the bar hides for lack of badges, starts the
    /// next automatic step.
    /// </summary>
    public void OnPopupClosed(UIPopupMessage popup)
    {
        Attribute attr = GetAttributeForPopup(popup);

        // reset activation of the popup button
        GameObject button = GetButtonForAttribute(attr);
        button.GetComponent<Animator>().SetBool("activated", false);
        button.GetComponent<Animator>().Update(0f); // force animation thawing

        if (!hideIfEmpty(true))
        {
            // A pending skip sends the sequence straight to End, so the next run only hides the
            // bar.
            if (skipSequence)
            {
                nextAttribute = Attribute.End;
                skipSequence = false;
            }
            if (!openedByUser && !popup.closedByUser) // don't trigger when closing midway
            {
                automaticPopupCoroutine = readyForNextAction();
                StartCoroutine(automaticPopupCoroutine);
            }
        }
    }

    public void OnPopupButton(UIPopupMessage popup)
    {
    }

    /// <summary>
    /// Hot zone tap: with a single badge the whole hint sequence restarts from Goal; with more,
    /// nextAttribute is End, so the run shows the bar and hides it after delayBeforeHide.
    /// </summary>
    public void OnHotZoneButton()
    {
        openedByUser = true;
        bool isHint = countActiveBadges == 1;
        nextAttribute = isHint ? Attribute.Goal : Attribute.End;
        if (isHint)
        {
            for (int i = 0; i < record.Length; i++) { record[i] = false; } // hack; restart hint sequence
        }
        ShowAttributes();
    }

    /// <summary>
    /// Sets the interactability of all badge buttons and recounts visible badges into countVisible;
    /// enabling also clears each visible badge's activated flag.
    /// </summary>
    void enableAllButtons(bool enable)
    {
        countVisible = 0;
        if (badgesPanel && badgesPanel.transform)
        {
            foreach (Transform child in badgesPanel.transform) // iterate through badges
            {
                if (child && child.gameObject)
                {
                    if (enable)
                    {
                        Animator animatorChild = child.GetComponent<Animator>();
                        if (animatorChild && animatorChild.gameObject.activeSelf)
                        {
                            animatorChild.SetBool("activated", false);
                        }
                    }
                    countVisible += child.gameObject.activeSelf ? 1 : 0;
                    Button buttonChild = child.GetComponent<Button>();
                    if (buttonChild) { buttonChild.interactable = enable; }
                }
            }
        }
    }

    /// <summary>
    /// Animation event hooks: the first marks the show animation ready, the second plays a named
    /// sound.
    /// </summary>
    public void animEvent_Ready() { ready = true; }
    public void animEvent_PlayAudio(string eventName) { Fabric.EventManager.Instance.PostEvent(eventName); }
}
