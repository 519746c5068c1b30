// Stand-in for the Unity engine: Object with instance ids, fake-null, deferred Destroy, Instantiate and the Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int s_NextId;
		internal int m_InstanceID;
		internal string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_DestroyQueued;
		public HideFlags hideFlags;

		public Object() { m_InstanceID = ++s_NextId; }

		public string name {
			get { var c = this as Component; return c != null && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
			set { var c = this as Component; if (c != null && c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
		}

		public int GetInstanceID() { return m_InstanceID; }
		public override int GetHashCode() { return m_InstanceID; }
		public override bool Equals(object other) {
			var o = other as Object;
			if (other != null && (object)o == null) return false;
			return this == o;
		}
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); o.m_InstanceID = ++s_NextId; o.m_DestroyQueued = false; return o; }

		// Destroy ----------------------------------------------------------------------------------
		static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (IsNull(obj)) return;
			if (t <= 0f) {
				if (obj.m_DestroyQueued) return;
				obj.m_DestroyQueued = true;
				s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, double.MinValue));
			} else
				s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored, so an asset is destroyed here either way, whereas
		/// Unity refuses with an error unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
			if (IsNull(obj)) return;
			var go = obj as GameObject;
			if (go != null) { Lifecycle.DestroyGameObject(go); return; }
			var c = obj as Component;
			if (c != null) {
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				Lifecycle.DestroyComponent(c);
				return;
			}
			var so = obj as ScriptableObject;
			if (so != null) {
				Lifecycle.CallMagic(so, Lifecycle.Info(so.GetType()).OnDisable);
				Lifecycle.CallMagic(so, Lifecycle.Info(so.GetType()).OnDestroy);
				ScriptableObject.s_All.Remove(so);
			}
			obj.m_Destroyed = true;
		}

		// Runs the destroys that are due; called at the end of each frame.
		internal static void ProcessDestroyQueue() {
			for (int guard = 0; guard < 100; guard++) {
				List<Object> due = null;
				for (int i = 0; i < s_DestroyQueue.Count; i++) {
					if (s_DestroyQueue[i].Value > Time.s_Time) continue;
					(due ?? (due = new List<Object>())).Add(s_DestroyQueue[i].Key);
					s_DestroyQueue.RemoveAt(i--);
				}
				if (due == null) return;
				foreach (var o in due) {
					o.m_DestroyQueued = false;
					DestroyImmediate(o);
				}
			}
		}

		// Instantiate ------------------------------------------------------------------------------
		public static T Instantiate<T>(T original) where T : Object {
			return (T)Cloner.Clone(original, null, Cloner.Place.KeepWorld, Vector3.zero, Quaternion.identity);
		}
		/// <summary>
		/// There is no Instantiate(original, parent) overload as Unity has; callers pass
		/// worldPositionStays explicitly.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
			return (T)Cloner.Clone(original, parent, worldPositionStays ? Cloner.Place.KeepWorld : Cloner.Place.KeepLocal, Vector3.zero, Quaternion.identity);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Cloner.Clone(original, null, Cloner.Place.Pose, position, rotation);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
			return (T)Cloner.Clone(original, parent, Cloner.Place.Pose, position, rotation);
		}

		public static void DontDestroyOnLoad(Object target) {
			var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (IsNull(go)) return;
			if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects."); return; }
			go.SetSceneRecursive(SceneManagement.SceneManager.DontDestroyHandle);
			Lifecycle.RefreshTree(go);
		}

		// Find -------------------------------------------------------------------------------------
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) {
			var all = FindObjects(type, false);
			return all.Count > 0 ? all[0] : null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object {
			var all = FindObjects(typeof(T), false);
			var arr = new T[all.Count];
			for (int i = 0; i < arr.Length; i++) arr[i] = (T)all[i];
			return arr;
		}

		internal static Object[] ToTypedArray(List<Object> list, Type type) {
			var arr = (Object[])Array.CreateInstance(type, list.Count);
			for (int i = 0; i < arr.Length; i++) arr[i] = list[i];
			return arr;
		}

		// Live objects of a type; with includeAll also inactive objects, prefab assets and loaded assets.
		internal static List<Object> FindObjects(Type type, bool includeAll) {
			var res = new List<Object>();
			bool isComp = typeof(Component).IsAssignableFrom(type) || type.IsInterface;
			bool isGo = type == typeof(GameObject) || type == typeof(Object);
			if (isComp || isGo) {
				foreach (var go in GameObject.s_All.ToArray()) {
					if (go.m_Destroyed) continue;
					if (!includeAll && (go.m_IsAsset || !go.activeInHierarchy)) continue;
					if (isGo) res.Add(go);
					if (isComp || type == typeof(Object))
						foreach (var c in go.m_Components)
							if (type.IsInstanceOfType(c) && !c.m_Destroyed) res.Add(c);
				}
			}
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)) {
				var seen = new HashSet<Object>(ReferenceEqualityComparer.Instance);
				foreach (var so in ScriptableObject.s_All.ToArray())
					if (type.IsInstanceOfType(so) && seen.Add(so)) res.Add(so);
				if (includeAll)
					foreach (var a in Resources.AllAssets())
						if (type.IsInstanceOfType(a) && !a.m_Destroyed && !(a is GameObject) && seen.Add(a)) res.Add(a);
			}
			return res;
		}
	}
}
