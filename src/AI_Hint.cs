/*
 * Keeps a hint marker at its cell's center, or at the midpoint of one cell edge picked in Start,
 * fades it in along a curve, and removes it when the foam changes around it. Start subscribes
 * onFoamChange to the game's foam-change event; each change raises a shared counter and then
 * either removes the marker at once, returns, or also raises a shared ignored counter. LateUpdate
 * removes the marker when a reassigned edge touches a black cell, or when every change counted so
 * far was ignored, and shakes only the hint holding the lowest order index. The counters and flags
 * are static, so all hints share them; the first FixedUpdate after a LateUpdate resets them.
 */
using UnityEngine;
using static Foam;
using VectorExtensions;

// Implements behavior for hint markers
[RequireComponent(typeof(Marker))]
public class AI_Hint : MonoBehaviour
{
	public bool attachToEdge;
	public SpriteRenderer icon;
	public Sprite spriteWild,spriteBlack;
	public AnimationCurve fadeInCurve = AnimationCurve.Linear(0, 0, 1, 1);

	[HideInInspector]
	public Cell.Color color;
	[HideInInspector]
	public Marker marker;

	int orderIndex;
	Edge edge;

	SpriteRenderer[] sprites;
	ShakeIt[] shakers;

	float timeStart;

	#region Interface

	/// <summary>
	/// Wild and black swap the icon sprite; any other color tints the icon with the palette entry
	/// at the enum's value, forced opaque, so colors needs an entry for every such value.
	/// </summary>
	public void setColor(Color[] colors, Cell.Color c)
	{
		color = c;
		
		if(icon)
		{
			if(c == Cell.Color.wild)
			    icon.sprite = spriteWild;
			else if(c == Cell.Color.black)
			    icon.sprite = spriteBlack;
			else
				icon.color = colors[(int)c].SetAlpha(1f);
		}
	}

	/// <summary>
	/// Higher indices draw lower: index 0 gets sorting order 1000 and index 3 gets 997.
	/// </summary>
	public void setOrder(int index)
	{
		orderIndex = index;
		if(sprites != null)
			foreach(SpriteRenderer s in sprites)
				s.sortingOrder = (1000 - index);
	}

	/// <summary>
	/// Acts only for the hint tracking eold; a black cell beside the new edge sets the shared flag
	/// that every hint checks in LateUpdate.
	/// </summary>
	public void reassignEdge(Edge eold, Edge enew)
	{
		if(edge != eold)
			return;
		
		edge = enew;
		
		if(edge.right.color == Cell.Color.black || edge.left.color == Cell.Color.black)
			catastrophicChange = true;
	}

	#endregion
	#region Setup

	void Awake()
	{
		countChanges = countChangesIgnored = 0;

		marker = GetComponent<Marker>();
		shakers = GetComponentsInChildren<ShakeIt>();
		sprites = GetComponentsInChildren<SpriteRenderer>();
	}

	void Start()
	{
		// Cleared so that Update rebuilds the minimum from the hints that are still alive.
		minOrderIndex = int.MaxValue;
		
		if(marker.cell == null || marker.game == null)
			return;

		timeStart = Time.time;
		setAlpha(fadeInCurve.Evaluate(0));
			
		if(attachToEdge)
		{
			Cell cell = marker.cell;

			Vector2 center = cell.calculateCenter();
			Vector2 upme = transform.up.normalized;

			// Takes the first edge whose two endpoint directions from the center straddle this
			// hint's up vector, judged by the signs of their perpendiculars' dot products; if none
			// matches, edge stays null and Update falls back to the cell center.
			foreach(Edge eTest in cell.edges)
			{
				Vector2 v0 = eTest[cell, 0].point - center;
				Vector2 v0Perp = v0.Perpendicular();

				Vector2 v1 = eTest[cell, 1].point - center;
				Vector2 v1Perp = v1.Perpendicular();

				bool mineFacesThisEdge = Vector2.Dot(v0Perp, upme) < 0 && Vector2.Dot(v1Perp, upme) >= 0;

				if(mineFacesThisEdge)
				{
					edge = eTest;
					break;
				}
			}
		}

		marker.game.eventFoamChange += onFoamChange;
	}

	void OnDestroy()
	{
		if(marker.game)
			marker.game.eventFoamChange -= onFoamChange;

		// If the top hint goes away, the minimum is cleared so the remaining hints recompute it in
		// their next Update.
		if(orderIndex == minOrderIndex)
			minOrderIndex = int.MaxValue;
	}

	static bool firstFixedUpdate = true;

	void FixedUpdate()
	{
		if(firstFixedUpdate)
		{
			countChanges = countChangesIgnored = 0;
			firstFixedUpdate = false;
			catastrophicChange = false;
		}
	}

	#endregion
	#region Animation

	void Update()
	{
		// Only ever lowers the shared minimum; it is raised again only by the resets in Start and
		// OnDestroy.
		minOrderIndex = Mathf.Min(minOrderIndex, orderIndex);

		Cell cell = marker.cell;
		
		if(attachToEdge && edge != null)
		{
			// With no cell left, the edge is measured from its right cell.
			if(cell == null)
				cell = edge.right;

			Vector2 pos = edge.calculateArcPoint(cell, 0.5f);

			// Moves a fixed fraction of the remaining gap each frame; with a 0.02 fixed step that
			// is a fifth.
			transform.localPosition = Vector3.Lerp(transform.localPosition, pos, 10 * Time.fixedDeltaTime);

			Vector2 edgeForward = edge[cell, 1].point - edge[cell, 0].point;
			float angle = Vector2.up.ClockwiseAngleTo(edgeForward) * Mathf.Rad2Deg;
			transform.rotation = Quaternion.AngleAxis(angle, Vector3.back);
		}
		else if(cell != null)
		{
			Vector2 pos = cell.calculateCenter();

			transform.localPosition = Vector3.Lerp(transform.localPosition, pos, 10 * Time.fixedDeltaTime);
		}

		setAlpha(fadeInCurve.Evaluate(Time.time - timeStart));
	}

	void LateUpdate()
	{
		// Shake the one on top
		foreach(ShakeIt shakey in shakers)
			shakey.enabled = orderIndex == minOrderIndex && !marker.game.level.shuffledDeck;
		
		// Bye. Foam changed around us...
		if(catastrophicChange || (countChanges > 0 && countChanges == countChangesIgnored))
			marker.game.removeMarker(marker);

		// Rearms the shared reset for the next FixedUpdate.
		firstFixedUpdate = true;
	}

	#endregion
	#region Internals

	/// <summary>
	/// Example: three changes, none touching this hint, leave 3 counted and 3 ignored, so
	/// LateUpdate removes it; if one returned early at the color check, 3 against 2 keeps it.
	/// </summary>
	void onFoamChange(Cell cell, Edge edge, Toolbox.Tool tool = null)
	{
		countChanges++;

		// If the hint is/was attached to an edge, and that edge just got destroyed...
		if(attachToEdge && edge == this.edge)
		{
			marker.game.removeMarker(marker);
			return;
		}

		if(cell == marker.cell && tool == null)
		{
			// A tool-less change to its own cell removes a cell hint; an edge hint falls through
			// and counts it as ignored.
			if(!attachToEdge)
				marker.game.removeMarker(marker);
		}
		else
		{
			if(cell == marker.cell)
			{
				if(tool.color == color || cell.colorMixesTo == color)
				{
					marker.game.removeMarker(marker);
					return;
				}
			}

			// A tool whose color mixed with the hint's color still gives the hint's color keeps
			// the hint and is not counted as ignored.
			if(cell == marker.cell && Cell.mixColors(tool.color, color) == color)
				return;
		}
		
		countChangesIgnored ++;
	}

	void setAlpha(float alpha)
	{
		foreach(SpriteRenderer sprite in sprites)
			sprite.color = sprite.color.SetAlpha(alpha);
	}

	static int countChanges, countChangesIgnored, minOrderIndex;
	static bool catastrophicChange;
	
	#endregion
}
