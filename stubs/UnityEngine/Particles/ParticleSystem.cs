// Stand-in for UnityEngine: ParticleSystem as plain state (settings, a particle list, playing flag); its module structs write through to it.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

	public sealed class ParticleSystem : Component
	{
		float m_Duration = 5f;
		bool m_PlayOnAwake = true;
		int m_MaxParticles = 1000;
		ParticleSystemSimulationSpace m_SimulationSpace;
		MinMaxCurve m_StartLifetime = 5f;
		MinMaxCurve m_StartSize = 1f;
		MinMaxGradient m_StartColor = Color.white;
		float m_ShapeRadius = 1f;
		float m_ShapeArc = 360f;
		uint m_RandomSeed;
		/// <summary>
		/// Only a flag: nothing emits over time, unlike Unity, whose emission module spawns
		/// particles while the system plays.
		/// </summary>
		bool m_Playing;
		/// <summary>
		/// Particles here never age, move or die. They leave only through Clear, Stop with
		/// StopEmittingAndClear, or SetParticles, whereas Unity simulates them and removes each one
		/// when its lifetime runs out.
		/// </summary>
		List<Particle> m_Particles = new List<Particle>();
		System.Random m_Rng;

		public MainModule main { get { return new MainModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		public uint randomSeed {
			get { return m_RandomSeed; }
			set { m_RandomSeed = value; m_Rng = null; }
		}

		void OnEnable()
		{
			if (m_PlayOnAwake) m_Playing = true;
		}

		List<ParticleSystem> Systems(bool withChildren)
		{
			List<ParticleSystem> list = new List<ParticleSystem>();
			if (withChildren) list.AddRange(GetComponentsInChildren<ParticleSystem>(true));
			if (!list.Contains(this)) list.Insert(0, this);
			return list;
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = true;
		}

		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) {
				ps.m_Playing = false;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Particles.Clear();
			}
		}

		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Particles.Clear();
		}

		// New particles sit at the system's position (in its simulation space) with the main module's start values.
		public void Emit(int count)
		{
			if (m_Rng == null) m_Rng = new System.Random((int)m_RandomSeed);
			Vector3 at = m_SimulationSpace == ParticleSystemSimulationSpace.Local ? Vector3.zero : transform.position;
			for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++) {
				// Velocity stays zero, unlike Unity, which sets it from the start speed along the
				// shape's direction.
				Particle p = new Particle();
				p.position = at;
				p.startColor = m_StartColor.Evaluate(0f, (float)m_Rng.NextDouble());
				p.startSize = m_StartSize.Evaluate(0f, (float)m_Rng.NextDouble());
				p.startLifetime = p.remainingLifetime = m_StartLifetime.Evaluate(0f, (float)m_Rng.NextDouble());
				p.randomSeed = (uint)m_Rng.Next();
				m_Particles.Add(p);
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int n = System.Math.Min(particles.Length, m_Particles.Count);
			m_Particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			size = System.Math.Min(System.Math.Min(size, particles.Length), m_MaxParticles);
			m_Particles.Clear();
			for (int i = 0; i < size; i++) m_Particles.Add(particles[i]);
		}

		public struct MainModule
		{
			readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system) { m_System = system; }

			public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
			public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
			public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return m_System.m_SimulationSpace; } set { m_System.m_SimulationSpace = value; } }
			public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
			public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_System;

			internal ShapeModule(ParticleSystem system) { m_System = system; }

			public float radius { get { return m_System.m_ShapeRadius; } set { m_System.m_ShapeRadius = value; } }
			public float arc { get { return m_System.m_ShapeArc; } set { m_System.m_ShapeArc = value; } }
		}

		public struct Particle
		{
			Vector3 m_Position;
			Vector3 m_Velocity;
			Color32 m_StartColor;
			float m_StartSize;
			float m_StartLifetime;
			float m_RemainingLifetime;
			uint m_RandomSeed;

			public Vector3 position { get { return m_Position; } set { m_Position = value; } }
			public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
			public Color32 startColor { get { return m_StartColor; } set { m_StartColor = value; } }
			public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
			public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
			public float remainingLifetime { get { return m_RemainingLifetime; } set { m_RemainingLifetime = value; } }
			public uint randomSeed { get { return m_RandomSeed; } set { m_RandomSeed = value; } }

			// No size-over-lifetime here: the current size is the start size.
			public float GetCurrentSize(ParticleSystem system) { return m_StartSize; }
		}

		public struct MinMaxCurve
		{
			ParticleSystemCurveMode m_Mode;
			float m_ConstantMin;
			float m_ConstantMax;
			float m_CurveMultiplier;
			AnimationCurve m_Curve;

			public MinMaxCurve(float constant)
			{
				m_Mode = ParticleSystemCurveMode.Constant;
				m_ConstantMin = m_ConstantMax = constant;
				m_CurveMultiplier = 1f;
				m_Curve = null;
			}

			public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

			public float Evaluate(float time, float lerpFactor)
			{
				switch (m_Mode) {
				case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
				case ParticleSystemCurveMode.Curve:
				// Both curve modes read the one curve and ignore lerpFactor. Unity's TwoCurves
				// lerps between a min and a max curve.
				case ParticleSystemCurveMode.TwoCurves: return m_Curve != null ? m_Curve.Evaluate(time) * m_CurveMultiplier : m_CurveMultiplier;
				default: return m_ConstantMax;
				}
			}

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			ParticleSystemGradientMode m_Mode;
			Color m_ColorMin;
			Color m_ColorMax;
			Gradient m_GradientMin;
			Gradient m_GradientMax;

			public MinMaxGradient(Color color)
			{
				m_Mode = ParticleSystemGradientMode.Color;
				m_ColorMin = m_ColorMax = color;
				m_GradientMin = m_GradientMax = null;
			}

			public MinMaxGradient(Gradient gradient) : this(Color.white)
			{
				m_Mode = ParticleSystemGradientMode.Gradient;
				m_GradientMax = gradient;
			}

			public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
			public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
			public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
			public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
			public Gradient gradient { get { return m_GradientMax; } set { m_GradientMax = value; } }

			public Color Evaluate(float time, float lerpFactor)
			{
				switch (m_Mode) {
				case ParticleSystemGradientMode.TwoColors: return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
				case ParticleSystemGradientMode.Gradient: return Eval(m_GradientMax, time);
				case ParticleSystemGradientMode.TwoGradients: return Color.Lerp(Eval(m_GradientMin, time), Eval(m_GradientMax, time), lerpFactor);
				case ParticleSystemGradientMode.RandomColor: return Eval(m_GradientMax, lerpFactor);
				default: return m_ColorMax;
				}
			}

			static Color Eval(Gradient g, float t) { return g != null ? g.Evaluate(t) : Color.white; }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}
	}
}
