/*
 * Measures the cost of moving many colliders: Start adds capacity capsule colliders to this object
 * at random centres within size, and Update re-centres changesPerFrame random capsules each frame
 * and reports the time as "Move Capsules".
 */
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Diagnostics;

public class Test_PhysicsPool : MonoBehaviour
{
	CapsuleCollider[] capsules;

	public int capacity = 1000;

	public int changesPerFrame = 100;

	public Vector2 size = new Vector2( 1, 1 );

	void Start()
	{
		capsules = new CapsuleCollider[capacity];

		for (int i = 0; i < capacity; ++i)
		{
			CapsuleCollider capsule = gameObject.AddComponent<CapsuleCollider>();
			capsule.center = new Vector3( Random.Range( -0.5f * size.x, 0.5f * size.x ), Random.Range( -0.5f * size.y, 0.5f * size.y ), 0 );
			capsule.direction = 1;
			capsule.height = 0.4f;
			capsule.radius = 0.1f;
			capsules[ i ] = capsule;
		}
	}

	void Update()
	{
        Stopwatch timer = DebugStats.StartTimer();

		for ( int i = 0; i < changesPerFrame; ++i )
		{
			// With int arguments Random.Range excludes the maximum, so index stays within 0 to
			// capacity - 1; the same capsule can be picked twice.
			int index = Random.Range(0, capacity);
			capsules[ index ].center = new Vector3( Random.Range( -0.5f * size.x, 0.5f * size.x ), Random.Range( -0.5f * size.y, 0.5f * size.y ), 0 );
		}

        DebugStats.AddPerformanceSample("Move Capsules", timer);
    }
}
