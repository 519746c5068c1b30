using System.Collections;
using UnityEngine;

/// <summary>
/// Coroutines that move a CanvasRenderer's alpha to 1 (fadeIn) or 0 (fadeOut) at a rate of a
/// full fade per duration seconds, starting from its alpha now.
/// </summary>
public static class CanvasRendererExtensions
{
	public static IEnumerator fadeIn(this CanvasRenderer renderer, float duration)
	{
		return fadeTo(renderer, 1f, duration);
	}

	public static IEnumerator fadeOut(this CanvasRenderer renderer, float duration)
	{
		return fadeTo(renderer, 0f, duration);
	}

	static IEnumerator fadeTo(CanvasRenderer renderer, float target, float duration)
	{
		while (renderer != null) {
			float alpha = renderer.GetAlpha();
			if (alpha == target)
				yield break;
			float step = duration > 0f ? Time.deltaTime / duration : 1f;
			renderer.SetAlpha(alpha < target ? Mathf.Min(alpha + step, target) : Mathf.Max(alpha - step, target));
			yield return null;
		}
	}
}
