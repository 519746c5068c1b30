using UnityEngine;
using UnityEngine.UI;

// Scale the background image to accommodate the given content.
// The background image should be something like a Capsule image.
[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
public class UICapsule : MonoBehaviour 
{
	[Tooltip("Leave empty to use the minSize to control width and height.")]
	public RectTransform rectToEnclose;

	private DrivenRectTransformTracker tracker;
	private Vector3[] corners = new Vector3[4];

	// padding between any components and the edge of the capsule
	public float padding = 20.0f;
	// radius of the capsule's rounded end in texture pixels
	public int radiusInTexture = 126;

	[Tooltip("Minimum width and height of the interior (without padding).")]
	public Vector2 minSize = Vector2.zero;
	[Tooltip("Maximum width and height of the interior (without padding).")]
	public Vector2 maxSize = new Vector2(10000.0f, 10000.0f);

	Image _image;
	RectTransform _rxfm;

	Image image		{ get { if (_image == null) _image = GetComponent<Image>(); return _image; } }
	RectTransform rxfm { get { if (_rxfm == null) _rxfm = GetComponent<RectTransform>(); return _rxfm; } }

	protected void OnDisable() 
	{
		this.tracker.Clear();
	}

	protected void LateUpdate()
	{
		// Cleared every frame so a missing sprite releases the driven properties.
		this.tracker.Clear();
		if (image.sprite == null)
			return;

		// pixelsPerUnit is the image resolution.
		float uiImageResolution = image.sprite.pixelsPerUnit / image.canvas.referencePixelsPerUnit;
		float radius = radiusInTexture;
		Vector2 sizeOfContent = CalculateSizeToEnclose();
		sizeOfContent = Vector2.Max(sizeOfContent, Vector2.zero);
		sizeOfContent = new Vector2(Mathf.Clamp(sizeOfContent.x, minSize.x, maxSize.x), Mathf.Clamp(sizeOfContent.y, minSize.y, maxSize.y));
		// Half the shorter side plus padding, so the round ends fit the short axis. For content
		// 300x100 with padding 20, this is 70.
		float distanceBetweenCenterAndSide = 0.5f * (sizeOfContent.x > sizeOfContent.y ? sizeOfContent.y : sizeOfContent.x) + padding;
		// Maps the texture radius onto that distance: 70 / 126 ≈ 0.556 at resolution 1.
		float capsuleScale = uiImageResolution * distanceBetweenCenterAndSide / radius;
		this.rxfm.localScale = capsuleScale * Vector3.one;

		// So the width and the height become to the size of the element and add the element height.
		// For x and y multiply it by distance so you have them scaled equally while scaling the background.
		float xSize = sizeOfContent.x + padding * 2;
		float ySize = sizeOfContent.y + padding * 2;
		// Divided by the scale so the scaled size equals xSize: 340 / 0.556 ≈ 612.
		this.rxfm.sizeDelta = new Vector2(xSize / capsuleScale, ySize / capsuleScale);
		// Driven properties are overwritten here, so inspector edits to them do not persist.
		this.tracker.Add(this, rxfm, DrivenTransformProperties.Scale);
		this.tracker.Add(this, rxfm, DrivenTransformProperties.SizeDelta);
	}

	private Vector2 CalculateSizeToEnclose()
	{
		if (rectToEnclose == null)
			return this.minSize;
		rectToEnclose.GetLocalCorners(corners);
		// Corner 0 is bottom-left and 2 is top-right. Only the target's own scale is applied, not
		// its parents'.
		return new Vector2((corners[2].x - corners[0].x) * rectToEnclose.localScale.x, (corners[2].y - corners[0].y) * rectToEnclose.localScale.y);
	}
}
