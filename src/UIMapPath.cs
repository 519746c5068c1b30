/*
 * Collects line segments as point pairs through AddSegment, then BuildMesh hands BuildMeshCallback
 * to a lazily created DynamicMesh and sets the CanvasRenderer texture from the material. The
 * callback turns each stored segment into a quad of the given width with one uniform color. Clear
 * only resets the count, so the point buffer is reused.
 */
using System;
using UnityEngine;
using VectorExtensions;

[DisallowMultipleComponent, RequireComponent(typeof(CanvasRenderer))]
public class UIMapPath : MonoBehaviour {

	public float width = 20;

	public Color32 color;

	public Material material;
	
	[Tooltip("0 means map the whole texture over each line segment")]
	public float uvRepeatDistance;

	DynamicMesh dmesh;
	Material[] materials;

	public void Clear () {
		// The points array is kept, so later AddSegment calls overwrite old pairs without
		// reallocating.
		numSegments = 0;
	}
	
	Vector2[] points;
	int numSegments;
	
	public void AddSegment (Vector2 p0, Vector2 p1) {
		if (points == null) {
			points = new Vector2[32];
			numSegments = 0;
		}
		int i = numSegments * 2;
		// Slots i and i+1 must fit; with Length 32 and 16 segments, i is 32, so the buffer grows
		// to NextPowerOfTwo(34), which is 64.
		if (i >= points.Length - 1) {
			int newLength = Mathf.NextPowerOfTwo(points.Length + 2);
			Array.Resize(ref points, newLength);
		}
		points[i] = p0;
		points[i + 1] = p1;

		numSegments += 1;
	}

	Vector3[] meshVertices;
	Vector2[] meshUVs;
	Color32[] meshColors;
	int[] meshIndices;

	public void BuildMesh () {
		if (dmesh == null) {
			dmesh = new DynamicMesh(gameObject, "default", BuildMeshCallback, "Map Path");
		}
		dmesh.Build();
		if (material && material.mainTexture) {
			GetComponent<CanvasRenderer>().SetTexture(material.mainTexture);
		}
	}

	Material[] BuildMeshCallback (Mesh mesh) {
		// Arrays are sized exactly to numSegments: four vertices and six indices per segment.
		int vCount = numSegments * 4;
		Array.Resize(ref meshVertices, vCount);
		Array.Resize(ref meshUVs, vCount);
		Array.Resize(ref meshIndices, numSegments * 6);
		Array.Resize(ref meshColors, vCount);

		float halfWidth = width * 0.5f;

		int i = 0, iv = 0;
		while (i < numSegments) {
			int ti = i * 2;
			Vector2 p0 = points[ti];
			Vector2 p1 = points[ti + 1];
			Vector2 pd = p1 - p0;
			float pdMagnitude = pd.magnitude;
			// A segment with p0 equal to p1 has zero magnitude; it gets a zero normal, so its
			// four vertices sit on that point.
			Vector2 n = pdMagnitude > 0 ? pd.Perpendicular() / pdMagnitude : Vector2.zero;

			// Draw four vertices of enclosing box aligned around p0-p1

			int ii = i * 6;
			// Triangles (0,1,3) and (1,2,3) share the 1-3 diagonal to fill the quad.
			meshIndices[ii] = iv;
			meshIndices[ii + 1] = iv + 1;
			meshIndices[ii + 2] = iv + 3;
			meshIndices[ii + 3] = iv + 1;
			meshIndices[ii + 4] = iv + 2;
			meshIndices[ii + 5] = iv + 3;

			meshVertices[iv] = p0 + n * halfWidth; 
			meshVertices[iv + 1] = p1 + n * halfWidth;
			meshVertices[iv + 2] = p1 - n * halfWidth;
			meshVertices[iv + 3] = p0 - n * halfWidth;
			
			// Length 100 with uvRepeatDistance 50 gives u from 0 to 2, covering the texture twice
			// along the segment.
			float uvHeight = uvRepeatDistance == 0 ? 1 : pdMagnitude / uvRepeatDistance;
			meshUVs[iv] = new Vector2(0, 0);
			meshUVs[iv + 1] = new Vector2(uvHeight, 0);
			meshUVs[iv + 2] = new Vector2(uvHeight, 1);
			meshUVs[iv + 3] = new Vector2(0, 1);

			++i;
			iv += 4;
		}

		Color32 c = color;
		for (int j = 0; j < vCount; ++j) {
			meshColors[j] = c;
		}

		mesh.vertices = meshVertices;
		mesh.uv = meshUVs;
		mesh.colors32 = meshColors;
		mesh.SetIndices(meshIndices, MeshTopology.Triangles, 0);

		// Built once from material and reused on later builds.
		if (materials == null) {
			materials = new Material[] { material };
		}
		return materials;
	}
}
