using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Button that locks itself after a click so a fast double tap cannot fire onClick twice.
/// </summary>
public class UISmartButton : Button
{
    public bool preventMultipleClicks = true;
    public bool forceInteractiveOnEnable = true;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Sometimes if the button click was stopped mid-way by an animation or something
        // ensure the interactable state is correct on the next OnEnable
        if (!interactable && forceInteractiveOnEnable)
        {
            interactable = true;
        }
    }

    public override void OnPointerClick(PointerEventData data)
    {
        base.OnPointerClick(data);

        if (preventMultipleClicks && gameObject.activeInHierarchy)
        {
            // The lock waits until the end of the frame so the current click finishes. Starting a
            // coroutine on an inactive object would fail, hence the hierarchy check.
            StartCoroutine(disableButtonOnFrameEnd());
        }
    }

    private IEnumerator disableButtonOnFrameEnd()
    {
        yield return new WaitForEndOfFrame();
        interactable = false;
    }
}
