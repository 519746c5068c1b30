/*
 * Guides the player through a level's hints with an animated pointer, and places blip markers on
 * foam edges during edge-blip tutorials. Initialize binds each unlocked hint to a foam cell and,
 * for DeleteEdge hints, to one of that cell's edges. Update glides the pointer to the current
 * target and plays taps. OnFoamChange, subscribed to the game's foam-change event, advances or
 * ends the hints. hintCurrent indexes both hintGlue and the level's hint list, and moving it to
 * the full hint count ends guidance.
 */
using System;
using Fabric;
using UnityEngine;
using VectorExtensions;

public class HintsManager : MonoBehaviour
{
	private void Update()
	{
		float time = Time.time;
		// For delayBeforeActive seconds after Initialize, the pointer stays hidden and blips are
		// left untouched.
		if (time - this.timeStart < this.delayBeforeActive)
		{
			this.pointer.SetBool("active", false);
			return;
		}
		this.UpdateEdgeBlips();
		// hintGlue is null after Cleanup.
		if (this.hintGlue == null)
		{
			return;
		}
		if (this.hintCurrent >= this.hintGlue.Length)
		{
			this.pointer.SetBool("active", false);
			return;
		}
		// On the first active frame the pointer jumps to one unit below the first target, so its
		// first glide starts close by.
		if (this.initStartingPoint)
		{
			HintsManager.HintGlue firstGlue = this.hintGlue[0];
			Vector3 startPoint = (firstGlue.edge == null) ? firstGlue.cell.calculateCenter() : firstGlue.edge.calculateArcPoint(firstGlue.edge.start, 0.5f);
			this.pointer.transform.localPosition = startPoint + Vector3.down;
			this.velocityPointer = Vector3.zero;
			this.initStartingPoint = false;
		}
		this.pointer.SetBool("active", true);
		HintsManager.HintGlue currentGlue = this.hintGlue[this.hintCurrent];
		Foam.Cell cell = currentGlue.cell;
		Foam.Edge edge = currentGlue.edge;
		Vector3 target = this.pointer.transform.localPosition;
		if (edge != null)
		{
			// An edge hint aims at the arc midpoint on the bound cell's side. Without a cell, the
			// edge's right side is used.
			cell = ((cell == null) ? edge.right : cell);
			target = edge.calculateArcPoint(cell, 0.5f);
			// Guidance stops as soon as either side of the hinted edge mixes to black.
			if (edge.right.colorMixesTo == Foam.Cell.Color.black || edge.left.colorMixesTo == Foam.Cell.Color.black)
			{
				this.EndHints();
				return;
			}
		}
		else if (cell != null)
		{
			target = cell.calculateCenter();
		}
		// velocityPointer carries over between frames, which gives SmoothDamp its eased motion
		// with a smoothing time of 0.17 s.
		this.pointer.transform.localPosition = Vector3.SmoothDamp(this.pointer.transform.localPosition, target, ref this.velocityPointer, 0.17f);
		float distance = Vector3.Distance(this.pointer.transform.localPosition, target);
		// A tap plays only once the pointer is within minDistForTap of its target and
		// delayBetweenTaps has passed. NextHint resets timeOfLastTap to 0, so the first tap on a
		// new hint is not delayed.
		if (time - this.timeOfLastTap > this.delayBetweenTaps && distance < this.minDistForTap)
		{
			this.pointer.SetBool("stop", false);
			this.pointer.SetTrigger("tap");
			this.timeOfLastTap = time;
		}
		float scale = this.zoomer.zoomRatio * this.zoomer.scaleExtra;
		this.pointer.transform.localScale = new Vector3(scale, scale, scale);
		HintSeed hintSeed = this.game.level.hints[this.hintCurrent];
		this.icon.tool = new Toolbox.Tool(hintSeed.tool, hintSeed.color, 1);
		this.icon.refreshIcon();
		// The contact dot is white for DeleteEdge hints. Otherwise it takes the colorset entry
		// indexed by the hint colour.
		this.contact.color = ((hintSeed.tool == Toolbox.Tool.Type.DeleteEdge) ? Color.white : this.game.colorset.colors[(int)hintSeed.color]);
		// Fast-run modes allow intervalForMatchChecking seconds after each hint change.
		// timeOfHintChange stays at 1E+24 until the first NextHint, and is set back to it here so
		// the warning fires only once.
		if (this.game.level.hintMode == HintMode.FastRun || this.game.level.hintMode == HintMode.FastRunAll)
		{
			if (time - this.timeOfHintChange > this.game.intervalForMatchChecking)
			{
				this.game.showUserWarning("Game/Warning/TooSlow", this.game.audio.OutOfMoves);
				this.timeOfHintChange = 1E+24f;
				this.EndHints();
			}
		}
	}

	/// <summary>
	/// Keeps the hint bindings pointing at live edges when the foam replaces eOld with eNew.
	/// </summary>
	public void OnEdgeMerge(Foam.Edge eNew, Foam.Edge eOld)
	{
		for (int i = 0; i < this.hintGlue.Length; i++)
		{
			if (this.hintGlue[i].edge == eOld)
			{
				this.hintGlue[i].edge = eNew;
			}
		}
	}

	/// <summary>
	/// A change on the hinted edge advances. A tool used on the hinted cell advances when the tool
	/// colour or the cell's mix result equals the hint colour. It is ignored when mixing the tool
	/// colour into the hint colour still gives the hint colour. Any other tool use ends guidance,
	/// and tool-less changes elsewhere are ignored.
	/// </summary>
	public void OnFoamChange(Foam.Cell cell, Foam.Edge edge, Toolbox.Tool tool = null)
	{
		if (this.hintCurrent >= this.hintGlue.Length)
		{
			return;
		}
		HintsManager.HintGlue hintGlue = this.hintGlue[this.hintCurrent];
		HintSeed hintSeed = this.game.level.hints[this.hintCurrent];
		if (edge != null && edge == hintGlue.edge)
		{
			this.NextHint();
			return;
		}
		if (cell != hintGlue.cell || tool != null)
		{
			if (cell == hintGlue.cell && (tool.color == hintSeed.color || cell.colorMixesTo == hintSeed.color))
			{
				this.NextHint();
				return;
			}
			if (cell == hintGlue.cell && Foam.Cell.mixColors(tool.color, hintSeed.color) == hintSeed.color)
			{
				return;
			}
		}
		if (tool != null)
		{
			this.EndHints();
		}
	}

	/// <summary>
	/// Also starts the fast-run timer and restarts tap timing for the new hint.
	/// </summary>
	private void NextHint()
	{
		this.hintCurrent++;
		this.timeOfHintChange = Time.time;
		this.timeOfLastTap = 0f;
		this.pointer.SetBool("stop", true);
		// Passing the last unlocked hint while the level still has more hints pulses the
		// attributes bar.
		if (this.hintCurrent >= this.hintGlue.Length && this.hintCurrent < this.game.level.hints.Count && this.game.hud.attributesBar)
		{
			this.game.hud.attributesBar.PulseOffer(BonusOffer.None);
		}
	}

	private void EndHints()
	{
		EventManager.Instance.PostEvent(this.soundOnIgnoreHint);
		// Jumping to the full hint count, not just the unlocked count, hides the pointer in
		// Update, makes OnFoamChange return early and keeps NextHint from pulsing.
		this.hintCurrent = this.game.level.hints.Count;
		this.pointer.SetBool("active", false);
	}

	/// <summary>
	/// Unsubscribes from foam changes and drops the cell and edge references, so the manager holds
	/// no foam objects afterwards.
	/// </summary>
	public void Cleanup()
	{
		if (this.game)
		{
			this.game.eventFoamChange -= this.OnFoamChange;
		}
		if (this.hintGlue != null)
		{
			foreach (HintsManager.HintGlue hintGlue in this.hintGlue)
			{
				hintGlue.cell = null;
				hintGlue.edge = null;
			}
			this.hintGlue = null;
		}
		if (this.pointer && this.pointer.gameObject)
		{
			this.pointer.gameObject.SetActive(false);
		}
		this.RemoveEdgeBlips();
	}

	/// <summary>
	/// startImmediately backdates timeStart by delayBeforeActive, so the pointer shows on the first
	/// Update. The pointer is built and tinted only once, from the touch or mouse prefab, and
	/// reused by later calls.
	/// </summary>
	public void Initialize(GameController game, bool startImmediately = false)
	{
		this.game = game;
		this.hintCurrent = 0;
		this.timeStart = Time.time - (startImmediately ? this.delayBeforeActive : 0f);
		this.timeOfLastTap = 0f;
		this.timeOfHintChange = 1E+24f;
		if (this.pointer == null)
		{
			GameObject prefabPointer = (!Input.touchSupported) ? this.prefabMousePointer : this.prefabTouchPointer;
			GameObject pointerObject = UnityEngine.Object.Instantiate<GameObject>(prefabPointer, Vector3.zero, Quaternion.identity, base.transform);
			this.pointer = pointerObject.GetComponent<Animator>();
			Transform hand = this.pointer.transform.Find("hand");
			hand.GetComponent<SpriteRenderer>().color = game.colorset.colorMoveCircle;
			Transform finger = hand.Find("finger");
			finger.GetComponent<SpriteRenderer>().color = game.colorset.colorMoveCircle;
			this.icon = this.pointer.GetComponentInChildren<ToolboxIcon>();
			this.contact = this.pointer.transform.Find("contact").GetComponent<SpriteRenderer>();
			this.zoomer = game.cameraMain.GetComponent<CameraZoomRelative>();
		}
		this.pointer.gameObject.SetActive(true);
		this.pointer.SetBool("active", false);
		this.initStartingPoint = true;
		game.eventFoamChange += this.OnFoamChange;
		this.icon.colorset = game.colorset;
		LevelAsset level = game.level;
		LevelProgress levelProgress = (!Profile.current) ? null : Profile.current.GetProgress(level);
		// Hint count is the level's hint count capped by the profile's unlocked hints.
		// Construction sets get every hint, and with no profile the count is 0.
		int num = Mathf.Min(level.hints.Count, game.isInConstructionSet ? int.MaxValue : ((levelProgress != null) ? levelProgress.hints : 0));
		this.hintGlue = new HintsManager.HintGlue[num];
		for (int i = 0; i < num; i++)
		{
			HintSeed hint = level.hints[i];
			// The hint's cell is the first bubble whose seed contains hint.origin, or null if none
			// does.
			BubbleSeed bubbleSeed = level.bubbles.Find((BubbleSeed seed) => seed.isInside(hint.origin));
			Foam.Cell cell = (bubbleSeed == null) ? null : bubbleSeed.cell;
			HintsManager.HintGlue hintGlue = new HintsManager.HintGlue();
			this.hintGlue[i] = hintGlue;
			hintGlue.cell = cell;
			// direction is up rotated by hint.angle. The chosen edge is the first whose endpoint
			// vectors from the cell centre have perpendiculars that change dot-product sign
			// against direction, i.e. the edge whose span that direction crosses. If no edge
			// matches, edge stays null.
			if (hint.tool == Toolbox.Tool.Type.DeleteEdge)
			{
				Vector2 center = cell.calculateCenter();
				Vector2 direction = Vector2.up.Rotate(hint.angle * Mathf.Deg2Rad);
				foreach (Foam.Edge edge in cell.edges)
				{
					Vector2 perp0 = (edge[cell, 0].point - center).Perpendicular();
					Vector2 perp1 = (edge[cell, 1].point - center).Perpendicular();
					if (Vector2.Dot(perp0, direction) < 0f && Vector2.Dot(perp1, direction) >= 0f)
					{
						hintGlue.edge = edge;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Keeps one blip per foam edge on the tutorial's side (inside or outside). It reuses existing
	/// blips, adds or destroys only the difference, then moves each blip to its edge's arc
	/// midpoint. If any game part is missing, all blips are removed.
	/// </summary>
	private void UpdateEdgeBlips()
	{
		if (this.game == null || this.game.foam == null || this.game.level == null || this.game.toolbox == null)
		{
			this.RemoveEdgeBlips();
			return;
		}
		Foam foam = this.game.foam;
		TutorialGuide tutorialGuide = this.game.level.tutorialGuide;
		// Blips show only for edge-blip tutorials while DeleteEdge is the current tool. Otherwise
		// countEdges is 0 and every blip is removed.
		bool hideBlips = (tutorialGuide != TutorialGuide.InsideEdgeBlips && tutorialGuide != TutorialGuide.OutsideEdgeBlips) || this.game.toolbox.toolCurrent == null || this.game.toolbox.toolCurrent.type != Toolbox.Tool.Type.DeleteEdge;
		bool outsideEdges = tutorialGuide == TutorialGuide.OutsideEdgeBlips;
		int countEdges = (hideBlips) ? 0 : foam.edges.Count;
		int countNeeded = 0;
		for (int i = 0; i < countEdges; i++)
		{
			if (foam.edges[i].isOutside == outsideEdges)
			{
				countNeeded++;
			}
		}
		int countBlips = (this.edgeBlips == null) ? 0 : this.edgeBlips.Count;
		if (countNeeded != countBlips)
		{
			if (this.edgeBlips == null)
			{
				// Capacity gets 8 extra slots for later growth.
				this.edgeBlips = new ListFast<GameObject>(countNeeded + 8);
			}
			if (countBlips > countNeeded)
			{
				this.RemoveEdgeBlips(countBlips - countNeeded);
			}
			else if (countBlips < countNeeded)
			{
				this.AddEdgeBlips(countNeeded - countBlips);
			}
		}
		// This pass must use the same side filter as the count above, so that blip indices line up
		// with the matching edges.
		int j = 0;
		int iBlip = 0;
		while (j < countEdges)
		{
			Foam.Edge edge = foam.edges[j];
			if (edge.isOutside == outsideEdges)
			{
				this.edgeBlips[iBlip++].transform.localPosition = edge.calculateArcPoint(edge.start, 0.5f);
			}
			j++;
		}
	}

	/// <summary>
	/// Destroys blips from the end of the list. A negative count means all of them, and larger
	/// counts are clamped to the list size.
	/// </summary>
	private void RemoveEdgeBlips(int count = -1)
	{
		if (this.edgeBlips == null)
		{
			return;
		}
		count = ((count >= 0) ? Mathf.Min(count, this.edgeBlips.Count) : this.edgeBlips.Count);
		int last = this.edgeBlips.Count - 1;
		for (int i = count; i > 0; i--)
		{
			UnityEngine.Object.Destroy(this.edgeBlips[last]);
			this.edgeBlips.RemoveAt(last);
			last--;
		}
	}

	private void AddEdgeBlips(int count)
	{
		for (int i = 0; i < count; i++)
		{
			GameObject blip = UnityEngine.Object.Instantiate<GameObject>(this.prefabEdgeBlip, Vector3.zero, Quaternion.identity, base.transform);
			this.edgeBlips.Add(blip);
		}
	}

	/// <summary>
	/// Seconds after Initialize before the pointer appears.
	/// </summary>
	public float delayBeforeActive = 2f;

	public float delayBetweenTaps = 1f;

	public float minDistForTap = 0.2f;

	public GameObject prefabTouchPointer;

	public GameObject prefabMousePointer;

	public GameObject prefabEdgeBlip;

	private GameController game;

	private CameraZoomRelative zoomer;

	private Animator pointer;

	private Vector3 velocityPointer = Vector3.zero;

	private ToolboxIcon icon;

	private SpriteRenderer contact;

	/// <summary>
	/// Index of the active hint. A value at or beyond hintGlue.Length means no hint is shown.
	/// </summary>
	private int hintCurrent;

	private bool initStartingPoint = true;

	private float timeStart;

	private float timeOfLastTap;

	private float timeOfHintChange;

	[FabricEvent(null)]
	public string soundOnIgnoreHint;

	private HintsManager.HintGlue[] hintGlue;

	private ListFast<GameObject> edgeBlips;

	/// <summary>
	/// Links a hint to the live foam cell and, for DeleteEdge hints, the edge it points at.
	/// </summary>
	private class HintGlue
	{
		public Foam.Cell cell;

		public Foam.Edge edge;
	}
}
