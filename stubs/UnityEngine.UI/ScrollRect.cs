// Stand-in for UnityEngine.UI: ScrollRect, a view whose content follows a drag and the wheel, glides on after a drag, and reports how far it is scrolled.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
	{
		public enum MovementType { Unrestricted, Elastic }

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> {}

		RectTransform m_Content;
		bool m_Horizontal = true;
		bool m_Vertical = true;
		MovementType m_MovementType = MovementType.Elastic;
		bool m_Inertia = true;
		RectTransform m_Viewport;
		ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		// Where the pointer took hold, in the view's space (ScrollRectMap moves it by reflection), and where the content was then.
		[NonSerialized] Vector2 m_PointerStartLocalCursor;
		[NonSerialized] Vector2 m_HeldFrom;
		[NonSerialized] bool m_Held;
		[NonSerialized] Vector2 m_Velocity;
		[NonSerialized] Vector2 m_LastSeen;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		RectTransform view { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		public virtual void StopMovement() { m_Velocity = Vector2.zero; }

		// The wheel moves the content; a view that scrolls along one axis takes the larger turn of either wheel along it.
		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || m_Content == null)
				return;
			var turn = new Vector2(data.scrollDelta.x, -data.scrollDelta.y);
			if (m_Horizontal != m_Vertical) {
				float along = Mathf.Abs(turn.x) > Mathf.Abs(turn.y) ? turn.x : turn.y;
				turn = m_Horizontal ? new Vector2(along, 0) : new Vector2(0, along);
			}
			MoveTo(m_Content.anchoredPosition + turn);
		}

		// A press stops the glide.
		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { StopMovement(); }

		// Only the left button (a finger) takes hold.
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			m_Held = eventData.button == PointerEventData.InputButton.Left && IsActive() && m_Content != null;
			if (m_Held) {
				RectTransformUtility.ScreenPointToLocalPointInRectangle(view, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
				m_HeldFrom = m_Content.anchoredPosition;
			}
		}

		public virtual void OnEndDrag(PointerEventData eventData) { m_Held = false; }

		// While held, the content keeps the offset it had from the pointer.
		public virtual void OnDrag(PointerEventData eventData)
		{
			Vector2 pointer;
			if (m_Held && RectTransformUtility.ScreenPointToLocalPointInRectangle(view, eventData.position, eventData.pressEventCamera, out pointer))
				MoveTo(m_HeldFrom + pointer - m_PointerStartLocalCursor);
		}

		// Moves the content along the axes the view scrolls.
		void MoveTo(Vector2 position)
		{
			Vector2 now = m_Content.anchoredPosition;
			m_Content.anchoredPosition = new Vector2(m_Horizontal ? position.x : now.x, m_Vertical ? position.y : now.y);
		}

		// Held, the content's speed is what it moved this frame; let go (with inertia), it glides on at that speed,
		// keeping an eighth of it after a second, and stops below a pixel a second. A move tells onValueChanged.
		protected virtual void LateUpdate()
		{
			float dt = Time.unscaledDeltaTime;
			if (m_Content == null || dt <= 0f)
				return;
			Vector2 at = m_Content.anchoredPosition;
			if (m_Held)
				m_Velocity = m_Inertia ? (at - m_LastSeen) / dt : Vector2.zero;
			else if (m_Velocity != Vector2.zero) {
				m_Velocity = m_Inertia && m_Velocity.magnitude >= 1f ? m_Velocity * Mathf.Pow(0.125f, dt) : Vector2.zero;
				MoveTo(at + m_Velocity * dt);
			}
			if (m_Content.anchoredPosition != m_LastSeen) {
				m_LastSeen = m_Content.anchoredPosition;
				m_OnValueChanged.Invoke(new Vector2(Scrolled(0), Scrolled(1)));
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Content != null)
				m_LastSeen = m_Content.anchoredPosition;
		}

		protected override void OnDisable()
		{
			m_Held = false;
			StopMovement();
			base.OnDisable();
		}

		// 0 shows the content's bottom end, 1 its top end; setting it moves the content there.
		public float verticalNormalizedPosition {
			get { return Scrolled(1); }
			set {
				Vector4 e = Extents(1);
				float shift = e.x - value * (e.w - e.y) - e.z;
				if (Mathf.Abs(shift) > 0.01f) {
					m_Content.localPosition += new Vector3(0, shift);
					m_Velocity.y = 0;
				}
			}
		}

		// The low edge and the size, on an axis in the view's space, of the view (x, y) and of the content (z, w).
		Vector4 Extents(int axis)
		{
			Rect v = view.rect;
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			float low = float.MaxValue, high = float.MinValue;
			foreach (Vector3 c in corners) {
				Vector3 p = view.InverseTransformPoint(c);
				low = Mathf.Min(low, axis == 0 ? p.x : p.y);
				high = Mathf.Max(high, axis == 0 ? p.x : p.y);
			}
			return new Vector4(axis == 0 ? v.xMin : v.yMin, axis == 0 ? v.width : v.height, low, high - low);
		}

		// The share of the content's hidden length that lies below (left of) the view; a content that fits gives 0 or 1.
		float Scrolled(int axis)
		{
			Vector4 e = Extents(axis);
			float hidden = e.w - e.y;
			return hidden <= 0f || Mathf.Approximately(hidden, 0f) ? (e.x > e.z ? 1 : 0) : (e.x - e.z) / hidden;
		}
	}
}
