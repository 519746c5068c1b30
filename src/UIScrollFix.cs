/*
 * Hands each scroll event it receives to the nearest ScrollRect on this object or above it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIScrollFix : MonoBehaviour, IScrollHandler
{
	public void OnScroll(PointerEventData data)
	{
		GetComponentInParent<ScrollRect>().OnScroll(data);
	}
}
