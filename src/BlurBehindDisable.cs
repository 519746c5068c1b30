using UnityEngine;

[ExecuteInEditMode]
public class BlurBehindDisable : MonoBehaviour {

	public int camDepthEnabled = 0;
	public int camDepthDisabled = 2;
	// Blur uses a render texture and move it behind the other stuff to save on draw calls
	// But in some cases, the blur gets rendered on top if the stuff below is not rendered after the blur render texture. I'm overriding this mess here.

	void OnEnable(){
		Camera cam	= GetComponent<Camera>();
		// Clearing depth only keeps whatever the lower-depth cameras have already drawn.
		cam.clearFlags = CameraClearFlags.Depth;
		cam.depth = camDepthDisabled;
		BlurBehind blur = GetComponent<BlurBehind>();
		blur.enabled = false;
	}

	void OnDisable(){
		Camera cam = GetComponent<Camera>();
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.depth = camDepthEnabled;
		BlurBehind blur = GetComponent<BlurBehind>();
		blur.enabled = true;
	}
}
