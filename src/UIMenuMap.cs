using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The page dots of the settings carousel: one child dot per menu page (child order matches the
/// carousel's container), and a ring that slides to the page in view.
/// </summary>
[DisallowMultipleComponent]
public class UIMenuMap : MonoBehaviour
{
	public RectTransform ring;

	private List<Transform> dots = new List<Transform>(16);

	public void refresh(Func<int, bool> shouldShowByIndex)
	{
		dots.Clear();
		int index = 0;
		foreach (Transform child in transform)
		{
			if (child == ring)
			{
				continue;
			}
			bool show = shouldShowByIndex(index++);
			child.gameObject.SetActive(show);
			if (show)
			{
				dots.Add(child);
			}
		}
	}

	/// <summary>
	/// pages counts the shown pages from the first; the carousel wraps, so 3.5 of 3 pages sits
	/// halfway between the first and second dot.
	/// </summary>
	public void setRingPosition(float pages)
	{
		int count = dots.Count;
		if (ring == null || count == 0)
		{
			return;
		}
		float page = Mathf.Repeat(pages, count);
		int from = Mathf.FloorToInt(page) % count;
		int to = (from + 1) % count;
		float t = page - Mathf.Floor(page);
		// Across the wrap the ring jumps at the halfway point rather than crossing every dot.
		if (to == 0 && count > 1)
		{
			ring.position = dots[t < 0.5f ? from : to].position;
		}
		else
		{
			ring.position = Vector3.Lerp(dots[from].position, dots[to].position, t);
		}
	}
}
