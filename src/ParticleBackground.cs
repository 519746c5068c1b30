using UnityEngine;

/// <summary>
/// Subclasses build the particle array in initParticles and drive positions and colours themselves
/// each LateUpdate; the ParticleSystem only renders.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public abstract class ParticleBackground : MonoBehaviour {


	public Camera cameraForBoundary;

	/// Update the parallax effect to composite an animation offset and to fade the layer out/in during scene
	/// transitions.
	[Range(0, 1)]
	public float alpha = 1;

	/// Aggregated offset for all animations. Overwritten on every update.
	public Vector2 offsetForAnimation = Vector2.zero;
	/// Persistent shifting across frames when the background needs to be adjusted.
	protected Vector2 shift = Vector2.zero;
	/// <summary>
	/// Cap on a single AddOffset step, recomputed as 10% of the smaller view side in updateMinMax.
	/// </summary>
	protected float offsetLimit = 0.1f;
	protected Vector2 offsetAnimPrev = Vector2.zero;

	/// Initialization of the particle field.
	protected abstract void initParticles();

	// Particle system is only being used for rendering.
	protected ParticleSystem system;

	protected float xMin, xMax, yMin, yMax;

	protected ParticleSystem.Particle[] particles;

	/// Background dimensions at the time of its initialization to scale everything with the camera.
	float wInit, hInit;

	protected CameraZoomRelative zoom;

	/// Calculating the distance between two opposite corners of a unit square gives a diagonal of
	/// sqrt(2). This value comes in useful for border calculations.
	protected const float DIAG = 0.66468036f;

	/// <summary>
	/// Each axis is clamped separately, so a large diagonal offset is cut per component, not along
	/// its direction.
	/// </summary>
	public void AddOffset(Vector2 offset) {
		shift.x += Mathf.Clamp(offset.x, -offsetLimit, offsetLimit);
		shift.y += Mathf.Clamp(offset.y, -offsetLimit, offsetLimit);
	}

	/**
	 * Initializing the particles might require a field from the cameraForBoundary to have been filled,
	 * so we aren't allowed to do anything in Awake() for the sake of the execution order.
	 *  
	 * Awake is indeed called on objects before Start on the objects, but only before the Start of the
	 * respective object. Which means if one BaseBehaviour requires some external object to have been
	 * initialized in its Awake for itself, it must initialize itself in Start and not in Awake itself.
	 * @link https://docs.unity3d.com/ScriptReference/Awake.html
	 */
	protected void Awake() {
		system = GetComponent<ParticleSystem>();
		ParticleSystem.MainModule module = system.main;
		// An effectively endless lifetime keeps emitted particles alive, so recycling is done by
		// moving them rather than by the system.
		module.startLifetime = 1e37f;
		module.playOnAwake = false;
	}

	// These two don't work with BaseBehavour
	protected void OnEnable() {
		// Try to find out an appropriate camera at the moment when we actually need it. Its reference must be cached.
		if (cameraForBoundary == null) {
			cameraForBoundary = Camera.main;
		}
		// Zoom may be absent; updateMinMax then falls back to a scale of 1.
		zoom = cameraForBoundary.GetComponent<CameraZoomRelative>();
		updateMinMax();

		// Background movement offset could've been accounted for ahead of time.
		offsetAnimPrev = offsetForAnimation;
		// Shift collected before enabling is discarded, since the field is rebuilt around the
		// current view.
		shift = Vector2.zero;
	}

	protected void OnDisable() {
		system.Stop();
		system.Clear();
		// Zeroing the stored size makes the next updateMinMax rebuild the particles.
		wInit = hInit = 0;
		particles = null;
	}

	/// Calculate the cached helper variables, dependent on the configuration of the camera.
	protected void updateMinMax() {
		if (cameraForBoundary != null) {
			Transform cameraTransform = cameraForBoundary.transform;
			// Dividing by the zoom scale widens the bounds when zoomed out, e.g. size 5 with
			// scaleExtra 0.5 gives a half height of 10.
			float orthVertical = cameraForBoundary.orthographicSize / (zoom ? zoom.scaleExtra : 1f);
			float orthHorizontal = orthVertical * cameraForBoundary.aspect;

			xMin = cameraTransform.position.x - orthHorizontal;
			xMax = cameraTransform.position.x + orthHorizontal;
			yMin = cameraTransform.position.y - orthVertical;
			yMax = cameraTransform.position.y + orthVertical;

			// Example: a 20 by 10 view gives a limit of 1.
			offsetLimit = Mathf.Min(yMax - yMin, xMax - xMin) * 0.1f;

			// Zero width or height means no field exists yet or a rebuild was requested.
			if (wInit == 0 || hInit == 0) {
				initParticles();

				wInit = xMax - xMin;
				hInit = yMax - yMin;
			} else {
				// The stored size moves halfway towards the current size per second of smoothed
				// frame time, independent of frame rate.
				float lerp = Mathf.Pow(0.5f, Time.smoothDeltaTime);
				wInit = Mathf.Lerp(xMax - xMin, wInit, lerp);
				hInit = Mathf.Lerp(yMax - yMin, hInit, lerp);

				// This is a hack to reset the particle field when it's in edit mode, as if the camera is
				// being changed often enough, it might not always end up at its original state,
				// whereas we need to clean all of the corpses on particles that live outside
				// of the zone where we expect them to live and respawn all particles accordingly.
				float wRatio = (xMax - xMin) / wInit;
				float hRatio = (yMax - yMin) / hInit;
				// A change of more than 10% against the smoothed size forces a rebuild on the next
				// update.
				if (wRatio < 0.9f || wRatio > 1.1f || hRatio < 0.9f || hRatio > 1.1f) {
					wInit = 0;
				}
			}
		}
	}
}
