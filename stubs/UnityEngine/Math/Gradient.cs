// Stand-in for UnityEngine: Gradient with colour and alpha keys, evaluated by linear blending (or steps in Fixed mode).
using System;

namespace UnityEngine
{
	public enum GradientMode { Blend = 0, Fixed = 1 }

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode { get; set; }

		// Copies, as Unity's; assigning sorts the keys by time.
		public GradientColorKey[] colorKeys {
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set {
				m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
				Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public GradientAlphaKey[] alphaKeys {
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set {
				m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
				Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0) {
				int i = Segment(n, k => m_ColorKeys[k].time, time);
				if (i <= 0) c = m_ColorKeys[0].color;
				else if (i >= n) c = m_ColorKeys[n - 1].color;
				else if (mode == GradientMode.Fixed) c = m_ColorKeys[i].color;
				else {
					GradientColorKey k0 = m_ColorKeys[i - 1], k1 = m_ColorKeys[i];
					c = Color.LerpUnclamped(k0.color, k1.color, Fraction(k0.time, k1.time, time));
				}
			}
			float alpha = 1f;
			n = m_AlphaKeys.Length;
			if (n > 0) {
				int i = Segment(n, k => m_AlphaKeys[k].time, time);
				if (i <= 0) alpha = m_AlphaKeys[0].alpha;
				else if (i >= n) alpha = m_AlphaKeys[n - 1].alpha;
				else if (mode == GradientMode.Fixed) alpha = m_AlphaKeys[i].alpha;
				else {
					GradientAlphaKey k0 = m_AlphaKeys[i - 1], k1 = m_AlphaKeys[i];
					alpha = Mathf.LerpUnclamped(k0.alpha, k1.alpha, Fraction(k0.time, k1.time, time));
				}
			}
			c.a = alpha;
			return c;
		}

		// Index of the first key at or after time (0 = before all keys, n = after all keys).
		static int Segment(int n, Func<int, float> timeOf, float time)
		{
			if (time <= timeOf(0)) return 0;
			for (int i = 1; i < n; i++)
				if (timeOf(i) >= time) return i;
			return n;
		}

		static float Fraction(float t0, float t1, float t)
		{
			return t1 > t0 ? (t - t0) / (t1 - t0) : 1f;
		}
	}
}
