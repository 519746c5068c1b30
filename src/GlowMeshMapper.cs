using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
public class GlowMeshMapper : MonoBehaviour
{
	private void OnEnable()
	{
		this.needsUpdate = true;
	}

	private void OnWillRenderObject()
	{
		if (!this.needsUpdate)
		{
			return;
		}
		Mesh sharedMesh = base.GetComponent<MeshFilter>().sharedMesh;
		sharedMesh.MarkDynamic();
		Vector2[] array = sharedMesh.uv;
		// The existing UV array is reused only when it has one entry per vertex.
		if (array == null || array.Length != sharedMesh.vertices.Length)
		{
			array = new Vector2[sharedMesh.vertices.Length];
		}
		Vector3[] vertices = sharedMesh.vertices;
		// The box starts at the origin, so the origin always counts toward the width and centre.
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		for (int i = 0; i < vertices.Length; i++)
		{
			bounds.Encapsulate(vertices[i]);
		}
		// Both axes use the width-based factor, so the aspect is kept. For example, width 4 with
		// scaleTexture 1 gives 0.25, so a vertex 2 right of centre gets u = 1.
		float num = this.scaleTexture / bounds.size.x;
		float x = bounds.center.x;
		float y = bounds.center.y;
		Vector2 zero = Vector2.zero;
		for (int j = 0; j < vertices.Length; j++)
		{
			Vector2 a = vertices[j];
			zero.x = 0.5f + (a.x - x) * num;
			zero.y = 0.5f + (a.y - y) * num;
			array[j] = zero;
		}
		sharedMesh.uv = array;
		this.needsUpdate = false;
	}

	public float scaleTexture = 1f;

	private bool needsUpdate = true;
}
