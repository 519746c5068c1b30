/*
 * Shows a level's thumbnail sprite in an Image, loading it only when a level is set, no load is
 * pending and the image overlaps the visible screen. It retains the chosen colorblind or normal
 * thumbnail while holding it. It releases the previous one before loading another, and again on
 * disable. A finished load is ignored if the image has left the screen or the load was cancelled.
 */
using UnityEngine;
using UnityEngine.UI;
using TransformExtensions;

[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
[DisallowMultipleComponent]
public class UILevelThumbnail : MonoBehaviour {
	public Material materialGrayscale;
	public Material materialNormal;

	private LevelAsset level;
	private bool isColorblind;
	Image image;
	bool pending;
	LevelAsset.AsyncThumbnail retained;

	bool _grayscale;
	public bool grayscale {
		get {
			return _grayscale;
		}
		set {
			// While the component is inactive only the flag is stored; OnEnable applies the
			// material later.
			if (enabled && gameObject.activeInHierarchy && image) {
				image.material = value ? materialGrayscale : materialNormal;
			}
			_grayscale = value;
		}
	}

	// determine if we're within the visible UI
	public bool isOnScreen {
		get {
			if (!Application.isPlaying) {
				return true;
			}
			Rect thumbSpace = rxfm.GetRectInSpace(null);
			bool isOn = ScreenAspectManager.screenRectWorld.Overlaps(thumbSpace);
			return isOn;
		}
	}

	public void Setup(LevelAsset level, string colorsetID = "normal") {
		this.level = level;
		isColorblind = colorsetID == "colorblind";
	}

	RectTransform rxfm;

	void Awake () {
		rxfm = GetComponent<RectTransform>();
		image = GetComponent<Image>();
		image.enabled = false;
		image.sprite = null;
	}

	void Update () {
		// are we visible?
		if (level == null || pending || !enabled || !isOnScreen) {
			return;
		}

		// already loaded this thumb?
		LevelAsset.AsyncThumbnail thumbnail = isColorblind ? level.thumbnailCB : level.thumbnail;
		// A reload happens when the sprite was cleared or the level's thumbnail object changed,
		// e.g. after Setup with another level or colorset.
		if (image.sprite && thumbnail == retained) {
			return;
		}

		// stop watching and load new thumb
		if (retained != null) {
			retained.release();
			retained = null;
		}
		thumbnail.retain();
		retained = thumbnail;
		pending = true;
		retained.loadAsync(this, onLoadComplete);
	}

	// simple check for staleness
	void onLoadComplete(Sprite thumb) {
		if (isOnScreen && thumb && pending) {
			image.sprite = thumb;
			image.enabled = true;
		}
		pending = false;
	}

	void OnEnable() {
		image.material = _grayscale ? materialGrayscale : materialNormal;
	}

	void OnDisable() {
		StopAllCoroutines();

		// Clearing pending makes onLoadComplete ignore a load that finishes after disabling.
		pending = false;
		image.sprite = null;
		image.enabled = false;
		image.material = materialNormal;

		if (retained != null) {
			retained.release();
			retained = null;
		}
	}
}
