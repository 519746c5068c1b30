// Stand-in for UnityEngine.UI: layout groups kept as data (nothing is laid out), and RectMask2D, which clips raycasts.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) {}
		public static void MarkLayoutForRebuild(RectTransform rect) {}
	}

	[RequireComponent(typeof(RectTransform))]
	public class HorizontalLayoutGroup : UIBehaviour {}

	[RequireComponent(typeof(RectTransform))]
	public class GridLayoutGroup : UIBehaviour
	{
		public Vector2 cellSize = new Vector2(100, 100);
	}

	[RequireComponent(typeof(RectTransform))]
	public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
	{
		public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint((RectTransform)transform, sp, eventCamera);
		}
	}
}
