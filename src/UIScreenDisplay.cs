/*
 * Display settings screen that mirrors vsync and fullscreen state into toggles and offers screen
 * sizes in a carousel menu. Each frame, Update writes the live values into the toggles while
 * changesUpdating is set, so the value-change handlers return early during those writes and react
 * only to user edits. When the screen size differs from the one last listed, the size menu is
 * rebuilt from the unique resolutions plus the current size, sorted largest first. Applying a size
 * reads the carousel's current index back into that same list, so menu entries and list positions
 * must stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class UIScreenDisplay : UIScreen {
    public Toggle toggleVsync;
    public Toggle toggleFullscreen;

    public UICarouselMenu menuForScreenSize;
    public GameObject prefabResolutionMenu;
    public Localize localizeApplyToButton;
    [TermsPopup]
    public string termApplyToScreen;
    [TermsPopup]
    public string termApplyToWindow;

    public Color colorActiveScreenSize = Color.white;
    public Color colorInactiveScreenSize = new Color(0.6f, 0.8f, 1);

    bool changesUpdating;

    int screenWidthPrev, screenHeightPrev;

    ListFast<Resolution> screenSizeList;

    public override bool shouldShow {
        get {
            if (!base.shouldShow)
                return false;

            return false;
        }
    }

    void OnEnable() {
        if (menuForScreenSize)
            PopulateScreenSizeMenu();
    }

    void Update() {
        
        changesUpdating = true;
        if (toggleVsync)
            toggleVsync.isOn = ProfileGlobal.instance.enableVsync;

        if (toggleFullscreen)
        {
            var isFullscreen = Screen.fullScreen;
            toggleFullscreen.isOn = isFullscreen;
            localizeApplyToButton.Term = isFullscreen ? termApplyToScreen : termApplyToWindow;
            // The size check sits inside the fullscreen block, so without toggleFullscreen the
            // menu is rebuilt only on enable.
            if (Screen.width != screenWidthPrev || Screen.height != screenHeightPrev)
                PopulateScreenSizeMenu();
        }

        changesUpdating = false;
    }

    void PopulateScreenSizeMenu() {
        // destroy old children
        while (menuForScreenSize.container.childCount > 0)
            DestroyImmediate(menuForScreenSize.container.GetChild(0).gameObject);

        // populate resolution setting
        var resolutions = Screen.resolutions;
        screenSizeList = new ListFast<Resolution>(resolutions.Length);
        for (int i = 0; i < resolutions.Length; ++i) {
            var resolution = resolutions[i];
            bool isDuplicate = false;

            // Keeps only the first entry for each width and height; for example, 1920x1080 at 60
            // Hz and at 144 Hz yields one entry.
            for (int j = 0; j < i; ++j) {
                var test = resolutions[j];
                if (resolution.width == test.width && resolution.height == test.height) {
                    isDuplicate = true;
                    break;
                }
            }

            if (!isDuplicate)
                screenSizeList.Add(resolution);
        }

        // of course current resolution isn't included by default :(
        screenWidthPrev = Screen.width;
        screenHeightPrev = Screen.height;
        // Adds the live size when it is not among the reported resolutions, as with a resized
        // window, so one entry can always be marked as current.
        var index = screenSizeList.FindIndex(r => r.width == screenWidthPrev && r.height == screenHeightPrev);
        if (index < 0)
            screenSizeList.Add(new Resolution { width = screenWidthPrev, height = screenHeightPrev });

        // Sorting happens before the menu is built, so each carousel index matches its
        // screenSizeList position, which OnButtonApplyScreenSize relies on.
        screenSizeList.Sort(orderByWidthDescending);

        // populate menu
        var pos = menuForScreenSize.container.position;
        var currentMenu = 0;
        for (int i = 0; i < screenSizeList.Count; ++i) {
            var res = screenSizeList[i];
            var go = Instantiate(prefabResolutionMenu, pos, Quaternion.identity, menuForScreenSize.container);
            var text = go.GetComponent<TextMeshProUGUI>();
            // The prefab's own text serves as the format string, filled in with the width and
            // height.
            text.SetText(text.text, res.width, res.height);
            var isCurrent = res.width == screenWidthPrev && res.height == screenHeightPrev;
            text.color = isCurrent ? colorActiveScreenSize : colorInactiveScreenSize;
            if (isCurrent)  // to trigger when switching to this menu screen
                currentMenu = i;
        }
        menuForScreenSize.BuildMenuList();

        // Opens the carousel on the current size's entry.
        menuForScreenSize.SwitchToMenu(currentMenu, true);
    }

    public class OrderByWidthDescending : IComparer<Resolution>
    {
        public int Compare(Resolution a, Resolution b) {
            // Sorts by width, then by height, largest first; for example, comparing 1920x1080 with
            // 1280x720 gives 1280 - 1920 = -640, so 1920 comes first.
            var delta = b.width - a.width;
            if (delta == 0)
                return b.height - a.height;
            return delta;
        }
    }
    public static OrderByWidthDescending orderByWidthDescending = new OrderByWidthDescending();

    // EVENTS
    // --------------------------------------------------------------------------------------------

    public void OnVsyncValueChange() {
        if (changesUpdating)
            return;

        var prev = ProfileGlobal.instance.enableVsync;
        ProfileGlobal.instance.enableVsync = toggleVsync.isOn;

        // Saves only when the stored value actually changed.
        if (ProfileGlobal.instance.enableVsync != prev)
            ProfileGlobal.instance.Save();
    }

    public void OnFullscreenValueChange()
    {
        if (changesUpdating)
            return;

        Screen.fullScreen = toggleFullscreen.isOn;
    }

    public void OnButtonApplyScreenSize() {

        if (changesUpdating)
            return;

        var index = menuForScreenSize.currentMenu;
        // A carousel index past the end of the list leaves the settings unchanged.
        if (index >= screenSizeList.Count)
            return;

        var res = screenSizeList[index];
        // Applies the fullscreen toggle together with the chosen size, so one press sets both the
        // mode and the size.
        Screen.fullScreen = toggleFullscreen.isOn;
        ProfileGlobal.instance.SetScreenSize(res.width, res.height);
    }
}
