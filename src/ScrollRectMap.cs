/*
 * ScrollRect variant that can move its content from code and block dragging. OnEnable uses
 * reflection to find the base class's private drag-start cursor field. MoveContent shifts the
 * content and moves that stored start back by the same delta, so an active drag stays in step with
 * the moved content. While resetDrag is set, drag events are cancelled, and wheel scrolling is
 * always ignored.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectMap : ScrollRect {
	[NonSerialized]
	public bool resetDrag = false;

	FieldInfo privateDragPosition;

	protected override void OnEnable() {
		base.OnEnable();

		privateDragPosition = GetType().BaseType.GetField("m_PointerStartLocalCursor", BindingFlags.Instance|BindingFlags.NonPublic);
	}

	public void MoveContent(Vector2 delta) {
		content.transform.localPosition += (Vector3)delta;

		Vector2 currentDragPosition = (Vector2)privateDragPosition.GetValue(this);
		privateDragPosition.SetValue(this, currentDragPosition - delta);
	}

	public override void OnDrag(PointerEventData eventData) {
		if(resetDrag) {
			eventData.dragging = false;
			return;
		}

		base.OnDrag(eventData);
	}

	public override void OnBeginDrag(PointerEventData eventData) {
		if(resetDrag) {
			eventData.dragging = false;
			return;
		}

		base.OnBeginDrag(eventData);
	}

	public override void OnScroll(PointerEventData eventData) {}
}
