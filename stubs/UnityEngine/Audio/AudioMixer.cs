// Stand-in for UnityEngine.Audio: AudioMixer, its exposed float parameters kept by name.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		Dictionary<string, float> m_Values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			m_Values[name] = value;
			return true;
		}

		// False (and 0) for a parameter never set.
		public bool GetFloat(string name, out float value)
		{
			return m_Values.TryGetValue(name, out value);
		}
	}
}
