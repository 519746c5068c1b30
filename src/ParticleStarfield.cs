/*
 * Fills the camera's visible rectangle with stars, their count scaled by its area, and gives each
 * a random depth that sets its size and how strongly it follows the shared shift. Each late update
 * refreshes the bounds, wraps stars that leave the padded view, applies the shift scaled by depth,
 * then tints them from the gradient.
 */
using UnityEngine;

/// A starfield particle background.
public class ParticleStarfield : ParticleBackground {

	/// Number of stars per one square of the screen medium.
	public float density = 10;
	/// Depth calculation function, usually linear, but can be exponential
	/// if larger-than-fit depth layer aspects are desired.
	public AnimationCurve depthParallax = AnimationCurve.Linear(0, 0.5f, 1f, 0.1f);
	public AnimationCurve depthSizing = AnimationCurve.Linear(0, 1f, 1f, 0.5f);
	public Gradient colorCycle;
	public float colorCycleTime = 5f;

	private float[] depthMap;
	private Color[] colorMap;

	public delegate float ComputeCustomScreenScale();
	public ComputeCustomScreenScale callbackCustomScreenScale = null;

	protected override void initParticles() {
		ParticleSystem.MainModule module = system.main;

		float customScreenScale = callbackCustomScreenScale != null ? callbackCustomScreenScale() : 1f;
		// For a 20 by 10 view with density 10 and no callback, n is 2000; a callback result below
		// 1 raises the count.
		int n = Mathf.RoundToInt((xMax - xMin) * (yMax - yMin) * density / customScreenScale);
		particles = new ParticleSystem.Particle[n];
		depthMap = new float[n];
		colorMap = new Color[n];

		system.Clear();
		system.Emit(n);
		int live = system.GetParticles(particles);

		float step = 1f / live;
		float fadeStep = step;

		for (int i = 0; i < live; ++i) {
			float depthRand = UnityEngine.Random.value;
			particles[i].position = new Vector2(UnityEngine.Random.Range(xMin, xMax), UnityEngine.Random.Range(yMin, yMax));
			particles[i].randomSeed = (uint) UnityEngine.Random.Range(0, 1000);
			// One random draw feeds both curves, so with the defaults a star at depth 0 keeps full
			// size and moves with half the shift, while one at 1 is half size and moves a tenth.
			particles[i].startSize *= depthSizing.Evaluate(depthRand) * customScreenScale;
			depthMap[i] = depthParallax.Evaluate(depthRand);
			colorMap[i] = particles[i].startColor;

			fadeStep += step;
		}
		system.SetParticles(particles, live);
	}

	void LateUpdate() {
		updateMinMax();

		// Global offset animations.
		shift += offsetForAnimation - offsetAnimPrev;
		offsetAnimPrev = offsetForAnimation;

		float xSize = xMax - xMin;
		float ySize = yMax - yMin;

		int live = system.GetParticles(particles);

		for (int i = 0; i < live; ++i) {
			Vector2 pos = particles[i].position;
			// Each wrap moves a star by the view size plus padding on both sides, and the loops
			// repeat, so even large jumps bring it just beyond the opposite edge.
			float sizeDiag = particles[i].GetCurrentSize(system) * DIAG * 2;
			while (pos.x < xMin - sizeDiag) pos.x += xSize + sizeDiag + sizeDiag;
			while (pos.x > xMax + sizeDiag) pos.x -= xSize + sizeDiag + sizeDiag;
			while (pos.y < yMin - sizeDiag) pos.y += ySize + sizeDiag + sizeDiag;
			while (pos.y > yMax + sizeDiag) pos.y -= ySize + sizeDiag + sizeDiag;

			pos += shift * depthMap[i];
			particles[i].position = pos;
		}
		shift = Vector2.zero;

		float cycleStep = Time.unscaledTime / colorCycleTime;

		for (int i = 0; i < live; ++i) {
			// A seed below 1000 shifts the phase by less than one cycle, so stars change color out
			// of step; the floor keeps the phase in 0 to 1.
			float cycleTime = cycleStep + particles[i].randomSeed * 0.001f;
			float cycleCorrected = cycleTime - Mathf.Floor(cycleTime);
			Color color = colorMap[i] * colorCycle.Evaluate(cycleCorrected);
			color.a *= alpha;
			particles[i].startColor = color;
		}

		system.SetParticles(particles, live);
	}
}
