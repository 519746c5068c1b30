using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

[RequireComponent(typeof(FoamRenderer))]
[DisallowMultipleComponent]
public class UILootBubble : Graphic, ICanvasRaycastFilter, IBeginDragHandler, IEndDragHandler, IDragHandler {
	public RectTransform shadow;
	public Foam.Physics physics;

	[Header("End of Life")]
	[Fabric.FabricEvent] public string soundOnPop;
	public ParticleSystem effectOnPop;

	public float minRadius = 0.25f;
	public float maxRadius = 0.35f;
	public float scaleMesh = 100f;
	public float colliderScale = 1.25f;
	[Range(0, 50f)]
	public int iterationsBeforeDisplay = 5;
	public AnimationCurve animateScaleUp = AnimationCurve.Linear(0f, 0.1f, 0.5f, 1f);

	Foam foam;
	FoamRenderer rendererFoam;
	Rigidbody2D body;
	CircleCollider2D circleC;
	int countFoamUpdates;
	int prevFrame;

	float timeStart;
	Vector2 offsetShadow;
	Vector3 offsetDrag;
	Vector3 previousDrag;
	Vector3 velocityDrag;

	protected override void Awake() {
		base.Awake();
		rendererFoam = GetComponent<FoamRenderer>();
		body = GetComponent<Rigidbody2D>();
		circleC = GetComponent<CircleCollider2D>();
		if (shadow) {
			offsetShadow = shadow.anchoredPosition;
		}
	}

	public void Initialize () {
		EnableChildren(true);

		// random mega bubble!
		timeStart = Time.time;
		float radius = Random.Range(minRadius, maxRadius);
		FoamGenerator gen = new FoamGenerator();
		List<BubbleSeed> seed = new List<BubbleSeed>(1);
		// Random.Range with ints excludes the upper bound, so the colour is one of 1 through 6.
		Foam.Cell.Color color = (Foam.Cell.Color)Random.Range(1, 7);
		seed.Add( new BubbleSeed(Vector2.zero, radius, color) );
		foam = gen.build(seed, physics);

		// show it
		rendererFoam.SetFoam(foam, scaleMesh);

		// immediately settle it down so it's visibly different from circles
		float timeStep = 1f / physics.frameRate;
		for (int i = 0; i < iterationsBeforeDisplay; ++i) {
			foam.update(timeStep);
		}
	}

	void Update () {
		// scale up bubble
		float scaleAmt = animateScaleUp.Evaluate(Time.time - timeStart);
		transform.localScale = new Vector3(scaleAmt, scaleAmt, scaleAmt);

		// set color - cycle it every frame
		Foam.Cell.Color color = foam.cells[0].color + 1;
		if ((int)color > 7) {
			color = Foam.Cell.Color.red;
		}
		foam.cells[0].color = color;

		// Align it with the bubblez
		if (shadow) {
			shadow.anchoredPosition = (foam.sec.center * scaleMesh) + offsetShadow;
		}
	}

	void FixedUpdate () {
		// time conversion
		int countNeeded = Mathf.RoundToInt(physics.delayInSec / Time.deltaTime);
		int thisFrame = Time.frameCount;
		if (thisFrame != prevFrame) { // eg. frame skips or frame waits _should_ not occur
			if (countFoamUpdates >= countNeeded) {
				prevFrame = thisFrame;
				countFoamUpdates = 0;
			}
		}
		countFoamUpdates++;

		// limit the updates per frame
		if (countFoamUpdates > physics.maxUpdatesPerFrame) {
			return;
		}

		// run it
		float timeStep = 1f / physics.frameRate;
		foam.update(timeStep);

		// align collider to cell position
		if (circleC) {
			circleC.offset = foam.sec.center * scaleMesh;
			// The collider is made larger than the drawn bubble by colliderScale.
			circleC.radius = foam.sec.radius * scaleMesh * colliderScale;
		}
	}

	void EnableChildren(bool yes) {
		for (int i = 0; i < transform.childCount; ++i) {
			Transform child = transform.GetChild(i);
			if (child && child.gameObject) {
				// The pop effect is left as it is so its particles aren't shown or hidden along
				// with the bubble.
				if (child != effectOnPop.transform) {
					child.gameObject.SetActive(yes);
				}
			}
		}
	}

	public void SquashAlong(Vector2 force) {
		Vector2 forceNorm = force.normalized;
		// Applied at 80% of the radius out from the centre, in the force's direction.
		foam.squashAlong(force, foam.sec.center + (0.8f * foam.sec.radius * forceNorm));
	}

	public void OnBeginDrag(PointerEventData data) {
		Vector3 currentDrag = data.pressEventCamera.ScreenToWorldPoint(data.position);
		previousDrag = currentDrag;
		// Keeps the grab point under the pointer instead of snapping the centre to it.
		offsetDrag = currentDrag - rectTransform.position;
		// Kinematic while dragging so physics doesn't fight the pointer.
		body.bodyType = RigidbodyType2D.Kinematic;
	}
	public void OnDrag(PointerEventData data) {
		Vector3 currentDrag = data.pressEventCamera.ScreenToWorldPoint(data.position);
		rectTransform.position = currentDrag - offsetDrag;
		velocityDrag = currentDrag - previousDrag;
		previousDrag = currentDrag;
	}
	public void OnEndDrag(PointerEventData data) {
		Vector3 currentDrag = data.pressEventCamera.ScreenToWorldPoint(data.position);
		rectTransform.position = currentDrag - offsetDrag;
		body.bodyType = RigidbodyType2D.Dynamic;
		// Throws using the last per-frame drag movement divided by the smoothed frame time.
		body.velocity = velocityDrag / Time.smoothDeltaTime;
	}

	/// hide our ugly debug mesh
	protected override void OnPopulateMesh (VertexHelper vh) {
		// Draws nothing itself; the foam renderer draws the bubble.
		vh.Clear();
	}

	public bool IsRaycastLocationValid(Vector2 screenPt, Camera eventCamera) {
		if (!raycastTarget || foam == null || !rendererFoam.enabled) {
			return false;
		}

		// get the mouse position in local space
		RectTransform thisXfm = transform as RectTransform;
		Vector2 localPt;
		if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(thisXfm, screenPt, eventCamera, out localPt)) {
			return false;
		}

		// get the cell under the cursor
		localPt += thisXfm.pivot;
		localPt *= (1f / scaleMesh);
		Foam.Cell cell = foam.findCellAt(localPt);

		// return false to shroud event and pass thru to level node underneath
		return cell != null;
	}
}
