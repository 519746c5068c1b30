using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A ScrollRect that hands a drag along an axis it does not scroll to its parents' drag handlers,
/// so the carousel still lets the screen around it take vertical drags.
/// </summary>
public class ScrollRectEx : ScrollRect
{
	private bool routeToParent = false;

	public override void OnBeginDrag(PointerEventData eventData)
	{
		// The direction is decided once per drag, from the movement since the press.
		Vector2 moved = eventData.position - eventData.pressPosition;
		float dx = Mathf.Abs(moved.x);
		float dy = Mathf.Abs(moved.y);
		routeToParent = (!horizontal && dx > dy) || (!vertical && dy > dx);

		if (routeToParent)
		{
			if (transform.parent)
				ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
		}
		else
		{
			base.OnBeginDrag(eventData);
		}
	}

	public override void OnDrag(PointerEventData eventData)
	{
		if (routeToParent)
		{
			if (transform.parent)
				ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.dragHandler);
		}
		else
		{
			base.OnDrag(eventData);
		}
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		if (routeToParent)
		{
			if (transform.parent)
				ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
		}
		else
		{
			base.OnEndDrag(eventData);
		}
		routeToParent = false;
	}
}
