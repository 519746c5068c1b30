// Stand-in for the Unity engine: Transform hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		internal Transform() { }

		public bool hasChanged { get; set; }

		// Local ------------------------------------------------------------------------------------
		public virtual Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; hasChanged = true; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		// World ------------------------------------------------------------------------------------
		public Vector3 position {
			get { return m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition; }
			set { localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation {
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}
		public Vector3 lossyScale { get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; } }

		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Matrix4x4 localToWorldMatrix {
			get {
				var m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
				return m_Parent != null ? m_Parent.localToWorldMatrix * m : m;
			}
		}

		public Vector3 TransformPoint(Vector3 p) {
			p = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + localPosition;
			return m_Parent != null ? m_Parent.TransformPoint(p) : p;
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			return Unscale(Quaternion.Inverse(m_LocalRotation) * (p - localPosition));
		}
		public Vector3 TransformVector(Vector3 v) {
			v = m_LocalRotation * Vector3.Scale(m_LocalScale, v);
			return m_Parent != null ? m_Parent.TransformVector(v) : v;
		}
		public Vector3 InverseTransformVector(Vector3 v) {
			if (m_Parent != null) v = m_Parent.InverseTransformVector(v);
			return Unscale(Quaternion.Inverse(m_LocalRotation) * v);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		Vector3 Unscale(Vector3 v) {
			var s = m_LocalScale;
			return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
			var q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) {
			position = position + (relativeTo == Space.Self ? TransformDirection(translation) : translation);
		}
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }

		// Hierarchy --------------------------------------------------------------------------------
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public int childCount { get { return m_Children.Count; } }
		/// <summary>
		/// An index out of range throws ArgumentOutOfRangeException from the list here, where Unity
		/// throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) { return m_Children[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (ReferenceEquals(p, m_Parent)) return;
			for (var t = p; t != null; t = t.m_Parent)
				if (t == this) { Debug.LogError("Cannot make a Transform a child of itself or its children."); return; }
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = m_GameObject.activeInHierarchy;
			int oldScene = m_GameObject.m_Scene;
			SetParentRaw(p);
			if (worldPositionStays) {
				rotation = rot;
				position = pos;
				var ps = p != null ? p.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(ps.x != 0f ? scale.x / ps.x : 0f, ps.y != 0f ? scale.y / ps.y : 0f, ps.z != 0f ? scale.z / ps.z : 0f);
			}
			if (wasActive != m_GameObject.activeInHierarchy || oldScene != m_GameObject.m_Scene) Lifecycle.RefreshTree(m_GameObject);
		}

		internal void SetParentRaw(Transform p) {
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null) {
				p.m_Children.Add(this);
				if (m_GameObject.m_Scene != p.m_GameObject.m_Scene) m_GameObject.SetSceneRecursive(p.m_GameObject.m_Scene);
			}
			hasChanged = true;
		}

		public Transform Find(string n) {
			var t = this;
			foreach (var part in n.Split('/')) {
				Transform next = null;
				foreach (var c in t.m_Children)
					if (c.m_GameObject.m_Name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		List<Transform> Siblings() {
			if (m_Parent != null) return m_Parent.m_Children;
			var roots = new List<Transform>();
			foreach (var go in GameObject.s_All)
				if (go.m_Transform.m_Parent == null && go.m_Scene == m_GameObject.m_Scene && !go.m_Destroyed) roots.Add(go.m_Transform);
			return roots;
		}
		public int GetSiblingIndex() { return Siblings().IndexOf(this); }
		public void SetSiblingIndex(int index) {
			// A root Transform is left where it is here, while Unity reorders root objects within
			// their scene.
			if (m_Parent == null) return;
			var l = m_Parent.m_Children;
			l.Remove(this);
			l.Insert(Mathf.Clamp(index, 0, l.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public IEnumerator GetEnumerator() {
			for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
		}
	}
}
