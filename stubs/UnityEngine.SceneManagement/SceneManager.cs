// Stand-in for the Unity engine: scenes built by host-registered builders; additive/single loads, async loads and unloads.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal readonly int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }

		public string name { get { var d = SceneManager.Data(m_Handle); return d != null ? d.name : null; } }
		public bool isLoaded { get { var d = SceneManager.Data(m_Handle); return d != null && d.loaded; } }
		public bool IsValid() { return SceneManager.Data(m_Handle) != null; }

		public GameObject[] GetRootGameObjects() {
			var list = new List<GameObject>();
			GetRootGameObjects(list);
			return list.ToArray();
		}
		public void GetRootGameObjects(List<GameObject> rootGameObjects) {
			rootGameObjects.Clear();
			foreach (var go in GameObject.s_All)
				if (go.m_Scene == m_Handle && !go.m_Destroyed && go.m_Transform.m_Parent == null) rootGameObjects.Add(go);
		}

		public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}

	public class SceneManager
	{
		internal sealed class SceneData { public int handle; public string name; public bool loaded; }

		internal const int DontDestroyHandle = -1;
		static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		static readonly List<SceneData> s_Scenes = new List<SceneData>();
		static readonly SceneData s_DontDestroy = new SceneData { handle = DontDestroyHandle, name = "DontDestroyOnLoad", loaded = true };
		static readonly List<int> s_Building = new List<int>();
		static int s_NextHandle = 1;
		static int s_Active;

		// Host side: the code that builds a scene's objects when it is loaded by name.
		public static void RegisterBuilder(string sceneName, Action build) { s_Builders[sceneName] = build; }

		internal static SceneData Data(int handle) {
			if (handle == DontDestroyHandle) return s_DontDestroy;
			foreach (var s in s_Scenes) if (s.handle == handle) return s;
			return null;
		}

		internal static bool IsBuilding(int handle) { return s_Building.Count > 0 && s_Building.Contains(handle); }

		// New objects go to the scene being built, else the active scene (an untitled one is made if none).
		internal static int SceneForNewObject() {
			if (s_Building.Count > 0) return s_Building[s_Building.Count - 1];
			if (Data(s_Active) == null) {
				var d = NewScene("Untitled");
				d.loaded = true;
				s_Active = d.handle;
			}
			return s_Active;
		}

		static SceneData NewScene(string name) {
			var d = new SceneData { handle = s_NextHandle++, name = name };
			s_Scenes.Add(d);
			return d;
		}

		public static int sceneCount { get { return s_Scenes.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(s_Scenes[index].handle); }
		public static Scene GetSceneByName(string name) {
			foreach (var s in s_Scenes) if (s.name == name) return new Scene(s.handle);
			return new Scene(0);
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) {
			if (!Check(sceneName)) return;
			// The scene is built and woken within this call, whereas Unity's LoadScene finishes
			// loading in the next frame.
			Activate(NewScene(sceneName), mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			if (!Check(sceneName)) return null;
			var d = NewScene(sceneName);
			// First step: loaded up to 0.9; activation waits for allowSceneActivation.
			return new AsyncOperation(op => {
				op.m_Progress = 0.9f;
				if (!op.allowSceneActivation) return false;
				Activate(d, mode);
				return true;
			});
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
		public static AsyncOperation UnloadSceneAsync(Scene scene) {
			var d = Data(scene.m_Handle);
			if (d == null || d == s_DontDestroy || !d.loaded) return null;
			return new AsyncOperation(op => { Unload(d); return true; });
		}

		static bool Check(string sceneName) {
			if (sceneName != null && s_Builders.ContainsKey(sceneName)) return true;
			Debug.LogError("No builder for a scene named " + sceneName);
			return false;
		}

		static void Activate(SceneData d, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Single)
				foreach (var s in s_Scenes.ToArray())
					if (s != d && s.loaded) Unload(s);
			s_Building.Add(d.handle);
			try {
				s_Builders[d.name]();
			} catch (Exception e) {
				Debug.LogException(e);
			} finally {
				s_Building.Remove(d.handle);
			}
			d.loaded = true;
			if (mode == LoadSceneMode.Single || Data(s_Active) == null || !Data(s_Active).loaded) s_Active = d.handle;
			// Objects wake as after deserializing a scene: every receiver first, then Awake/OnEnable root by root.
			var scene = new Scene(d.handle);
			var roots = scene.GetRootGameObjects();
			foreach (var root in roots)
				foreach (var r in root.GetComponentsInChildren<ISerializationCallbackReceiver>(true)) r.OnAfterDeserialize();
			foreach (var root in roots)
				if (!root.m_Destroyed) Lifecycle.RefreshTree(root);
		}

		static void Unload(SceneData d) {
			foreach (var root in new Scene(d.handle).GetRootGameObjects()) Object.DestroyImmediate(root);
			d.loaded = false;
			s_Scenes.Remove(d);
			if (s_Active == d.handle) {
				s_Active = 0;
				foreach (var s in s_Scenes) if (s.loaded) { s_Active = s.handle; break; }
			}
		}
	}
}
