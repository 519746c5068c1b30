// Stand-in for UnityEngine: Animator as plain state (parameters, the played state's name and time); animation events the host adds are called by name when their state has played that long.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public struct AnimatorStateInfo
	{
		readonly string m_Name;

		internal AnimatorStateInfo(string name) { m_Name = name ?? ""; }

		public bool IsName(string name) { return name == m_Name || name == "Base Layer." + m_Name; }
		public int shortNameHash { get { return Animator.StringToHash(m_Name); } }
	}

	public struct AnimatorClipInfo
	{
		readonly AnimationClip m_Clip;

		internal AnimatorClipInfo(AnimationClip clip) { m_Clip = clip; }

		public AnimationClip clip { get { return m_Clip; } }
	}

	public class Animator : Behaviour
	{
		[Serializable]
		struct EventEntry
		{
			public string state;
			public float time;
			public string method;
			public object parameter;
		}

		// The state entered whenever the Animator is enabled (as a controller's default state).
		public string defaultState;

		List<EventEntry> m_Events = new List<EventEntry>();
		RuntimeAnimatorController m_Controller;
		AnimatorUpdateMode m_UpdateMode;
		bool m_Initialized;
		string m_State;
		float m_StateTime;
		float m_FiredUpTo;
		int m_StateVersion;
		Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
		Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();

		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
		public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }
		public bool isInitialized { get { return m_Initialized; } }

		// Host side: when stateName plays, after time seconds call methodName on the GameObject's MonoBehaviours
		// (with parameter, if the method takes one), as a clip's animation event would.
		public void AddEvent(string stateName, float time, string methodName, object parameter = null)
		{
			EventEntry e = new EventEntry { state = stateName, time = time, method = methodName, parameter = parameter };
			int i = 0;
			while (i < m_Events.Count && m_Events[i].time <= time) i++;
			m_Events.Insert(i, e);
		}

		bool HasEventState(string name)
		{
			foreach (EventEntry e in m_Events)
				if (e.state == name) return true;
			return false;
		}

		void OnEnable()
		{
			m_Initialized = true;
			if (!string.IsNullOrEmpty(defaultState)) Enter(defaultState, 0f, float.NegativeInfinity);
		}

		// Unity resets the controller's state and parameters when the Animator goes inactive.
		void OnDisable()
		{
			m_Initialized = false;
			m_Parameters.Clear();
			m_State = null;
			m_StateVersion++;
		}

		void Update()
		{
			Advance(m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
		}

		public void Update(float deltaTime) { Advance(deltaTime); }

		public void Rebind()
		{
			m_Parameters.Clear();
			m_LayerWeights.Clear();
			m_State = null;
			m_StateVersion++;
			if (isActiveAndEnabled) {
				m_Initialized = true;
				if (!string.IsNullOrEmpty(defaultState)) Enter(defaultState, 0f, float.NegativeInfinity);
			}
		}

		void Enter(string state, float time, float firedUpTo)
		{
			m_State = state;
			m_StateTime = time;
			m_FiredUpTo = firedUpTo;
			m_StateVersion++;
		}

		void Advance(float deltaTime)
		{
			if (m_State == null) return;
			m_StateTime += deltaTime;
			int version = m_StateVersion;
			foreach (EventEntry e in m_Events.ToArray()) {
				if (e.state != m_State || e.time <= m_FiredUpTo || e.time > m_StateTime) continue;
				m_FiredUpTo = e.time;
				Fire(e);
				if (version != m_StateVersion || this == null) return;
			}
			m_FiredUpTo = Math.Max(m_FiredUpTo, m_StateTime);
		}

		void Fire(EventEntry e)
		{
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) {
				MethodInfo m = FindMethod(mb.GetType(), e.method, e.parameter != null);
				if (m == null) continue;
				object[] args = null;
				if (m.GetParameters().Length == 1) {
					Type pt = m.GetParameters()[0].ParameterType;
					object arg = e.parameter;
					if (arg != null && !pt.IsInstanceOfType(arg) && arg is IConvertible) arg = Convert.ChangeType(arg, pt);
					args = new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
				}
				try {
					m.Invoke(mb, args);
				} catch (TargetInvocationException ex) {
					Debug.LogException(ex.InnerException ?? ex);
				}
			}
		}

		// The most derived declaration by that name, private ones too; one taking no argument or one argument.
		static MethodInfo FindMethod(Type t, string name, bool preferArgument)
		{
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo none = null, one = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (m.Name != name) continue;
					int n = m.GetParameters().Length;
					if (n == 0 && none == null) none = m;
					else if (n == 1 && one == null) one = m;
				}
				if (none != null || one != null) return preferArgument ? (one ?? none) : (none ?? one);
			}
			return null;
		}

		// A normalized time starts the state that far into its clip, whose length is its last event's time;
		// the events before that point are passed over.
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			// The layer argument is ignored here, whereas Unity plays the state on the layer it is
			// given.
			if (float.IsNegativeInfinity(normalizedTime)) {
				if (stateName == m_State) return;
				normalizedTime = 0f;
			}
			float length = 0f;
			foreach (EventEntry e in m_Events)
				if (e.state == stateName) length = Math.Max(length, e.time);
			float time = normalizedTime * length;
			Enter(stateName, time, time > 0f ? time : float.NegativeInfinity);
		}

		public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
		{
			string name = null;
			// Only the played state and the states that events name can match the hash; Unity
			// looks the hash up among the controller's states.
			if (m_State != null && StringToHash(m_State) == stateNameHash) name = m_State;
			foreach (EventEntry e in m_Events)
				if (name == null && StringToHash(e.state) == stateNameHash) name = e.state;
			if (name == null) return;
			if (float.IsNegativeInfinity(fixedTime)) {
				if (name != m_State) Enter(name, 0f, float.NegativeInfinity);
				return;
			}
			Enter(name, fixedTime, fixedTime);
		}

		/// <summary>
		/// Any layer index gives the single played state here, unlike Unity, which keeps a state
		/// for each layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			string name = m_State ?? "";
			AnimationClip clip;
			if (!m_Clips.TryGetValue(name, out clip)) {
				clip = new AnimationClip();
				clip.name = name;
				m_Clips[name] = clip;
			}
			return new[] { new AnimatorClipInfo(clip) };
		}

		/// <summary>
		/// Only the name "Base Layer" is known here; Unity gives the index of any layer in the
		/// controller.
		/// </summary>
		public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }

		/// <summary>
		/// The weight is only stored and changes nothing that plays, unlike Unity, where it scales
		/// that layer's effect.
		/// </summary>
		public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

		T Get<T>(string name)
		{
			object v;
			return m_Parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T);
		}

		public void SetTrigger(string name)
		{
			m_Parameters[name] = true;
			// In Unity a transition in the controller consumes the trigger; here it stays set, and
			// the state of the same name plays at once when some event names it.
			if (HasEventState(name)) Play(name, 0, 0f);
		}

		// A bool turning true enters the state of that name; setting it true again leaves the state playing.
		public void SetBool(string name, bool value)
		{
			bool was = GetBool(name);
			m_Parameters[name] = value;
			if (value && !was && HasEventState(name)) Play(name, 0, 0f);
		}

		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetInteger(string name, int value) { m_Parameters[name] = value; }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetFloat(string name, float value) { m_Parameters[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }

		// CRC-32 of the UTF-8 name.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) {
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}
	}
}
