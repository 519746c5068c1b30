// Stand-in for UnityEngine.UI: GraphicRaycaster finds the raycast-target Graphics of its canvas under a screen point.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		Canvas canvas { get { return GetComponent<Canvas>(); } }

		public override Camera eventCamera {
			get {
				Canvas c = canvas;
				if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
					return null;
				return c.worldCamera != null ? c.worldCamera : Camera.main;
			}
		}

		public override int sortOrderPriority {
			get {
				Canvas c = canvas;
				return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority;
			}
		}

		public override int renderOrderPriority {
			get {
				Canvas c = canvas;
				return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.rootCanvas.renderOrder : base.renderOrderPriority;
			}
		}

		// The raycaster that serves a graphic: the nearest one on its canvas or a parent canvas.
		static GraphicRaycaster RaycasterFor(Graphic g)
		{
			Canvas c = g.canvas;
			for (Transform t = c != null ? c.transform : null; t != null; t = t.parent) {
				GraphicRaycaster r = t.GetComponent<GraphicRaycaster>();
				if (r != null)
					return r;
			}
			return null;
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Canvas c = canvas;
			if (c == null)
				return;
			Camera cam = eventCamera;
			Vector2 sp = eventData.position;
			var hits = new List<Graphic>();
			Graphic.s_Graphics.RemoveAll(g => g == null);
			foreach (Graphic g in Graphic.s_Graphics.ToArray()) {
				if (!g.raycastTarget || !g.isActiveAndEnabled || g.depth == -1 || g.canvas == null)
					continue;
				if (RaycasterFor(g) != this)
					continue;
				if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, sp, cam))
					continue;
				if (g.Raycast(sp, cam))
					hits.Add(g);
			}
			// Hits are ordered through EventSystem.CompareHierarchy, not by Graphic.depth as Unity
			// does, and neither ignoreReversedGraphics nor blocking objects are applied.
			hits.Sort((a, b) => EventSystem.CompareHierarchy(b.transform, a.transform));
			for (int i = 0; i < hits.Count; i++) {
				Graphic g = hits[i];
				Canvas gc = g.canvas;
				// Only gameObject, module, index and sortingOrder are filled; Unity also sets
				// distance, depth and screenPosition.
				resultAppendList.Add(new RaycastResult {
					gameObject = g.gameObject,
					module = this,
					index = resultAppendList.Count,
					sortingOrder = gc.overrideSorting ? gc.sortingOrder : gc.rootCanvas.sortingOrder
				});
			}
		}
	}
}
