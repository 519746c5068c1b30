using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Changes the Canvas Scaler's Match/Width Or Height from 0 to 1,
/// where 0 used for portrait, and 1 used for landscape screen aspects.
/// Useful with a Canvas Scaler intended for landscape screens,
/// but you want to gain the portrait display as well.
/// </summary>
[RequireComponent(typeof(CanvasScaler))]
[ExecuteInEditMode, DisallowMultipleComponent]
public class CanvasAspectManager : MonoBehaviour {
    [Header("CanvasScaler Match Values")]
    [Range(0, 1)] public float portraitMobile = 0;
    [Range(0, 1)] public float portraitDesktop = 0;
    [Range(0, 1)] public float landscapeMobile = 1;
    [Range(0, 1)] public float landscapeDesktop = 1;

    CanvasScaler scaler;

    void OnEnable() {
        Update();
    }

    void Update() {
        if (scaler == null)
            scaler = GetComponent<CanvasScaler>();
        
        // Portrait is when width is less than height; a square screen counts as landscape. Only
        // the mobile values are read, so the desktop fields have no effect here.
        bool isPortrait = ScreenAspectManager.width < ScreenAspectManager.height;
        float value = isPortrait ? portraitMobile : landscapeMobile;

        // Assigning only on change avoids marking the scaler dirty every frame, since this runs in
        // edit mode too.
        if (scaler.matchWidthOrHeight != value)
            scaler.matchWidthOrHeight = value;
    }
}
