// Stand-in for the Unity engine: the message calls (Awake, OnEnable, Start, Update ...) found by reflection, and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal sealed class MagicInfo
	{
		/// <summary>
		/// Only these ten messages are looked up, so a script's OnApplicationFocus, OnGUI,
		/// OnValidate or Reset is never called here, unlike in Unity.
		/// </summary>
		public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit;
		public bool ticks, engine;
	}

	internal static class Lifecycle
	{
		static readonly Dictionary<Type, MagicInfo> s_Info = new Dictionary<Type, MagicInfo>();
		// Components whose OnEnable ran and that want per-frame or application messages, in enable order.
		internal static readonly List<Component> s_Ticking = new List<Component>();
		static readonly List<Component> s_PendingStart = new List<Component>();

		public static MagicInfo Info(Type t) {
			MagicInfo mi;
			if (s_Info.TryGetValue(t, out mi)) return mi;
			mi = new MagicInfo {
				Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"),
				Update = Find(t, "Update"), FixedUpdate = Find(t, "FixedUpdate"), LateUpdate = Find(t, "LateUpdate"),
				OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"),
				OnApplicationPause = Find(t, "OnApplicationPause", typeof(bool)), OnApplicationQuit = Find(t, "OnApplicationQuit"),
			};
			mi.engine = SerializedFields.IsEngineType(t);
			mi.ticks = mi.Update != null || mi.FixedUpdate != null || mi.LateUpdate != null || mi.OnApplicationPause != null || mi.OnApplicationQuit != null;
			s_Info[t] = mi;
			return mi;
		}

		// The most derived declaration, private ones included, as Unity finds its messages.
		static MethodInfo Find(Type t, string name, params Type[] ps) {
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
				&& t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType) {
				var m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ps, null);
				if (m != null) return m;
			}
			return null;
		}

		public static object Call(Object target, MethodInfo m, object[] args) {
			if (m == null) return null;
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			}
			return null;
		}
		public static void CallMagic(Object target, MethodInfo m) { Call(target, m, null); }

		// True while the scene that holds go is being built: its messages wait until the build ends.
		static bool Blocked(GameObject go) {
			return SceneManagement.SceneManager.IsBuilding(go.m_Scene);
		}

		// Brings a component's Awake/OnEnable/OnDisable state in line with its object and flag.
		public static void Refresh(Component c) {
			if (c.m_Destroyed || c.m_GameObject == null) return;
			var go = c.m_GameObject;
			bool active = go.activeInHierarchy && !Blocked(go);
			var mi = Info(c.GetType());
			if (active && !c.m_Awoken) {
				c.m_Awoken = true;
				CallMagic(c, mi.Awake);
				if (c.m_Destroyed) return;
				active = go.activeInHierarchy;
			}
			bool want = active && c.IsEnabledFlag;
			if (want && !c.m_EnabledCalled) {
				c.m_EnabledCalled = true;
				if (mi.ticks) s_Ticking.Add(c);
				if (!c.m_Started && !c.m_StartPending && (mi.Start != null || mi.ticks)) { c.m_StartPending = true; s_PendingStart.Add(c); }
				CallMagic(c, mi.OnEnable);
			} else if (!want && c.m_EnabledCalled) {
				Disable(c, mi);
			}
		}

		static void Disable(Component c, MagicInfo mi) {
			c.m_EnabledCalled = false;
			if (mi.ticks) s_Ticking.Remove(c);
			CallMagic(c, mi.OnDisable);
		}

		// The engine's own components first (a camera is there when a script's Awake asks for it), then the scripts.
		public static void RefreshTree(GameObject root) {
			var list = new List<GameObject>();
			Collect(root, list);
			for (int pass = 0; pass < 2; pass++)
				foreach (var go in list) {
					if (go.m_Destroyed) continue;
					foreach (var c in go.m_Components.ToArray())
						if (Info(c.GetType()).engine == (pass == 0)) Refresh(c);
				}
			foreach (var go in list) {
				if (go.m_Destroyed || go.activeInHierarchy) continue;
				foreach (var c in go.m_Components.ToArray()) {
					var mb = c as MonoBehaviour;
					if (mb != null) mb.StopAllCoroutines();
				}
			}
		}

		internal static void Collect(GameObject go, List<GameObject> list) {
			list.Add(go);
			foreach (var ch in go.m_Transform.m_Children.ToArray()) Collect(ch.m_GameObject, list);
		}

		// Destruction -----------------------------------------------------------------------------
		public static void DestroyGameObject(GameObject root) {
			var list = new List<GameObject>();
			Collect(root, list);
			foreach (var go in list)
				foreach (var c in go.m_Components.ToArray()) {
					if (c.m_EnabledCalled) Disable(c, Info(c.GetType()));
					var mb = c as MonoBehaviour;
					if (mb != null) { mb.StopAllCoroutines(); Invoker.Cancel(mb, null); }
				}
			foreach (var go in list)
				foreach (var c in go.m_Components.ToArray())
					if (c.m_Awoken && !c.m_Destroyed) CallMagic(c, Info(c.GetType()).OnDestroy);
			var parent = root.m_Transform.m_Parent;
			if (parent != null) parent.m_Children.Remove(root.m_Transform);
			root.m_Transform.m_Parent = null;
			foreach (var go in list) {
				foreach (var c in go.m_Components) c.m_Destroyed = true;
				go.m_Destroyed = true;
				GameObject.s_All.Remove(go);
			}
		}

		public static void DestroyComponent(Component c) {
			var mi = Info(c.GetType());
			if (c.m_EnabledCalled) Disable(c, mi);
			var mb = c as MonoBehaviour;
			if (mb != null) { mb.StopAllCoroutines(); Invoker.Cancel(mb, null); }
			if (c.m_Awoken) CallMagic(c, mi.OnDestroy);
			c.m_GameObject.m_Components.Remove(c);
			c.m_Destroyed = true;
		}

		// Frame phases ----------------------------------------------------------------------------
		public static void RunStarts() {
			while (s_PendingStart.Count > 0) {
				var c = s_PendingStart[0];
				s_PendingStart.RemoveAt(0);
				c.m_StartPending = false;
				if (c.m_Destroyed || c.m_Started || !c.m_EnabledCalled) continue;
				c.m_Started = true;
				var r = Call(c, Info(c.GetType()).Start, null) as IEnumerator;
				var mb = c as MonoBehaviour;
				if (r != null && mb != null) mb.StartCoroutine(r);
			}
		}

		public enum Phase { Fixed, Update, Late }

		public static void Tick(Phase phase) {
			foreach (var c in s_Ticking.ToArray()) {
				if (!c.m_EnabledCalled || !c.m_Started || c.m_Destroyed) continue;
				var mi = Info(c.GetType());
				CallMagic(c, phase == Phase.Fixed ? mi.FixedUpdate : phase == Phase.Update ? mi.Update : mi.LateUpdate);
			}
		}

		public static void SendApplicationMessage(bool quit, bool pause) {
			foreach (var c in s_Ticking.ToArray()) {
				if (!c.m_EnabledCalled || c.m_Destroyed) continue;
				var mi = Info(c.GetType());
				if (quit) CallMagic(c, mi.OnApplicationQuit);
				else Call(c, mi.OnApplicationPause, new object[] { pause });
			}
		}
	}
}
