using UnityEngine;

/// <summary>
/// Pulls the particles of this object's system toward origin, each closing its remaining distance
/// over its remaining life, so every particle arrives as it dies.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class ParticleBlackHole : MonoBehaviour
{
	public enum Space { Local, World }

	public Vector3 origin;
	[Tooltip("The space origin is given in")]
	public Space space = Space.Local;

	private ParticleSystem system;
	private ParticleSystem.Particle[] particles;

	void Awake()
	{
		system = GetComponent<ParticleSystem>();
	}

	void LateUpdate()
	{
		ParticleSystem.MainModule main = system.main;
		if (particles == null || particles.Length < main.maxParticles)
		{
			particles = new ParticleSystem.Particle[main.maxParticles];
		}
		int live = system.GetParticles(particles);
		float dt = Time.deltaTime;
		if (live == 0 || dt <= 0f)
		{
			return;
		}

		// Particle positions are in the system's simulation space; origin is brought into it.
		bool simulatesInWorld = main.simulationSpace == ParticleSystemSimulationSpace.World;
		Vector3 target = origin;
		if (space == Space.World && !simulatesInWorld)
		{
			target = transform.InverseTransformPoint(origin);
		}
		else if (space == Space.Local && simulatesInWorld)
		{
			target = transform.TransformPoint(origin);
		}

		for (int i = 0; i < live; ++i)
		{
			float t = Mathf.Clamp01(dt / Mathf.Max(particles[i].remainingLifetime, dt));
			particles[i].position = Vector3.Lerp(particles[i].position, target, t);
		}
		system.SetParticles(particles, live);
	}
}
