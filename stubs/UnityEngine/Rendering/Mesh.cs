// Stand-in for UnityEngine rendering: Mesh keeps its vertex data and sub-mesh indices in memory; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_Uv = new Vector2[0];
		Vector2[] m_Uv2 = new Vector2[0];
		Vector2[] m_Uv3 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		Color32[] m_Colors32 = new Color32[0];
		readonly List<int[]> m_Indices = new List<int[]> { new int[0] };
		readonly List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };

		public Bounds bounds { get; set; }

		public Mesh() {}

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		/// <summary>
		/// Any length is kept, while Unity rejects normals, tangents, uvs or colors whose length
		/// differs from the vertex count.
		/// </summary>
		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
		public Vector2[] uv3 { get { return Copy(m_Uv3); } set { m_Uv3 = Copy(value); } }

		public Color[] colors {
			get { return m_Colors.Length > 0 ? Copy(m_Colors) : Array.ConvertAll(m_Colors32, c => (Color)c); }
			set { m_Colors = Copy(value); m_Colors32 = new Color32[0]; }
		}

		public Color32[] colors32 {
			get { return m_Colors32.Length > 0 ? Copy(m_Colors32) : Array.ConvertAll(m_Colors, c => (Color32)c); }
			set { m_Colors32 = Copy(value); m_Colors = new Color[0]; }
		}

		public int subMeshCount {
			get { return m_Indices.Count; }
			set {
				while (m_Indices.Count < value) {
					m_Indices.Add(new int[0]);
					m_Topology.Add(MeshTopology.Triangles);
				}
				if (value >= 1 && m_Indices.Count > value) {
					m_Indices.RemoveRange(value, m_Indices.Count - value);
					m_Topology.RemoveRange(value, m_Topology.Count - value);
				}
			}
		}

		// All sub-meshes' triangles; setting them makes a single sub-mesh.
		public int[] triangles {
			get {
				var all = new List<int>();
				for (int i = 0; i < m_Indices.Count; i++) {
					if (m_Topology[i] == MeshTopology.Triangles)
						all.AddRange(m_Indices[i]);
				}
				return all.ToArray();
			}
			set {
				subMeshCount = 1;
				SetTriangles(value, 0);
			}
		}

		public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }
		public void SetTangents(List<Vector4> inTangents) { m_Tangents = inTangents.ToArray(); }
		public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			Vector2[] a = uvs.ToArray();
			// Channels other than 0 to 2 are dropped, while Unity accepts up to eight UV channels.
			switch (channel) {
				case 0: m_Uv = a; break;
				case 1: m_Uv2 = a; break;
				case 2: m_Uv3 = a; break;
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			SetIndices(triangles, MeshTopology.Triangles, submesh);
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh < 0 || submesh >= m_Indices.Count)
				throw new IndexOutOfRangeException("Mesh.SetIndices: submesh index out of bounds.");
			// Indices are not checked against the vertex count, which Unity reports as out of
			// bounds.
			m_Indices[submesh] = Copy(indices);
			m_Topology[submesh] = topology;
			RecalculateBounds();
		}

		public int[] GetIndices(int submesh) { return Copy(m_Indices[submesh]); }

		public void MarkDynamic() {}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) {
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices) {
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Uv = new Vector2[0];
			m_Uv2 = new Vector2[0];
			m_Uv3 = new Vector2[0];
			m_Colors = new Color[0];
			m_Colors32 = new Color32[0];
			for (int i = 0; i < m_Indices.Count; i++)
				m_Indices[i] = new int[0];
			bounds = new Bounds(Vector3.zero, Vector3.zero);
		}
	}
}
