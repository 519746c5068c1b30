// Stand-in for the Unity engine: Instantiate's deep copy (serialized fields copied, references inside the copied tree remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// Which fields Unity would serialize: public or [SerializeField] ones of the game's types, and every
	// field of the stand-ins' own types (their private fields hold what the engine would serialize).
	internal static class SerializedFields
	{
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly string[] s_EngineNamespaces = { "UnityEngine", "TMPro", "Fabric", "I2.", "CodeStage", "Heyzap", "GooglePlayGames", "VoxelBusters", "UnityStandardAssets" };

		public static bool IsEngineType(Type t) {
			var ns = t.Namespace;
			if (ns == null) return false;
			foreach (var e in s_EngineNamespaces)
				if (ns.StartsWith(e, StringComparison.Ordinal)) return true;
			return false;
		}

		static bool IsStop(Type t) {
			return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
				|| t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);
		}

		public static FieldInfo[] Get(Type type) {
			FieldInfo[] res;
			if (s_Fields.TryGetValue(type, out res)) return res;
			var list = new List<FieldInfo>();
			var chain = new List<Type>();
			for (var t = type; !IsStop(t); t = t.BaseType) chain.Insert(0, t);
			foreach (var t in chain) {
				bool engine = IsEngineType(t);
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
					if (!IsSerializable(f.FieldType)) continue;
					list.Add(f);
				}
			}
			res = list.ToArray();
			s_Fields[type] = res;
			return res;
		}

		public static bool IsSerializable(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			// Delegates count as serializable here, so arrays and lists of delegates are copied,
			// with single-target delegates rebound to the cloned target; Unity serializes no
			// delegate types and does not copy them on Instantiate.
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return true;
			// Arrays and lists whose elements are themselves arrays or lists pass this check
			// recursively, so nested collections such as List<List<int>> or int[][] are copied;
			// Unity does not serialize nested collections.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			// Every struct other than pointers counts here, including System structs such as
			// DateTime or Guid and structs without [Serializable]; Unity serializes only its own
			// value types and structs marked [Serializable].
			if (t.IsValueType) return !t.IsPointer && t != typeof(IntPtr);
			if (t.IsInterface || t.IsAbstract || t == typeof(object)) return false;
			if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
			return t.IsSerializable || IsEngineType(t);
		}

		public static object NewInstance(Type t) {
			try {
				return Activator.CreateInstance(t, true);
			} catch (MissingMethodException) {
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}
	}

	internal static class Cloner
	{
		public enum Place { KeepWorld, KeepLocal, Pose }

		public static Object Clone(Object original, Transform parent, Place place, Vector3 pos, Quaternion rot) {
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject;
			var comp = original as Component;
			if (go == null && comp == null) {
				var copy = original.ShallowCopy();
				var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
				CopyFields(original, copy, map);
				copy.m_Name = original.m_Name + "(Clone)";
				var so = copy as ScriptableObject;
				if (so != null) so.Register();
				return copy;
			}
			var src = go ?? comp.m_GameObject;
			var m = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			var root = CloneObject(src, null, m, pairs);
			root.m_Name = src.m_Name + "(Clone)";
			foreach (var p in pairs) {
				var r = p.Key as ISerializationCallbackReceiver;
				if (r != null) r.OnBeforeSerialize();
				CopyFields(p.Key, p.Value, m);
				r = p.Value as ISerializationCallbackReceiver;
				if (r != null) r.OnAfterDeserialize();
			}
			var rt = root.m_Transform;
			if (place == Place.KeepWorld) {
				var wp = src.m_Transform.position;
				var wr = src.m_Transform.rotation;
				rt.SetParentRaw(parent);
				rt.rotation = wr;
				rt.position = wp;
			} else {
				rt.SetParentRaw(parent);
				if (place == Place.Pose) { rt.rotation = rot; rt.position = pos; }
			}
			root.m_ActiveSelf = src.m_ActiveSelf;
			Lifecycle.RefreshTree(root);
			if (go != null) return root;
			Object res;
			return m.TryGetValue(comp, out res) ? res : null;
		}

		static GameObject CloneObject(GameObject s, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs) {
			var g = new GameObject(s.m_Name);
			if (parent == null) g.m_ActiveSelf = false;
			else g.m_ActiveSelf = s.m_ActiveSelf;
			g.tag = s.tag;
			g.layer = s.layer;
			map[s] = g;
			var st = s.m_Transform;
			if (st is RectTransform) {
				var srt = (RectTransform)st;
				var drt = g.MakeRectTransform();
				drt.m_AnchorMin = srt.m_AnchorMin; drt.m_AnchorMax = srt.m_AnchorMax;
				drt.m_AnchoredPosition = srt.m_AnchoredPosition; drt.m_SizeDelta = srt.m_SizeDelta; drt.m_Pivot = srt.m_Pivot;
			}
			var dt = g.m_Transform;
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			map[st] = dt;
			if (parent != null) dt.SetParentRaw(parent);
			for (int i = 1; i < s.m_Components.Count; i++) {
				var sc = s.m_Components[i];
				var dc = g.AddComponentRaw(sc.GetType());
				var sb = sc as Behaviour;
				if (sb != null) ((Behaviour)dc).m_Enabled = sb.m_Enabled;
				map[sc] = dc;
				pairs.Add(new KeyValuePair<Component, Component>(sc, dc));
			}
			foreach (var ch in st.m_Children.ToArray()) CloneObject(ch.m_GameObject, dt, map, pairs);
			return g;
		}

		public static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
			foreach (var f in SerializedFields.Get(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
			// A null field stays null in the clone; Unity gives a null string, array, list or
			// plain serializable class field an empty value or a new instance when it copies.
			if (v == null) return null;
			var o = v as Object;
			if (o != null) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
			var d = v as Delegate;
			if (d != null) {
				var target = d.Target as Object;
				Object mt;
				if (target != null && map.TryGetValue(target, out mt) && d.GetInvocationList().Length == 1)
					return Delegate.CreateDelegate(t, mt, d.Method);
				return d;
			}
			// Objects, arrays and lists reached at depth 9 or deeper, where the field itself is
			// depth 0, come back null; Unity's serialization depth limit is ten levels, and Unity
			// warns when it is exceeded.
			if (depth > 8) return null;
			var arr = v as Array;
			if (arr != null) {
				var na = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var src = (IList)v;
				var nl = (IList)Activator.CreateInstance(t, src.Count);
				foreach (var e in src) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (!SerializedFields.IsSerializable(t)) return v;
			var copy = t.IsValueType ? v : SerializedFields.NewInstance(t);
			foreach (var f in SerializedFields.Get(t))
				f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}
}
