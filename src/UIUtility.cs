using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class UIUtility
{
	/// <summary>
	/// Width, in canvas units, of the outermost canvas above go; the screen width when there is
	/// none.
	/// </summary>
	public static float CalculateCanvasWidth(GameObject go)
	{
		Canvas root = null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			Canvas c = t.GetComponent<Canvas>();
			if (c != null)
				root = c;
		}
		if (root == null)
			return Screen.width;
		return ((RectTransform)root.transform).rect.width;
	}

	/// <summary>
	/// Colours the target's image along the gradient over duration seconds, ending on its last
	/// colour.
	/// </summary>
	public static IEnumerator CoroutineImageGradient(Transform target, Gradient gradient, float duration)
	{
		float t = 0f;
		while (t < duration)
		{
			if (target == null)
				yield break;
			setImageColor(target.gameObject, gradient.Evaluate(t / duration));
			yield return null;
			t += Time.deltaTime;
		}
		if (target != null)
			setImageColor(target.gameObject, gradient.Evaluate(1f));
	}

	/// <summary>
	/// A countdown as m:ss, or h:mm:ss from one hour on; part seconds round up, so 0.2 s shows
	/// 0:01.
	/// </summary>
	public static string FormatTimer(float seconds)
	{
		int total = Mathf.Max(0, Mathf.CeilToInt(seconds));
		int h = total / 3600;
		int m = (total / 60) % 60;
		int s = total % 60;
		if (h > 0)
			return string.Format("{0}:{1:00}:{2:00}", h, m, s);
		return string.Format("{0}:{1:00}", m, s);
	}

	/// <summary>
	/// Every T on root and below it, inactive ones included, parents before children in child
	/// order.
	/// </summary>
	public static T[] GetComponentsRecursive<T>(this Component root) where T : Component
	{
		List<T> found = new List<T>();
		collect(root.transform, found);
		return found.ToArray();
	}

	static void collect<T>(Transform t, List<T> found) where T : Component
	{
		found.AddRange(t.GetComponents<T>());
		for (int i = 0; i < t.childCount; i++)
			collect(t.GetChild(i), found);
	}

	/// <summary>
	/// Narrows the text's rect, in at most iterations halving steps, to the smallest width that
	/// keeps the same number of lines, so the lines come out about equally long rather than a
	/// short last one. The width never drops below (lines-1)/lines of the original.
	/// </summary>
	public static void ResizeToEvenlyWrapText(TMP_Text text, int iterations)
	{
		text.ForceMeshUpdate();
		int lines = text.textInfo.lineCount;
		if (lines <= 1)
			return;

		RectTransform rt = text.rectTransform;
		float hi = rt.rect.width;
		float lo = hi * (lines - 1) / lines;
		for (int i = 0; i < iterations; i++)
		{
			float mid = 0.5f * (lo + hi);
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, mid);
			text.ForceMeshUpdate();
			if (text.textInfo.lineCount > lines)
				lo = mid;
			else
				hi = mid;
		}
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, hi);
		text.ForceMeshUpdate();
	}

	/// <summary>
	/// A sprite of the whole image in the PNG or JPEG file's bytes (as ScreenShotMaker writes
	/// them).
	/// </summary>
	public static Sprite SpriteFromImage(byte[] image, bool mipChain, float pixelsPerUnit)
	{
		Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain);
		texture.LoadImage(image);
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, SpriteMeshType.FullRect);
	}

	/// <summary>
	/// As above, the alpha taken from the first channel of a second image of the same size (the
	/// "_A" file ScreenShotMaker writes beside a JPEG).
	/// </summary>
	public static Sprite SpriteFromImage(byte[] imageRGB, byte[] imageAlpha, bool mipChain, float pixelsPerUnit)
	{
		Sprite sprite = SpriteFromImage(imageRGB, mipChain, pixelsPerUnit);
		Texture2D alpha = new Texture2D(2, 2);
		alpha.LoadImage(imageAlpha);
		Color32[] pixels = sprite.texture.GetPixels32();
		Color32[] alphas = alpha.GetPixels32();
		for (int i = 0; i < pixels.Length; i++)
			pixels[i].a = alphas[i].r;
		sprite.texture.SetPixels32(pixels);
		sprite.texture.Apply();
		Object.Destroy(alpha);
		return sprite;
	}

	/// <summary>
	/// The colour of the UI graphic or sprite renderer on go; white when it has neither.
	/// </summary>
	public static Color getImageColor(GameObject go)
	{
		Graphic graphic = go.GetComponent<Graphic>();
		if (graphic != null)
			return graphic.color;
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null)
			return sr.color;
		return Color.white;
	}

	public static void setImageColor(GameObject go, Color color)
	{
		Graphic graphic = go.GetComponent<Graphic>();
		if (graphic != null)
			graphic.color = color;
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null)
			sr.color = color;
	}
}
