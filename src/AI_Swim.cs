using UnityEngine;
using Fabric;
using VectorExtensions;

/// <summary>
/// Base locomotion for creatures: gives impulses toward pointSwimTowards on each stroke and fires
/// onSwimGoal within radiusToGoal.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public abstract class AI_Swim : MonoBehaviour {

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// PHYSICS -- specific to marker

	[Header("Physics")]
	public bool debugShowForces			= false;

	[Tooltip("Animation speed multiplier for a given distance (includes heading difference as well)")]
	public AnimationCurve curveAnimSpeedForDistance = null;
	[Tooltip("Desired translational velocity for a given distance from the target.")]
	public AnimationCurve curveVelocityForDistance = null;
	[Tooltip("Desired rotational velocity (in degrees per second) for a given angle relative to the desired heading.")]
	public AnimationCurve curveRotVelocityForHeading = null;
	[Tooltip("Curve over distance from the target, where a value of 0 move in the forward direction only and 1 means slide to the target point in any direction.")]
	public AnimationCurve curveSlideForDistance	= null;

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// VARIABLES

	// Animator and observed parameters
	[Space(10)]
	protected Vector2 pointSwimTowards	= Vector2.zero;			// Each frame, desired loc as a world space position
	/// <summary>
	/// A null value means idle; the base then applies no forces and resets the animator.
	/// </summary>
	protected OnGoalReached onSwimGoal	= null;					// Triggered when we reach swimTowards
	protected float radiusToGoal;								// Radius around goal that fires onSwimGoal when entering

	protected Animator anim							= null;		// Our animator
	protected float timeOfNextStroke				= 0;		// Used for timing swim strokes
	public float swimStrokeInterval					= 1.0f / 3.0f;	// time in seconds between forces applied
	public Vector2 forwardVector					= Vector2.up;	// default Vector2 direction of "forward" for phsyics
	public bool canSwimBackwards					= true;		// allow swimming backwards

	/// <summary>
	/// A stroke interval of infinity is used as a marker value, so the comparisons against this
	/// constant below are exact.
	/// </summary>
	protected const float DISABLE_STROKE_INTERVAL	= float.PositiveInfinity;	// Used only by jellys to disable this function

	protected float timeForBoundsCheck				= 0;
	private const float intervalForBoundsCheck		= 0.2f;

	// Physics
	public 		float forceOfBounce					= 0.1f;		// Force driven by squeezing borders

	[Tooltip("The rate at which the desired velocity is obtained, where 1.0 is immediate and < 1 is more slowly.")]
	public float rateAngular 						= 0.5f;		// Percentage
	[Tooltip("The rate at which the desired velocity is obtained, where 1.0 is immediate and < 1 is more slowly.")]
	public float rateTrans 							= 0.5f;		// Percentage

	[Tooltip("Scales velocity and distances before being fed into these animation parameters")]
	public float movementScale						= 1.0f;

	[System.NonSerialized]
	[HideInInspector]
	public Rigidbody2D body							= null;	

	protected Marker marker							= null;
	protected Vector2 orientation					= Vector2.up;	// Ultimate heading we're going towards
	protected float velocitySpeedup					= 1.0f;			// for animation speed and physics translational force, show that we're earnest
	/// <summary>
	/// Holds the Awake scale until Start, where it becomes the ratio of the Start scale to the
	/// Awake scale (1.0 if unchanged).
	/// </summary>
	protected float sizeFactor						= 0;
	protected bool strokeHappened					= false;
	private float massBase;


	// Inits
	protected void Awake(){
		body 			= this.GetComponent<Rigidbody2D>();
		massBase		= body.mass;
		anim 			= GetComponent<Animator>();
		marker			= GetComponent<Marker>();
		sizeFactor		= transform.localScale.x;
	}

	// Matches Awake during level.json overrides
	protected void Start(){
		if(anim){
			anim.SetInteger("intensity",0);
		}
		// For example, a scale of 0.5 in Awake and 0.6 in Start gives a sizeFactor of 1.2, and
		// mass and radii scale by that.
		sizeFactor		= transform.localScale.x / sizeFactor;
		massBase		*= sizeFactor;
		timeForBoundsCheck = Time.time + intervalForBoundsCheck;
	}

	// Swimming off screen
	protected void Update() {
		float now = Time.time;
		// A timed stroke, used in addition to strokes from animation events.
		if(now >= timeOfNextStroke){ 
			strokeHappened = true;
			timeOfNextStroke = now + swimStrokeInterval;
		}

		if( now > timeForBoundsCheck && marker && marker.cell){
			// A body that has escaped its cell polygon is moved to the center of the largest
			// circle that fits inside the cell, checked every 0.2 s.
			if(!marker.cell.isPointInside(body.position)){
				Vector2[] _pts	= new Vector2[marker.cell.countBodies];
				marker.cell.copyClockwisePointsTo(_pts);
				var _circle		= new LargestInsetCircle();
				_circle.calculate(_pts,_pts.Length,0.05f);
				body.position = _circle.center;
			}
			timeForBoundsCheck = now + intervalForBoundsCheck;
		}
	}

	protected void FixedUpdate(){

		Vector2 _locPosition = transform.position;

		if(body == null){
			body = GetComponent<Rigidbody2D>();
		}

		//////////////////////////////////////////////////////////////////////////////////
		// Locomotion
		if(onSwimGoal != null && Time.deltaTime > 0){

			// Show what we're going towards on debug draw
			if(debugShowForces){
				DebugUtils.DrawCircle(pointSwimTowards, 0.05f, Color.green);
				DebugUtils.DrawOrigin(pointSwimTowards, 0.05f, Color.green);
			}
			
			// Doubles the mass while swimming. Forces below are multiplied by mass, so this mainly
			// changes how collisions push the body.
			body.mass = massBase * 2;

			// Get the delta to the goal
			Vector2 deltaGoal	= pointSwimTowards - _locPosition;
			float distanceSq 	= deltaGoal.sqrMagnitude;

			// First, check if it's in range
			float radiusScaled	= radiusToGoal * movementScale;
			// Reaching the goal does not stop movement this step; the callback may replace the
			// goal, and thenDoNothing keeps the body holding position.
			if(distanceSq <= radiusScaled * radiusScaled){
				onSwimGoal(this);
			}

			// Now that we uave deltaGoal, determine delta- angle and dist
			// From forwardVector
			Vector2 _forwardDir	= transform.right * forwardVector.x + transform.up * forwardVector.y;
			float distance		= Mathf.Sqrt(distanceSq);
			// A zero distance would divide by zero, so the current forward direction is used
			// instead.
			if(distance == 0)
				deltaGoal		= _forwardDir;
			else
				deltaGoal		*= 1/distance;	// normalized
			
			// Let the desired physic be modified by animation speed
			distance /= movementScale;

			// Normalized clockwise angle back to the spot
			float angleDegreesToGoal	= _forwardDir.ClockwiseAngleTo(orientation) * Mathf.Rad2Deg;

			// Allow swim "strokes" while craw is idle; do so by responding to animation events triggered in which the meshes are aligned.
			if(strokeHappened){
				strokeHappened = false;
				
				// Desired speed and rotation to reach a particular target
				float speedDesired		= curveVelocityForDistance.Evaluate(distance)* movementScale * velocitySpeedup; // Continue moving if we've overshotted it
				float angularDesired	= curveRotVelocityForHeading.Evaluate(angleDegreesToGoal);
					
				// Branchless
				// Angular movement is rate of difference between current and desired multiplied by drag coeffecient
				body.angularVelocity	+= Mathf.Min(1f, rateAngular * body.mass) * (angularDesired - body.angularVelocity);
				
				// Translational movement 
				float _sidewaysRatio	= curveSlideForDistance.Evaluate(distance);
				float slewDirection		= Vector2.Dot(_forwardDir,deltaGoal);
				if(!canSwimBackwards){
					// Clamping at intervalForBoundsCheck (0.2) keeps a small forward thrust even
					// when the target is behind.
					slewDirection = Mathf.Max(slewDirection, intervalForBoundsCheck);
				}

				// With a slide ratio of 0 the force points straight forward; with 1 it points
				// straight at the goal.
				Vector2 _force	= Vector2.LerpUnclamped(_forwardDir * slewDirection,deltaGoal,_sidewaysRatio);
				// A negative value is possible when the body is faster than desired, which
				// reverses the force and brakes it.
				_force			*= rateTrans * body.mass * (speedDesired - body.velocity.magnitude);

				// A linear drag effect, up to a particular direction up to a point
				// Basically it's just assuming no mass and becomes b-v, where v is body.velocity and b is how quickly we reach that velocity
				body.AddForce(_force,ForceMode2D.Impulse);
				
				// Show what we'll be applying forces towards
				if(debugShowForces){
					Vector3 heading	= transform.position + (Vector3)_force;
					Debug.DrawLine(transform.position, heading, Color.white);
					DebugUtils.DrawArrowhead(heading,_force,0.05f,Color.white);
				}
			}

			if(anim){
				
				// Determine animator intensity and speed
				var _speed_intensity	= (Mathf.Abs(angleDegreesToGoal) / 90) + distance;

				// Speed can be +-1 in all cases, but:
				// Branches for intensity
				anim.SetInteger("intensity",_speed_intensity > 0.5f ? 2 : 1);
				// 90° off the heading adds 1 to the intensity; for example 45° plus a distance of
				// 0.2 gives 0.7, which selects intensity 2.
				anim.SetFloat("speed",curveAnimSpeedForDistance.Evaluate(_speed_intensity));

				if(debugShowForces){
					DebugUtils.DrawCircle(_locPosition, 0.1f, Color.blue);
					// Show the ratio 
					DebugUtils.DrawCircle(_locPosition, _speed_intensity * 0.05f, Color.red);
				}
			}

		}else{	// Not moving
			body.mass = massBase;

			if(anim){
				anim.SetInteger("intensity",0);
				anim.SetFloat("speed",1.0f);
			}
		}
	}

    /////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // ANIMATION EVENTS

    // Animation calls this whenever the mesh first touches.. once, it's disabled..
	public void animationEvent_SwimStroke(){
		strokeHappened = true;
		// After the first animation stroke, timed strokes are turned off permanently and only
		// animation events drive strokes.
		swimStrokeInterval = DISABLE_STROKE_INTERVAL;
	}

	public void animationEvent_LoopTo(int frame){
		var _state 	= anim.GetCurrentAnimatorStateInfo (0);
		var _clip	= anim.GetCurrentAnimatorClipInfo (0);
		// Converts a frame number to seconds using the clip's frame rate, for example frame 12 at
		// 24 fps is 0.5 s.
		float time = frame / _clip [0].clip.frameRate;
		anim.PlayInFixedTime(_state.shortNameHash,0,time);
	}

	public void animationEvent_PlayAudioEvent(string eventName){
		EventManager.Instance.PostEvent (eventName, gameObject);
	}

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////

	// Behaviors specfiic to see if something touching
	protected virtual void onCellCollision(Collision2D c){}
	protected virtual void onMarkerCollision(Collision2D c,Marker m){}

	protected void OnCollisionEnter2D(Collision2D c){
		// Collisions are ignored until the summoning sickness duration has passed.
		if(marker && marker.age >= marker.durationOfSummoningSickness){
			if(c.gameObject.CompareTag("Marker")){
				onMarkerCollision(c,c.gameObject.GetComponent<Marker>());
			}else{
				onCellCollision(c);

				// Pushes the next timed stroke back after touching a wall, unless timed strokes
				// are turned off.
				if(timeOfNextStroke != DISABLE_STROKE_INTERVAL)	// Jellyfish
					timeOfNextStroke = Time.time + swimStrokeInterval;

				applyCollisionForces(c.contacts);
			}
		}
	}
	// Prevents entrapment at edges -- good for scripted AI's to try to slip out of
	protected void OnCollisionStay2D(Collision2D c){
		if(marker && marker.age >= marker.durationOfSummoningSickness
			&& !c.gameObject.CompareTag("Marker")){
			// Jellyfish will do this before doing something
			if(timeOfNextStroke != DISABLE_STROKE_INTERVAL)
				timeOfNextStroke = Time.time + swimStrokeInterval;
			applyCollisionForces(c.contacts);
		}
	}

	// Bounce back towards your center..
	protected void applyCollisionForces(ContactPoint2D[] contacts){
		Vector2 center	= marker.cell != null ? marker.cell.calculateCenter() : (Vector2)transform.localPosition;
		// Each contact point pushes toward the cell center, or toward the body's own position when
		// it has no cell.
		for (int i = 0; i < contacts.Length; i++) {	// Fixed GC alloc -- dont use a foreach loop..
			ContactPoint2D next = contacts [i];
			Vector2 forceDir = (center - next.point).normalized;	// from one location to center, pushing us inside
			body.AddForce(forceOfBounce * body.mass * forceDir, ForceMode2D.Force);
		}
	}

	// Method taken by AI-Swim classes, allowed to be 'nothing' AKA no goal when this call hits
	public delegate void OnGoalReached (AI_Swim who);
	public void thenDoNothing(AI_Swim who){}
}
