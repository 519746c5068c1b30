/*
 * Wires the settings and upgrade buttons to open the overlapped settings menu, jumping to the
 * achievements page when its pointer is shown, or to the upgrade page.
 */
#pragma warning disable 219 // assigned but never used

using UnityEngine;
using UnityEngine.UI;

public class UIButtonSettings : MonoBehaviour
{
    public UIScreenManager screenManager;
    public Button buttonSettings;
    public Button buttonUpgrade;
    public GameObject pointerForAchievements;
    public UICarouselMenu settingsMenu;
    public GameObject menuAchievements;
    public GameObject menuUpgrade;
    public IAP_Product productForUpgrade = null;

    void Awake()
    {
        buttonSettings.onClick.AddListener(OnButtonSettings);
        buttonUpgrade.onClick.AddListener(OnButtonUpgrade);
    }

    void OnEnable()
    {
        pointerForAchievements.SetActive(showAchievementPointer);
        buttonUpgrade.gameObject.SetActive(showUpgradeButton);
    }

    /// <summary>
    /// The pointer shows when the achievement notifier was active in the last 10 seconds and the
    /// achievements screen has not been seen.
    /// </summary>
    bool showAchievementPointer
    {
        get { return UIAchievementNotifier.instance != null && UIAchievementNotifier.instance.WasRecentlyActive(10f) && !UIScreenAchievements.wasSeen; }
    }

    bool showUpgradeButton
    {
        get
        {
            // Rolls 0 to 99 against 50 within 10 seconds of an ad, else 10, and shows the button
            // only when the product is set, not owned, purchasable and the tutorial is passed.
            int chance = Singleton<AdManager>.Instance.timeSinceLastAd < 10f ? 50 : 10;
            return Random.Range(0, 100) < chance && productForUpgrade && !productForUpgrade.isOwned && productForUpgrade.isAvailableToPurchase && Profile.current.isTutorialPassed;
        }
    }

    void OnButtonSettings()
    {
        screenManager.SwitchToScreenOverlapped(settingsMenu.transform.parent.gameObject);
        // Reads the pointer state set in OnEnable to decide whether to jump to achievements.
        if (pointerForAchievements.activeSelf)
        {
            settingsMenu.JumpToMenu(menuAchievements.name);
        }
    }

    void OnButtonUpgrade()
    {
        screenManager.SwitchToScreenOverlapped(settingsMenu.transform.parent.gameObject);
        settingsMenu.JumpToMenu(menuUpgrade.name);
    }
}
