using UnityEngine;
using Fabric;

/// <summary>
/// Steers a starfish inside its cell each physics step: flee a predator in the same cell, otherwise
/// pursue its goal, otherwise settle at the cell center.
/// </summary>
public class AI_Star : AI_Swim {
	[Header("Star AI")]
	public Goal goal = Goal.None;
	public string soundOnHappy;
	public string soundOnFear;
	public string soundOnNotice;

	// HINT: radiusOfSafety < radiusToEdge

	public float radiusToEdge				= 0.17f;	// If a crab is within this distance of an edge someone's trying to escape on, then push them out of the way
	public float radiusOfSafety				= 0.05f;	// If star represents star is protecting an edge from marker.cell, the radius around him which is considered safe

	private bool gotoCenter					= true;
	private bool canPlayFearSound			= true;
	private bool canPlayNoticeSound			= true;

	public enum Goal {		// Priority over my marker if...
		None			= 0,	// ...goal isn't set, or its the sammy starfish which doesn't have an immediate goal
		JoinOthers		= 1,	// ...I'm facing another star AND no other marker is facing ME
		Escape			= 2		// ...always, because he wants to escape FIRST and do NOTHING ELSE
	};

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// INITIALIZATION AND MONOBEHAVIOR OVERRIDES

	protected new void Start(){
		// Must run before the radii are scaled, because the base computes sizeFactor as the scale
		// ratio since Awake.
		base.Start();

		// Compute the various radii taking into account size factor from level.json, etc
		radiusToEdge *= sizeFactor;
		radiusOfSafety *= sizeFactor;
	}

	// This function is called every fixed framerate frame, if the MonoBehaviour is enabled.
	// It should be taken into account that the physics engine has a fixed update time of 
	//	0.02s (50 fps), while the rendering engine can have a variable framerate
	protected new void FixedUpdate(){

		// With no cell there is no center or edge to swim to, so only the mood and a single fear
		// sound are updated.
		if(marker.cell == null){
			// If we're not assigned to a cell, we're foobar and should only escape
			marker.happy = (goal == Goal.Escape);
			if(!marker.happy
				&& canPlayFearSound){
				EventManager.Instance.PostEvent(soundOnFear,gameObject);
				canPlayFearSound = false;
			}
			return;
		}

		// Most importantly, We're swimming to the center of our cell
		onSwimGoal = null;
		// Cleared every step so that each branch below decides afresh; a null onSwimGoal later
		// means nothing has claimed this step yet.
		radiusToGoal = radiusOfSafety;

		// If there's a predator
		bool startEscapePlan = true;
		// A predator in the same cell overrides every goal, including Escape, and blocks
		// JoinOthers through startEscapePlan.
		int markerCount = marker.game.countMarkers;
		for(int index = 0; index != markerCount; ++index){
			Marker other = marker.game.getMarker(index);
			if(other.cell == marker.cell
				&& other.componentWithAI is AI_Predator){
				if(canPlayFearSound){
					EventManager.Instance.PostEvent(soundOnFear,gameObject);
					canPlayFearSound = false;
				}
				// Swims radiusToEdge away from the predator; thenDoNothing keeps locomotion active
				// without firing any action on arrival.
				Vector3 away = transform.localPosition - other.transform.localPosition;
				away.Normalize();
				pointSwimTowards = transform.localPosition + (away * radiusToEdge);
				onSwimGoal = thenDoNothing;
				marker.happy = false;
				startEscapePlan = false;
				break;
			}
		}
		
		if(onSwimGoal == null){
			if(goal == Goal.Escape){

				Foam.Edge edge = marker.findOutsideEdge();
				if(edge != null){
					if(canPlayNoticeSound){
						EventManager.Instance.PostEvent(soundOnNotice,gameObject);
						canPlayNoticeSound = false;
					}

					// Aims at the middle of the outside edge's arc; on arrival the edge is broken
					// so the star can leave the board.
					pointSwimTowards = edge.calculateArcPoint(marker.cell,0.5f);
					onSwimGoal = delegate {
						EventManager.Instance.PostEvent(soundOnHappy,gameObject);
						marker.game.breakFoamEdge(edge);
					};
					radiusToGoal = radiusToEdge;
				}
			}else if(goal == Goal.JoinOthers && startEscapePlan){

				// Find the edge where this star is closest to joining up with a friendly AI_Star
				Marker.NeighborEnumerable markersWhoCouldHelp = marker.neighbors;
				// Takes the first neighbouring star that shares an edge, not necessarily the
				// nearest one.
				Foam.Edge edgeFriend = null;
				foreach(Marker closeHelpful in markersWhoCouldHelp){
					if(closeHelpful.componentWithAI is AI_Star){
						Foam.Edge edgeBetween = marker.cell.findCommonEdge(closeHelpful.cell);
						if(edgeBetween != null){
							edgeFriend = edgeBetween;
							break;
						}
					}
				}
			
				// If there is, make sure there's no other predator lurking around the edge as well
				if(edgeFriend != null){
					// A predator on the far side of that same edge cancels the plan, so the star
					// does not open its cell to the predator.
					foreach(Marker dangerous in markersWhoCouldHelp){
						if(dangerous.componentWithAI is AI_Predator
							&& marker.cell.findCommonEdge(dangerous.cell) == edgeFriend){
							edgeFriend = null;
							break;
						}
					}
					
					// Found a productive place to go -- so escape that way
					if(edgeFriend != null){
						if(canPlayNoticeSound){
							EventManager.Instance.PostEvent(soundOnNotice,gameObject);
							canPlayNoticeSound = false;
						}

						pointSwimTowards = edgeFriend.calculateArcPoint(marker.cell,0.5f);
						onSwimGoal = delegate {		// Break the foam edge when we reach there
							marker.game.breakFoamEdge(edgeFriend);
							EventManager.Instance.PostEvent(soundOnHappy,gameObject);
						};
						radiusToGoal = radiusToEdge;
					}
				}
				
				// Otherwise, check to see if I'm close to a friendly star
				if(onSwimGoal == null){
					// Being in the same cell as another star counts as having joined; the star
					// then just returns to the center.
					markerCount = marker.game.countMarkers;
					for(int index = 0; index != markerCount; ++index){
						Marker other = marker.game.getMarker(index);
						if(other != marker
							&& other.cell == marker.cell
							&& other.componentWithAI is AI_Star){
							marker.happy = true;
							gotoCenter = true;
							break;
						}
					}
				}
			}

			// gotoCenter is set by collisions and cleared on arrival, which also re-arms the fear
			// and notice sounds for the next threat.
			if(gotoCenter && onSwimGoal == null){
				pointSwimTowards = marker.cell.calculateCenter();
				onSwimGoal = delegate {
					gotoCenter = false;
					canPlayFearSound = true;
					canPlayNoticeSound = true;
				};
			}
		}
		// Heading always points at the current target, even when onSwimGoal is null and the base
		// skips locomotion.
		orientation = (pointSwimTowards - (Vector2)transform.localPosition).normalized;
		base.FixedUpdate();
	}

	/// <summary>
	/// Bumping a wall sends the star back to its center on the next step.
	/// </summary>
	protected override void onCellCollision(Collision2D c){
		gotoCenter = true;
	}
	protected override void onMarkerCollision(Collision2D c,Marker m){
		if(m.componentWithAI is AI_Star){
			gotoCenter = true;
		}
	}
}
