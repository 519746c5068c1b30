/*
 * Runs a foam bubble simulation for display. Enabling it builds a foam from the seeds, hands it to
 * the FoamRenderer, pre-settles it, then steps it at the physics frame rate in real time. An
 * optional demo deletes inside edges one at a time, animating each merge, and rebuilds the foam
 * once none remain. Disabling it stops every coroutine and drops the foam.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(FoamRenderer))]
[DisallowMultipleComponent]
public class UIFoamMaker : MonoBehaviour {
	public List<BubbleSeed> seeds;
	public bool cycleMixingDemo;
	public MixAnimation mixAcross;
	public Foam.Physics physics;

	public float scaleMesh = 100f;
	[Range(0, 50f)]
	public int iterationsBeforeDisplay = 5;
	[Range(0.25f, 5f)]
	public float demoCycleDelay = 3f;

	Foam foam;
	FoamRenderer rendererFoam;

	void Awake() {
		rendererFoam = GetComponent<FoamRenderer>();
	}

	// go!
	void OnEnable() {
		// Stopping first keeps a re-enable from running two update loops on the same foam.
		StopAllCoroutines();
		generateInitialFoam();
		StartCoroutine( coroutineRealtimeUpdate() );
		if (cycleMixingDemo) {
			StartCoroutine( coroutineMixingDemo() );
		}
	}

	// stop updating and drop the foam
	void OnDisable() {
		StopAllCoroutines();
		foam = null;
	}

	void generateInitialFoam() {
		// gen
		FoamGenerator gen = new FoamGenerator();
		foam = gen.build(seeds, physics);

		// show it
		rendererFoam.SetFoam(foam, scaleMesh);

		// immediately settle it down so it's visibly different from circles
		float timeStep = 1f / physics.frameRate;
		for (int i = 0; i < iterationsBeforeDisplay; ++i) {
			foam.update(timeStep);
		}
	}

	IEnumerator coroutineRealtimeUpdate() {
		float timeStep = 1f / physics.frameRate;
		while (true) {
			// Realtime waits keep the foam moving even while Time.timeScale is zero.
			yield return new WaitForSecondsRealtime(timeStep);
			foam.update(timeStep);
		}
	}

	IEnumerator coroutineMixingDemo() {
		// The flag is checked only at the start of each cycle, so clearing it lets the current
		// pass finish first.
		while (cycleMixingDemo) {
			yield return new WaitForSecondsRealtime(demoCycleDelay);

			while (true) {
				// delete some edges
				Foam.Edge edge = foam.edges.Find(e => e.isInside);
				if (edge == null) {
					break;
				}
				Foam.Cell cellMerged = foam.deleteEdge(edge);
				Vector2 point = (edge.start.point + edge.end.point) * 0.5f;
				Vector2 dir = (edge.end.point - edge.start.point).normalized;

				// animate smoothly here
				StartCoroutine(
					rendererFoam.animateCellMixing(cellMerged, mixAcross, point, dir, true)
				);
				yield return new WaitForSecondsRealtime(2); // look at the result
			}

			// auto-reset
			generateInitialFoam();
		}
	}
}
