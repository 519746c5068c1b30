// Stand-in for the Unity engine: Resources over the JSON/text assets of the Resources folder, ScriptableObject, TextAsset, AsyncOperation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();

		public ScriptableObject() { s_All.Add(this); }

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.Enable();
			return so;
		}

		internal void Register() { s_All.Add(this); Enable(); }
		internal void Enable() {
			var mi = Lifecycle.Info(GetType());
			Lifecycle.CallMagic(this, mi.Awake);
			Lifecycle.CallMagic(this, mi.OnEnable);
		}
	}

	public class TextAsset : Object
	{
		internal string m_File;
		byte[] m_Bytes;
		string m_Text;

		public TextAsset() { }

		public string text { get { return m_Text ?? (m_Text = Encoding.UTF8.GetString(bytes)); } }
		public byte[] bytes { get { return m_Bytes ?? (m_Bytes = m_File != null ? File.ReadAllBytes(m_File) : Encoding.UTF8.GetBytes(m_Text ?? "")); } }
		public override string ToString() { return text; }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
		internal bool m_IsDone;
		internal float m_Progress;
		internal Func<AsyncOperation, bool> m_Step;
		Action<AsyncOperation> m_Completed;

		internal AsyncOperation(Func<AsyncOperation, bool> step) { m_Step = step; s_Pending.Add(this); }

		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_Progress; } }
		/// <summary>
		/// The value is only stored, and nothing in this stub reads it. In Unity, setting it to
		/// false holds a scene load at 0.9 progress until it is set back to true.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;

		internal void Complete() {
			m_IsDone = true;
			m_Progress = 1f;
			s_Pending.Remove(this);
			if (m_Completed != null) m_Completed(this);
		}

		// Called at the start of each frame: every pending operation takes its next step.
		internal static void UpdateAll() {
			foreach (var op in s_Pending.ToArray())
				if (!op.m_IsDone && op.m_Step(op)) op.Complete();
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		internal ResourceRequest(Object asset) : base(op => true) { m_Asset = asset; }
		public Object asset { get { return m_Asset; } }
	}

	public sealed class Resources
	{
		sealed class Entry { public string path, name, file, json; public Object asset; public TextAsset text; }

		static readonly string s_Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		static bool s_Loaded;
		static readonly List<Entry> s_Entries = new List<Entry>();
		static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>();
		static readonly List<GameObject> s_Prefabs = new List<GameObject>();
		static Dictionary<string, Type> s_Types;

		// Host side: a prefab, i.e. a GameObject outside every scene whose components never run; Instantiate
		// makes live copies, and assets that name it in their JSON refer to it.
		public static GameObject NewPrefab(string name) {
			var go = new GameObject(name) { m_IsAsset = true, m_Scene = 0 };
			s_Prefabs.Add(go);
			return go;
		}

		internal static Type FindType(string name) {
			if (s_Types == null) {
				s_Types = new Dictionary<string, Type>();
				foreach (var t in typeof(Resources).Assembly.GetTypes()) {
					if (!s_Types.ContainsKey(t.Name)) s_Types[t.Name] = t;
					if (t.FullName != null) s_Types[t.FullName] = t;
				}
			}
			Type res;
			return s_Types.TryGetValue(name, out res) ? res : null;
		}

		static void EnsureLoaded() {
			if (s_Loaded) return;
			s_Loaded = true;
			string root = s_Root;
			if (!Directory.Exists(root)) return;
			var files = new List<string>(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);
			foreach (var file in files) {
				if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
				var rel = Path.GetRelativePath(root, file).Replace('\\', '/');
				var ext = Path.GetExtension(rel);
				var e = new Entry { file = file, path = rel.Substring(0, rel.Length - ext.Length), name = Path.GetFileNameWithoutExtension(file) };
				if (ext.Equals(".json", StringComparison.OrdinalIgnoreCase)) {
					try {
						var json = File.ReadAllText(file);
						var jo = JObject.Parse(json);
						var typeName = (string)jo["$type"];
						var t = typeName != null ? FindType(typeName) : null;
						if (t != null && typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject)) {
							e.asset = (Object)SerializedFields.NewInstance(t);
							e.asset.m_Name = e.name;
							e.json = json;
						}
					} catch (Exception ex) {
						Debug.LogError("Resources: cannot read " + rel + ": " + ex.Message);
					}
				}
				s_Entries.Add(e);
			}
			foreach (var e in s_Entries) {
				if (e.json == null) continue;
				try {
					JsonUtility.FromJsonOverwrite(e.json, e.asset);
				} catch (Exception ex) {
					Debug.LogError("Resources: cannot read " + e.path + ": " + ex.Message);
				}
			}
			// EnsureLoaded runs on the first Load, LoadAll, LoadAsync or reference lookup. So
			// Awake and OnEnable run here for every JSON ScriptableObject asset at once, unlike
			// Unity, which runs them as each asset is loaded.
			foreach (var e in s_Entries) {
				var so = e.asset as ScriptableObject;
				if (so != null) so.Enable();
			}
		}

		static TextAsset TextOf(Entry e) {
			if (e.text == null) e.text = new TextAsset { m_File = e.file, m_Name = e.name };
			return e.text;
		}

		static Object Lookup(string path, Type type) {
			EnsureLoaded();
			var prefab = FindPrefab(path, type);
			if (prefab != null) return prefab;
			foreach (var e in s_Entries)
				if (e.asset != null && type.IsInstanceOfType(e.asset) && string.Equals(e.path, path, StringComparison.OrdinalIgnoreCase)) return e.asset;
			// Any other file of that path is a TextAsset, looked for when asked for, so a thumbnail put beside the data later is found.
			string file = Path.Combine(s_Root, path), dir = Path.GetDirectoryName(file);
			// A file of any extension matches here and is returned as a TextAsset of its raw
			// bytes. In Unity only text-type files import as TextAsset, and an image, for
			// instance, loads as a texture instead.
			if (!type.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return null;
			foreach (var f in Directory.GetFiles(dir, Path.GetFileName(file) + ".*"))
				return new TextAsset { m_File = f, m_Name = Path.GetFileName(file) };
			return null;
		}

		public static T Load<T>(string path) where T : Object { return (T)Lookup(path, typeof(T)); }

		/// <summary>
		/// The lookup runs synchronously here, so asset is set before the call returns, and the
		/// request reports isDone only after the next AsyncOperation.UpdateAll. In Unity the load
		/// runs in the background.
		/// </summary>
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Lookup(path, typeof(T))); }

		public static T[] LoadAll<T>(string path) where T : Object {
			var list = LoadAllList(path, typeof(T));
			var arr = new T[list.Count];
			for (int i = 0; i < arr.Length; i++) arr[i] = (T)list[i];
			return arr;
		}

		static List<Object> LoadAllList(string path, Type type) {
			EnsureLoaded();
			var dir = (path ?? "").Trim('/');
			var res = new List<Object>();
			foreach (var e in s_Entries) {
				if (dir.Length > 0 && !(string.Equals(e.path, dir, StringComparison.OrdinalIgnoreCase)
					|| e.path.StartsWith(dir + "/", StringComparison.OrdinalIgnoreCase))) continue;
				if (e.asset != null && type.IsInstanceOfType(e.asset) && !e.asset.m_Destroyed) res.Add(e.asset);
				else if (e.asset == null && type.IsAssignableFrom(typeof(TextAsset))) res.Add(TextOf(e));
			}
			return res;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object {
			var list = Object.FindObjects(typeof(T), true);
			var arr = new T[list.Count];
			for (int i = 0; i < arr.Length; i++) arr[i] = (T)list[i];
			return arr;
		}
		public static Object[] FindObjectsOfTypeAll(Type type) { return Object.ToTypedArray(Object.FindObjects(type, true), type); }

		internal static IEnumerable<Object> AllAssets() {
			EnsureLoaded();
			foreach (var e in s_Entries)
				if (e.asset != null) yield return e.asset;
				else if (e.text != null) yield return e.text;
			foreach (var p in s_Placeholders.Values) yield return p;
		}

		// An asset named in JSON: the asset of that name, else a blank placeholder of the field's type.
		internal static Object ResolveReference(string name, Type type) {
			if (string.IsNullOrEmpty(name)) return null;
			EnsureLoaded();
			foreach (var e in s_Entries)
				if (e.name == name && e.asset != null && type.IsInstanceOfType(e.asset)) return e.asset;
			if (type.IsAssignableFrom(typeof(TextAsset)))
				foreach (var e in s_Entries)
					if (e.name == name && e.asset == null) return TextOf(e);
			var prefab = FindPrefab(name, type);
			if (prefab != null) return prefab;
			var key = type.FullName + "/" + name;
			Object ph;
			if (s_Placeholders.TryGetValue(key, out ph) && !ph.m_Destroyed) return ph;
			ph = Placeholder(name, type);
			if (ph != null) s_Placeholders[key] = ph;
			return ph;
		}

		static Object FindPrefab(string name, Type type) {
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return null;
			foreach (var go in s_Prefabs) {
				if (go.m_Destroyed || go.m_Name != name) continue;
				if (type == typeof(GameObject)) return go;
				var c = go.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		static Object Placeholder(string name, Type type) {
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				if (type.IsAbstract) return null;
				var go = new GameObject(name) { m_IsAsset = true, m_Scene = 0 };
				if (type == typeof(GameObject)) return go;
				return type == typeof(Transform) ? go.transform : type == typeof(RectTransform) ? go.MakeRectTransform() : go.AddComponentRaw(type);
			}
			if (type.IsAbstract) return null;
			var o = (Object)SerializedFields.NewInstance(type);
			o.m_Name = name;
			return o;
		}
	}
}
