using UnityEngine;
using System;
using VectorExtensions;

// Uses the AI_Swim movement behaviors to produce targeted movement to a
//     point for a blowfish.

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Rigidbody2D))]
public class AI_Blowfish : AI_Swim
{
	[Tooltip("Within this distance from the target the fish will begin orienting instead of heading toward the target.")]
	public float distForOrienation;

	[Header("Blowfish")]
	public float distanceToWait = 0.22f;
	public float waitBackupFactor = 2;
	public float durationOfBlowAnimation = 1;
	public ParticleSystem particlesForBlow;

	public Vector2 targetToTrack;
	[NonSerialized][HideInInspector]
	public DelegateOnBubbleBlow onBubbleBlow;
	[NonSerialized][HideInInspector]
	public bool goodToBlow;

	bool idleActive;
	AI_Swim.OnGoalReached delegateOnReachedTarget;


	[Serializable]
	public class TargetNode
		{
			public Vector2 point;
			public float time;

			/// <summary>
			/// point is a fraction of the screen rect in world space, so (0.5, 0.5) is the screen
			/// centre whatever the aspect.
			/// </summary>
			public Vector2 pointInWorld
			{ get {
				Rect rw = ScreenAspectManager.screenRectWorld;
				return new Vector2(rw.xMin + point.x * rw.width, rw.yMin + point.y * rw.height);
			} }
		}

	TargetNode[] sequenceOfTargets;
	int currentTarget;
	bool pendingNextTarget;

	float timeTargetSeekStart;

	protected void Awake()
	{
		base.Awake();

		delegateOnReachedTarget = new AI_Swim.OnGoalReached(onReachedTarget);
	}

	protected void FixedUpdate()
	{
		if(debugShowForces)
		{
			DebugUtils.DrawOrigin(targetToTrack, 0.1f, Color.black);
			DebugUtils.DrawCircle(targetToTrack, 0.1f, Color.black);
		}

		Vector2 posme = transform.position;
		float distWait = this.distanceToWait * movementScale;


		//First orientation:

		float radiusNeedsBackup = distForOrienation * movementScale;

		Vector2 dirToTarget = (targetToTrack - posme).normalized; //in word space
		float distSqToSwimPoint = Vector2Extensions.DistanceSqTo(posme, pointSwimTowards);

		if(distSqToSwimPoint > distWait) // break idle...
			idleActive = false;

		float distsq = Vector2Extensions.DistanceSqTo(pointSwimTowards, posme);
		// flip is 1 beyond radiusNeedsBackup, so the fish faces where it swims; it falls toward 0
		// closer in, so it turns to face the target instead.
		float flip = Mathf.Min(1, distsq / (radiusNeedsBackup * radiusNeedsBackup));

		//NOTE: This wont work if their collider extends the same distance as target
		//		we should caculate the fish's rect bound, then add the proting of that
		//		bound onto orientation direction which will be added to dist til radius to target.

		if(idleActive && !goodToBlow) // just backup a little bit. keep facing target
		{
			// Backs off to waitBackupFactor times the wait distance, e.g. 0.22 * 2 = 0.44 scaled
			// units, and flip 0 keeps it looking at the target.
			pointSwimTowards = targetToTrack - dirToTarget * distWait * waitBackupFactor;
			flip = 0;
		}
		else //go forward towards target
		{
			pointSwimTowards = targetToTrack - dirToTarget * distWait;
		}

		orientation = dirToTarget.SlerpTo((pointSwimTowards - posme).normalized, flip);

		//blowing:

		if(!goodToBlow)
			anim.SetBool("blow", false);


		//Movement...

		onSwimGoal = delegateOnReachedTarget;
		radiusToGoal = 0.07f; //in world units

		base.FixedUpdate();

		if(goodToBlow && anim.GetFloat("speed") < 2)
			anim.SetFloat("speed", 2);
	}

	void onReachedTarget(AI_Swim who)
	{
		anim.SetBool("blow", goodToBlow);
		idleActive = true;

		// The goal callback can repeat while the fish stays at the target, so pendingNextTarget
		// allows only one scheduled advance.
		if(!pendingNextTarget && sequenceOfTargets != null && currentTarget < sequenceOfTargets.Length )
		{
			pendingNextTarget = true;
			float elapsedTime = Time.time - timeTargetSeekStart;
			// Node time counts from when the seek started, so travel uses it up. A 3 s node
			// reached after 2 s waits 1 s; a late arrival advances at once.
			float timeNeeded = Mathf.Max(0, sequenceOfTargets[currentTarget].time - elapsedTime);

			Invoke("gotoNextTarget", timeNeeded);
		}
	}

	public void notifyOfNewTarget(Vector2 target)
	{
		targetToTrack = target;
		idleActive = false;

		goodToBlow = false;
		timeTargetSeekStart = Time.time;
	}

	public bool isIdleActive { get { return idleActive; } }

	public void blowBubbleNow()
	{
		anim.SetBool("blow", true);
		goodToBlow = true;
	}

	public void animationEvent_BlowBubble()
	{
		// The blow callback fires only if blowing is still wanted; the idle and blow flags are
		// cleared either way.
		if(onBubbleBlow != null && goodToBlow)
		{
			onBubbleBlow();

			//NOTE: These particles are showing over UI, and when we were rendering on a layer, they were above cells anyway..
			if(particlesForBlow)
				particlesForBlow.Emit(10);
		}

		idleActive = false;
		goodToBlow = false;
	}

	public void runTargetSequence(TargetNode[] targets)
	{
		// Node 0 is the start position and node 1 sets the initial facing, so at least two are
		// needed.
		if(targets.Length < 2)
		{
			Debug.LogWarning("Blowfish must have at least 2 targets in a target sequence!");
			return;
		}

		sequenceOfTargets = targets;
		currentTarget = 0;

		Vector3 pos = targets[0].pointInWorld;
		pos.z = transform.position.z;

		transform.position = pos;
		body.velocity = Vector2.zero;
		body.angularVelocity = 0;

		// Drops any advance still scheduled from a previous sequence.
		CancelInvoke("gotoNextTarget");

		Vector2 toTarget = targets[1].pointInWorld - (Vector2)pos;
		float angle =  forwardVector.ClockwiseAngleTo( toTarget );
		transform.rotation = Quaternion.Euler(0,0, -angle*Mathf.Rad2Deg);

		// Held still until node 0's time elapses; gotoNextTarget re-enables it.
		enabled = false;

		Invoke("gotoNextTarget", targets[0].time);
	}

	void gotoNextTarget()
	{
		enabled = true;
		pendingNextTarget = false;
		currentTarget++;

		// Past the last node no new target is set, so the fish keeps its last target.
		if(currentTarget < sequenceOfTargets.Length)
			notifyOfNewTarget(sequenceOfTargets[currentTarget].pointInWorld);
	}

	public delegate void DelegateOnBubbleBlow();
}
