using UnityEngine;

/// A floaters particle background. Good for snow, bokeh and rain.
public class ParticleFloaters : ParticleBackground {
	
	/// How many of the initial particles will be faded (0..1).
	public float fade;
	public const float fadePower = 3;
	/// Each matter (snow, rain) has both a maximum amount, and a minimum one. The latter is infinite in the case
	/// of snow, but can be configured in the case where some of the particles are asserted to go off-screen and/or
	/// be recycled, especially in the cases of a high initial velocity or a ridiculously long lifetime.
	public int minParticles = 10;

	/// Particles recycle themselves so much that the number of particles doesn't have to only decrease over
	/// time unexpectedly, which is useful for bokeh if the needs arise.
	protected override void initParticles() {
		ParticleSystem.MainModule module = system.main;

		// Range with ints excludes the upper bound, so maxParticles itself is never chosen;
		// minParticles must not exceed it.
		int n = UnityEngine.Random.Range(minParticles, module.maxParticles);
		particles = new ParticleSystem.Particle[n];
		Color32 c = module.startColor.color;

		system.Clear();
		system.Emit(n);
		// Fewer particles than requested may come back, so every loop uses this count.
		int live = system.GetParticles(particles);

		float step = 1f / live;
		float fadeStep = step;

		for (int i = 0; i < live; ++i) {
			particles[i].position = new Vector2(UnityEngine.Random.Range(xMin, xMax),
					UnityEngine.Random.Range(yMin, yMax));
				findNewDirection(ref particles[i], false);

			// The first particles, up to the fraction fade of the list, are fully hidden; after
			// that opacity rises by 1 - (fade/position)^3. With fade 0.5, the particle at 0.75
			// gets 1 - (2/3)^3, about 0.70.
			float fadedIn = fade > fadeStep ? 0 : 1f - Mathf.Pow(fade / fadeStep, fadePower);

			particles[i].startColor = ColorUtils.Fade(c, alpha * fadedIn);
			particles[i].randomSeed = (uint) UnityEngine.Random.Range(0, 1000);

			fadeStep += step;
		}
		system.SetParticles(particles, live);
	}

	void Start() {
		system.Play();
	}

	void LateUpdate() {
		updateMinMax();

		// LateUpdate runs after the particle system has moved the particles, so positions here are
		// current.
		int live = system.GetParticles(particles);	// Same as old particleCount, we haven't emitted anything new

		// We're switching back and forth between screen size and bounding rect for speed.
		// Screen space is fine, as particles are only going to slowly fall off on every side.
		// sizeDiag is the diagonal of the unit square.
		for (int i = 0; i < live; ++i) {
			Vector2 pos = particles[i].position;
			float sizeDiag = particles[i].GetCurrentSize(system) * DIAG;
			// The margin of the particle size times DIAG lets a particle leave the view fully
			// before it is recycled.
			if (pos.x < xMin - sizeDiag || pos.x > xMax + sizeDiag ||
					pos.y < yMin - sizeDiag || pos.y > yMax + sizeDiag ) {
				particles[i].randomSeed = (uint) UnityEngine.Random.Range(0, System.Int32.MaxValue);
				particles[i].position = calculateRandomBorderPos(ref particles[i]);
				// Respawned particles aim at a point inside the view so they cross it, not drift
				// along the edge.
				findNewDirection(ref particles[i], true);
			}
		}

		// Global offset animations.
		shift += offsetForAnimation - offsetAnimPrev;
		offsetAnimPrev = offsetForAnimation;

		if (shift != Vector2.zero) {
			Vector3 shift3 = new Vector3(shift.x, shift.y, 0);
			for (int i = 0; i < live; ++i) {
				particles[i].position += shift3;
			}
			shift = Vector2.zero;
		}

		ParticleSystem.MainModule module = system.main;

		Color32 c = module.startColor.color;
		float step = 1f / live;
		float fadeStep = step;

		for (int i = 0; i < live; ++i) {
			// Recomputed every frame so changes to alpha and fade apply at once.
			float fadedIn = fade > fadeStep ? 0 : 1f - Mathf.Pow(fade / fadeStep, fadePower);
			particles[i].startColor = ColorUtils.Fade(c, alpha * fadedIn);

			fadeStep += step;
		}
		system.SetParticles(particles, live);
	}

	void findNewDirection(ref ParticleSystem.Particle p, bool insideCircle) {
		float angle = UnityEngine.Random.value * Mathf.PI * 2;
		// Initial particles aim at a point on the ellipse touching the view edges; respawns aim
		// anywhere inside it.
		Vector2 target = insideCircle ? UnityEngine.Random.insideUnitCircle : new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		// Maps -1..1 into the view bounds.
		target.x = xMin + (target.x + 1) * 0.5f * (xMax - xMin);
		target.y = yMin + (target.y + 1) * 0.5f * (yMax - yMin);

		Vector2 currentDir = (target - (Vector2) p.position).normalized;
		// Only the direction changes; speed is kept.
		p.velocity = currentDir * p.velocity.magnitude;
	}

	Vector2 calculateRandomBorderPos(ref ParticleSystem.Particle p) {
		float xSize = xMax - xMin;
		float ySize = yMax - yMin;
		float perimeter = xSize * 2 + ySize * 2;

		float sizeDiag = p.GetCurrentSize(system) * DIAG;

		// Random distribution along the perimeter
		float goalPerim = UnityEngine.Random.value * perimeter;

		// The perimeter goes bottom edge left to right, right edge upwards, top edge, then left
		// edge downwards, each pushed out by the size margin.
		if (goalPerim < xSize) {
			return new Vector2(xMin + goalPerim, yMin - sizeDiag);
		} else if (goalPerim < xSize + ySize) {
			return new Vector2(xMax + sizeDiag, yMin + (goalPerim - xSize));
		} else if (goalPerim < xSize + ySize + xSize) {
			return new Vector2(xMin + (goalPerim - ySize - xSize), yMax + sizeDiag);
		} else {
			return new Vector2(xMin - sizeDiag, yMin + (perimeter - goalPerim));
		}
	}
}
