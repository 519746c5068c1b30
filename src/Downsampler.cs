/*
 * Pixelates the camera image: each of `times` passes blits through the shader into a half-size
 * temporary and releases the previous temporary, then the smallest texture is stretched to the
 * destination with point filtering. Without a shader the image passes through unchanged.
 */
using UnityEngine;


[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Downsampler")]
public class Downsampler : MonoBehaviour {
	public Shader shader;
	private Material _material;

	[Range(1, 10)]
	public int times = 1;

	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		if (shader == null)
		{
			Graphics.Blit(source, destination);
			return;
		}
		if (_material == null)
			_material = new Material(shader);


		RenderTexture previousTexture = source;
		// Texel size of each pass's input, doubled after every pass: 1/1920 for the first pass,
		// then 2/1920 once 1920 has halved to 960.
		Vector4 texelSize = new Vector4(1f / previousTexture.width, 1f / previousTexture.height, 0, 0);

		for (int i = 0; i < times; i++)
		{
			RenderTexture rt = RenderTexture.GetTemporary(previousTexture.width / 2, previousTexture.height / 2, previousTexture.depth, previousTexture.format);
			_material.SetVector("_TexelSize", texelSize);
			Graphics.Blit(previousTexture, rt, _material);

			if (previousTexture != source) RenderTexture.ReleaseTemporary(previousTexture);
			previousTexture = rt;
			texelSize *= 2f;
		}

		previousTexture.filterMode = FilterMode.Point;
		Graphics.Blit(previousTexture, destination);

		if (previousTexture != source) RenderTexture.ReleaseTemporary(previousTexture);
	}

	private void OnDisable()
	{
		DestroyImmediate(_material);
	}
}
