/*
 * Keeps a list of spawned effect objects and returns each to its pool, or destroys it, once its
 * expiry time passes. Spawn parents and places the object. Particle effects get a zoom-based
 * scale, a color and a lifetime equal to their duration. Missiles stay until reaching their target
 * calls Remove with a delay. Cleanup clears everything at once.
 */
using UnityEngine;

public class EffectsManager : MonoBehaviour {
	public CameraZoomRelative zoomerForScale;

	/// <summary>
	/// A struct, so changes made through a copy must be written back into the list.
	/// </summary>
	struct ActiveEffect
	{
		public GameObject obj;
		public ObjectPool pool;
		public float timeToDie;
		public bool useUnscaledTime;

		public ActiveEffect(ObjectPool pool)
		{
			this.pool = pool;
			this.obj = pool.TakeFrom();
			this.timeToDie = float.MaxValue;
			// Effects spawned while time is stopped expire on the unscaled clock, otherwise they
			// would not time out until time resumes.
			this.useUnscaledTime = Time.timeScale == 0;
		}

		public void SetLifetime(float life)
		{
			if (useUnscaledTime)
				this.timeToDie = Time.unscaledTime + life;
			else
				this.timeToDie = Time.time + life;
		}
	}

	ListFast<ActiveEffect> active = new ListFast<ActiveEffect>();

	public void Cleanup()
	{
		int count = active.Count;
		for (int i = 0; i < count; i++)
		{
			var ae = active[i];
			GameObject g = ae.obj;
			// Skips objects that have already been destroyed elsewhere.
			if (g)
			{
				if (ae.pool != null)
				{
					ae.pool.GiveBack(g);
				}
				else
					GameObject.Destroy(g);
			}
		}
		active.Clear();
	}

	public GameObject Spawn(ObjectPool pool, Transform parent, Vector3 position, Color color)
	{
		ActiveEffect item = new ActiveEffect(pool);
		GameObject g = item.obj;
		g.transform.SetParent(parent, false);
		g.transform.position = position;

		var seek = g.GetComponent<MissileSeeking>();
		if (seek)
		{
			seek.eventOnReachedTarget += OnMissileReachedTarget;
		}
		else
		{
			var ps = g.GetComponent<ParticleSystem>();
			if (ps)
			{
				if (zoomerForScale)
				{
					float scale = zoomerForScale.zoomRatio;
					g.transform.localScale = new Vector3(scale, scale, scale);
				}
				var main = ps.main;
				main.startColor = color;
				item.SetLifetime(main.duration);
				ps.Play();
			}
		}

		active.Add(item);

		return g;
	}

	void OnMissileReachedTarget(MissileSeeking missile)
	{
		float delay = 0f;
		ParticleSystem ps = missile.GetComponentInChildren<ParticleSystem>();
		if (ps)
		{
			// Delays removal by the particles' constant start lifetime so particles already
			// emitted can finish.
			delay = ps.main.startLifetime.constant;
		}

		Remove(missile.gameObject, delay);
	}

	/// <summary>
	/// Removes the specified the specified effect object.
	/// </summary>
	public bool Remove(GameObject objFX, float delay = 0f)
	{
		int count = active.Count;
		for (int i = count - 1; i >= 0; i--)
		{
			if (active[i].obj == objFX)
			{
				var ev = active[i];
				ev.SetLifetime(delay);
				active[i] = ev;
				return true;
			}
		}
		return false;
	}

	void Update()
	{
		float t = Time.time;
		float ut = Time.unscaledTime;

		int count = active.Count;

		// Walking backwards keeps the entries below i in place when entry i is removed.
		for (int i = count - 1; i >= 0; i--)
		{
			var ev = active[i];
			// For example, an effect spawned at time 10 with duration 2 has timeToDie 12 and is
			// removed on the first frame after 12.
			if (ev.useUnscaledTime && ut > ev.timeToDie || !ev.useUnscaledTime && t > ev.timeToDie)
			{
				GameObject g = ev.obj;
				if (ev.pool != null)
				{
					ev.pool.GiveBack(g);
				}
				else
				{
					GameObject.Destroy(g);
				}
				active.RemoveAtUnordered(i);
			}
		}
	}

	public delegate void ForEachAction(GameObject effect);

	/// <summary>
	/// Iterates through effects of the specified pool - useful for performing the same operation like changing material or color.
	/// </summary>
	public void ForEach(ObjectPool pool, ForEachAction action)
	{
		int count = active.Count;
		for (int i = count - 1; i >= 0; i--)
		{
			if (active[i].pool == pool)
			{
				action.Invoke(active[i].obj);
			}
		}
	}
}
