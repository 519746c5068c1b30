using UnityEngine;
using static Foam;
using VectorExtensions;

// A cell that drifts among the foam cells causing some kind of modification
// to passing faded foam cells, for example a Jelly Crab cell will seek to crab around
// a cell and paralyze it while it does so.

public class AI_Predator : AI_Swim
{
	[Header("Predator")]
	public float distPivotToEdge = 0.3f;
	public float proximityToGoal = 0.1f;
	public float radiusOfLapAnim = 0.3f;
	float angleOfLap;
	public string soundSeePrey;
	public string soundCatchPrey;
	public string soundOnNotice;
	public string soundOnLost;

	protected bool canPlayNoticeSound = true;
	protected bool canPlayLostSound = true;
	
	void onGoalNextLapAngle(AI_Swim who)
	{
		angleOfLap -= 45 * Mathf.Deg2Rad;
	}

	/// <summary>
	/// Prey is any swimming marker that is not a predator, so predators never hunt each other.
	/// </summary>
	static bool isPrey(Marker m) 
	{
		return m.componentWithAI is AI_Swim && !(m.componentWithAI is AI_Predator);
	}
	
	protected void Start()
	{
		base.Start();

		// Make distances proportially less if this cell is also small
		distPivotToEdge *= sizeFactor;
		radiusOfLapAnim *= sizeFactor;
		proximityToGoal *= sizeFactor;
	}

	protected void Update()
	{
		// Destroy predators when too far outside bounds (and don't set back on track)
		// shouldn't see much, if any at all.

		float rad = calculateRadiusOutOfBounds();
		// Compared squared, against distance from the origin. With no game the radius is huge, so
		// the predator is never removed.
		rad *= rad;

		if(transform.position.sqrMagnitude > rad)
		{
			if(marker.game)
				marker.game.removeMarker(marker);

			return;
		}

		base.Update();
	}

	protected float calculateRadiusOutOfBounds()
	{
		if(marker == null || marker.game == null)
			return 1e24f;

		Rect rw = ScreenAspectManager.screenRectWorld;

		float maxDistanceMinimum = 0.5f * Vector2.Distance(rw.max, rw.min);

		return Mathf.Max(maxDistanceMinimum, marker.game.ringOuter.outerScaled * 1.2f);
	}

	protected void FixedUpdate()
	{
		// Cleared every step; whether it is still null decides whether the next stage runs.
		onSwimGoal = null;
		bool forciblyAngry = false;

		// This predator has no cell, so it cannot swim towards a marker or edge.
		//	Play the lost sound once and stop steering.
		if(marker.cell == null)
		{
			// The lost sound plays once until idle behaviour re-arms it.
			if(canPlayLostSound)
            {
                Fabric.EventManager.Instance.PostEvent(soundOnLost, gameObject);
				canPlayLostSound = false;
            }

			return;
		}

		velocitySpeedup = 1.0f;

		// Swim to a marker we spot...
		if(marker.game.isActiveGame)
		{
			for(int ix = 0, ct = marker.game.countMarkers; ix < ct; ix++)
			{
				Marker m = marker.game.getMarker(ix);
				
				// Prey inside the predator's own cell takes priority over breaking into a
				// neighbour.
				if(m.cell == marker.cell && isPrey(m))
				{
					pointSwimTowards = m.transform.localPosition;
					onSwimGoal = thenDoNothing;
					radiusToGoal = proximityToGoal;
					
					forciblyAngry = true;
					break;
				}
			}
		}

		// Swim to an edge we spot...
		if(onSwimGoal == null && marker.game.isActiveGame)
		{
			edgePts.Clear();
			foreach(Marker m in marker.neighbors)
			{
				if(isPrey(m))
				{
					Edge e = marker.cell.findCommonEdge(m.cell);

					if(e != null)
						edgePts.Add( new EdgeCandidate(e, e.calculateArcPoint(marker.cell, 0.5f)) );
				}
			}
			
			if(edgePts.Count > 0)
			{
				int ix = EdgeCandidate.FindClosestTo(edgePts, transform.localPosition);
				
				// Aims off the edge midpoint by distPivotToEdge along perpApprox. Reaching it
				// breaks the edge toward the prey, at double speed.
				pointSwimTowards = edgePts[ix].point + distPivotToEdge * edgePts[ix].edge.perpApprox(marker.cell);
				// Held in a local so the callback breaks the edge chosen in this step.
				Edge edge = edgePts[ix].edge;
				onSwimGoal = delegate(AI_Swim who) {
				    MusicManager.current.QuickDropToLowestIntensity();
                    Fabric.EventManager.Instance.PostEvent(soundSeePrey);
					marker.game.breakFoamEdge(edge);};
				velocitySpeedup = 2.0f;
				radiusToGoal = proximityToGoal;

				//play music
				if(canPlayNoticeSound)
				{
                    Fabric.EventManager.Instance.PostEvent(soundOnNotice, gameObject);
				    MusicManager.current.intensity = 3;
				    canPlayNoticeSound = false;
				}
				
				forciblyAngry = true;
			}
		}

		// Idle swim behavior
		if(onSwimGoal == null)
		{
			UpdateIdleBehavior();
		}
		else
		{
			// Update orientation for the targeted swim
			orientation = (pointSwimTowards - (Vector2)transform.localPosition).normalized;
		}

		// Move that fish!!
		base.FixedUpdate();

		// Animate a bit faster
		if(forciblyAngry)
		{
			anim.SetInteger("intensity", 2);

			if(marker.game.hud.attributesBar)
				marker.game.hud.attributesBar.RevokeOffer(BonusOffer.None);
		}
	}

	protected virtual void UpdateIdleBehavior()
	{
		Vector2 pivot = marker.cell.calculateCenter();

		// Each time it gets within 40% of the radius the lap angle steps 45 degrees clockwise, so
		// eight goals make a full circle.
		pointSwimTowards = pivot + Vector2.right.Rotate(angleOfLap) * radiusOfLapAnim;
		onSwimGoal = onGoalNextLapAngle;
		radiusToGoal = radiusOfLapAnim * 0.4f;
		
		orientation = (pointSwimTowards - (Vector2)transform.localPosition).normalized;

		canPlayNoticeSound = true;
		canPlayLostSound = true;
	}

	protected void OnCollisionEnter2D(Collision2D c)
	{
		if(marker.cell != null && marker.game.isActiveGame)
		{
			base.OnCollisionEnter2D(c);
			
			Marker m = c.gameObject.GetComponent<Marker>();
			
			if(m && isPrey(m))
			{
				if(!marker.happy)
                    Fabric.EventManager.Instance.PostEvent(soundCatchPrey);

				marker.happy = true;
			}
		}
	}

	struct EdgeCandidate
	{
		public Vector2 point;
		public Edge edge;

		public EdgeCandidate(Edge e, Vector2 p)
		{
			point = p;
			edge = e;
		}

		public static int FindClosestTo(ListFast<EdgeCandidate> list, Vector2 pos)
		{
			float closestDist = float.MaxValue;
			// Returns -1 for an empty list; the only caller checks Count first.
			int ix = -1;

			for(int i = 0, ct = list.Count; i < ct; i++)
			{
				EdgeCandidate ec = list[i];
				float dist = Vector2.SqrMagnitude(pos - ec.point);
				
				if(dist < closestDist)
				{
					closestDist = dist;
					ix = i;
				}
			}
			
			return ix;
		}
	}

	ListFast<EdgeCandidate> edgePts = new ListFast<EdgeCandidate>(32);
}
