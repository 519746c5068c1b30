/*
 * Base class for components that run one action, DoPostEvent, when a single chosen event reaches
 * their GameObject. It receives lifecycle calls, pointer, selection, navigation, submit and cancel
 * events, the four UIFader events and application pause changes. For ButtonClick, it instead adds
 * a listener to a Button on the same object in Start. When bubbleOtherEvents is set, input events
 * other than the chosen one are passed up to the parent hierarchy so an ancestor can still react;
 * for example, a ScrollRect above still receives scroll events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public abstract class UITriggerBase : MonoBehaviour, IMoveHandler, IScrollHandler, IPointerClickHandler
    , IPointerUpHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
    , IDeselectHandler, UIFader.IFadeInStartHandler, UIFader.IFadeOutStartHandler, UIFader.IFadeInEndHandler, UIFader.IFadeOutEndHandler
    , ISubmitHandler, ICancelHandler
{
    public enum Type
    {
        Start,
        Enable,
        Disable,
        Click,
        Scroll,
        Move,
        PointerUp,
        PointerDown,
        PointerEnter,
        PointerExit,
        Select,
        Deselect,
        FadeInStart,
        FadeInEnd,
        FadeOutStart,
        FadeOutEnd,
        Submit,
        Cancel,
        AppPause,
        AppUnpause,
        ButtonClick
    }

    public Type trigger = Type.Start;

    [Tooltip("Any events in the Trigger list not chosen will get passed to the parent unless this is unchecked. Beware of multiple event bubblers in one object!")]
    public bool bubbleOtherEvents = true;

    /// <summary>
    /// The base class never checks this before calling DoPostEvent; it takes effect only where a
    /// subclass reads interactable.
    /// </summary>
    [Tooltip("The trigger will not be sent if this component is attached to an UI control that is inactive")]
    public bool triggerOnlyInteractable = true;

    protected abstract void DoPostEvent();

    /// <summary>
    /// Returns false only when triggerOnlyInteractable is set and a Selectable on this object
    /// exists and is not interactable. With no Selectable it returns true.
    /// </summary>
    public bool interactable
    {
        get
        {
            if (triggerOnlyInteractable)
            {
                var selectable = GetComponent<Selectable>();

                if (selectable && !selectable.interactable)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// The ButtonClick listener is added here, so it needs a Button on this same object. A subclass
    /// that hides Start, as UIStateTrigger does, must call base.Start for the Start and ButtonClick
    /// triggers to work.
    /// </summary>
    protected void Start()
    {
        if (trigger == Type.Start)
        {
            DoPostEvent();
        }

        if (trigger == Type.ButtonClick)
        {
            var button = GetComponent<Button>();

            if (button)
            {
                button.onClick.AddListener(DoPostEvent);
            }
        }
    }

    protected void OnEnable()
    {
        // OnEnable runs before Start on the first activation. A subclass that prepares itself in
        // Start is not ready for that first Enable trigger; UIStateTrigger, for example, still has
        // a null animator and does nothing.
        if (trigger == Type.Enable)
        {
            DoPostEvent();
        }
    }

    protected void OnDisable()
    {
        if (trigger == Type.Disable)
        {
            DoPostEvent();
        }
    }

    protected void OnApplicationPause(bool paused)
    {
        // Unity passes true on pause and false on resume, and AppPause and AppUnpause each react
        // to one side.
        if ((trigger == Type.AppPause && paused)
            || (trigger == Type.AppUnpause && !paused))
        {
            DoPostEvent();
        }
    }

    public void OnMove(AxisEventData data)
    {
        if (trigger == Type.Move)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            // ExecuteHierarchy starts at the parent and delivers the event to the first object up
            // the chain that has a matching handler. If that object is another trigger with
            // bubbling on, it passes the event further up.
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.moveHandler);
        }
    }

    public void OnScroll(PointerEventData data)
    {
        if (trigger == Type.Scroll)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.scrollHandler);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        // Click, PointerUp and PointerDown fire only for the left button. A right or middle click
        // on a trigger of that type is bubbled instead when bubbling is on.
        if (trigger == Type.Click && data.button == PointerEventData.InputButton.Left)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.pointerClickHandler);
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (trigger == Type.PointerUp && data.button == PointerEventData.InputButton.Left)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.pointerUpHandler);
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (trigger == Type.PointerDown && data.button == PointerEventData.InputButton.Left)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.pointerDownHandler);
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        // On mobile platforms, PointerEnter and PointerExit triggers never fire, and the event is
        // bubbled instead.
        if (trigger == Type.PointerEnter && !Application.isMobilePlatform)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.pointerEnterHandler);
        }
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (trigger == Type.PointerExit && !Application.isMobilePlatform)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.pointerExitHandler);
        }
    }

    public void OnSelect(BaseEventData data)
    {
        if (trigger == Type.Select)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.selectHandler);
        }
    }

    public void OnDeselect(BaseEventData data)
    {
        if (trigger == Type.Deselect)
        {
            DoPostEvent();
        }
        else if (bubbleOtherEvents && transform.parent)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.deselectHandler);
        }
    }

    /// <summary>
    /// Fade events come from UIFader on this object and are not bubbled when a different trigger is
    /// chosen.
    /// </summary>
    public void OnFadeInStart()
    {
        if (trigger == Type.FadeInStart)
        {
            DoPostEvent();
        }
    }

    public void OnFadeInEnd()
    {
        if (trigger == Type.FadeInEnd)
        {
            DoPostEvent();
        }
    }

    public void OnFadeOutStart()
    {
        if (trigger == Type.FadeOutStart)
        {
            DoPostEvent();
        }
    }

    public void OnFadeOutEnd()
    {
        if (trigger == Type.FadeOutEnd)
        {
            DoPostEvent();
        }
    }

	public void OnSubmit(BaseEventData data)
	{
		if (trigger == Type.Submit)
		{
			DoPostEvent();
		}
		else if (bubbleOtherEvents && transform.parent)
		{
			ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.submitHandler);
		}
	}

	public void OnCancel(BaseEventData data)
	{
		if (trigger == Type.Cancel)
		{
			DoPostEvent();
		}
		else if (bubbleOtherEvents && transform.parent)
		{
			ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.cancelHandler);
		}
	}

    void DoPostEvent(Vector2 dummy)
    {
        DoPostEvent();
    }

    void DoPostEvent(float dummy)
    {
        DoPostEvent();
    }
}
