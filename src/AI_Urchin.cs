using UnityEngine;
using Fabric;
using VectorExtensions;
using UnityEngine.SceneManagement;

/// <summary>
/// An urchin that drifts toward hotSpot while watching a cell, or charges the cell nearest to it
/// when attacking.
/// </summary>
public class AI_Urchin : AI_Swim {

	[FabricEvent]
	public string soundOnAppear;
	[FabricEvent]
	public string soundOnIdle;
	[FabricEvent]
	public string soundOnAttack;
	[FabricEvent]
	public string soundOnRetreat;

	[Header("Urchin AI")]
	public float distanceToWait						= 0.1f;

	[System.NonSerialized]
	public Vector2 hotSpot;

	[System.NonSerialized]
	public Foam.Cell cellToWatch;

	[System.NonSerialized]
	public bool initPosition						= true;
	
	private float radiusOfMe						= 0;
	private Foam foam;
	private Foam.Cell cellToAttack					= null;

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// MARK: - INITIALIZATION and monobehavior

	public bool isAttacking {
		get{ return cellToAttack != null; }
	}

	public Vector2 hitHeading {
		get{ return (Vector2)transform.localPosition + orientation * radiusOfMe; }
	}
	
	public Vector2 hitLeft {
		get{
			return (Vector2)transform.localPosition 
				+ (orientation.Perpendicular() * radiusOfMe); 
		}
	}
	
	public Vector2 hitRight {
		get {
			return (Vector2)transform.localPosition
				- (orientation.Perpendicular() * radiusOfMe); 
		}
	}
	
	protected void Awake(){
		// We know he has a centered circle collider with an equal scale, because his locomotion physic is based on that
		// .. draw a diagonal and you'll see for an axis-aligned bounding box
		CircleCollider2D circle	= GetComponent<CircleCollider2D>();
		// The radius is enlarged by 20% so the hit points sit slightly outside the collider.
		radiusOfMe = circle.radius * 1.2f;	// Overlap from center

		base.Awake();
	}
	
	protected void OnDisable(){
		// Don't let this loop run and stack when disabled from the watch game
		stopIdleSound();
	}
	
	protected new void FixedUpdate() {
		Vector2 _locPosition				= transform.position;
		Vector2 _locStealthDest 			= Vector2.zero;

		if(cellToAttack){
			// A dead target is replaced with whatever cell is now nearest; the result may be null.
			if(cellToAttack.isDead){
				beginAttack();
			}
			
			if(cellToAttack){
				_locStealthDest			= cellToAttack.calculateCenterApprox();
			}
		}else {
			const float FACTOR		= 1.0f;	// Higher = travels faster
			float distance			= _locPosition.DistanceTo(hotSpot);	// Higher = starts faster
			// Larger distances give a smaller step. Any distance of 1 or less gives 1 and heads
			// straight for hotSpot; 0 gives infinity, which Clamp01 turns into 1.
			float slewFactor		= Mathf.Clamp01(FACTOR / distance);
			_locStealthDest			= _locPosition.SlerpTo(hotSpot,slewFactor);
		}
		// Set properties and base physics for rotation AND translation to _locStealthDest
		pointSwimTowards		= _locStealthDest;
		radiusToGoal			= distanceToWait;


		// If there's a cell, always watch them -- distance COULd chnage with violations
		// Just clamp and set..
		if(cellToWatch){
			// Faces the watched cell rather than the direction of travel.
			orientation			= cellToWatch.calculateCenter () - _locPosition;
		}else{
			orientation		= pointSwimTowards - _locPosition;
		}
		orientation.Normalize();

		base.FixedUpdate();
	}

	///////////////////////////////////////////////////////////////////////////////////////////////
	// SETTERS FOR EXTERNAL CONTROL

	public void initialize(Foam foam){
		this.foam	= foam;
		initPosition= true;

		cellToWatch = 
		cellToAttack	= null;
		onSwimGoal	= thenDoNothing;
		velocitySpeedup = 1.0f;

		// Sustained for the urchin to bubble around...
		EventManager.Instance.PostEvent (soundOnAppear, gameObject);
		// Random delay so that several urchins do not start their idle sounds together.
		Invoke("playNextIdleSound",Random.Range(0f,3f));
	}

	private void OnIdleSoundEnd(EventNotificationType type,string eventName,object info,GameObject gameObject){
		// The Fabric callback can arrive after the urchin is destroyed or disabled, so the idle
		// loop only continues while it is still active.
		if(this && gameObject && enabled && gameObject.activeSelf
			&& type == EventNotificationType.OnFinished){
			Invoke ("playNextIdleSound",Random.Range(1f,4f));
		}
	}
	
	private void playNextIdleSound(){
		if(EventManager.Instance)
			EventManager.Instance.PostEventNotify(soundOnIdle,gameObject,OnIdleSoundEnd);
	}
	
	private void stopIdleSound(){
		CancelInvoke("playNextIdleSound");
		if(EventManager.Instance)
			EventManager.Instance.PostEvent(soundOnIdle, EventAction.StopSound, gameObject);
	}
	
	public void beginAttack(){
		// The attack sound plays only on entering an attack; repeated calls just choose a new
		// target.
		if(cellToAttack == null){
			EventManager.Instance.PostEvent(soundOnAttack, gameObject);
			stopIdleSound();
		}

		Vector2 _locPosition		= transform.localPosition;
		cellToAttack				= foam.findCellClosestTo_Fast(_locPosition);
		cellToWatch 				= null;
		onSwimGoal					= thenDoNothing;
		velocitySpeedup				= 2.0f;
	}
	
	public void endAttack(){
		cellToAttack				= null;
		velocitySpeedup				= 1.0f;
	}

	public void swimToViolation(Foam.Cell cell,Vector2 location){
		hotSpot				= location;
		cellToWatch			= cell;
		onSwimGoal			= thenDoNothing;
	}
	
	public void swimToPoint(Vector2 point){
		hotSpot				= point;
		cellToWatch			= null;
		onSwimGoal			= thenDoNothing;
	}

	// Returns false if we're already swimming off screen...
	public bool swimOffScreen(OnGoalReached whenOffScreen){
		// Compared by delegate equality, so passing the same method again is treated as a repeat.
		if(onSwimGoal == whenOffScreen)	// Don't call twice in a row
			return false;

		Ray ray				= new Ray(Vector3.zero, 
			cellToWatch != null ? (Vector3)hotSpot : transform.position);
		// Moves outward from the board origin, past the screen edge by 50%.
		hotSpot				= ScreenAspectManager.EdgeFromInsideRay(ray) * 1.50f;

		onSwimGoal			= whenOffScreen;
		cellToWatch			= null;

		EventManager.Instance.PostEvent(soundOnRetreat,gameObject);
		stopIdleSound();	// Too much sudden chatter for using watch button

		return true;
	}

	///////////////////////////////////////////////////////////////////////////////////////////////
	// FIND STUFF

	protected static Foam.Cell findCellToAttack(Foam foam,Vector2 pt){
		float distanceToBeat		= float.MaxValue;
		// Adds the squared radius minus the squared distance from the center, so cells far from
		// the center are preferred when distances are equal.
		float centerMag				= foam.sec.radius * foam.sec.radius;
		Foam.Cell _closest			= null;

		for(int index = 0,_cellCount = foam.cells.Count; index != _cellCount; ++index){
			Foam.Cell cell			= foam.cells[index];
			Vector2 _center 		= cell.calculateCenterApprox();

			// Distance to cell center
			// Plus Distance from center of playboard to weight global distance
			float distanceMagSq		= pt.DistanceSqTo(_center);
			float originDistSq		= _center.SqrMagnitude();
			float calcDistanceSq	= distanceMagSq + (centerMag - originDistSq);

			// Found new winner:
			if(calcDistanceSq < distanceToBeat){
				distanceToBeat		= calcDistanceSq;
				_closest			= cell;
			}
		}

		return _closest;
	}
}
