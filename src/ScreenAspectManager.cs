/*
 * Keeps the camera's viewport at a fixed aspect ratio by shrinking its rect around the centre,
 * with a black background camera filling the bars. Awake picks this object's camera, or else the
 * main camera, and may disable the component on mobile or when the aspect is not fixed. Otherwise
 * it fits the viewport once, and Update fits it again whenever the screen size changes. The static
 * helpers read Camera.main's rect to turn screen sizes, offsets, mouse positions and world bounds
 * into viewport terms.
 */
using System;
using UnityEngine;
using VectorExtensions;

public class ScreenAspectManager : MonoBehaviour {
	/// <summary>
	/// Static, so it is shared by all instances; it is destroyed when the screen already matches
	/// the target aspect.
	/// </summary>
	static Camera cameraBackground;

	Camera cam;

	/// <summary>
	/// Flags values combine: PortraitAll is 0x01|0x02, LandscapeAll is 0x04|0x08, and All covers
	/// all four.
	/// </summary>
	[Flags]
	public enum Orientation {
		None = 0,
		Portrait = 0x01,
		PortraitUpsideDown = 0x02,
		PortraitAll = 0x03,
		LandscapeLeft = 0x04,
		LandscapeRight = 0x08,
		LandscapeAll = 0x0C,
		All = 0xF,
	}

	public float aspect { get { return aspectFraction.x / aspectFraction.y; } }
	public bool onlyDesktop = true;
	public bool fixedAspectRatio = true;

	public Vector2 aspectFraction = new Vector2(3, 4);
	/// <summary>
	/// Starting at -1 makes the first Update count as a size change.
	/// </summary>
	int lastWidth = -1;
	int lastHeight = -1;

	void Awake() {
		if(onlyDesktop && Application.isMobilePlatform) {
			enabled = false;
			return;
		}

		cam = GetComponent<Camera>();
		if (!cam) cam = Camera.main;
		if (!cam) {
			Debug.LogError("No camera available");
			return;
		}

		// Disabling here also stops Update, so later resizes are not tracked.
		if(!fixedAspectRatio) {
			enabled = false;
			return;
		}

		UpdateCamera();
	}

	void UpdateCamera() {
		if(cam == null) {
			return;
		}

		int width = Screen.width;
		int height = Screen.height;

		float screenAspect = (float)width / height;
		float targetAspect = aspect;

		// Aspects are truncated to hundredths, so 1.333 and 1.339 both give 133 and count as a
		// match, which restores the full viewport.
		if((int)(screenAspect * 100) == (int)(aspect * 100)) {
			cam.rect = new Rect(0, 0, 1, 1);

			if(cameraBackground) {
				Destroy(cameraBackground.gameObject);
				cameraBackground = null;
			}
			return;
		} else if(screenAspect > targetAspect) {
			// The screen is wider than the target, so bars go left and right. For 16:9 (1.778)
			// against 0.75, f = (1 - 0.422)/2 ≈ 0.289 and the viewport width is 0.422.
			float f = (1f - targetAspect / screenAspect) / 2f;
			cam.rect = new Rect(f, 0, 1 - f - f, 1);
		} else {
			// The screen is taller than the target, so bars go top and bottom. For 0.5 against
			// 0.75, f ≈ 0.167 and the viewport height is 0.667.
			float f = (1f - screenAspect / targetAspect) / 2f;
			cam.rect = new Rect(0, f, 1, 1 - f - f);
		}

		// Depth int.MinValue draws this camera first, and cullingMask 0 renders no objects, so it
		// only clears to black behind the viewport.
		if(cameraBackground == null) {
			cameraBackground = new GameObject("Letterbox Camera", typeof(Camera)).GetComponent<Camera>();
			cameraBackground.depth = int.MinValue;
			cameraBackground.clearFlags = CameraClearFlags.SolidColor;
			cameraBackground.backgroundColor = Color.black;
			cameraBackground.cullingMask = 0;
		}
	}

	/// <summary>
	/// Pixel height of Camera.main's viewport, or the full screen height when there is no main
	/// camera.
	/// </summary>
	public static int height {
		get {
			Camera main = Camera.main;
			return(main != null ? (int)(Screen.height * main.rect.height) : Screen.height);
		}
	}

	public static int width {
		get {
			Camera main = Camera.main;
			return(main != null ? (int)(Screen.width * main.rect.width) : Screen.width);
		}
	}

	public static int offsetX {
		get {
			Camera main = Camera.main;
			return(main ? (int)(Screen.width * main.rect.x) : 0);
		}
	}

	public static int offsetY {
		get {
			Camera main = Camera.main;
			return(main ? (int)(Screen.height * main.rect.y) : 0);
		}
	}

	public static Rect screenRect {
		get {
			Camera cam = Camera.main;

			if(cam != null) {
				return(new Rect(
					cam.rect.x * Screen.width, cam.rect.y * Screen.height,
					cam.rect.width * Screen.width, cam.rect.height * Screen.height
				));
			} else {
				return(new Rect(0, 0, Screen.width, Screen.height));
			}
		}
	}

	/// <summary>
	/// The world rect is centred on the origin, not on the camera's position. Example: size 5 and a
	/// 600x800 viewport give (-3.75, -5, 7.5, 10).
	/// </summary>
	public static Rect screenRectWorld {
		get {
			Camera cam = Camera.main;

			if(cam != null) {
				float spread = cam.orthographicSize;
				float aspect = (float)width / height;

				return(new Rect(-spread * aspect, -spread, spread * aspect * 2, spread * 2));
			} else {
				return(new Rect(0, 0, 1, 1));
			}
		}
	}

	public static Orientation orientation {
		get {
			// Off mobile, the viewport's shape decides the result, and a square counts as
			// Portrait.
			switch(Application.isMobilePlatform ? Screen.orientation : ScreenOrientation.Unknown) {
				case ScreenOrientation.Portrait: return(Orientation.Portrait);
				case ScreenOrientation.PortraitUpsideDown: return(Orientation.PortraitUpsideDown);
				case ScreenOrientation.LandscapeLeft: return(Orientation.LandscapeLeft);
				case ScreenOrientation.LandscapeRight: return(Orientation.LandscapeRight);
				default: return(width > height ? Orientation.LandscapeLeft : Orientation.Portrait);
			}
		}
	}

	/// <summary>
	/// For a ray starting inside screenRectWorld, this meets the left or right edge
	/// (horizontalLine) and the top or bottom edge (verticalLine), then returns the nearer point.
	/// Example: origin (0,0), direction (1,1) in (-3.75,-5,7.5,10) gives (3.75,3.75) and (5,5), and
	/// it returns (3.75,3.75).
	/// </summary>
	public static Vector2 EdgeFromInsideRay(Ray ray) {
		Rect cameraWorldRect = screenRectWorld;

		Vector2 horizontalLine;

		{
			Vector2 direction = ray.direction;

			if(direction.x == 0) {
				// A far-off sentinel point, so a ray parallel to this axis never picks this side.
				horizontalLine = new Vector2(1e16f, 1e16f);
			} else {
				float slope = direction.y / direction.x;

				if(direction.x > 0) {
					horizontalLine = new Vector2(
						cameraWorldRect.xMax,
						ray.origin.y + (cameraWorldRect.xMax - ray.origin.x) * slope
					);
				} else {
					horizontalLine = new Vector2(
						cameraWorldRect.xMin,
						ray.origin.y + (cameraWorldRect.xMin - ray.origin.x) * slope
					);
				}
			}
		}

		Vector2 verticalLine;

		{
			Vector2 direction = ray.direction;

			if(direction.y == 0) {
				verticalLine = new Vector2(1e16f, 1e16f);
			} else {
				float slope = direction.x / direction.y;

				if(direction.y > 0) {
					verticalLine = new Vector2(
						ray.origin.x + (cameraWorldRect.yMax - ray.origin.y) * slope,
						cameraWorldRect.yMax
					);
				} else {
					verticalLine = new Vector2(
						ray.origin.x + (cameraWorldRect.yMin - ray.origin.y) * slope,
						cameraWorldRect.yMin
					);
				}
			}
		}

		float distSqHorizontal = horizontalLine.DistanceSqTo((Vector2)ray.origin);
		float distSqVertical = verticalLine.DistanceSqTo((Vector2)ray.origin);

		return(distSqHorizontal < distSqVertical ? horizontalLine : verticalLine);
	}

	public static Vector3 mousePosition {
		get {
			Camera cam = Camera.main;

			if(!cam) return(Input.mousePosition);

			Vector3 position = Input.mousePosition;
			// Subtracting the viewport's lower-left pixel offset gives viewport-relative
			// coordinates.
			position.y -= (int)(cam.rect.y * Screen.height);
			position.x -= (int)(cam.rect.x * Screen.width);

			return(position);
		}
	}

	public static Vector2 mousePositionGUI {
		get {
			Camera cam = Camera.main;

			if(!cam) return(Event.current.mousePosition);

			Vector2 position = Event.current.mousePosition;
			// The GUI position is clamped into the viewport's pixel bounds, not shifted.
			position.y = Mathf.Clamp(position.y, cam.rect.y * Screen.height, cam.rect.y * Screen.height + cam.rect.height * Screen.height);
			position.x = Mathf.Clamp(position.x, cam.rect.x * Screen.width, cam.rect.x * Screen.width + cam.rect.width * Screen.width);

			return(position);
		}
	}

	public void Update() {
		if(Screen.width != lastWidth || Screen.height != lastHeight) {
			lastWidth = Screen.width;
			lastHeight = Screen.height;

			UpdateCamera();
		}
	}
}
