using System;
using System.Collections.Generic;
using UnityEngine;
using VectorExtensions;

/// <summary>
/// Spawns urchins toward bubbles that pass the inner ring, sends them away when the foam is back
/// inside, and escalates to an attack once one pops a bubble.
/// </summary>
public class UrchinManager : MonoBehaviour {
	public GameController game;

	public GameObject prefabUrchin;
	public Sprite[] urchinSprites;

	[Tooltip("After this time, the urchins will be close enough to pop the cluster")]
	public float maxOutOfBoundsTime = 3f;
	public float delayBeforeCheck = 2f;

	[Tooltip("GameController will use this interval for match checking when urchins are threatening the bubbles")]
	public float intervalMatchOnThreat = 0.5f;

	[Tooltip("Violations within this distance have a preference for nearby urchins")]
	public float nearbyViolationDistance = 2f;

	[Header("Attack Sequence")]
	public float timeMaxForAttack = 5f;

	public float delayBeforeFaultScreen = 1f;

	[Header("Group Audio")]
	[Fabric.FabricEvent]
	public string audioGroupAppear;
	[Fabric.FabricEvent]
	public string audioGroupAttack;
	[Fabric.FabricEvent]
	public string audioGroupRetreat;

	private ObjectPool urchinPool;
	private List< AI_Urchin > urchins;

	private RingBoundaryMesh boundary;
	private float timeViolationStarted;
	private float timeToBeginCheck;

	private enum AttackState {
		Peaceful,
		Attacking,
		Retreating
	}
	private AttackState attackState;
	private float timeOfAttackStart;

	private struct Violation {
		public Foam.Cell cell;
		public Vector2 point;
		public int numInner;
		public float score;
		
		public static int Compare( Violation a, Violation b ){
			// Sorts by score descending, so the strongest violation comes first.
			return a.score > b.score ? -1 : a.score == b.score ? 0 : 1; 
		}
	}
	private List<Violation> violations = new List<Violation>(32);

	public bool isActiveThreat{ 
		get{
			// if stuff goes bad, they can return needlessly
			if(gameObject.activeSelf){
				for(int i = 0, imax = urchins.Count; i < imax; ++i){
					AI_Urchin urchin = urchins[i];
					if(urchin.isAttacking || urchin.cellToWatch != null){
						return true;
					}
				}
			}
			return false;
		}
	}

	public void resetOutOfBoundsTimer(){
		// Zero means no violation is timed, so resetting only restarts a timer already running.
		if(timeViolationStarted > 0f){
			timeViolationStarted = Time.time;
		}
	}

	public void clear(){
		// some may have already returned themselves, 
		// so it's important to let each instance handle their own object pool
		for(int i = 0, imax = urchins.Count; i < imax; ++i){
			AI_Urchin urchin = urchins[i];
			urchinPool.GiveBack(urchin.gameObject);
		}
		urchins.Clear();
		attackState = AttackState.Peaceful;
		timeViolationStarted = 0f;
		timeToBeginCheck = Time.time + delayBeforeCheck;

		// Shuffling varies which sprites appear first each round.
		ArrayExtensions.Extensions.Shuffle<Sprite>( urchinSprites );
	}
	
	void Awake(){
		urchinPool = new ObjectPool(prefabUrchin, 32);
		boundary = game.ringOuter;
		urchins = new List<AI_Urchin>(urchinSprites.Length);
		clear();
	}

	void Update(){
		// UI may not be using UrchinManager
		if(game.foam == null){
			return;
		}

		Foam foam = game.foam;
		SmallestEnclosingCircle sec = foam.sec;

		if( attackState == AttackState.Attacking ){
			// if infinite, then any bubble popped will damage the ring
			if(game.level.isInfinite){
				// Infinite levels retreat once the foam is back under 95% of the inner ring or
				// empty; the margin keeps it from re-triggering right at the edge.
				if(sec.radius < boundary.innerScaled * 0.95f || foam.cells.Count == 0){
					startAttackRetreat();
				}
			}
			// if not infinite, pressure is building until the time limit has expired
			else{
				// This runs every frame once the limit passes, so the fault screen is requested
				// repeatedly.
				if(Time.time > timeOfAttackStart + timeMaxForAttack || foam.cells.Count == 0){
					game.setupFaultScreen(delayBeforeFaultScreen, UIFaultScreen.Reason.BoundaryFault);
				}
			}
		}

		// Urchins leave outside active play, during the start delay, or when the foam fits inside
		// the ring while peaceful.
		if( ! game.isActiveGame
		                || (sec.radius <= boundary.innerScaled && attackState == AttackState.Peaceful )
		                || Time.time < timeToBeginCheck ){
			sendAwayAllUrchins();
			return;
		}
		
		// The timer tracks only bodies past the outer ring; bodies merely past the inner ring
		// still create violations.
		bool haveOutside = searchForBoundaryViolations(foam);
		if(!haveOutside){
			timeViolationStarted = 0f;
		}else if(timeViolationStarted == 0f){
			timeViolationStarted = Time.time;
		}
		float check = 1f / maxOutOfBoundsTime;
		float rangeBoundary = 1.3f;
		float speedUpRate = 0.2f;

		// as bubbles escape the ring, more urchins will become visible
		int desiredUrchins = Mathf.Clamp(violations.Count, 0, urchinSprites.Length);
		int existingUrchins = urchins.Count;
		for(; existingUrchins < desiredUrchins; ++existingUrchins){
			GameObject instance = urchinPool.TakeFrom();
			instance.transform.SetParent(transform);
			AI_Urchin urchin = instance.GetComponent<AI_Urchin>();
			assignSprite(urchin);
			urchin.initialize(foam);
			
			urchins.Add(urchin);

			// The appear sound plays only when the first urchin of a group arrives.
			if(existingUrchins == 0){
				Fabric.EventManager.Instance.PostEvent(audioGroupAppear);
			}
		}
		
		for(int i = 0; i < existingUrchins; ++i){
			AI_Urchin urchin = urchins[i];
			Violation vio;
			
			// go after violators
			if(attackState == AttackState.Peaceful){
				// An urchin keeps its watched cell if it still violates; otherwise it takes the
				// nearest free violation.
				if( findViolation(urchin.cellToWatch, out vio) || findViolation(urchin, out vio) ){
					// could be re-assigned to a different cell
					if(urchin.initPosition){
						// every urchin approaching from the side mush only stop once off screen
						// allow some bubbles to pop
						Vector2 violSpawn = vio.point * rangeBoundary;
				
						// don't spawn directly on top of the target location
						Ray violRay = new Ray(Vector3.zero, vio.point);
						Vector2 edge = ScreenAspectManager.EdgeFromInsideRay(violRay) * 1.1f;
						// Spawning uses whichever is farther, 1.3 times the point or just past the
						// screen edge, so urchins enter from off screen.
						urchin.transform.localPosition = violSpawn.sqrMagnitude > edge.sqrMagnitude ? violSpawn : edge;
						
						urchin.initPosition = false;
					}

					// The approach range closes from 1.3 toward a floor of 0.3 while outside; with
					// a 3 s limit it reaches 1.1 after 3 s.
					float range = timeViolationStarted == 0f ? rangeBoundary : Mathf.Max( 0.3f, rangeBoundary - speedUpRate * (Time.time - timeViolationStarted) * check );
					urchin.swimToViolation(vio.cell, vio.point * range);
				}else if(urchin.cellToWatch != null){
					urchin.swimOffScreen( new AI_Swim.OnGoalReached(whenOffScreen) );
				}
			} 

			// violence check
			Foam.Cell cell = foam.findCellAt(urchin.hitHeading);
			if(cell != null){
				handleCellHit(cell);
			}
			// Side hit points count only once an attack has begun.
			if(attackState != AttackState.Peaceful){
				cell = foam.findCellAt(urchin.hitLeft);
				if(cell){
					handleCellHit(cell);
				}
				cell = foam.findCellAt(urchin.hitRight);
				if(cell){
					handleCellHit(cell);
				}
			}
		}
	}

	private void handleCellHit( Foam.Cell cell ){
		game.popBubble(cell);
		
		// did we just get attacked?
		if(attackState == AttackState.Peaceful){
			// The first hit switches to Attacking and makes every urchin join in.
			game.failureInProgress();
			
			attackState = AttackState.Attacking;
			
			timeOfAttackStart = Time.time;
			
			Fabric.EventManager.Instance.PostEvent(audioGroupAttack);
		}
		
		// if attacking, then other urchins can join in on the fun
		if(attackState == AttackState.Attacking){
			// for level 13 case, the clanner and the urchin appear simultaneously,
			// on another test case, just one urchin was attacking the ring 
			// while two others were attacking the bubbles
			for(int i = 0, imax = urchins.Count; i < imax; ++i){
				AI_Urchin urchin = urchins[i];
				// urchins might already be going into attack mode; don't interrupt
				if(!urchin.isAttacking){
					urchin.beginAttack();
				}
			}
		}
	}

	private void startAttackRetreat(){
		// can only go into retreat mode if we were in attack mode
		if(attackState != AttackState.Attacking){
			return;
		}

		game.failureRecovery();

		attackState = AttackState.Retreating;
		for(int i = 0, imax = urchins.Count; i < imax; ++i){
			AI_Urchin urchin = urchins[i];
			urchin.endAttack();
		}
		
		sendAwayAllUrchins();
	}

	private void sendAwayAllUrchins(){
		timeViolationStarted = 0f;

		bool anySentAway = false;
		for(int i = 0, imax = urchins.Count; i < imax; ++i){
			AI_Urchin urchin = urchins[i];
			anySentAway |= urchin.swimOffScreen( new AI_Swim.OnGoalReached(whenOffScreen) );
		}
		
		if(anySentAway){
			Fabric.EventManager.Instance.PostEvent(audioGroupRetreat);
		}
	}
	
	private void whenOffScreen( AI_Swim ai ){
		AI_Urchin urchin = ai as AI_Urchin;
		urchins.Remove( urchin );
		urchinPool.GiveBack( ai.gameObject );
		// The group turns peaceful only when the last retreating urchin leaves screen.
		if(attackState == AttackState.Retreating && urchins.Count == 0){
			attackState = AttackState.Peaceful;
		}
	} 

	private void assignSprite(AI_Urchin urchin){
		Sprite sprite = null;
		// Takes the first sprite no current urchin uses; if all are used, the last sprite is
		// reused.
		for(int i = 0, go = 0; i < urchinSprites.Length && go == 0; ++i){
			sprite = urchinSprites[i];
			go = 1;
			for(int j = 0; j < urchins.Count; ++j){
				AI_Urchin existing = urchins[j];
				if(existing.GetComponent<SpriteRenderer>().sprite == sprite){
					go = 0;
					break;
				}
			}
		}
		urchin.GetComponent<SpriteRenderer>().sprite = sprite;
	}

	private bool searchForBoundaryViolations(Foam foam){
		bool vertical = ScreenAspectManager.width < ScreenAspectManager.height;

		float rInner = boundary.innerScaled;
		float rInner2 = rInner * rInner;
		float rOuter2 = boundary.outerScaled * boundary.outerScaled;
		float innerCheck = 1f / rInner;
		// Distance is normalised over inner ring to 5% past the outer ring.
		float innerOuterCheck = 1f / (boundary.outerScaled * 1.05f - rInner);// 5% off screen is max for calc weighting
		float countRate = 0.01f;

		violations.Clear();
		bool trueBreak = false;
		
		// no breaching outwards
		int imax = foam.edges.Count;
		for(int i = 0; i < imax; ++i){
			Foam.Edge edge = foam.edges[i];

			// only the outermost edges are worth analyzing
			if(edge.isOutside){
				Vector2 center = Vector2.zero;
				int counter = 0;
				for(int j = 0; j < edge.countBodies; ++j){
					Vector2 pos = edge.bodies[j].position;
					float radSq = pos.sqrMagnitude;
					// Only bodies beyond the inner ring count; their average becomes the violation
					// point.
					if(radSq > rInner2){
						++counter;
						center += pos;
						if(radSq > rOuter2){
							trueBreak = true;
						}
					}
				}
				if(counter > 0){
					Vector2 final = center * (1f / counter);

					float score = 0f;
					// vertical versus horizontal alignment based on ring
					// minimum is ~0.414
					score += 1f - (vertical ? Mathf.Abs(final.x) : Mathf.Abs(final.y)) * innerCheck;
					// distance from center
					score += (final.magnitude - rInner) * innerOuterCheck;
					score += counter * countRate;

					// even weight
					score *= 0.3333f;
					violations.Add( new Violation(){cell = edge.insideCell, point = final, numInner = counter, score = score} );
				}
			}
		}

		violations.Sort(Violation.Compare);
		
		return trueBreak;
	}

	private bool findViolation(Foam.Cell cell, out Violation vio){
		int index = getViolationIndex(cell);
		vio = index >= 0 ? violations[index] : default(Violation);
		return index >= 0;
	}

	private int getViolationIndex(Foam.Cell cell){
		// violations vary over time, so keep it fresh
		for(int i = 0, imax = violations.Count; i < imax; ++i){
			Violation vio = violations[i];
			if(vio.cell == cell){
				return i;
			}
		}
		return -1;
	}

	private bool isOccupied(Foam.Cell cell){
		for(int k = 0, kmax = urchins.Count; k < kmax; ++k){
			AI_Urchin urch = urchins[k];
			if(urch.cellToWatch == cell){
				return true;
			}
		}
		return false;
	}

	private bool findViolation(AI_Urchin urchin, out Violation vio){
		vio = default(Violation);
		
		if(violations.Count == 0){
			return false;
		}
		
		Vector2 pos = urchin.transform.localPosition;
		
		// validate  immediately it should
		// and check when spawned to make each urchin a unique violation group
		float rangeSq = nearbyViolationDistance * nearbyViolationDistance;
		for(int i = 0, imax = violations.Count; i < imax; ++i){
			Violation cur = violations[i];
			// A new urchin accepts the best free violation at any distance; others only within
			// nearbyViolationDistance.
			if(urchin.initPosition || (cur.point.DistanceSqTo(pos) < rangeSq)){
				if(!isOccupied(cur.cell)){
					vio = cur;
					return true;
				}
			}
		}
		return false;
	}
}
