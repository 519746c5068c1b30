/*
 * Rewrites the UVs of the mesh in the MeshFilter as a flat x/y projection centred on the mesh
 * bounds, scaled by scaleTexture over the bounds width. It runs once after each enable, on the
 * next render callback, in edit mode too. Because it edits the shared mesh, every object using
 * that mesh sees the new UVs.
 */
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
		Vector2[] uvs = sharedMesh.uv;
		if (uvs == null || uvs.Length != sharedMesh.vertices.Length)
		{
			uvs = new Vector2[sharedMesh.vertices.Length];
		}
		Vector3[] vertices = sharedMesh.vertices;
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		for (int i = 0; i < vertices.Length; i++)
		{
			bounds.Encapsulate(vertices[i]);
		}
		// Only the width sets the scale, so y uses the same rate as x. For example, a mesh 4 wide
		// with scaleTexture 1 gives uvScale 0.25, mapping x from 0 to 1. The bounds start as a
		// zero box at the origin, so the origin is always inside them.
		float uvScale = this.scaleTexture / bounds.size.x;
		float centerX = bounds.center.x;
		float centerY = bounds.center.y;
		Vector2 uv = Vector2.zero;
		for (int j = 0; j < vertices.Length; j++)
		{
			Vector2 vertex = vertices[j];
			uv.x = 0.5f + (vertex.x - centerX) * uvScale;
			uv.y = 0.5f + (vertex.y - centerY) * uvScale;
			uvs[j] = uv;
		}
		sharedMesh.uv = uvs;
		this.needsUpdate = false;
	}

	public float scaleTexture = 1f;

	private bool needsUpdate = true;
}
