/*
 * Puts the blowfish at a fixed offset from the screen's left edge and aims its tracking target at
 * the same height, offset from the right edge.
 */
using UnityEngine;

[RequireComponent(typeof(AI_Blowfish))]
[DisallowMultipleComponent]
public class BlowfishTitlePositioner : MonoBehaviour {
		
	public float offsetFromLeft;
	public float offsetFromRight;

	// Use this for initialization
	void Start () {
		Rect _rect				= ScreenAspectManager.screenRectWorld;
		Vector3 _pos			= transform.position;
		
		_pos.x					= _rect.xMin + offsetFromLeft;
		transform.position		= _pos;
		
		_pos.x					= _rect.xMax + offsetFromRight;
		AI_Blowfish blow		= GetComponent<AI_Blowfish>();
		blow.targetToTrack	= _pos;
	}
}
