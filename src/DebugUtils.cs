/*
 * Debug drawing helpers built on Debug.DrawLine, which only appear in the scene or game view
 * gizmos, plus on-screen text. Text goes either into one console Text (SetConsole replaces it,
 * LogConsole appends) or into floating labels taken from an ObjectPool made from debugTextPrefab
 * in Awake. DrawText counts the labels it places; ClearText hands them back to the pool, and
 * FixedUpdate does that each physics step unless persistentText is set. All static entry points
 * work through the single instance stored in Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VectorExtensions;

public class DebugUtils : MonoBehaviour
{
	public Text debugTextUI;
	public Text debugTextPrefab;
	public Camera cameraUI;
	public bool persistentText;
	private ObjectPool poolTextObjs;
	private int countTextObjects;

	private static DebugUtils instance;
	public void Awake() {
		instance = this;
		poolTextObjs = new ObjectPool(debugTextPrefab.gameObject, 32);
		if (debugTextUI)
			debugTextUI.text = string.Empty;
	}
	public void FixedUpdate() {
		if (!persistentText)
			ClearText();
	}

	public static void DrawOrigin(Vector3 center, float size, Color col, float duration = 0f) {
		Debug.DrawLine(center + Vector3.left * size, center + Vector3.right * size, col, duration);
		Debug.DrawLine(center + Vector3.up * size, center + Vector3.down * size, col, duration);
	}

	/// <summary>
	///   <para>"Two-point Descriptor" of a box/ AA bounding box</para>
	///   <para>It is merely the locations of the minimum and maximum x and y for the object, an's easily nice for simple collision tests.</para>
	/// </summary>
	public static void DrawBox(Vector2 min, Vector2 max, Color col, float duration = 0f) {
		// maxX and maxY are the other two corners: bottom-right and top-left.
		Vector2 maxX = new Vector2(max.x, min.y);
		Vector2 maxY = new Vector2(min.x, max.y);
		Debug.DrawLine(min, maxY, col, duration);
		Debug.DrawLine(maxY, max, col, duration);
		Debug.DrawLine(maxX, max, col, duration);
		Debug.DrawLine(min, maxX, col, duration);
	}

	public static void DrawBounding(Vector2 min, Vector2 max, float duration = 0f) {
		Vector2 maxX = new Vector2(max.x, min.y);
		Vector2 maxY = new Vector2(min.x, max.y);
		DrawGradientLine(min, maxY, Color.blue, Color.red, duration);
		DrawGradientLine(maxY, max, Color.red, Color.white, duration);
		DrawGradientLine(maxX, max, Color.white, Color.white, duration);
		DrawGradientLine(min, maxX, Color.blue, Color.white, duration);
	}

	public static void DrawGradientLine(Vector3 start, Vector3 end, Color cstart, Color cend, float duration = 0f, int steps = 32) {
		// The line is split into steps segments, each coloured by the lerp at its start; with 32
		// steps each segment is 1/32 of the line.
		float step = 1.0f / steps;
		Vector3 diff = (end - start) * step;
		float f = 0f;
		while (f < 1.0f) {
			Vector3 pt = Vector3.Lerp(start, end, f);
			Debug.DrawLine(pt, pt + diff, Color.Lerp(cstart, cend, f), duration);
			f += step;
		}
	}

	public static void DrawArrowhead(Vector2 pt, Vector2 dir, float size, Color col, float duration = 0f) {
		float length = dir.magnitude;
		// The direction is normalised so the barb length depends only on size.
		Vector2 unitDir = dir / length;
		const float angle = 135f*Mathf.Deg2Rad; // 135 degrees
		// One barb points 135 degrees from the direction; rotating it a further 90 degrees gives
		// the other at 225 degrees, so the two are symmetric about the backward direction.
		Vector2 rhs = unitDir.Rotate(angle) * size;
		Debug.DrawLine(pt, pt + rhs, col, duration);
		rhs = rhs.Rotate(90f*Mathf.Deg2Rad); // 90 degrees
		Debug.DrawLine(pt, pt + rhs, col, duration);
	}

	/// <summary>
	///   <para>Positive Radius if for an arc that goes counter-clockwise from p0 to p1</para>
	/// </summary>
	public static void DrawArc(Vector2 p0, Vector2 p1, float radius, Color col, float duration = 0f) {
		// Despite its name, center is half the chord vector from p0 to p1, and c is half the chord
		// length.
		Vector2 center = 0.5f*(p1 - p0);
		float c = center.magnitude;
		float ang;
		float sag;

		if (Mathf.Abs(radius) < c) {
			// this is a chord, measure from mid-point
			radius = -(c / radius) * c;
			ang = Mathf.Asin(c / radius);
			sag = radius * Mathf.Cos(ang);
			ang += ang < 0f ? Mathf.PI : -Mathf.PI;
		} else {
			// ang is the half-angle the arc subtends, and sag is the distance from the chord
			// midpoint to the circle centre.
			ang = Mathf.Asin(c / radius);
			sag = radius * Mathf.Cos(ang);
		}

		// A half-angle under 0.01 radians is drawn as a straight line.
		if (Mathf.Abs(ang) < 0.01f) {
			Debug.DrawLine(p0, p1, col, duration);
			return;
		}
		// The centre lies sag along the chord's perpendicular from the chord midpoint.
		Vector2 cp = (p0 + center) - (sag / c) * center.Perpendicular();

		// One segment per degree of half-angle; the arc sweeps -2 * ang in total from p0.
		int segs = Mathf.CeilToInt(Mathf.Abs(ang) * Mathf.Rad2Deg);
		float deltaang = (-2 * ang) / segs;

		Vector2 prev = p0 - cp;
		for (int i = 0; i < segs; i++) {
			Vector2 arcstart = cp + prev;
			prev = prev.Rotate(deltaang);
			// Over 90 segments means the half-angle exceeds 90 degrees, that is the larger arc,
			// which is drawn yellow.
			Debug.DrawLine(arcstart, cp + prev, segs > 90 ? Color.yellow : col, duration);
		}
	}

	public static void DrawCircle(Vector2 center, float radius, Color col, int sides = 36, float duration = 0f, int skip = 0) {
		float st = (2 * Mathf.PI) / sides;
		Vector2 rv = radius * Vector2.right;
		while (sides > 0) {
			Vector2 prev = center + rv;
			rv = rv.Rotate(st);
			Debug.DrawLine(prev, center + rv, col, duration);
			// Each drawn segment is followed by skip empty steps, yet the loop still draws sides
			// segments, so with skip > 0 it goes round the circle skip + 1 times.
			if (skip > 0)
				rv = rv.Rotate(st * skip);
			sides--;
		}
	}

	public static void DrawShadedSquare(Vector2 center, float width, Color color) {
		// Hatch lines about 0.006 units apart; a width of 0.03 gives 5 lines at offset 0.006.
		int LinesToDraw = Mathf.CeilToInt(width / 0.006f);
		float NextLineOffset = width / LinesToDraw;
		float xWidth = 0.5f * width;
		// Moves center to the square's bottom-left corner.
		center -= new Vector2(xWidth, xWidth);
		for (int i = 0; i < LinesToDraw; i++) {
			float line = NextLineOffset * i;
			// The first line of each pair hatches the lower-left triangle and the second, measured
			// from the far corner at LinesToDraw * NextLineOffset, the upper-right one; no
			// duration is passed, so they last one frame.
			Debug.DrawLine(center + new Vector2(line, 0f), center + new Vector2(0f, line), color);
			Debug.DrawLine(center + new Vector2(line, LinesToDraw * NextLineOffset), center + new Vector2(LinesToDraw * NextLineOffset, line), color);
		}
	}

	public static void SetConsole(string info) {
		if (instance != null && instance.debugTextUI != null) {
			instance.debugTextUI.text = info;
			instance.debugTextUI.gameObject.SetActive(true);
		}
	}

	public static void LogConsole(string info) {
		if (instance != null && instance.debugTextUI != null) {
			instance.debugTextUI.text += info;
			instance.debugTextUI.gameObject.SetActive(true);
		}
	}

	public static void DrawText(Vector3 posWorld, string text, Color color) {
		if (instance == null || instance.debugTextUI == null || !instance.isActiveAndEnabled)
			return;

		// Labels are placed in the canvas that is the parent of the console Text.
		RectTransform rtCanvas = (RectTransform)instance.debugTextUI.transform.parent;

		// World to screen uses Camera.main, then screen to canvas-local uses cameraUI.
		Vector2 pos = Camera.main.WorldToScreenPoint(posWorld);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rtCanvas, pos, instance.cameraUI, out pos);

		GameObject uiTextObject = instance.poolTextObjs.TakeFrom();

		uiTextObject.transform.SetParent(rtCanvas, false);
		uiTextObject.transform.localPosition = pos;

		var uiText = uiTextObject.GetComponent<Text>();
		uiText.text = text;
		uiText.color = color;

		// The count lets ClearText skip its scan when no labels were placed.
		instance.countTextObjects++;
	}

	public static void ClearText() {
		if (instance == null || instance.countTextObjects == 0 || instance.debugTextUI == null || instance.debugTextPrefab == null)
			return;

		Transform parentText = instance.debugTextUI.transform.parent;
		for (int i = 0; i < parentText.childCount; i++) {
			Transform child = parentText.GetChild(i);
			// Labels are found among the canvas children by the prefab's name prefix, so any
			// active child whose name starts the same way is also handed back to the pool.
			if (child.gameObject.activeSelf && child.gameObject.name.StartsWith(instance.debugTextPrefab.gameObject.name))
				instance.poolTextObjs.GiveBack(child.gameObject);
		}
		instance.countTextObjects = 0;
	}
}
