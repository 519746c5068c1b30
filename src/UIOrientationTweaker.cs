/*
 * Shifts chosen RectTransforms by fixed offsets while the screen is in one of the selected
 * orientations. When deviceType is iPhoneX and the device is not one, the component disables
 * itself in Awake. Each item's anchored position is recorded in a static dictionary shared by
 * every instance, and only the first recording of an item is kept. On an orientation change,
 * Update puts each item back at that origin, and LateUpdate then adds the offsets if the new
 * orientation matches. OnDisable restores the origins.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIOrientationTweaker : MonoBehaviour
{
    public enum DeviceType
    {
        Any,
        iPhoneX
    }

    [Serializable]
    public class Tweak
    {
        public RectTransform item;
        public Vector2 offset;
    }

    public DeviceType deviceType = DeviceType.iPhoneX;

    public ScreenAspectManager.Orientation orientations = ScreenAspectManager.Orientation.Portrait;

    public Tweak[] tweaks;

    static Dictionary<RectTransform, Vector2> origins = new Dictionary<RectTransform, Vector2>(16);
    ScreenAspectManager.Orientation prevOrientation;

    void Awake()
    {
        var doDisable = false;

        switch (deviceType)
        {
            case DeviceType.iPhoneX:
                if (!DeviceRegulator.is_iPhoneX)
                {
                    doDisable = true;
                }
                break;
        }

        if (doDisable)
        {
            enabled = false;
            return;
        }

        foreach (var tweak in tweaks)
        {
            if (tweak.item && !origins.ContainsKey(tweak.item))
            {
                origins[tweak.item] = tweak.item.anchoredPosition;
            }
        }
    }

    void OnEnable()
    {
        // Setting None makes the next Update and LateUpdate treat the orientation as changed, so
        // the offsets are applied again after re-enabling.
        prevOrientation = ScreenAspectManager.Orientation.None;
    }

    void OnDisable()
    {
        foreach (var tweak in tweaks)
        {
            if (tweak.item && origins.ContainsKey(tweak.item))
            {
                tweak.item.anchoredPosition = origins[tweak.item];
            }
        }
    }

    void Update()
    {
        var orient = ScreenAspectManager.orientation;

        if (orient != prevOrientation)
        {
            foreach (var tweak in tweaks)
            {
                if (tweak.item)
                {
                    tweak.item.anchoredPosition = origins[tweak.item];
                }
            }
        }
    }

    void LateUpdate()
    {
        var orient = ScreenAspectManager.orientation;

        if (orient != prevOrientation)
        {
            // orientations is tested as a bit mask, so one component can cover several
            // orientations.
            if ((orient & orientations) != 0)
            {
                foreach (var tweak in tweaks)
                {
                    if (tweak.item)
                    {
                        tweak.item.anchoredPosition += tweak.offset;
                    }
                }
            }
        }

        prevOrientation = orient;
    }
}
