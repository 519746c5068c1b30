// Stand-in for the Unity engine: GameObject with active state, components, tags, scenes and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType { Quad }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal int m_Scene;
		string m_Tag = "Untagged";
		/// <summary>
		/// This is a plain field that takes any int; Unity's layer is a property limited to 0
		/// through 31, and Unity rejects other values with an error.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			m_Name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			m_Scene = SceneManagement.SceneManager.SceneForNewObject();
			s_All.Add(this);
		}
		public GameObject(string name, params Type[] components) : this(name) {
			foreach (var t in components) AddComponent(t);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag; Unity throws a UnityException when the tag is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value; } }
		public bool CompareTag(string tag) { return m_Tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy {
			get {
				if (m_IsAsset || m_Destroyed) return false;
				for (var t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value) {
			if (m_ActiveSelf == value || m_Destroyed) return;
			m_ActiveSelf = value;
			Lifecycle.RefreshTree(this);
		}

		internal void SetSceneRecursive(int scene) {
			m_Scene = scene;
			foreach (var c in m_Transform.m_Children) c.m_GameObject.SetSceneRecursive(scene);
		}

		// Components ------------------------------------------------------------------------------
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		/// <summary>
		/// DisallowMultipleComponent is never checked, so a second component of such a type is
		/// added; Unity refuses it and returns null.
		/// </summary>
		public Component AddComponent(Type componentType) {
			if (componentType == typeof(Transform)) return m_Transform;
			if (componentType == typeof(RectTransform)) return MakeRectTransform();
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
			var c = AddComponentRaw(componentType);
			Lifecycle.Refresh(c);
			return c;
		}

		internal Component AddComponentRaw(Type t) {
			if (t == typeof(RectTransform)) return MakeRectTransform();
			var c = (Component)Activator.CreateInstance(t, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		internal RectTransform MakeRectTransform() {
			var rt = m_Transform as RectTransform;
			if (rt != null) return rt;
			var old = m_Transform;
			rt = new RectTransform();
			rt.m_GameObject = this;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Children.AddRange(old.m_Children);
			foreach (var ch in rt.m_Children) ch.m_Parent = rt;
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
			rt.localPosition = old.m_LocalPosition;
			m_Components[0] = rt;
			m_Transform = rt;
			old.m_Destroyed = true;
			return rt;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (var c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
		public void GetComponents<T>(List<T> results) {
			results.Clear();
			foreach (var c in m_Components)
				if (c is T && !c.m_Destroyed) results.Add((T)(object)c);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		// The object asked is searched whatever its own state (the game looks into switched-off screens
		// this way); below it, objects switched off are skipped unless includeInactive.
		public Component GetComponentInChildren(Type type, bool includeInactive = false) {
			var c = GetComponent(type);
			if (c != null) return c;
			foreach (var ch in m_Transform.m_Children) {
				if (!includeInactive && !ch.m_GameObject.m_ActiveSelf) continue;
				c = ch.m_GameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
			results.Clear();
			CollectInChildren(includeInactive, results);
		}
		/// <summary>
		/// The object's own components are collected even when it is switched off; Unity's
		/// GetComponentsInChildren without includeInactive leaves them out.
		/// </summary>
		void CollectInChildren<T>(bool includeInactive, List<T> results) {
			foreach (var c in m_Components)
				if (c is T && !c.m_Destroyed) results.Add((T)(object)c);
			foreach (var ch in m_Transform.m_Children)
				if (includeInactive || ch.m_GameObject.m_ActiveSelf) ch.m_GameObject.CollectInChildren(includeInactive, results);
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type) {
			for (var t = m_Transform; t != null; t = t.m_Parent) {
				if (!t.m_GameObject.activeInHierarchy) continue;
				var c = t.m_GameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		// Statics ---------------------------------------------------------------------------------
		public static GameObject Find(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name[0] == '/';
			string path = rooted ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (var go in s_All.ToArray()) {
				if (go.m_Destroyed || go.m_IsAsset || go.m_Name != first) continue;
				if (rooted && go.m_Transform.m_Parent != null) continue;
				var found = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
				if (found != null && found.m_GameObject.activeInHierarchy) return found.m_GameObject;
			}
			return null;
		}

		/// <summary>
		/// Quad is the only type, and the quad gets no collider; Unity's CreatePrimitive adds a
		/// MeshCollider to a quad.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type) {
			var go = new GameObject(type.ToString());
			var mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
			mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			mesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
			go.AddComponent<MeshFilter>().mesh = mesh;
			go.AddComponent<MeshRenderer>();
			return go;
		}
	}
}
