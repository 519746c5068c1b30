// Stand-in for UnityEngine.UI: ScrollRect moves its content with drags, scrolls and inertia, and reports normalized positions.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
	{
		public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> {}

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] MovementType m_MovementType = MovementType.Elastic;
		[SerializeField] bool m_Inertia = true;
		[SerializeField] float m_DecelerationRate = 0.135f;
		[SerializeField] float m_ScrollSensitivity = 1f;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		// Drag start in the view's local space (ScrollRectMap shifts it by reflection) and the content's position then.
		[NonSerialized] Vector2 m_PointerStartLocalCursor = Vector2.zero;
		[NonSerialized] protected Vector2 m_ContentStartPosition = Vector2.zero;
		[NonSerialized] Vector2 m_Velocity;
		[NonSerialized] bool m_Dragging;
		[NonSerialized] Vector2 m_PrevPosition = Vector2.zero;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		public virtual void StopMovement()
		{
			m_Velocity = Vector2.zero;
		}

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || m_Content == null)
				return;
			Vector2 delta = data.scrollDelta;
			delta.y *= -1;
			if (m_Vertical && !m_Horizontal) {
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
					delta.y = delta.x;
				delta.x = 0;
			}
			if (m_Horizontal && !m_Vertical) {
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
					delta.x = delta.y;
				delta.y = 0;
			}
			SetContentAnchoredPosition(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			m_Velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
				return;
			m_PointerStartLocalCursor = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			m_Dragging = false;
		}

		// A plain drag: the content follows the pointer, without elastic limits.
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
				return;
			Vector2 localCursor;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out localCursor))
				return;
			Vector2 pointerDelta = localCursor - m_PointerStartLocalCursor;
			SetContentAnchoredPosition(m_ContentStartPosition + pointerDelta);
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!m_Horizontal)
				position.x = m_Content.anchoredPosition.x;
			if (!m_Vertical)
				position.y = m_Content.anchoredPosition.y;
			if (position != m_Content.anchoredPosition)
				m_Content.anchoredPosition = position;
		}

		// Inertia after a drag (velocity decays by decelerationRate a second), drag velocity, and onValueChanged.
		protected virtual void LateUpdate()
		{
			if (m_Content == null)
				return;
			float dt = Time.unscaledDeltaTime;
			if (dt <= 0f)
				return;
			Vector2 position = m_Content.anchoredPosition;
			if (!m_Dragging && m_Velocity != Vector2.zero) {
				if (m_Inertia) {
					m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
					if (Mathf.Abs(m_Velocity.x) < 1)
						m_Velocity.x = 0;
					if (Mathf.Abs(m_Velocity.y) < 1)
						m_Velocity.y = 0;
					position += m_Velocity * dt;
				}
				else {
					m_Velocity = Vector2.zero;
				}
				SetContentAnchoredPosition(position);
			}
			if (m_Dragging && m_Inertia) {
				Vector2 newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / dt;
				m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, dt * 10);
			}
			if (m_Content.anchoredPosition != m_PrevPosition) {
				m_PrevPosition = m_Content.anchoredPosition;
				m_OnValueChanged.Invoke(normalizedPosition);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Content != null)
				m_PrevPosition = m_Content.anchoredPosition;
		}

		protected override void OnDisable()
		{
			m_Dragging = false;
			m_Velocity = Vector2.zero;
			base.OnDisable();
		}

		public Vector2 normalizedPosition {
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set {
				SetNormalizedPosition(value.x, 0);
				SetNormalizedPosition(value.y, 1);
			}
		}

		public float horizontalNormalizedPosition {
			get { return GetNormalizedPosition(0); }
			set { SetNormalizedPosition(value, 0); }
		}

		public float verticalNormalizedPosition {
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}

		// The content's and the view's extent on an axis, in the view's local space.
		void GetBounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			Rect vr = viewRect.rect;
			viewMin = axis == 0 ? vr.xMin : vr.yMin;
			viewSize = axis == 0 ? vr.width : vr.height;
			contentMin = 0;
			contentSize = 0;
			if (m_Content == null)
				return;
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			float min = float.MaxValue, max = float.MinValue;
			for (int i = 0; i < 4; i++) {
				Vector3 p = viewRect.InverseTransformPoint(corners[i]);
				float v = axis == 0 ? p.x : p.y;
				min = Mathf.Min(min, v);
				max = Mathf.Max(max, v);
			}
			contentMin = min;
			contentSize = max - min;
		}

		float GetNormalizedPosition(int axis)
		{
			float viewMin, viewSize, contentMin, contentSize;
			GetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
			if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
				return viewMin > contentMin ? 1 : 0;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null)
				return;
			float viewMin, viewSize, contentMin, contentSize;
			GetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
			float hiddenLength = contentSize - viewSize;
			float contentBoundsMinPosition = viewMin - value * hiddenLength;
			Vector3 localPosition = m_Content.localPosition;
			float current = axis == 0 ? localPosition.x : localPosition.y;
			float newLocalPosition = current + contentBoundsMinPosition - contentMin;
			if (Mathf.Abs(current - newLocalPosition) > 0.01f) {
				if (axis == 0) {
					localPosition.x = newLocalPosition;
					m_Velocity.x = 0;
				}
				else {
					localPosition.y = newLocalPosition;
					m_Velocity.y = 0;
				}
				m_Content.localPosition = localPosition;
			}
		}
	}
}
