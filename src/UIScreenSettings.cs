/*
 * Settings screen that copies profile and global options into its controls and writes user changes
 * back. OnEnable and Update set the controls while changesUpdating is true, and each change
 * listener returns early during that time, so those assignments are not saved as user edits. A
 * language picked in the carousel is applied once it has stayed in focus for two seconds, or when
 * the screen is disabled. Enabling also starts a coroutine that scrolls the credits on their own
 * once their carousel page is in view. The Android helpers open device settings pages through the
 * Java bridge.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Fabric;
using System.Text;
using System.Collections;
using UnityEngine.Analytics;

public class UIScreenSettings : UIScreen
{
    [SpaceAttribute(10)]
    public Slider sliderMusic;
    public Slider sliderSounds;
    public UICarouselMenu menuOfLanguages;
    public Toggle toggleLowPower;
    public DataPrivacyButton buttonDataPrivacy;
    public TextMeshProUGUI textListIaps;

    [SpaceAttribute(10)]
    public VisionToggle[] visionToggles;

    [SpaceAttribute(10)]
    public IAP_Product productOffered = null;

    [SpaceAttribute(10)]
    public ScrollRect scrollCredits;
    public float delayToScrollCredits = 5.0f;
    public float velocityToScroll = 100.0f;

    private string langPrev = string.Empty;
    private bool allowLangChange = true;
    private bool changesUpdating;
    private float timeStartup;
    private float timeOfLangChange;

    public override bool shouldShow
    {
        get
        {
            // With no product set, the base rule decides. With a product, the screen shows only if
            // the base allows it, the product is not owned and it is available to buy.
            if (productOffered == null)
                return base.shouldShow;
            if (!base.shouldShow || productOffered.isOwned)
                return false;
            return productOffered.isAvailableToPurchase;
        }
    }

    private void OnEnable()
    {
        // Stops a credits coroutine left from an earlier showing before a new one starts.
        this.StopAllCoroutines();
        changesUpdating = true;

        if (scrollCredits)
        {
            StartCoroutine(scrollCreditsAfterDelay());
        }

        if (sliderMusic)
        {
            sliderMusic.value = Profile.current.volumeMusic;
        }
        if (sliderSounds)
        {
            sliderSounds.value = Profile.current.volumeSounds;
        }
        if (textListIaps)
        {
            textListIaps.text = string.Join("\n", IAP_Store.Instance.GetPurchasesLog().ToArray());
        }

        if (menuOfLanguages)
        {
            // Each language item's term is built from its object name. The filter and
            // FindMenuByName also treat that name as a language code.
            foreach (Transform menuItem in menuOfLanguages.container)
                menuItem.GetComponent<I2.Loc.Localize>().SetTerm("Lang/" + menuItem.gameObject.name);

            menuOfLanguages.SetMenuFilter(IsValidLanguageMenu);

            string codePrev = LocalizationManager.CurrentLanguageCode;
            int idx = menuOfLanguages.FindMenuByName(codePrev);
            // Falls back to the first item when the current code has no menu item.
            if (idx < 0) { idx = 0; }
            menuOfLanguages.SwitchToMenu(idx, true);
        }

        // Update waits one second after this before watching the menu, so the SwitchToMenu above
        // is not taken as a user choice.
        timeStartup = Time.unscaledTime;
        changesUpdating = false;
    }

    private void OnDisable()
    {
        if (menuOfLanguages)
        {
            // The language in focus is applied at once when the screen closes, even if its
            // two-second wait has not ended.
            string code = menuOfLanguages.GetMenuAt(menuOfLanguages.currentMenu).name;
            SetCurrentLanguageCode(code);
        }
    }

    private void Update ()
    {
        Profile profile = Profile.current;
        changesUpdating = true;

        foreach (VisionToggle visionToggle in visionToggles)
        {
            // The toggles are set from the profile every frame, so only the toggle matching the
            // stored colour set stays on.
            visionToggle.toggle.isOn = (profile.colorset == visionToggle.colorset.uid);

            // A toggle whose required product is set but not owned is locked, and its help text
            // switches to the disabled term.
            bool masterToggleAvailable =
                (visionToggle.requireProduct == null) ||
                (visionToggle.requireProduct.isOwned);

            visionToggle.toggle.interactable = masterToggleAvailable;
            
            if (visionToggle.helpSubtext)
            {
                string termHelpDesired = masterToggleAvailable ? visionToggle.termEnabledHelp : visionToggle.termDisabledHelp;
                if (!string.IsNullOrEmpty(termHelpDesired))
                {
                    // SetTerm runs only when the term differs, so the text is not localized again
                    // every frame.
                    if (termHelpDesired != visionToggle.helpSubtext.Term)
                    {
                        visionToggle.helpSubtext.SetTerm(termHelpDesired);
                    }
                }
            }
        }

        if (toggleLowPower)
        {
            toggleLowPower.isOn = ProfileGlobal.instance.lowPowerMode;
        }

        // A new item in focus restarts a two-second timer. Once the same code has stayed in focus
        // that long, it is applied once, and allowLangChange blocks repeats until focus moves. For
        // example, stopping on an item at 10.0 s applies it on the first frame at or after 12.0 s.
        if (menuOfLanguages && (Time.unscaledTime - timeStartup) > 1.0f)
        {
            string code = menuOfLanguages.GetMenuAt(menuOfLanguages.currentMenu).name;
            if (code != langPrev)
            {
                langPrev = code;
                timeOfLangChange = Time.unscaledTime;
                allowLangChange = true;
            }
            else if (((Time.unscaledTime - timeOfLangChange) >= 2.0f) && allowLangChange)
            {
                SetCurrentLanguageCode(code);
                allowLangChange = false;
            }
        }

        changesUpdating = false;
    }

    private IEnumerator scrollCreditsAfterDelay()
    {
        UICarouselMenu carousel = transform.GetComponentInParent<UICarouselMenu>();
        if (carousel)
        {
            int idxCredits = carousel.FindMenuByName("Credits");
            // Polls every quarter second in real time until the Credits page is in focus. If no
            // page is named Credits, there is no wait.
            while (idxCredits >= 0 && idxCredits != carousel.currentMenu)
            {
                yield return new WaitForSecondsRealtime(0.25f);
            }
        }

        yield return new WaitForSecondsRealtime(delayToScrollCredits);
        // Scrolls only if the credits are still at the top, so a list the user has already moved
        // is left alone.
        if (scrollCredits && scrollCredits.verticalNormalizedPosition == 1.0f)
        {
            scrollCredits.velocity = new Vector2(0, velocityToScroll);
        }
    }

    private bool IsValidLanguageMenu(GameObject item)
    {
        string code = item.name;
        string lang = LocalizationManager.GetLanguageFromCode(code);
        return (!string.IsNullOrEmpty(lang) && LocalizationManager.IsLanguageEnabled(lang));
    }

    private void SetCurrentLanguageCode(string code)
    {
        // This local langPrev is separate from the field of the same name. PlayerPrefs are saved
        // only when the language actually changed.
        string langPrev = LocalizationManager.CurrentLanguage;
        LocalizationManager.CurrentLanguageCode = code;
        if (langPrev != LocalizationManager.CurrentLanguage)
        {
            PlayerPrefs.Save();
        }
    }

    #region LISTENERS
    public void OnLocalizeAddFlagSprite()
    {
        // Localization callback that puts a TextMeshPro sprite tag, named after the localizing
        // object, in front of the translated text.
        string flag = Localize.CurrentLocalizeComponent.gameObject.name;
        StringBuilder sb = new StringBuilder(Localize.MainTranslation.Length + 24);
        sb.Append("<sprite name=\"").Append(flag).Append("\">").Append(Localize.MainTranslation);
        Localize.MainTranslation = sb.ToString();
    }

    public void onMusicSliderValueChanged(float value)
    {
        if (changesUpdating) { return; }
        Profile.current.volumeMusic = sliderMusic.value;
    }

    public void onSoundsSliderValueChanged(float value)
    {
        if (changesUpdating) { return; }
        Profile.current.volumeSounds = sliderSounds.value;
    }

    public void onChangeSaveSettings()
    {
        Profile.current.Save(true);
    }

    /// <summary>
    /// If more than one toggle is on, the last one in array order wins. The profile is saved only
    /// when the colour set changed.
    /// </summary>
    public void onVisionToggleChanged()
    {
        if (changesUpdating) { return; }
        Profile profile = Profile.current;
        string colorsetPrevious = profile.colorset;
        for (int i = 0; i < visionToggles.Length; i++)
        {
            if (visionToggles[i].toggle.isOn) { profile.colorset = visionToggles[i].colorset.uid; }
        }
        if (profile.colorset != colorsetPrevious) { profile.Save(true); }
    }

    public void OnLowPowerValueChange()
    {
        if (changesUpdating) { return; }
        bool lowPowerPrev = ProfileGlobal.instance.lowPowerMode;
        ProfileGlobal.instance.lowPowerMode = toggleLowPower.isOn;
        // The global profile is saved only when the low-power value actually changed.
        if (ProfileGlobal.instance.lowPowerMode != lowPowerPrev) { ProfileGlobal.instance.Save(); }
    }

    public void openCompanyURL(string key)
    {
        EngineUtils.openLocalizedURL(key);
    }

    [System.Serializable]
    public class VisionToggle
    {
        public Toggle toggle;
        public ColorSet colorset;
        public IAP_Product requireProduct;

        public Localize helpSubtext;
        [TermsPopup][SerializeField] public string termEnabledHelp;
        [TermsPopup][SerializeField] public string termDisabledHelp;
    }
    #endregion

    public enum DeviceSettings
    {
        Accessibility,
        AppNotifications,
        AppDetails,
        Display
    }

    public void openAndroidSettings_Accessibility() { openAndroidSettings(DeviceSettings.Accessibility); }
    public void openAndroidSettings_AppNotifications() { openAndroidSettings(DeviceSettings.AppNotifications); }
    public void openAndroidSettings_AppDetails() { openAndroidSettings(DeviceSettings.AppDetails); }
    public void openAndroidSettings_Display() { openAndroidSettings(DeviceSettings.Display); }
    /// <summary>
    /// Opens an Android settings page by intent action. The notification and app details pages also
    /// get a package URI built from this app's package name. Any exception from the Java bridge is
    /// logged instead of thrown.
    /// </summary>
    public void openAndroidSettings(DeviceSettings action)
    {
        string uri;
        bool needsId = false;

        switch (action)
        {
            case DeviceSettings.Accessibility:
                uri = "android.settings.ACCESSIBILITY_SETTINGS";
                break;
            case DeviceSettings.AppNotifications:
                uri = "android.settings.APP_NOTIFICATION_SETTINGS";
                needsId = true;
                break;
            case DeviceSettings.AppDetails:
                uri = "android.settings.APPLICATION_DETAILS_SETTINGS";
                needsId = true;
                break;
            case DeviceSettings.Display:
                uri = "android.settings.DISPLAY_SETTINGS";
                break;
            default:
                return;
        }


        try
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                string packageName = activity.Call<string>("getPackageName");
                using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
                using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
                using (AndroidJavaObject settingsIntent = needsId ? new AndroidJavaObject("android.content.Intent", uri, uriObject) : new AndroidJavaObject("android.content.Intent", uri))
                {
                    settingsIntent.Call<AndroidJavaObject>("setFlags", 0x10000000);
                    activity.Call("startActivity", settingsIntent);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }
}
