// Stand-in for UnityEngine.UI: Selectable, Button, Toggle, ToggleGroup and Slider with their state and events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock {
			get {
				return new ColorBlock {
					normalColor = new Color32(255, 255, 255, 255),
					highlightedColor = new Color32(245, 245, 245, 255),
					pressedColor = new Color32(200, 200, 200, 255),
					disabledColor = new Color32(200, 200, 200, 128),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		/// <summary>
		/// The colors are only stored; nothing tints a graphic, while Unity fades the target
		/// graphic through them as the state changes.
		/// </summary>
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] bool m_Interactable = true;

		protected bool isPointerInside { get; set; }
		protected bool isPointerDown { get; set; }
		protected bool hasSelection { get; set; }

		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }

		public bool interactable {
			get { return m_Interactable; }
			set {
				if (m_Interactable == value)
					return;
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}

		// Interactable unless a CanvasGroup above (up to one that ignores its parents) says otherwise.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent) {
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) {
					if (!g.enabled)
						continue;
					if (!g.interactable)
						return false;
					if (g.ignoreParentGroups)
						return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Moving does nothing here; Unity moves the selection to the neighbouring Selectable its
		/// navigation names.
		/// </summary>
		public virtual void OnMove(AxisEventData eventData) {}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
				return;
			if (IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
				return;
			isPointerDown = false;
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
		public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
		public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
		public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }

		protected override void OnDisable()
		{
			isPointerInside = false;
			isPointerDown = false;
			hasSelection = false;
			base.OnDisable();
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent {}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick {
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		void Press()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
				return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> {}

		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();

		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;

		public ToggleGroup group {
			get { return m_Group; }
			set {
				if (m_Group != null)
					m_Group.members.Remove(this);
				m_Group = value;
				if (IsActive())
					JoinGroup();
			}
		}

		// In a group, turning one on turns the others off, and unless the group allows none on, the
		// one that is on stays on.
		public bool isOn {
			get { return m_IsOn; }
			set {
				// Turning off the only toggle that is on in such a group returns with no callback
				// here; Unity keeps it on and still invokes onValueChanged with true.
				if (!value && m_Group != null && IsActive() && !m_Group.allowSwitchOff && !m_Group.members.Exists(t => t != this && t.m_IsOn))
					return;
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				if (m_IsOn && m_Group != null && IsActive())
					m_Group.TurnOffAllBut(this);
				PlayEffect();
				onValueChanged.Invoke(m_IsOn);
			}
		}

		void PlayEffect()
		{
			// The alpha is set at once; Unity cross-fades it over a tenth of a second unless the
			// toggle transition is None.
			if (graphic != null)
				graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
		}

		void JoinGroup()
		{
			if (m_Group == null)
				return;
			if (!m_Group.members.Contains(this))
				m_Group.members.Add(this);
			if (m_IsOn)
				m_Group.TurnOffAllBut(this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			JoinGroup();
			PlayEffect();
		}

		protected override void OnDisable()
		{
			if (m_Group != null)
				m_Group.members.Remove(this);
			base.OnDisable();
		}

		void InternalToggle()
		{
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
				return;
			InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			InternalToggle();
		}
	}

	/// <summary>
	/// Unity's group also turns a toggle on when enabled if none is on and switching off is not
	/// allowed; this one does not.
	/// </summary>
	[DisallowMultipleComponent]
	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;
		[NonSerialized] internal List<Toggle> members = new List<Toggle>();

		internal void TurnOffAllBut(Toggle on)
		{
			foreach (Toggle t in members.ToArray()) {
				if (t != on)
					t.isOn = false;
			}
		}
	}

	public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
	{
		public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

		[Serializable]
		public class SliderEvent : UnityEvent<float> {}

		[SerializeField] RectTransform m_FillRect;
		[SerializeField] RectTransform m_HandleRect;
		[SerializeField] Direction m_Direction = Direction.LeftToRight;
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; UpdateVisuals(); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public virtual float value {
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value); }
		}

		public float normalizedValue {
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		bool reverse { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }
		int axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers)
				newValue = Mathf.Round(newValue);
			if (m_Value == newValue)
				return;
			m_Value = newValue;
			UpdateVisuals();
			if (sendCallback)
				m_OnValueChanged.Invoke(newValue);
		}

		// Fill and handle follow the value through their anchors, as in Unity.
		void UpdateVisuals()
		{
			float n = reverse ? 1f - normalizedValue : normalizedValue;
			// Anchors are moved even for a Filled Image; Unity sets its fillAmount instead.
			if (m_FillRect != null) {
				Vector2 min = Vector2.zero, max = Vector2.one;
				if (axis == 0) { if (reverse) min.x = n; else max.x = n; }
				else { if (reverse) min.y = n; else max.y = n; }
				m_FillRect.anchorMin = min;
				m_FillRect.anchorMax = max;
			}
			if (m_HandleRect != null) {
				Vector2 min = Vector2.zero, max = Vector2.one;
				if (axis == 0) { min.x = max.x = n; }
				else { min.y = max.y = n; }
				m_HandleRect.anchorMin = min;
				m_HandleRect.anchorMax = max;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Set(m_Value, false);
			UpdateVisuals();
		}

		bool MayDrag(PointerEventData eventData)
		{
			return IsActive() && IsInteractable() && eventData != null && eventData.button == PointerEventData.InputButton.Left;
		}

		// The value follows the pointer across the handle's (or fill's) container, or the slider itself.
		void UpdateDrag(PointerEventData eventData, Camera cam)
		{
			// With neither handle nor fill, the slider's own rect is used; Unity then ignores the
			// drag.
			RectTransform area = m_HandleRect != null ? m_HandleRect.parent as RectTransform
				: m_FillRect != null ? m_FillRect.parent as RectTransform : transform as RectTransform;
			if (area == null)
				return;
			Vector2 local;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, cam, out local))
				return;
			Rect r = area.rect;
			float size = axis == 0 ? r.width : r.height;
			if (size <= 0f)
				return;
			float n = Mathf.Clamp01(axis == 0 ? (local.x - r.xMin) / size : (local.y - r.yMin) / size);
			normalizedValue = reverse ? 1f - n : n;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!MayDrag(eventData))
				return;
			base.OnPointerDown(eventData);
			// The value jumps to the pointer even when the press lands on the handle; Unity then
			// keeps the handle's offset and does not move it.
			UpdateDrag(eventData, eventData.pressEventCamera);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!MayDrag(eventData))
				return;
			UpdateDrag(eventData, eventData.pressEventCamera);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			eventData.useDragThreshold = false;
		}
	}
}
