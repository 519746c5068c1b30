// Stand-in for UnityEngine: AudioSource, AudioClip and AudioListener as plain state; nothing is heard, plays are recorded.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

	public sealed class AudioClip : Object
	{
		AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

		public AudioDataLoadState loadState { get { return m_LoadState; } }

		// Loading finishes at once.
		public bool LoadAudioData() { m_LoadState = AudioDataLoadState.Loaded; return true; }
		public bool UnloadAudioData() { m_LoadState = AudioDataLoadState.Unloaded; return true; }
	}

	public sealed class AudioSource : Behaviour
	{
		public struct OneShot
		{
			public AudioClip clip;
			public float volumeScale;
			public float pitch;
		}

		AudioClip m_Clip;
		float m_Volume = 1f;
		float m_Pitch = 1f;
		bool m_Playing;
		List<OneShot> m_OneShots = new List<OneShot>();

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			// Nothing is heard: each call is only appended to m_OneShots, with the pitch as it
			// stands at the call.
			m_OneShots.Add(new OneShot { clip = clip, volumeScale = volumeScale, pitch = m_Pitch });
		}
	}

	public sealed class AudioListener : Behaviour
	{
		static float s_Volume = 1f;

		public static bool pause { get; set; }
	}
}
