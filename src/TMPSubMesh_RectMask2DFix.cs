using UnityEngine;

public class TMPSubMesh_RectMask2DFix : MonoBehaviour 
{	
	CanvasGroup group;

	void Awake ()
	{
		group = gameObject.AddComponent<CanvasGroup>();
		group.alpha = 0.0f;		// stop renderer from drawing anything
	}

	void Update () // called after rect mask 2d update rect clipping
	{
		// once we have tick, remove source of problem
		Destroy(group);
		// Disabled so the group is destroyed only once, after one frame.
		enabled = false;
	}
}
