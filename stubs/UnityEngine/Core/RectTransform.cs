// Stand-in for the Unity engine: RectTransform anchors, sizes and rects, and RectTransformUtility's screen-point tests.
using System;

namespace UnityEngine
{
	[Flags]
	public enum DrivenTransformProperties
	{
		None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, AnchoredPosition = 6, AnchoredPosition3D = 14,
		Rotation = 16, ScaleX = 32, ScaleY = 64, ScaleZ = 128, Scale = 224, AnchorMinX = 256, AnchorMinY = 512, AnchorMin = 768,
		AnchorMaxX = 1024, AnchorMaxY = 2048, AnchorMax = 3072, Anchors = 3840, SizeDeltaX = 4096, SizeDeltaY = 8192, SizeDelta = 12288,
		PivotX = 16384, PivotY = 32768, Pivot = 49152
	}

	public struct DrivenRectTransformTracker
	{
		/// <summary>
		/// Add and Clear do nothing and record nothing here; in the Unity editor the tracker marks
		/// these properties as driven so they cannot be edited by hand.
		/// </summary>
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
		public void Clear() { }
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		/// <summary>
		/// Edge is declared, but unlike Unity's RectTransform there is no
		/// SetInsetAndSizeFromParentEdge that takes it.
		/// </summary>
		public enum Edge { Left, Right, Top, Bottom }

		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
		internal Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform() { }

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		Rect ParentRect() {
			var p = m_Parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// The point in the parent's space that anchoredPosition is measured from.
		Vector2 AnchorReference(Rect pr) {
			float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
			float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
			return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
		}

		public override Vector3 localPosition {
			get {
				var r = AnchorReference(ParentRect());
				return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
			}
			set {
				var r = AnchorReference(ParentRect());
				m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
				m_LocalPosition.z = value.z;
				hasChanged = true;
			}
		}

		public Rect rect {
			get {
				var pr = ParentRect();
				float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
				float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		public Vector2 offsetMin {
			get { return new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y); }
			set {
				var o = offsetMin;
				float dx = value.x - o.x, dy = value.y - o.y;
				m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
				m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + dx * (1f - m_Pivot.x), m_AnchoredPosition.y + dy * (1f - m_Pivot.y));
			}
		}
		public Vector2 offsetMax {
			get { return new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
			set {
				var o = offsetMax;
				float dx = value.x - o.x, dy = value.y - o.y;
				m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
				m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + dx * m_Pivot.x, m_AnchoredPosition.y + dy * m_Pivot.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size) {
			var pr = ParentRect();
			if (axis == Axis.Horizontal) m_SizeDelta.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
			else m_SizeDelta.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
		}

		/// <summary>
		/// A null array or one with fewer than four elements throws here, whereas Unity logs an
		/// error and returns without filling anything.
		/// </summary>
		public void GetLocalCorners(Vector3[] fourCornersArray) {
			var r = rect;
			fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
			fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
			fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
			fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
		}
		public void GetWorldCorners(Vector3[] fourCornersArray) {
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}

	public sealed class RectTransformUtility
	{
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
			worldPoint = Vector3.zero;
			Vector3 origin, dir;
			if (cam == null) {
				origin = new Vector3(screenPoint.x, screenPoint.y, -1000f);
				dir = Vector3.forward;
			} else {
				origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
				dir = cam.transform.forward;
			}
			var normal = rect.rotation * Vector3.forward;
			float denom = Vector3.Dot(dir, normal);
			if (Mathf.Abs(denom) < 1e-6f) return false;
			float t = Vector3.Dot(rect.position - origin, normal) / denom;
			worldPoint = origin + dir * t;
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
			var l = rect.InverseTransformPoint(world);
			localPoint = new Vector2(l.x, l.y);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) {
			Vector2 local;
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
			var r = rect.rect;
			return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
		}
	}
}
