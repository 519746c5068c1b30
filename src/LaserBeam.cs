/*
 * Shows a beam as a LineRenderer stretched from posStart to posEnd. Each frame it scrolls the
 * material's texture, moves the object to posStart, turns its up axis along the beam and scales y
 * by the beam length. A run holds full colour for duration seconds, fades alpha over fadeOutTime,
 * restores colour and scale, raises eventFadedOut, destroys the origin effect and disables itself.
 * Enabling starts a new run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LaserBeam : MonoBehaviour
{
	public delegate void OnFadedOut(LaserBeam laser);

	public event OnFadedOut eventFadedOut;

	public float duration = 3f;
	public float fadeOutTime = 1f;
	public Color color = Color.white;
	public Vector3 posStart;
	public Vector3 posEnd;
	public Vector2 uvOffsetPerSec;
	public GameObject prefabEffectOrigin;

	private Renderer rendrr;
	private LineRenderer line;
	private GameObject effectOrigin;
	private Vector3 scaleOriginal;
	private Vector3 scaleOriginalInv;
	
	private void OnEnable()
	{
		rendrr = GetComponent<Renderer>();
		line = GetComponent<LineRenderer>();
		// A run cut short by a disable or deactivation is ended here: its effect and stretch go.
		StopAllCoroutines();
		if (effectOrigin)
		{
			Destroy(effectOrigin);
			transform.localScale = scaleOriginal;
		}
		// this start is required because the line does not render properly until one simulation tick has done
		StartCoroutine(runLaser());
	}

	private IEnumerator runLaser()
	{
		yield return null;

		// The inverse scale keeps the length computation in unscaled units, so stretching does not
		// compound from frame to frame.
		scaleOriginal = transform.localScale;
		scaleOriginalInv = new Vector3(1f / scaleOriginal.x, 1f / scaleOriginal.y, 1f / scaleOriginal.z);
		effectOrigin = Instantiate(prefabEffectOrigin, transform, false);

		float timeStart = Time.time;
		while (Time.time - timeStart <= duration)
		{
			visualizeLaser();
			yield return null;
		}

		timeStart = Time.time;
		float alphaStart = color.a;
		// Linear fade. With alpha 1 and fadeOutTime 1, alpha drops by 1 per second.
		float factor = alphaStart / fadeOutTime;
		while (Time.time - timeStart <= fadeOutTime)
		{
			float alpha = alphaStart - (Time.time - timeStart) * factor;
			color = ColorUtils.SetAlpha(color, alpha);
			visualizeLaser();
			yield return null;
		}
		// Restoring alpha lets the next run start at the same opacity.
		color = ColorUtils.SetAlpha(color, alphaStart);

		transform.localScale = scaleOriginal;

		if (eventFadedOut != null)
		{
			eventFadedOut(this);
		}
		Destroy(effectOrigin);
		// Re-enabling the component runs OnEnable, which starts a fresh run.
		enabled = false;
	}

	private void visualizeLaser()
	{
		rendrr.material.mainTextureOffset += uvOffsetPerSec * Time.smoothDeltaTime;

		// The start is white with the current alpha, and the end takes the full colour.
		line.startColor = new Color(1f, 1f, 1f, color.a);
		line.endColor = color;

		Vector3 offset = posEnd - posStart;
		// transform.parent must exist. The offset is converted into parent space and divided by
		// the original scale, so y-scale = original y × distance. Example: original y 2 and
		// distance 5 give a y-scale of 10.
		Vector3 localOffset = transform.parent.InverseTransformVector(offset);
		localOffset.Scale(scaleOriginalInv);
		float distance = localOffset.magnitude;

		transform.position = posStart;
		transform.rotation = Quaternion.FromToRotation(Vector3.up, offset);
		transform.localScale = new Vector3(scaleOriginal.x, scaleOriginal.y * distance, scaleOriginal.z);
	}
}
