using UnityEngine;

/// <summary>
/// Flashes the renderer's material between its own colour and colorFlash while enabled, and puts
/// the colour back when disabled.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class Flasher : MonoBehaviour
{
	public Color colorFlash = Color.white;
	public float flashesPerSecond = 2f;

	private Material material;
	private Color colorBase;
	private float timeStart;

	void OnEnable()
	{
		material = GetComponent<Renderer>().material;
		colorBase = material.color;
		timeStart = Time.time;
	}

	void Update()
	{
		// Starts at the base colour and peaks at colorFlash halfway through each flash.
		float t = 0.5f - 0.5f * Mathf.Cos((Time.time - timeStart) * flashesPerSecond * 2f * Mathf.PI);
		material.color = Color.Lerp(colorBase, colorFlash, t);
	}

	void OnDisable()
	{
		if (material)
		{
			material.color = colorBase;
		}
	}
}
