/*
 * Each time this component is enabled, it sets every direct child of its transform active.
 */
using UnityEngine;

public class ShowChildrenOnEnable : MonoBehaviour
{
	void OnEnable ()
	{
		for (int i=0; i < transform.childCount; ++i) {
			var child = transform.GetChild(i);
			if (child != null && child.gameObject != null)
				child.gameObject.SetActive(true);
		}
	}
}
