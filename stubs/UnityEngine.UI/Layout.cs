// Stand-in for UnityEngine.UI: layout groups, fitters and layout elements kept as data; masks that clip raycasts.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) {}
		public static void MarkLayoutForRebuild(RectTransform rect) {}
	}

	[RequireComponent(typeof(RectTransform))]
	[DisallowMultipleComponent]
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
		public bool childForceExpandWidth = true;
		public bool childForceExpandHeight = true;
		public bool childControlWidth = true;
		public bool childControlHeight = true;
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup {}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		public Corner startCorner = Corner.UpperLeft;
		public Axis startAxis = Axis.Horizontal;
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing = Vector2.zero;
		public Constraint constraint = Constraint.Flexible;
		public int constraintCount = 2;
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

		public FitMode horizontalFit = FitMode.Unconstrained;
		public FitMode verticalFit = FitMode.Unconstrained;
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout;
		public float minWidth = -1;
		public float minHeight = -1;
		public float preferredWidth = -1;
		public float preferredHeight = -1;
		public float flexibleWidth = -1;
		public float flexibleHeight = -1;
	}

	[RequireComponent(typeof(RectTransform))]
	[DisallowMultipleComponent]
	public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
	{
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled)
				return true;
			return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	[DisallowMultipleComponent]
	public class Mask : UIBehaviour, ICanvasRaycastFilter
	{
		public bool showMaskGraphic = true;

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled)
				return true;
			return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
		}
	}
}
