// Stand-in for the Unity engine: UnityEvent with persistent (scene-wired) and runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	// Persistent listeners stand for the calls a scene wires in the inspector: they are copied by
	// Instantiate and survive RemoveAllListeners. Runtime listeners come from AddListener.
	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] internal List<Delegate> m_PersistentCalls = new List<Delegate>();
		[NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

		public void RemoveAllListeners() { m_Calls.Clear(); }

		protected void AddCall(Delegate d) { if (d != null) m_Calls.Add(d); }
		protected void AddPersistentCall(Delegate d) { if (d != null) m_PersistentCalls.Add(d); }
		protected Delegate[] Calls() {
			var all = new Delegate[m_PersistentCalls.Count + m_Calls.Count];
			m_PersistentCalls.CopyTo(all, 0);
			m_Calls.CopyTo(all, m_PersistentCalls.Count);
			return all;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void AddPersistentListener(UnityAction call) { AddPersistentCall(call); }
		public void Invoke() { foreach (UnityAction a in Calls()) a(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void AddPersistentListener(UnityAction<T0> call) { AddPersistentCall(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls()) a(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Calls()) a(arg0, arg1); }
	}
}
