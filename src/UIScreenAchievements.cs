/*
 * Lists every achievement as a slot, filling the list a few slots per frame, and records when the
 * player has looked at it. Build clears all slots and refreshes the progress text. Update then
 * adds slots until every achievement has one, reveals them, and restores the saved scroll
 * position. Update also fades the scrollbar and progress text by carousel proximity.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIScreenAchievements : MonoBehaviour {
    public RectTransform containerForSlots;
    public ScrollRect scroller;
    public GameObject prefabSlotNormal;
    public GameObject prefabSlotHidden;
    public GameObject prefabSlotIncremental;
    public CanvasGroup scrollbarGroup;
    public TextMeshProUGUI textProgress;

    Profile profile;
    UICarouselMenu menuParent;
    float timeViewingScreen;

    public float secondsToMarkSeen = 3;

    void OnEnable() {
        menuParent = GetComponentInParent<UICarouselMenu>();
        Build();
    }

    float positionPrev = 1;

    void OnDisable() {
        // Keeps the scroll position only for lists longer than six slots; otherwise positionPrev
        // stays at its last value, initially 1, the top.
        if (containerForSlots.childCount > 6)
            positionPrev = scroller.verticalNormalizedPosition;
    }

    public void Update() {

        if (menuParent && scrollbarGroup) {
            var distance = menuParent.GetProximityTo(gameObject);
            // Example: distance 0.1 gives (1 - 0.4)^2 = 0.36 alpha, and 0.25 or more gives 0; a
            // negative distance clamps to full alpha.
            var scrollerShow = Mathf.Pow(Mathf.Clamp01(1 - distance * 4), 2);
            scrollbarGroup.alpha = scrollerShow;
            textProgress.alpha = scrollerShow;
            if (Mathf.Abs(distance) < 0.1f) {
                timeViewingScreen += Time.unscaledDeltaTime;
                // The screen counts as seen only after staying near the centre for
                // secondsToMarkSeen seconds in a row; drifting away resets the timer.
                if (timeViewingScreen >= secondsToMarkSeen) {
                    wasSeen = true;
                }
            }
            else {
                timeViewingScreen = 0;
            }
        }

        if (profile != Profile.current) {
            profile = Profile.current;
            Build();
        }

        var achievements = AchievementManager.instance.achievements;
        var nSlots = containerForSlots.childCount;

        // Adds at most three slots per frame, continuing from the current child count; for
        // example, 10 achievements take four frames (3, 3, 3, 1).
        for (int n = Mathf.Min(achievements.Length, nSlots + 3); nSlots < n; ++nSlots) {
            var achievement = achievements[nSlots];
            var isHidden = achievement.hidden && !achievement.unlocked;
            var isIncremental = achievement.isIncremental;
            var prefab = isHidden ? prefabSlotHidden : isIncremental ? prefabSlotIncremental : prefabSlotNormal;
            var go = Instantiate(prefab, containerForSlots.position, Quaternion.identity, containerForSlots);
            var slot = go.GetComponent<UIAchievementSlot>();
            slot.achievement = achievement;
        }

        // Runs once every achievement has a slot and the first slot is still inactive, so the
        // reveal happens only once after each Build.
        if (nSlots == achievements.Length && !containerForSlots.GetChild(0).gameObject.activeSelf) {
            foreach (Transform child in containerForSlots) {
                child.gameObject.SetActive(true);
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(containerForSlots);
            scroller.verticalNormalizedPosition = positionPrev;
        }
    }

    public void Build() {
        var achievements = AchievementManager.instance.achievements;
        var complete = AchievementManager.instance.CountComplete(Profile.current);
        textProgress.SetText("{0} / {1}", complete, achievements.Length);
        // DestroyImmediate lowers childCount at once; a deferred Destroy would leave the count
        // unchanged and the loop would never end.
        while (containerForSlots.childCount > 0)
            DestroyImmediate(containerForSlots.GetChild(0).gameObject);
    }
    
    public static bool wasSeen {
        get {
            return Profile.current.WasConceptSeen("achievements_screen");
        }
        private set {
            // Saves the profile only when MarkConceptSeen returns true.
            if (Profile.current.MarkConceptSeen("achievements_screen"))
                Profile.current.Save (true);
        }
    }
}
