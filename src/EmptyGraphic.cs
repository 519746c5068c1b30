/*
 * A UI Graphic that draws no mesh but still takes raycasts, either anywhere in its rect or only
 * inside the ellipse inscribed in it.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGraphic : Graphic, ICanvasRaycastFilter
{
	public enum Shape { Rectangle, Ellipse }
	public Shape shape = Shape.Rectangle;
	protected override void OnPopulateMesh(VertexHelper vh) {
		vh.Clear();
	}

	public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) {
		// Return true if the raycast should be considered valid
		if (shape == Shape.Rectangle)
			return true;

		Vector2 local;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out local);
		Rect rect = rectTransform.rect;
		// local is relative to the pivot; dividing by the size and adding the pivot maps the rect
		// to 0 to 1, and subtracting 0.5 centres it, so each axis runs from -0.5 to 0.5.
		local.x = local.x / rect.width  + rectTransform.pivot.x - 0.5f;
		local.y = local.y / rect.height + rectTransform.pivot.y - 0.5f;

		// Inside the inscribed ellipse when x squared plus y squared is under 0.5 squared.
		return local.sqrMagnitude < 0.25f;
	}
}
