using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Wildly varying shake effects defined by a shake curve and multiple shakers.
// A shaker is basically a periodic function from a time range to an amplitude.
// The shake intensity can be scaled overall (such as during the shake lifetime) with a curve.
public class ShakeIt : MonoBehaviour 
{
	public bool startOnEnable = false;
	public bool destroyOnComplete = false;
	public delegate void ShakingFinishedHandler (ShakeIt shake);
	[HideInInspector]	public event ShakingFinishedHandler eventShakingFinished;

	[System.Serializable]
	public class Shaker 
	{
		public enum Effect { PerlinNoise, SineWave, RandomNumber, SquareWave, SawWave, SmoothSawWave, Bounce } // speed in Hertz means cycles per second
		public enum Method { Relative, Absolute, Velocity }
		public enum Target { Translation, Rotation, Scaling, UIFader, MaterialTiling, MaterialOffset, ImageColor }

		[Tooltip("The pattern of shaking. Perlin and Sine are smooth and the others are jittery.")]
		public Effect effect = Effect.PerlinNoise;
		[Tooltip ("Defines which properties of the object's transform this shaker affects.")]
		public Target target = Target.Translation;
		[Tooltip ("Relative (default) reverses the last change before applying a new change. Absolute applies the full shake each frame and is used when another script is resetting the target values each frame.")]
		public Method method = Method.Relative;
		[Tooltip ("Modulates the amplitude over the duration from time 0.0 (start) to time 1.0 (duration)")]
		public AnimationCurve envelope = new AnimationCurve(new Keyframe(0.0f,0.0f), new Keyframe(0.02f,1.0f),new Keyframe(0.1f,1.0f),new Keyframe(1.0f,0.0f));
		[Tooltip ("Scales the amount of effect along each axis of this object's transform")]
		public Vector3 amplitude = Vector3.one * 0.1f;
		[Tooltip ("An offset applied proportional to the envelope")]
		public Vector3 origin;
		[Tooltip ("Use unscaled time when you want the shaker to work even when the game is paused (Time.timeScale is zero)")]
		public bool useUnscaledTime;
		[Tooltip ("Shake frequency in hertz. For most effects this will be one back-and-forth cycle (2π radians or 2 number changes) per period.")]
		public float frequency = 30;
		[Tooltip ("Time in seconds that this shaker is active. The envelope curve time range [0,1] maps over this duration.")]
		public float duration = 0.5f;
		private float timeStart;		
		private Vector3 offsetPrev;
		private float seed;
		private bool transient;

		public Shaker (Effect effect = Effect.PerlinNoise, Target target = Target.Translation)
			: this(effect, target, Vector3.one * 0.1f, 30.0f, 0.5f) { }

		public Shaker (Effect effect, Target target, Vector3 amplitude, float frequency = 30.0f, float duration = 0.5f)
		{
			this.effect = effect;
			this.target = target;
			this.method = Method.Relative;
			this.amplitude = amplitude;
			this.frequency = frequency;
			this.duration = duration;
			this.transient = false;					// must be marked as transient for use by cloneTransient
			this.timeStart = TimeNow + duration;
			this.offsetPrev = Vector3.zero;
			Seed();
		}
		float TimeNow			{ get { return useUnscaledTime ? Time.unscaledTime : Time.time; } }
		float TimeDelta			{ get { return useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime; } }

		public Shaker cloneTransient (Vector3 amplitudeNew, float frequencyNew = float.MaxValue, float durationNew = float.MaxValue)
		{			
			frequencyNew = frequencyNew == float.MaxValue ? frequency : frequencyNew;
			durationNew = durationNew == float.MaxValue ? duration : durationNew;
			return new Shaker(effect, target, amplitudeNew, frequencyNew, durationNew)
						{ method=method, envelope=envelope, origin=origin, transient=true };
		}

		public bool isComplete	{ get { return timeStart + duration <= TimeNow; } }
		public bool isTransient { get { return transient; } }

		public void Clear (Transform xfm)
		{
			adjustTransform(xfm, -offsetPrev);
			offsetPrev = Vector3.zero;
		}

		public void SetTimeAsSeconds (float sec)
		{
			timeStart = TimeNow - sec;
		}

		public void SetTimeAsFraction (float fract)
		{
			SetTimeAsSeconds(fract * duration);
		}

		public void Restart ()
		{
			SetTimeAsSeconds(0.0f);
		}

		public void Seed (float val = float.MaxValue)
		{
			seed = val == float.MaxValue ? Random.Range(0.0f, 65535.0f) : val; 
		}

		Material getMaterial (Transform xfm)
		{
			Renderer rndr = xfm.GetComponent<Renderer>();
			#if UNITY_EDITOR
			if (Application.isPlaying)
				return rndr.material;
			else
				return rndr.sharedMaterial;
			#else
			return rndr.material;
			#endif
		}

		void adjustTransform (Transform xfm, Vector3 offset)
		{
			switch (target) {
			case Target.Translation:
				xfm.localPosition += offset;
				break;
			case Target.Rotation:
				xfm.localEulerAngles += offset; // euler angles applied individually so they can exceed 360 deg
				break;
			case Target.Scaling:
				xfm.localScale += offset;
				break;
			case Target.UIFader:
				xfm.GetComponent<UIFader>().alpha += offset.x;
				break;
			case Target.MaterialTiling:
				getMaterial(xfm).mainTextureScale += (Vector2)offset;
				break;
			case Target.MaterialOffset:
				getMaterial(xfm).mainTextureOffset += (Vector2)offset;
				break;
			case Target.ImageColor:
				UIUtility.setImageColor(xfm.gameObject, UIUtility.getImageColor(xfm.gameObject) + new Color(offset.x, offset.y, offset.z));
				break;
			}
		}

		public void Update (Transform xfm, float fade = 1.0f)
		{
			Vector3 offset = Vector3.zero;
			float timeElapsed = TimeNow - timeStart;
			float ratio = timeElapsed / duration;
			float scale = envelope.Evaluate(ratio) * fade;
			if (scale != 0.0f) {
				float value = seed + (timeElapsed * frequency * 2.0f);
				int period = Mathf.FloorToInt(value);	// integer part of speed, for square and saw waves
				switch (effect) {
				case Effect.PerlinNoise:
					offset = new Vector3(
						Mathf.PerlinNoise(value, 0.0f),
						Mathf.PerlinNoise(0.0f, value),
						Mathf.PerlinNoise(value + (duration * frequency * 2.0f), 0.0f)
					);				// perlin noise (vs random) is smooth but still random
					offset *= 2.0f;
					offset -= Vector3.one; // perlin noise results are [0,1] so convert to [-1,1] range
					break;
				case Effect.RandomNumber:
					offset = new Vector3(
						Random.Range(-1.0f, 1.0f),
						Random.Range(-1.0f, 1.0f),
						Random.Range(-1.0f, 1.0f)
					);
					break;
				case Effect.SineWave:
					float angle = value * Mathf.PI;	// convert frequency (hertz, cycles per second) into angular velocity (radians per second)
					offset = Mathf.Sin(angle) * Vector3.one;
					break;
				case Effect.SquareWave:
					offset = (period & 0x1) == 0 ? Vector3.one : -Vector3.one;
					break;
				case Effect.SawWave: {
					float loop = (value - (period & 0x00ffffFE)); // value wraps from just below to just above one
					offset = ((1.0f - loop) * Vector3.one);
					} break;
				case Effect.SmoothSawWave: {
					float loop = (value - (period & 0x00ffffFE));
					offset = (Mathf.SmoothStep(1.0f, -1.0f, Mathf.SmoothStep(0.0f, 1.0f, 0.5f*loop))) * Vector3.one;
					} break;
				case Effect.Bounce: {
					float bounceAngle = value * Mathf.PI;
					offset = Mathf.Abs(Mathf.Sin(bounceAngle)) * Vector3.one;
					} break;
				}
				offset.Scale(amplitude); // element-wise amplitude
				offset += origin;
				offset *= scale;
			}

			if (method == Method.Absolute) {
				adjustTransform(xfm, offset);
				offsetPrev = Vector3.zero;
			}
			else if (method == Method.Velocity) {
				adjustTransform(xfm, offset * TimeDelta);
				offsetPrev = Vector3.zero;
			}
			else {
				adjustTransform(xfm, offset - offsetPrev);
				offsetPrev = offset;
			}
		}
	}

	public List<Shaker> shakers = new List<Shaker>(4);

	private bool running = false;
	private float timeFadeStart = float.MaxValue;
	private float durationFade = 1.0f;

	void Reset ()
	{
		shakers.Clear();
		shakers.Add (new Shaker(Shaker.Effect.PerlinNoise, Shaker.Target.Translation));
	}

	void OnEnable ()
	{
		if (startOnEnable) {
			SetAllShakersTimeAsSeconds(0.0f);
			Go();
		}
	}

	void OnDisable ()
	{
		Stop();
	}

	void Go ()
	{
		if (!running) {
			base.StartCoroutine(RunShake());
		}
		running = true;
	}

	public void Stop ()
	{
		base.StopAllCoroutines();

		// Shakers were modifying the transforms of UI objects which were not properly resetting the layout.
		if (transform != null) {
			for (int i = 0; i < shakers.Count; ++i) {
				var shaker = shakers[i];
				shaker.Clear(transform);
				if (shaker.isTransient) {
					shakers.RemoveAt(i);
					--i;
				}
			}
		}
		running = false;
		timeFadeStart = float.MaxValue; // no fade
	}

	IEnumerator RunShake ()
	{
		for (;;) {
			float fade = Mathf.Clamp01((durationFade - (Time.time - timeFadeStart)) / durationFade);
			int active = shakers.Count;
			for (int i = 0; i < shakers.Count; ++i) {
				var shaker = shakers[i];
				if (shaker.isComplete || fade == 0.0f) {
					shaker.Clear(transform);
					--active;
					if (shaker.isTransient) {
						shakers.RemoveAt(i);
						--i;
					}
				}
				else {
					shaker.Update(transform, fade);
				}
			}
			if (active <= 0)
				break;

			yield return null;
		}
		if (eventShakingFinished != null)
			eventShakingFinished(this);
		Stop();
		if (destroyOnComplete)
			Destroy(gameObject);
	}

	public ShakeIt AddShaker (Shaker shaker, bool startPlaying = true)
	{
		shakers.Add(shaker);
		if (startPlaying) {
			shaker.SetTimeAsSeconds(0.0f);
			Go();
		}
		return this;
	}

	public ShakeIt StartShaking (int index = -1, float fromTime = 0.0f)
	{
		if (index < 0)
			SetAllShakersTimeAsSeconds(fromTime);
		else
			shakers[index].SetTimeAsSeconds(fromTime);
		timeFadeStart = float.MaxValue; // no fade
		Go();
		return this;
	}

	public void SetAllShakersTimeAsSeconds (float sec)
	{
		shakers.ForEach(s => s.SetTimeAsSeconds(sec));
		if (anyIncompleteShakers)
			Go();
	}

	public void SetAllShakersTimeAsFraction (float fract)
	{
		shakers.ForEach(s => s.SetTimeAsFraction(fract));
		if (anyIncompleteShakers)
			Go();
	}

	public bool anyIncompleteShakers
	{
		get {
			for (int i=0; i < shakers.Count; ++i)
				if (!shakers[i].isComplete)
					return true;
			return false;
		}
	}

	public void BeginFadeOut (float timeToFade)
	{
		timeFadeStart = Time.time;
		durationFade = timeToFade;
	}

	public void AdjustScaleForSpriteSize (Sprite sprite)
	{
		float xSpriteRatio = sprite.rect.width / sprite.textureRect.width;
		foreach (Shaker shaker in shakers)
			if (shaker.target == Shaker.Target.Scaling)
				shaker.amplitude *= xSpriteRatio;
	}
}
