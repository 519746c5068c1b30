/*
 * Shows the list of profile slots and the overlays that rename, create, reset or delete profiles.
 * RefreshProfileSlots grows the list by cloning its first child, fills each slot from the profile
 * at the same index, and returns the current profile's scroll fraction. It reruns on enable, on
 * cloud changes, after edits and when the language code changes. Each prompt dims and locks the
 * slot container and opens one overlay, and OnProfilePromptClose undoes all of that. Actions that
 * switch, reset or delete a profile lock the screen manager's input and do their work in the
 * callback given to LevelManager.EndGame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using Fabric;

public class UIScreenProfiles : UIScreen
{
    public CanvasGroup containerSlots;
    public ScrollRect scroller;
    public CanvasGroup scrollbarGroup;

    [SpaceAttribute(10)]
    [FabricEvent] public string soundOnRename;
    [FabricEvent] public string soundOnNewPlayer;
    [FabricEvent] public string soundOnChangeProfile;
    [FabricEvent] public string soundOnPlay;
    [FabricEvent] public string soundOnDeletePrompt;
    [FabricEvent] public string soundOnResetPrompt;

    [Header("Rename Overlay")]
    public GameObject overlayRename;
    public Localize localizeRenameTitle;
    [TermsPopup][SerializeField] public string termTitleRename;
    [TermsPopup][SerializeField] public string termTitleNewName;
    public UICarouselMenu menuOfNames;
    public GameObject prefabNameMenuItem;
    public Color colorActiveName = Color.white;
    public Color colorInactiveName = new Color(0.6f,0.8f,1,1);
    public Image buttonRenameConfirm;
    public Sprite spriteConfirmRename;
    public Sprite spriteConfirmNewName;

    [Header("Reset Overlay")]
    public GameObject overlayReset;
    public LocalizationParamsManager paramsResetTitle;

    [Header("Delete Overlay")]
    public GameObject overlayDelete;
    public LocalizationParamsManager paramsDeleteTitle;

    private UICarouselMenu menuParent;
    private Profile profileForPrompt;
    private string languageSet;

    private const int RESET_CURRENT_PROFILE = -1;

    private void OnEnable()
    {
        // Looked up on each enable, so the scrollbar fade in Update follows the carousel that
        // holds this screen now.
        menuParent = GetComponentInParent<UICarouselMenu>();

        if (containerSlots)
        {
            OnProfilePromptClose();
            // The fraction is inverted because a vertical position of 1 is the top. A current
            // profile at index 0 therefore scrolls to 1.0.
            scroller.verticalNormalizedPosition = 1.0f - RefreshProfileSlots();
        }
    }

    private void Update()
    {
        if (menuParent && scrollbarGroup)
        {
            float distFromFocus = menuParent.GetProximityTo(gameObject);
            // Alpha is 1 minus four times the distance, clamped to 0..1 and then squared. A
            // distance of 0.125 gives 0.5 squared, or 0.25; a distance of 0.25 or more gives 0.
            scrollbarGroup.alpha = Mathf.Pow(Mathf.Clamp01(1.0f - (distFromFocus*4.0f)), 2.0f);
        }

        // A language change since the last refresh rebuilds the slots, so the names appear in the
        // new language.
        if (languageSet != LocalizationManager.CurrentLanguageCode)
        {
            RefreshProfileSlots();
        }
    }

    #region Profile Slots
    void Awake()
    {
        // Subscribed in Awake and removed only at destroy, so cloud changes refresh the slots even
        // while this screen is inactive.
        Profile.onCloudChange += OnCloudChange;
    }

    void OnDestroy()
    {
        Profile.onCloudChange -= OnCloudChange;
    }

    void OnCloudChange(Profile profile)
    {
        RefreshProfileSlots();
    }

    public float RefreshProfileSlots()
    {
        languageSet = LocalizationManager.CurrentLanguageCode;

        // One slot past the last profile is kept free for adding a player, except when there are
        // 12 or more profiles. So 3 profiles need 4 slots, and 12 profiles need 12.
        int nextToUse = Profile.countProfiles - (Profile.countProfiles >= 12 ? 1 : 0);
        // Slots are only ever added here. The first child is the template, so the container must
        // hold at least one.
        while (containerSlots.transform.childCount < (nextToUse + 1))
        {
            Transform templateTransform = containerSlots.transform.GetChild(0);
            GameObject newObject = Instantiate(templateTransform.gameObject, templateTransform.position, Quaternion.identity, containerSlots.transform);
            newObject.name = "Slot " + (newObject.transform.GetSiblingIndex() + 1);
        }

        int indexOfCurrent = 0;

        UIProfileSlot[] slotsArray = containerSlots.GetComponentsRecursive<UIProfileSlot>();
        Profile previousProfile = null;
        for (int i = 0; i < slotsArray.Length; i++)
        {
            UIProfileSlot slot = slotsArray[i];
            Profile profile = Profile.GetByIndex(i);
            // True when this slot or the one before it has a profile.
            bool show = profile || previousProfile;
            // Shows every filled slot plus the first empty slot after a filled one; any later
            // empty slots stay hidden.
            slot.SetProfile(profile, show);
            
            previousProfile = profile;
            // If no slot matches the current profile, the index stays 0 and the list scrolls to
            // the top.
            if (profile == Profile.current) { indexOfCurrent = i; }
        }

        return (float)indexOfCurrent / nextToUse;
    }

    /// <summary>
    /// A null profile means a new player is being named; otherwise the given profile is renamed.
    /// </summary>
    public void PromptForProfileName(Profile profile)
    { 
        profileForPrompt = profile;
        containerSlots.alpha = 0.35f;
        containerSlots.interactable = false;
        localizeRenameTitle.SetTerm(profile ? termTitleRename : termTitleNewName);
        buttonRenameConfirm.sprite = profile ? spriteConfirmRename : spriteConfirmNewName;
        EventManager.Instance.PostEvent(profile ? soundOnRename : soundOnNewPlayer);

        // DestroyImmediate makes childCount drop at once. A deferred Destroy would leave the count
        // unchanged, and this loop would never end.
        while(menuOfNames.container.childCount > 0)
        {
            DestroyImmediate(menuOfNames.container.GetChild(0).gameObject);
        }
        overlayRename.SetActive(true);

        // Drops each name term whose index Profile.FindByName matches, or whose index falls
        // outside 1 to 999. The i-- recheck the element that shifts into the removed position.
        List<string> terms = LocalizationManager.GetTermsList(Profile.NAME_GROUP);
        for(int i=0; i < terms.Count; i++)
        {
            int index = Profile.GetNameIndexFromTerm(terms[i]);
            if (Profile.FindByName(index, profile) != null || index <= 0 || index >= 1000)
            {
                terms.RemoveAt(i--);
            }
        }

        Vector3 pos = menuOfNames.container.position;
        int focusIndex = 0;
        for (int i=0; i < terms.Count; i++)
        {
            string term = terms[i];
            var item = Instantiate(prefabNameMenuItem, pos, Quaternion.identity, menuOfNames.container);
            var loc = item.GetComponent<Localize>();
            loc.SetTerm(term);

            bool isCurrentName = (profile && Profile.GetNameIndexFromTerm(term) == profile.indexName);
            item.GetComponent<TextMeshProUGUI>().color = isCurrentName ? colorActiveName : colorInactiveName;

            // The menu opens on the profile's current name; a new player starts at the first item.
            if (isCurrentName) { focusIndex = i; }
        }

        menuOfNames.BuildMenuList();
        menuOfNames.SwitchToMenu(focusIndex, true);
    }

    public void PromptForProfileReset(Profile profile)
    { 
        // Only the current profile can be reset; requests for any other profile are ignored.
        if (profile != Profile.current) { return; }

        containerSlots.alpha = 0.35f;
        containerSlots.interactable = false;

        // Fills the title's NAME parameter with the profile's translated name, looked up by its
        // name index.
        paramsResetTitle.SetParameterValue("NAME", LocalizationManager.GetTranslation("Profiles/Names/" + profile.indexName));
        overlayReset.SetActive(true);
        EventManager.Instance.PostEvent(soundOnResetPrompt);
    }

    public void PromptForProfileDelete(Profile profile)
    { 
        // Only the current profile can be deleted; requests for any other profile are ignored.
        if (profile != Profile.current) { return; }

        containerSlots.alpha = 0.35f;
        containerSlots.interactable = false;

        paramsDeleteTitle.SetParameterValue("NAME", LocalizationManager.GetTranslation("Profiles/Names/" + profile.indexName));
        overlayDelete.SetActive(true);
        EventManager.Instance.PostEvent(soundOnDeletePrompt);
    }

    public void OnProfileRenameConfirm()
    {
        OnProfilePromptClose();
        // The chosen name comes from the carousel item in focus. Its term becomes the stored name
        // index.
        int menuIndex = menuOfNames.currentMenu;
        Transform menu = menuOfNames.container.GetChild(menuIndex);
        if (!menu) { return; }
        Localize locName = menu.GetComponent<Localize>();
        if (!locName) { return; }

        int nameIndex = Profile.GetNameIndexFromTerm(locName.Term);
        if (profileForPrompt == null)
        {
            // If Profile.AddNew returns a profile, it is named, saved and then played, which
            // selects it.
            Profile newProfile = Profile.AddNew(Profile.current);
            if (newProfile)
            {
                newProfile.indexName = nameIndex;
                newProfile.Save(true);
                PlayProfile(newProfile);
            }
        }
        else
        {
            profileForPrompt.indexName = nameIndex;
            profileForPrompt.Save(true);
            RefreshProfileSlots();
        }
    }

    public void OnProfileResetConfirm()
    {
        OnProfilePromptClose();
        var metaverse = UIScreenMetaverse.instance;
        metaverse.screenManager.EnableInput(false);
        // Input stays locked while this runs. Once EndGame calls back, the progress is reset, the
        // metaverse's parent screen is shown and the metaverse is rebuilt.
        LevelManager.EndGame(()=>
        {
            Profile.current.ResetProgress();
            metaverse.screenManager.SwitchToScreen(metaverse.transform.parent.gameObject);
            metaverse.RebuildAll();
        });
    }

    public void OnProfileDeleteConfirm()
    {
        OnProfilePromptClose();
        var metaverse = UIScreenMetaverse.instance;
        metaverse.screenManager.EnableInput(false);
        LevelManager.EndGame(()=>
        {
            // After deleting, the slots are rebuilt and scrolled to the top before input is turned
            // back on.
            Profile.current.Delete();
            RefreshProfileSlots();
            scroller.verticalNormalizedPosition = 1;
            metaverse.screenManager.EnableInput(true);
        });
    }

    public void PlayProfile(Profile profile)
    {
        EventManager.Instance.PostEvent(soundOnPlay);
        var metaverse = UIScreenMetaverse.instance;
        metaverse.screenManager.EnableInput(false);
        LevelManager.EndGame(()=>
        {
            // The global profile is saved only when SelectByID reports success.
            if (Profile.SelectByID(profile.id)) { ProfileGlobal.instance.Save(); }
            metaverse.screenManager.SwitchToScreen(metaverse.transform.parent.gameObject);
        });
    }

    public void SwitchToProfile(Profile profile)
    {
        EventManager.Instance.PostEvent(soundOnChangeProfile);
        var metaverse = UIScreenMetaverse.instance;
        metaverse.screenManager.EnableInput(false);
        LevelManager.EndGame(()=>
        {
            if (Profile.SelectByID(profile.id)) { ProfileGlobal.instance.Save(); }
            RefreshProfileSlots();
            metaverse.screenManager.EnableInput(true);
        });
    }
    #endregion

    #region Profile Overlays

    public void OnProfilePromptClose()
    {
        // Also called from OnEnable, so the screen always opens with no overlay and the slots
        // fully usable.
        containerSlots.alpha = 1;
        containerSlots.interactable = true;

        overlayRename.SetActive(false);
        overlayReset.SetActive(false);
        overlayDelete.SetActive(false);
    }
    #endregion
}
