using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a low-resolution capture of cameraSource in this RawImage; stretched over the screen it
/// reads as a blur of the game behind the settings. The capture is taken in the first frame after
/// enabling, and again whenever cameraSource changes.
/// </summary>
[RequireComponent(typeof(RawImage))]
public class BackgroundBlur : MonoBehaviour
{
	public Camera cameraSource;
	[Tooltip("Each step halves the capture's size")]
	public int downsample = 3;

	private RenderTexture capture;
	private Camera cameraCaptured;
	private bool captured;

	void OnEnable()
	{
		captured = false;
	}

	void LateUpdate()
	{
		if (captured && cameraSource == cameraCaptured)
		{
			return;
		}
		Capture();
	}

	void OnDisable()
	{
		Release();
	}

	private void Capture()
	{
		Release();
		captured = true;
		cameraCaptured = cameraSource;
		if (cameraSource == null)
		{
			return;
		}

		capture = RenderTexture.GetTemporary(Mathf.Max(1, Screen.width >> downsample), Mathf.Max(1, Screen.height >> downsample), 0, RenderTextureFormat.Default);
		RenderTexture targetPrev = cameraSource.targetTexture;
		cameraSource.targetTexture = capture;
		cameraSource.Render();
		cameraSource.targetTexture = targetPrev;
		GetComponent<RawImage>().texture = capture;
	}

	private void Release()
	{
		if (capture)
		{
			GetComponent<RawImage>().texture = null;
			RenderTexture.ReleaseTemporary(capture);
			capture = null;
		}
	}
}
