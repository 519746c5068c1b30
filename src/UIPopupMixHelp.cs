/*
 * Shows a floating formula popup that follows a foam cell or edge under the pointer and shows how
 * its colors mix. Open records the target and calls beginTracking, which picks an end condition
 * from the current input, fills the formula, then activates and positions the popup. Update
 * re-queries the game for the target under the pointer, then retargets with a jump animation or
 * closes, and moves the popup onto the target each frame. endTracking clears the end condition so
 * Update goes idle, and the closing animation calls OnAnimationClosed to deactivate.
 */
using System;
using System.Text;
using TMPro;
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(RectTransform))]
public class UIPopupMixHelp : MonoBehaviour
{
	/// <summary>
	/// TouchHold closes when the finger lifts or no target is under it. ChangeSelection, used when
	/// there are no touches, closes as soon as the pointer's target differs from the tracked one.
	/// None means not tracking.
	/// </summary>
	private enum EndCondition { None, TouchHold, ChangeSelection };

	public GameController game;

	public TextMeshProUGUI formula;

	[TermsPopup("")] public string termPopOutsideEdge;

	[Fabric.FabricEvent] public string audioOpen;
	[Fabric.FabricEvent] public string audioMove;
	[Fabric.FabricEvent] public string audioClose;

	public float selectionUpdateInterval = 0.1f;

	public float timeLastMoved { get; private set; }

	public bool isOpen { get { return this.gameObject.activeSelf; } }

	private Foam.Edge edgeToTrack = null;
	private Foam.Cell cellToTrack = null;
	private Foam.Cell.Color colorToFill;

	private EndCondition endCondition = EndCondition.None;

	private float timeToUpdateSelection;

	private Animator animator;
	private Canvas canvas;

	StringBuilder builder = new StringBuilder(32);

	public void Open(Foam.Edge edgeTarget)
	{
		edgeToTrack = edgeTarget;
		cellToTrack = null;

		beginTracking();
	}

	public void Open(Foam.Cell cellTarget, Foam.Cell.Color colorSource)
	{
		edgeToTrack = null;
		cellToTrack = cellTarget;
		colorToFill = colorSource;

		beginTracking();
	}

	public void Close()
	{
		if (gameObject.activeSelf)
		{
			endTracking();
		}
	}

	private void beginTracking()
	{
		// A touch that has just begun or ended does not open the popup at all.
		if (Input.touchCount > 0)
		{
			var phase = Input.touches[0].phase;
			if ((phase == TouchPhase.Moved) || (phase == TouchPhase.Stationary))
			{
				endCondition = EndCondition.TouchHold;
			}
			else
			{
				return;    // --------------------------- EXIT ---
			}
		}
		else
		{
			endCondition = EndCondition.ChangeSelection;
		}

		updateContents();

		gameObject.SetActive(true);

		Fabric.EventManager.Instance.PostEvent(audioOpen);

		// Calling Update directly puts the popup on its target before the first frame.
		// timeToUpdateSelection is set only here, so once the first interval has passed the target
		// is re-queried on every frame.
		timeToUpdateSelection = Time.time + selectionUpdateInterval;
		Update();

		bool isLandscape = (ScreenAspectManager.orientation & ScreenAspectManager.Orientation.LandscapeAll) != 0;
		Rect screenRectWorld = ScreenAspectManager.screenRectWorld;
		// Portrait gives 0. Landscape gives 2 when the popup is left of the screen's left edge
		// plus 30% of its height, otherwise 1; e.g. left edge 0 and height 10 put the threshold at
		// x = 3.
		int wantOrientation = isLandscape ? (transform.position.x < screenRectWorld.x + (screenRectWorld.height * 0.3f) ? 2 : 1) : 0;
		animator.SetInteger("orientation", wantOrientation);
	}

	private void endTracking()
	{
		endCondition = EndCondition.None;
		animator.SetTrigger("close");
		Fabric.EventManager.Instance.PostEvent(audioClose);
	}

	public void OnAnimationClosed()
	{
		gameObject.SetActive(false);
	}

	private void Awake()
	{
		animator = GetComponent<Animator>();
		canvas = GetComponentInParent<Canvas>();
	}

	private void Update()
	{
		if (endCondition == EndCondition.None) return;

		if (endCondition == EndCondition.TouchHold)    // in case user lets go (or drags) without having updated
		{
			if ((Input.touchCount == 0) ||
				(Input.touches[0].phase == TouchPhase.Ended) ||
				(Input.touches[0].phase == TouchPhase.Canceled))
			{
				this.endTracking();
				return;                    // ---------------- EXIT ---
			}
		}

		float timeNow = Time.time;
		if (timeNow >= timeToUpdateSelection)
		{
			Vector2 posTouch = game.cameraMain.ScreenToWorldPoint(Input.mousePosition);

			if (cellToTrack != null)
			{
				Foam.Cell cell;
				game.findCellToFill(posTouch, colorToFill, out cell);
				// In hold mode only losing every target closes the popup, and a different cell
				// retargets it; in selection mode any difference, null included, closes it.
				if (((cell == null) && (endCondition == EndCondition.TouchHold)) ||
					((cell != cellToTrack) && (endCondition == EndCondition.ChangeSelection)))
				{
					endTracking();
					return;             // ----------------------- EXIT ---
				}
				else if ((cell != null) && (cell != cellToTrack))
				{
					cellToTrack = cell;
					jumpHappened();
				}
			}

			else
			{
				Foam.Edge edge;
				game.findEdgeToCut(posTouch, out edge, (endCondition == EndCondition.TouchHold));

				if (((edge == null) && (endCondition == EndCondition.TouchHold)) ||
					((edge != edgeToTrack) && (endCondition == EndCondition.ChangeSelection)))
				{
					endTracking();
					return;             // ----------------------- EXIT ---
				}

				else if ((edge != null) && (edge != edgeToTrack))
				{
					edgeToTrack = edge;
					jumpHappened();
				}
			}
		}

		Vector2 pos = Vector2.zero;
		if (cellToTrack != null)
		{
			// A tracked cell that has died ends tracking.
			if (cellToTrack.isDead)
			{
				endTracking();
				return;             // ------------------------- EXIT ---
			}
			pos = cellToTrack.calculateCenter();
		}

		else if (edgeToTrack != null)
		{
			pos = edgeToTrack.calculateArcPoint(edgeToTrack.start, 0.5f);
		}

		setAtWorldPos(pos);
	}

	void setAtWorldPos(Vector2 pos)
	{
		var cam = game.cameraMain;
		var posViewport = cam.WorldToViewportPoint(pos);
		var rctCanvas = canvas.transform as RectTransform;
		// Maps viewport 0..1 to coordinates centred on the canvas: viewport (0.75, 0.5) on a
		// 1000×600 canvas gives (250, 0).
		pos.x = (posViewport.x - 0.5f) * rctCanvas.sizeDelta.x;
		pos.y = (posViewport.y - 0.5f) * rctCanvas.sizeDelta.y;

		var rxf = transform as RectTransform;
		rxf.anchoredPosition = pos;
	}

	void updateContents()
	{
		builder.Length = 0;

		string msg;
		var colorSource = Foam.Cell.Color.clear;
		var colorTarget = Foam.Cell.Color.clear;
		if (cellToTrack != null)
		{
			colorSource = colorToFill;
			colorTarget = cellToTrack.colorMixesTo;
		}

		else if (edgeToTrack != null)
		{
			var cellLeft = edgeToTrack.left;
			var cellRight = edgeToTrack.right;

			// An outside edge shows a localized message, with the inside cell's mix color put in
			// place of {COLOR}, instead of a formula.
			if (edgeToTrack.isOutside)
			{
				msg = I2.Loc.LocalizationManager.GetTranslation(termPopOutsideEdge);
				msg = msg.Replace("{COLOR}", edgeToTrack.insideCell.colorMixesTo.ToString());
				msg = game.colorset.replaceTags(msg, "ball_os", "b");

				formula.text = msg;
				return;                 // -------------------------- EXIT ---
			}

			else
			{
				// Orders the two cells by the x of their centres so the formula reads left cell +
				// right cell.
				bool swapped = cellLeft.calculateCenter().x > cellRight.calculateCenter().x;
				colorSource = swapped ? cellRight.colorMixesTo : cellLeft.colorMixesTo;
				colorTarget = swapped ? cellLeft.colorMixesTo : cellRight.colorMixesTo;
			}
		}

		var colorResult = Foam.Cell.mixColors(colorSource, colorTarget);

		// Builds placeholder markup such as <a=X>+<b=Y>=<b=Z>. replaceTags turns tag a into
		// drop_os images when a cell is tracked or ball_os for an edge, and tag b always into
		// ball_os.
		builder.Append("<a=").Append(colorSource).Append(">")
			.Append("+<b=").Append(colorTarget).Append(">")
			.Append("=<b=").Append(colorResult).Append(">");

		msg = builder.ToString();

		msg = game.colorset.replaceTags(msg, cellToTrack ? "drop_os" : "ball_os", "a");
		msg = game.colorset.replaceTags(msg, "ball_os", "b");

		formula.text = msg;
	}

	void jumpHappened()
	{
		timeLastMoved = Time.time;
		updateContents();
		Fabric.EventManager.Instance.PostEvent(audioMove);
		animator.SetTrigger("jump");
	}
}
