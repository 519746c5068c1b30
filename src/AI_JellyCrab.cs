/*
 * Replaces the predator's idle lap with fussing over one edge of its cell: it picks an edge long
 * enough, swims to a point distPivotToEdge back from that edge's arc midpoint, faces the edge, and
 * plays the eat animation. A small chance on each goal callback clears the choice so a new edge is
 * picked. With no cell, or no edge passing the length test, it plays a slower plain swim.
 */
using UnityEngine;
using static Foam;
using VectorExtensions;

public class AI_JellyCrab : AI_Predator
{
	/// <summary>
	/// int.MaxValue means no edge is chosen; it also forces a new pick whenever the cell has fewer
	/// edges than the stored index.
	/// </summary>
	int indexEdgeToFussOver = int.MaxValue;
	
	protected void FixedUpdate()
	{
		base.FixedUpdate();

		if(anim.GetInteger("intensity") > 1)	// Stop eat-eat animation if an edge breaks
			anim.SetBool("eat", false);
	}

	protected override void UpdateIdleBehavior()
	{
		canPlayNoticeSound = true;
		canPlayLostSound = true;

		if(marker.cell == null)
		{
			DoIdleSwimAnimation();
			return;
		}

		int ct = marker.cell.edges.Count;

		if(indexEdgeToFussOver >= ct)
			findRandomEdgeToFussOver(marker.cell);
		
		if(indexEdgeToFussOver >= ct)
		{
			DoIdleSwimAnimation();
			return;
		}
		
		Edge e = marker.cell.edges[indexEdgeToFussOver];

		orientation = -e.perpApprox(marker.cell);
		// The goal lies distPivotToEdge behind the midpoint along the facing direction, so
		// arriving leaves the crab facing the edge.
		pointSwimTowards = e.calculateArcPoint(e.start, 0.5f) - distPivotToEdge * orientation;

		onSwimGoal = onGoalDoFussing;
		radiusToGoal = proximityToGoal;
		
		anim.SetInteger("intensity", 1);
		anim.SetFloat("speed", 1);
	}

	void onGoalDoFussing(AI_Swim who)
	{
		// At 0.004 per callback, about 250 callbacks pass on average before a new edge is chosen.
		if(Random.value < 0.004f) // [To match the animation frequency of the arcade]
		{
			indexEdgeToFussOver = int.MaxValue;
			anim.SetBool("eat", false);
		}
		else
			anim.SetBool("eat", true);
	}

	void DoIdleSwimAnimation()
	{
		anim.SetBool("eat", false);
		anim.SetInteger("intensity", 1);
		anim.SetFloat("speed", 0.7f); // [6.7/9.5]
	}

	void findRandomEdgeToFussOver(Cell cell)
	{
		indexEdgeToFussOver = int.MaxValue;

		int ct = cell.edges.Count;

		// An edge's chord must be at least distPivotToEdge long.
		float needSqrDist = Mathf.Pow(distPivotToEdge * 1, 2);

		// Makes as many random picks as the cell has edges, with repeats, so a suitable edge can
		// be missed; the index then stays int.MaxValue.
		for(int tries = ct; tries > 0; tries--)
		{
			int ixedge = Random.Range(0, ct);
			Edge e = cell.edges[ixedge];

			Vector2 p1 = e[cell, 0].point, p2 = e[cell, 1].point;

			if(Vector2Extensions.DistanceSqTo(p1, p2) < needSqrDist)
				continue;

			indexEdgeToFussOver = ixedge;
			break;
		}
	}
}
