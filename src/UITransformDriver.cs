/*
 * Copies selected size, anchored-position and scale values from another RectTransform onto this
 * one every frame, in edit mode as well as in play mode. Each Update clears the
 * DrivenRectTransformTracker and re-adds every property it writes. The Inspector therefore shows
 * those properties as driven, and any other edit to them is overwritten on the next frame.
 * Enabling the component and changes to its dimensions mark the layout for rebuild, and disabling
 * it releases the driven properties.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class UITransformDriver : UIBehaviour
{
    public enum Attribute
    {
        Width, Height,
        AnchorX, AnchorY,
        RotateX, RotateY,
        LocalScaleX, LocalScaleY
    }

    public RectTransform fromTarget;

    public Attribute[] bindings;

    DrivenRectTransformTracker tracker;

    protected override void OnEnable()
    {
        base.OnEnable();
        SetDirty();
    }

    protected override void OnDisable()
    {
        tracker.Clear();
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        base.OnDisable();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        SetDirty();
    }

    void Update()
    {
        // Clearing first means that properties removed from bindings, or every property while
        // fromTarget is null, stop being marked as driven.
        tracker.Clear();

        var me = transform as RectTransform;

        if (me == null || fromTarget == null)
        {
            return;
        }

        for (int i = 0; i < bindings.Length; i++)
        {
            switch (bindings[i])
            {
                case Attribute.Width:
                    // Only sizeDelta is copied, not the resulting rect. With different anchors,
                    // the same value can therefore give different widths.
                    me.sizeDelta = new Vector2(fromTarget.sizeDelta.x, me.sizeDelta.y);
                    tracker.Add(this, me, DrivenTransformProperties.SizeDeltaX);
                    break;
                case Attribute.Height:
                    me.sizeDelta = new Vector2(me.sizeDelta.x, fromTarget.sizeDelta.y);
                    tracker.Add(this, me, DrivenTransformProperties.SizeDeltaY);
                    break;
                case Attribute.AnchorX:
                    me.anchoredPosition = new Vector2(fromTarget.anchoredPosition.x, me.anchoredPosition.y);
                    tracker.Add(this, me, DrivenTransformProperties.AnchoredPositionX);
                    break;
                case Attribute.AnchorY:
                    me.anchoredPosition = new Vector2(me.anchoredPosition.x, fromTarget.anchoredPosition.y);
                    tracker.Add(this, me, DrivenTransformProperties.AnchoredPositionY);
                    break;
                case Attribute.LocalScaleX:
                    me.localScale = new Vector3(fromTarget.localScale.x, me.localScale.y, me.localScale.z);
                    tracker.Add(this, me, DrivenTransformProperties.ScaleX);
                    break;
                case Attribute.LocalScaleY:
                    me.localScale = new Vector3(me.localScale.x, fromTarget.localScale.y, me.localScale.z);
                    tracker.Add(this, me, DrivenTransformProperties.ScaleY);
                    break;
            }
        }
    }

    protected void SetDirty()
    {
        // IsActive is false while the component is disabled or the object is inactive in the
        // hierarchy, and marking is skipped then.
        if (!IsActive())
        {
            return;
        }

        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }
}
