/*
 * Keeps one of the screens active at a time, starting with the first. SwitchToScreen deactivates
 * the others immediately. SwitchToScreenOverlapped leaves them active and enables this component,
 * and LateUpdate then deactivates them, turns input back on and disables itself again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIScreenManager : MonoBehaviour {
    public GameObject[] screens;
    public EventSystem eventSystem;

    GameObject curr;
    bool initializing = true;

    void Start() {
        SwitchToScreen(screens[0]);
        enabled = false;
        initializing = false;
    }

    public void EnableInput(bool enable) {
        if (eventSystem)
            eventSystem.enabled = enable;
        // The cursor stays visible in the editor even when input is off.
        Cursor.visible = enable || Application.isEditor;
    }

    public void SwitchToScreen(GameObject next) {
        // Start skips turning input on for the first screen.
        if (!initializing)
            EnableInput(true);
        for (int i = 0; i < screens.Length; ++i) {
            if (screens[i] != next)
                screens[i].SetActive(false);
        }
        curr = next;
        curr.SetActive(true);
    }

    public void SwitchToScreenOverlapped(GameObject next) {
        // this is the only way we can co-exist with UpdateIfvisible until next revision of game
        curr = next;
        next.SetActive(true);
        enabled = true;
    }

    void LateUpdate() {
        // disable everyone else after screen finishes open
        for (int i = 0; i < screens.Length; ++i) {
            if (screens[i] != curr)
                screens[i].SetActive(false);
        }
        EnableInput(true);
        enabled = false;
    }
}
