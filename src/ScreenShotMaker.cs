/*
 * Saves screenshots to the app's persistent data folder when captureKey is pressed while
 * modifierKey is held. capture renders into a supersampled render texture, reads it back, keeps a
 * downsampled mip level and writes PNG or JPEG, plus a grayscale alpha JPEG when needed.
 * captureFoam instead frames the game's foam with a temporary square orthographic camera, pauses
 * foam updates, adjusts the renderer's edge radius and colour set for each capture, restores them
 * afterwards and notifies shotTakenCallback.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;

public class ScreenShotMaker : MonoBehaviour
{
    [Header("Format")]
    public SaveFormat saveFormat;
    
    [Header("Capture")]
    [Tooltip("\"None\" means that all cameras render into the screenshot.")]
    public Camera cameraOverride;

    /// <summary>
    /// Lower bound on the foam camera's orthographic size before scaleCapture is applied.
    /// </summary>
    public float minimumRadius;
    
	[HideInInspector]
	public string path;
	public string filename = "screenshot";
	public string extension = ".png";

    [Range (10, 100)]
	public int jpegQualityRGB = 75;
    [Range (10, 100)]
    public int jpegQualityAlpha = 60;

	[Space (5)]
	public bool includeAlpha = true;

	public int sizeX = 256;
	public int sizeY = 256;

	[Range (0, 2)]
	public int antialiasing = 1;

	[FormerlySerializedAs("mask")]
	public LayerMask cameraMask = ~0;

	public int globalMaxShaderLOD = int.MaxValue;
    
    public KeyCode captureKey = KeyCode.S;
	public KeyCode modifierKey = KeyCode.LeftCommand;

	[Header("Foam Capture Only")]
    
    public bool frameFoamOnly = true;
    
	public float scaleCapture = 1.25f;
	public float foamEdgeInPixels = 4;

	public ColorSet[] colorsets = new ColorSet [0];

	void Awake ()
	{
		path = Application.persistentDataPath;
	}

	void Update ()
	{
		if ( Input.GetKeyDown (captureKey) && Input.GetKey (modifierKey) ) {

            StartCoroutine( frameFoamOnly ? captureFoam() : capture (cameraOverride, includeAlpha));
		}
	}

    protected IEnumerator captureFoam () {
        var gobj = GameObject.Find("Game Controller");
        if ( gobj == null ) {
            yield break;
        }

        var game = gobj.GetComponent<GameController>();
        if ( game == null || game.foam == null ) {
            yield break;
        }

        var foam = game.foam;
        var oldPause = game.pauseFoamUpdate;
        game.pauseFoamUpdate = true;
        
        var frender = game.GetComponent<FoamRenderer>();

        // Edge width as a fraction of the output height: 4 pixels at sizeY 256 give 0.015625.
        var edgeFractOfImage = foamEdgeInPixels/sizeY;

        var cobj = new GameObject();
        // Kept inactive so the camera renders only when cameraRenderTo calls Render on it.
        cobj.SetActive(false);
        var cam = cobj.AddComponent<Camera>();
        cam.aspect = 1;
        cam.transform.position = Camera.main.transform.position + (Vector3) foam.sec.center;
        // Moves x and y onto the foam centre while keeping the main camera's z.
        cam.transform.Translate(-cam.transform.position.x + foam.sec.center.x, -cam.transform.position.y + foam.sec.center.y, 0);
        cam.orthographic = true;

        // Enlarges the foam radius so the edge band fits: radius 5 with fraction 0.015625 gives
        // 5.079, scaleCapture 1.25 makes the size 6.35, and radiusEdge becomes about 0.099.
        var osize = foam.sec.radius / (1 - edgeFractOfImage);
        cam.orthographicSize = Mathf.Max(minimumRadius, osize) * scaleCapture;

        float oldEdgeRadius = frender.radiusEdge;
        frender.radiusEdge = cam.orthographicSize * edgeFractOfImage;

        if ( colorsets == null || colorsets.Length == 0 ) {
            yield return StartCoroutine( capture(cam, includeAlpha) );
        }else{
            var csBefore = frender.defaultColorSet;
            
            for ( int i=0; i<colorsets.Length; i++ ) {
                var cs = colorsets[i];
                
                frender.defaultColorSet = cs;
                // One file per colour set, suffixed with its uid; only the first pass keeps alpha.
                yield return StartCoroutine(capture(cam, i == 0 && includeAlpha, "_" + cs.uid));
				
            }
            
            frender.defaultColorSet = csBefore;
        }

		if ( shotTakenCallback != null ) {
			shotTakenCallback (path + "/" + filename);
		}

        Destroy(cobj);
        
        frender.radiusEdge = oldEdgeRadius;

        // The edge radius and pause flag are restored only after every capture has finished.
        game.pauseFoamUpdate = oldPause;
    }

    protected IEnumerator capture (Camera cam, bool captureAlpha, string suffix = "")
	{	
		// Waits until the current frame has finished rendering before drawing into the target and
		// reading pixels back.
		yield return new WaitForEndOfFrame ();

        // antialiasing 1 renders at twice the size, 512 by 512 for a 256 shot; 2 renders at four
        // times.
        var scaleForAA = 1 << antialiasing;
        var sizeXHQ = sizeX * scaleForAA;
        var sizeYHQ = sizeY * scaleForAA;

        var oldMaxShaderLOD = Shader.globalMaximumLOD;
		Shader.globalMaximumLOD = globalMaxShaderLOD;
		
		var rtarget = new RenderTexture (sizeXHQ, sizeYHQ, 24, RenderTextureFormat.ARGB32);

		if ( cam != null ) {
			var colorBefore = cam.backgroundColor;
			var flagsBefore = cam.clearFlags;

			// A transparent clear colour gives empty background alpha 0; the camera's own clear
			// settings are put back afterwards.
			cam.backgroundColor = new Color(1, 1, 1, 0);
			cam.clearFlags = CameraClearFlags.SolidColor;
			cameraRenderTo (cam, rtarget);

			cam.clearFlags = flagsBefore;
			cam.backgroundColor = colorBefore;
		}else{
			var cams = Camera.allCameras;
			// Without a camera, every enabled, active camera that renders to the screen draws into
			// the target in ascending depth, as on screen.
			System.Array.Sort(cams, (a, b) => a.depth.CompareTo(b.depth));
			foreach ( var c in cams ) {
				if ( c.enabled && c.gameObject.activeInHierarchy && c.targetTexture == null ) {
					cameraRenderTo (c, rtarget);
				}
			}
		}

		var shotHQ = new Texture2D (sizeXHQ, sizeYHQ, TextureFormat.ARGB32, true);

		var oldRT = RenderTexture.active; 
		RenderTexture.active = rtarget;  

		shotHQ.ReadPixels (new Rect (0, 0, shotHQ.width, shotHQ.height), 0, 0); 
		shotHQ.Apply ();

		var shot = new Texture2D (sizeX, sizeY, captureAlpha ? TextureFormat.ARGB32 : TextureFormat.RGB24, false);
		// With mipmaps on, mip level antialiasing of the large texture has exactly sizeX by sizeY
		// pixels, so reading it averages the supersampled image down.
		shot.SetPixels32 (shotHQ.GetPixels32 (antialiasing));

		Object.Destroy (shotHQ); 

		RenderTexture.active = oldRT; 
		Shader.globalMaximumLOD = oldMaxShaderLOD;

		Object.Destroy (rtarget);

		yield return 0; // wait one frame to avoid processing in a destroyed container

		byte[] bytes;
		if ( saveFormat == SaveFormat.PNG ) {
			bytes = shot.EncodeToPNG ();
		}else{
			bytes = shot.EncodeToJPG (jpegQualityRGB);
		}

		var file = path + "/" + filename + suffix + extension;
		File.WriteAllBytes (file, bytes);

		if ( captureAlpha && saveFormat == SaveFormat.JPEG ) {
			// hack for JPEGs lacking alpha support

			var pixels = shot.GetPixels32 ();
			for ( int i=0; i<pixels.Length; i++ ) {
				var p = pixels [i];
				// JPEG has no alpha channel, so alpha is written as gray into a second file ending
				// in _A.
				pixels [i] = new Color32 (p.a, p.a, p.a, 255);
			}

			shot.SetPixels32 (pixels);
			bytes = shot.EncodeToJPG (jpegQualityAlpha);

			var file2 = path + "/" + filename + "_A" + extension;
			File.WriteAllBytes (file2, bytes);
		}

		Object.Destroy (shot);
	}

	protected void cameraRenderTo (Camera cam, RenderTexture rtarget) {
		var cullingMaskBefore = cam.cullingMask;
		// Renders only layers in both the camera's own mask and cameraMask, then restores the
		// camera's target and mask.
		cam.cullingMask &= cameraMask;
		cam.targetTexture = rtarget;
		cam.Render ();
		cam.targetTexture = null;
		cam.cullingMask = cullingMaskBefore;
	}
	
	public enum SaveFormat { PNG, JPEG }

	public delegate void ShotTakenHandler (string filename);

	[HideInInspector]
	public ShotTakenHandler shotTakenCallback;
}
