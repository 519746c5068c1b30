/*
 * Shows or hides a selectable UI element on enable according to the profile's demo mode, and can
 * give it focus at that moment. It also takes focus when the pointer enters it and clears its
 * hover highlight when it loses focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UnityEngine.UI.Selectable))]
public class UIFocusNavigator : MonoBehaviour, IPointerEnterHandler, IDeselectHandler
{
    public enum ShowMode
    {
        Always,
        DemoMode,
        NonDemoMode
    }

    public bool selectOnEnable = false;
    public ShowMode showMode = ShowMode.Always;

    private void OnEnable()
    {
        var isDemo = Profile.current.demoMode;
        // The == operators bind before ||, so DemoMode shows only when demoMode is true and
        // NonDemoMode only when it is false.
        var shouldShow = showMode == ShowMode.Always || showMode == ShowMode.DemoMode == isDemo;

        gameObject.SetActive(shouldShow);

        var animator = GetComponent<Animator>();

        if (animator)
        {
            animator.Rebind();
        }

        var isSelectable = selectOnEnable && shouldShow && EventSystem.current;

        if (isSelectable)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!EventSystem.current.alreadySelecting)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        GetComponent<UnityEngine.UI.Selectable>().OnPointerExit(null);
    }
}
