using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventSystem))]
public class SmartDragThreshold : MonoBehaviour
{
	public float baseDragThreshold = 10.0f;
	public float baseScreenDPI = 264.0f; // recommended baseline minimum based on a mid-range tablet

	void OnEnable ()
	{
		// At the defaults a 528 dpi screen gives 20 pixels. An unknown dpi reads as 0 and falls to
		// the floor of 2.
		var newDragThreshold = Mathf.RoundToInt((Screen.dpi / baseScreenDPI) * baseDragThreshold);
		GetComponent<EventSystem>().pixelDragThreshold = Mathf.Max(newDragThreshold, 2); // threshold cannot be zero
	}
}
