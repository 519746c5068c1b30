/*
 * Sets an orthographic camera's size from the physical screen size. run measures the bound axis in
 * inches from Screen.dpi and grows the base size in proportion above baseScreenInches, capped at
 * maxOrthoSize. A width-bound camera has its size divided by its aspect, and run also shifts its
 * local position by an offset on the other axis. Awake records the first size and position and
 * runs once, disabling itself unless runOnlyOnAwake is off.
 */
using UnityEngine;

public class CameraZoomRelative : MonoBehaviour 
{	

	private Camera cam;
	private Vector3 posOriginal;
	private float sizeOriginal;
	private float sizeNow;
	
	public enum ScaleType {HalfHeight, HalfWidth, Narrowest, Widest};
	public bool runOnlyOnAwake = true;
	public ScaleType scaleType = ScaleType.Narrowest;
	public float baseScreenInches = 2.3f;
	public float maxOrthoSize = 9999;
	public float scaleExtra = 1f;
	[Tooltip("When it's close to square, it will use the max offset in the dominate direction (X or Y)")]
	public Vector2 maxOffsetToCenter = new Vector2(-0.3f, 0.3f);
	
	/// <summary>
	/// 72 dpi until Awake replaces it with the device's Screen.dpi.
	/// </summary>
	float invScreenDPI = 1f/72;

	public float size {

		get {
			return sizeOriginal;
		}

		set {
			sizeOriginal = value;
			// Setting size makes it the new base and applies it at once.
			run();
		}
	}

    #region calculated properties

    public float zoomRatio {
		get {
            float dim = (isBoundToWidth ? ScreenAspectManager.width : ScreenAspectManager.height) * invScreenDPI;

            // Screens smaller than the base size get a factor up to 2; a 1.5 inch screen with a
            // 2.3 base gives about 1.53.
            float zoomFactor =  (dim < baseScreenInches ? Mathf.Min(baseScreenInches / dim, 2f) : 1f);
            
            return zoomFactor * maxOrthoSize / (sizeNow * (isBoundToWidth ? cam.aspect : 1f));
		}
    }

    public bool isBoundToWidth { 

        get {
            // Narrowest binds to width on portrait or square screens, Widest on landscape ones,
            // and HalfWidth always.
            return scaleType == ScaleType.HalfWidth || (scaleType == ScaleType.Narrowest && cam.aspect <= 1f) || (scaleType == ScaleType.Widest && cam.aspect > 1f);
        }
    }

    public float screenInInches {

        get {
            return (isBoundToWidth ? ScreenAspectManager.width : ScreenAspectManager.height) * invScreenDPI;
        }
    }

    #endregion

    void Awake () 
    {
        cam = GetComponent<Camera>();
        cam.eventMask = 0;				// No events

        invScreenDPI = 1 / Screen.dpi;

        posOriginal = cam.transform.localPosition;
        sizeOriginal = cam.orthographicSize;

        run();

        if (runOnlyOnAwake) {
            this.enabled = false;
        }
    }

    private void Update ()
    {
        run();
    }

    private void run()
    {
        bool useWidth = isBoundToWidth;
        float sizeZero = sizeOriginal;

        // ratio of increased size of screen
        float ratio = screenInInches;
        
        if (ratio > baseScreenInches)
        {
            // Example: base size 5 on a 4.6 inch axis with a 2.3 base gives 10.
            sizeZero = sizeZero * (ratio / baseScreenInches);
        }
        sizeZero = Mathf.Min(sizeZero, maxOrthoSize);
        
        
        
        if (useWidth)
        {
            // Orthographic size is a half-height, so dividing by the aspect makes the half-width
            // equal the computed size; 10 at aspect 0.5 gives 20.
            sizeZero = sizeZero / cam.aspect;
        }
        
        sizeNow = sizeZero;
        cam.orthographicSize = sizeNow * scaleExtra;
        
        float aspect = cam.aspect;
        
        Vector3 posZero = posOriginal;

        // The offset goes on the axis that is not bound, scaled by the aspect, and then x and y
        // are both multiplied by scaleExtra.
        if (useWidth)
        {
            posZero.y += maxOffsetToCenter.y * aspect;
        }
        else
        {
            posZero.x += maxOffsetToCenter.x / aspect;
        }

        cam.transform.localPosition = new Vector3(posZero.x * scaleExtra, posZero.y * scaleExtra, posZero.z);
    }
}
