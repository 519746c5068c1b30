// Stand-in for Unity EventSystems: the EventSystem keeps the selection and, like StandaloneInputModule, turns the mouse into pointer events.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		public GameObject firstSelectedGameObject;
		public bool sendNavigationEvents = true;
		public int pixelDragThreshold = 10;

		[NonSerialized] GameObject m_CurrentSelected;
		[NonSerialized] PointerEventData m_Pointer;
		[NonSerialized] readonly List<RaycastResult> m_Results = new List<RaycastResult>();

		public static EventSystem current {
			get {
				s_EventSystems.RemoveAll(e => e == null);
				return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
			}
			// A system that is not in the list is ignored silently here; Unity logs an error when
			// asked to make an unknown EventSystem current.
			set {
				int index = s_EventSystems.IndexOf(value);
				if (index >= 0) {
					s_EventSystems.RemoveAt(index);
					s_EventSystems.Insert(0, value);
				}
			}
		}

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
		public bool alreadySelecting { get; private set; }

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_EventSystems.Contains(this))
				s_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			s_EventSystems.Remove(this);
			base.OnDisable();
		}

		protected override void Start()
		{
			base.Start();
			if (firstSelectedGameObject != null && m_CurrentSelected == null)
				SetSelectedGameObject(firstSelectedGameObject);
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		// The old selection hears it lost focus, the new one that it has it; a change asked for from those handlers is dropped.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A nested request returns silently here, while Unity also logs an error about
			// selecting while already selecting.
			if (alreadySelecting || selected == m_CurrentSelected)
				return;
			alreadySelecting = true;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
			alreadySelecting = false;
		}

		public bool IsPointerOverGameObject()
		{
			return IsPointerOverGameObject(-1);
		}

		// A fresh raycast at the pointer: the mouse, or the touch with that finger id.
		public bool IsPointerOverGameObject(int pointerId)
		{
			Vector2 position = Input.mousePosition;
			// An id with no matching touch falls back to the mouse position, and the answer comes
			// from a new raycast; Unity instead asks the input module for the last pointer data of
			// that id and answers false for an unknown one.
			if (pointerId >= 0) {
				for (int i = 0; i < Input.touchCount; i++) {
					Touch t = Input.GetTouch(i);
					if (t.fingerId == pointerId)
						position = t.position;
				}
			}
			var data = new PointerEventData(this) { position = position };
			var results = new List<RaycastResult>();
			RaycastAll(data, results);
			return results.Count > 0;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (BaseRaycaster r in BaseRaycaster.s_Raycasters.ToArray()) {
				if (r != null && r.IsActive())
					r.Raycast(eventData, raycastResults);
			}
			var sorted = new List<RaycastResult>(raycastResults);
			MergeSort(sorted);
			raycastResults.Clear();
			raycastResults.AddRange(sorted);
		}

		// Stable sort, topmost result first.
		static void MergeSort(List<RaycastResult> list)
		{
			for (int i = 1; i < list.Count; i++) {
				RaycastResult r = list[i];
				int j = i - 1;
				while (j >= 0 && CompareResults(list[j], r) > 0) {
					list[j + 1] = list[j];
					j--;
				}
				list[j + 1] = r;
			}
		}

		static int CompareResults(RaycastResult a, RaycastResult b)
		{
			if (a.module != b.module) {
				Camera ca = a.module.eventCamera, cb = b.module.eventCamera;
				if (ca != null && cb != null && ca.depth != cb.depth)
					return cb.depth.CompareTo(ca.depth);
				if (a.module.sortOrderPriority != b.module.sortOrderPriority)
					return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
				if (a.module.renderOrderPriority != b.module.renderOrderPriority)
					return b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
			}
			if (a.sortingOrder != b.sortingOrder)
				return b.sortingOrder.CompareTo(a.sortingOrder);
			int h = CompareHierarchy(b.gameObject.transform, a.gameObject.transform);
			if (h != 0)
				return h;
			if (a.distance != b.distance)
				return a.distance.CompareTo(b.distance);
			return a.index.CompareTo(b.index);
		}

		// Negative when a comes before b in hierarchy (draw) order; an ancestor comes before its children.
		internal static int CompareHierarchy(Transform a, Transform b)
		{
			if (a == b)
				return 0;
			List<int> pa = HierarchyPath(a), pb = HierarchyPath(b);
			for (int i = 0; i < pa.Count && i < pb.Count; i++) {
				if (pa[i] != pb[i])
					return pa[i].CompareTo(pb[i]);
			}
			return pa.Count.CompareTo(pb.Count);
		}

		static List<int> HierarchyPath(Transform t)
		{
			var path = new List<int>();
			for (; t != null; t = t.parent)
				path.Insert(0, t.GetSiblingIndex());
			return path;
		}

		protected virtual void Update()
		{
			if (current != this)
				return;
			// Only the mouse is read, so touches raise no pointer events here, unlike
			// StandaloneInputModule, which turns touches into them.
			ProcessMouse();
			// Only Submit and Cancel are sent; no move events come from the navigation axes,
			// though StandaloneInputModule sends them to the selection.
			if (sendNavigationEvents && m_CurrentSelected != null) {
				var data = new BaseEventData(this);
				if (Input.GetButtonDown("Submit"))
					ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.submitHandler);
				if (Input.GetButtonDown("Cancel"))
					ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.cancelHandler);
			}
		}

		void ProcessMouse()
		{
			Vector2 position = Input.mousePosition;
			if (m_Pointer == null)
				m_Pointer = new PointerEventData(this) { position = position };
			PointerEventData p = m_Pointer;
			p.delta = position - p.position;
			p.position = position;
			p.scrollDelta = Input.mouseScrollDelta;
			// The button that is held or was just let go (the host presses one at a time), else the left one.
			int button = 2;
			while (button > 0 && !Input.GetMouseButton(button) && !Input.GetMouseButtonUp(button))
				button--;
			p.button = (PointerEventData.InputButton)button;

			RaycastAll(p, m_Results);
			RaycastResult hit = m_Results.Count > 0 ? m_Results[0] : default(RaycastResult);
			GameObject over = hit.gameObject;

			bool pressed = Input.GetMouseButtonDown(button);
			bool released = Input.GetMouseButtonUp(button);

			if (pressed) {
				p.eligibleForClick = true;
				p.delta = Vector2.zero;
				p.dragging = false;
				p.useDragThreshold = true;
				p.pressPosition = p.position;
				p.pointerPressRaycast = hit;

				if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_CurrentSelected)
					SetSelectedGameObject(null, p);

				HandlePointerExitAndEnter(p, over);

				GameObject newPressed = ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.pointerDownHandler);
				if (newPressed == null)
					newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
				p.pointerPress = newPressed;

				p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
				if (p.pointerDrag != null)
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.initializePotentialDrag);
			}

			if (released) {
				ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
				GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
				if (p.pointerPress != null && p.pointerPress == clickHandler && p.eligibleForClick)
					ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
				else if (p.pointerDrag != null && p.dragging)
					ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.dropHandler);

				p.eligibleForClick = false;
				p.pointerPress = null;

				if (p.pointerDrag != null && p.dragging)
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
				p.dragging = false;
				p.pointerDrag = null;
			}

			HandlePointerExitAndEnter(p, over);

			if (!released && p.pointerDrag != null && Input.GetMouseButton(button) && p.IsPointerMoving()) {
				if (!p.dragging && (!p.useDragThreshold || (p.pressPosition - p.position).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)) {
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
					p.dragging = true;
				}
				if (p.dragging) {
					if (p.pointerPress != p.pointerDrag) {
						ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
						p.eligibleForClick = false;
						p.pointerPress = null;
					}
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
				}
			}

			if (p.IsScrolling()) {
				GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(over);
				ExecuteEvents.ExecuteHierarchy(scrollHandler, p, ExecuteEvents.scrollHandler);
			}
		}

		// Sends exit to the objects the pointer left and enter to the ones it now is over, up to their common parent.
		static void HandlePointerExitAndEnter(PointerEventData p, GameObject newEnterTarget)
		{
			if (newEnterTarget == null || p.pointerEnter == null) {
				foreach (GameObject h in p.hovered.ToArray())
					ExecuteEvents.Execute(h, p, ExecuteEvents.pointerExitHandler);
				p.hovered.Clear();
				if (newEnterTarget == null) {
					p.pointerEnter = null;
					return;
				}
			}
			if (p.pointerEnter == newEnterTarget && newEnterTarget)
				return;

			Transform commonRoot = null;
			if (p.pointerEnter != null) {
				for (Transform t = p.pointerEnter.transform; t != null && commonRoot == null; t = t.parent) {
					for (Transform n = newEnterTarget.transform; n != null; n = n.parent) {
						if (n == t) {
							commonRoot = t;
							break;
						}
					}
				}
				for (Transform t = p.pointerEnter.transform; t != null && t != commonRoot; t = t.parent) {
					ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerExitHandler);
					p.hovered.Remove(t.gameObject);
				}
			}

			p.pointerEnter = newEnterTarget;
			for (Transform t = newEnterTarget.transform; t != null && t != commonRoot; t = t.parent) {
				ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerEnterHandler);
				p.hovered.Add(t.gameObject);
			}
		}
	}
}
