// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken, m_EnabledCalled, m_Started, m_StartPending;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject != null ? m_GameObject.m_Transform : null; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		internal virtual bool IsEnabledFlag { get { return true; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public bool enabled {
			get { return m_Enabled; }
			set { if (m_Enabled == value) return; m_Enabled = value; Lifecycle.Refresh(this); }
		}
		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
		internal override bool IsEnabledFlag { get { return m_Enabled; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		// Coroutines ------------------------------------------------------------------------------
		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value) {
			var m = FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null) { Debug.LogError("StartCoroutine: no method " + methodName); return null; }
			var e = m.Invoke(this, value == null ? null : new[] { value }) as IEnumerator;
			return e == null ? null : StartCoroutine(e, methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string methodName) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.activeInHierarchy) {
				Debug.LogError("StartCoroutine on inactive " + name);
				return null;
			}
			return CoroutineRunner.Start(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null) CoroutineRunner.Stop(routine); }
		public void StopCoroutine(IEnumerator routine) {
			foreach (var c in m_Coroutines.ToArray())
				if (c.m_Routine == routine) CoroutineRunner.Stop(c);
		}
		public void StopCoroutine(string methodName) {
			foreach (var c in m_Coroutines.ToArray())
				if (c.m_MethodName == methodName) CoroutineRunner.Stop(c);
		}
		public void StopAllCoroutines() {
			if (m_Coroutines.Count == 0) return;
			foreach (var c in m_Coroutines.ToArray()) CoroutineRunner.Stop(c);
		}

		// Invoke ----------------------------------------------------------------------------------
		public void Invoke(string methodName, float time) { Invoker.Add(this, methodName, time, -1f); }
		public void CancelInvoke(string methodName) { Invoker.Cancel(this, methodName); }

		internal static MethodInfo FindMethod(Type t, string name, int paramCount) {
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == name && m.GetParameters().Length == paramCount) return m;
			return null;
		}
	}

	// Pending Invoke calls, run after LateUpdate.
	internal static class Invoker
	{
		sealed class Entry { public MonoBehaviour target; public string method; public double time; public float repeat; }
		static readonly List<Entry> s_Entries = new List<Entry>();

		public static void Add(MonoBehaviour mb, string method, float delay, float repeat) {
			s_Entries.Add(new Entry { target = mb, method = method, time = Time.s_Time + Math.Max(0f, delay), repeat = repeat });
		}
		public static void Cancel(MonoBehaviour mb, string method) {
			s_Entries.RemoveAll(e => e.target == (object)mb && (method == null || e.method == method));
		}
		public static void Run() {
			foreach (var e in s_Entries.ToArray()) {
				if (e.time > Time.s_Time || !s_Entries.Contains(e)) continue;
				if (Object.IsNull(e.target)) { s_Entries.Remove(e); continue; }
				if (e.repeat > 0f) e.time += e.repeat; else s_Entries.Remove(e);
				var m = MonoBehaviour.FindMethod(e.target.GetType(), e.method, 0);
				if (m == null) { Debug.LogError("Invoke: no method " + e.target.GetType().Name + "." + e.method); continue; }
				Lifecycle.Call(e.target, m, null);
			}
		}
	}
}
