// Stand-in for UnityEngine rendering: Renderer and its kinds keep their materials, sorting and colours; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_SharedMaterials = new Material[0];
		bool m_MaterialsInstanced;

		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public bool receiveShadows = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

		public Material sharedMaterial {
			get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
			set {
				if (m_SharedMaterials.Length == 0)
					m_SharedMaterials = new Material[1];
				m_SharedMaterials[0] = value;
				m_MaterialsInstanced = false;
			}
		}

		public Material[] sharedMaterials {
			get { return (Material[])m_SharedMaterials.Clone(); }
			set {
				m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
				m_MaterialsInstanced = false;
			}
		}

		// As in Unity, reading material gives this renderer its own copies of the shared materials.
		public Material material {
			get {
				InstanceMaterials();
				return sharedMaterial;
			}
			set {
				sharedMaterial = value;
				m_MaterialsInstanced = true;
			}
		}

		void InstanceMaterials()
		{
			if (m_MaterialsInstanced)
				return;
			for (int i = 0; i < m_SharedMaterials.Length; i++) {
				if (m_SharedMaterials[i] != null)
					m_SharedMaterials[i] = new Material(m_SharedMaterials[i]) { name = m_SharedMaterials[i].name + " (Instance)" };
			}
			m_MaterialsInstanced = true;
		}

		// World bounds from the mesh or sprite this renderer shows, placed by the transform.
		public Bounds bounds {
			get {
				Bounds local = LocalBounds();
				Vector3 c = transform.TransformPoint(local.center);
				Vector3 e = local.extents;
				Vector3 s = transform.lossyScale;
				// Extents are scaled by lossyScale but never rotated, unlike Unity, whose world
				// bounds enclose the rotated box.
				return new Bounds(c, new Vector3(Mathf.Abs(e.x * s.x), Mathf.Abs(e.y * s.y), Mathf.Abs(e.z * s.z)) * 2f);
			}
		}

		internal virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds();
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		public Mesh mesh {
			get {
				if (m_Mesh == null)
					m_Mesh = new Mesh();
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		internal override Bounds LocalBounds()
		{
			return sprite != null ? sprite.bounds : base.LocalBounds();
		}
	}

	/// <summary>
	/// No line positions are kept, so bounds is a zero-size box at the transform's position, unlike
	/// Unity, where it covers the line.
	/// </summary>
	public sealed class LineRenderer : Renderer
	{
		public Color startColor = Color.white;
		public Color endColor = Color.white;
	}
}
