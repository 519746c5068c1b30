// Stand-in for UnityEngine.UI: Graphic (colour, raycast target, mesh rebuilt through OnPopulateMesh), MaskableGraphic, VertexHelper, UIVertex.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;

		public static UIVertex simpleVert = new UIVertex {
			position = Vector3.zero,
			normal = Vector3.back,
			tangent = new Vector4(1f, 0f, 0f, -1f),
			color = new Color32(255, 255, 255, 255),
			uv0 = Vector2.zero,
			uv1 = Vector2.zero
		};
	}
}

namespace UnityEngine.UI
{
	public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

	// The graphics waiting for a rebuild; Canvas runs it once a frame after LateUpdate.
	public static class CanvasUpdateRegistry
	{
		static readonly List<Graphic> s_Dirty = new List<Graphic>();

		public static void RegisterCanvasElementForGraphicRebuild(Graphic element)
		{
			if (!s_Dirty.Contains(element))
				s_Dirty.Add(element);
		}

		public static void PerformUpdate()
		{
			Graphic[] dirty = s_Dirty.ToArray();
			s_Dirty.Clear();
			foreach (Graphic g in dirty) {
				if (g != null && g.IsActive())
					g.Rebuild(CanvasUpdate.PreRender);
			}
		}
	}

	[DisallowMultipleComponent]
	[RequireComponent(typeof(CanvasRenderer))]
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		// Every Graphic made; the raycaster filters out the destroyed and inactive ones.
		internal static readonly List<Graphic> s_Graphics = new List<Graphic>();

		static Material s_DefaultUI;

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		[NonSerialized] CanvasRenderer m_CanvasRenderer;
		[NonSerialized] Mesh m_Mesh;
		[NonSerialized] protected bool m_VertsDirty;
		[NonSerialized] protected bool m_MaterialDirty;

		protected Graphic()
		{
			s_Graphics.Add(this);
		}

		public static Material defaultGraphicMaterial {
			get {
				if (s_DefaultUI == null)
					s_DefaultUI = new Material(Shader.Find("UI/Default"));
				return s_DefaultUI;
			}
		}

		public virtual Color color {
			get { return m_Color; }
			set {
				if (m_Color == value)
					return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual bool raycastTarget {
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public Canvas canvas {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Canvas c = t.GetComponent<Canvas>();
					if (c != null && c.isActiveAndEnabled)
						return c;
				}
				return null;
			}
		}

		public CanvasRenderer canvasRenderer {
			get {
				if (m_CanvasRenderer == null) {
					m_CanvasRenderer = GetComponent<CanvasRenderer>();
					if (m_CanvasRenderer == null)
						m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
				}
				return m_CanvasRenderer;
			}
		}

		/// <summary>
		/// Every drawn graphic has depth 0 here, so depth never orders graphics; Unity returns the
		/// renderer's absolute draw depth.
		/// </summary>
		public int depth {
			get { return canvasRenderer.cull ? -1 : 0; }
		}

		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

		public virtual Material material {
			get { return m_Material != null ? m_Material : defaultMaterial; }
			set {
				if (m_Material == value)
					return;
				m_Material = value;
				SetMaterialDirty();
			}
		}

		/// <summary>
		/// Returns the material unchanged here; Unity passes it through each IMaterialModifier on
		/// the object, as masks use.
		/// </summary>
		public virtual Material materialForRendering { get { return material; } }

		public virtual Texture mainTexture { get { return null; } }

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		/// <summary>
		/// Marks nothing in this stub; Unity queues the rect's layout for rebuild.
		/// </summary>
		public virtual void SetLayoutDirty() {}

		public virtual void SetVerticesDirty()
		{
			m_VertsDirty = true;
			CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
		}

		public virtual void SetMaterialDirty()
		{
			m_MaterialDirty = true;
			CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
		}

		public virtual void Rebuild(CanvasUpdate update)
		{
			if (update != CanvasUpdate.PreRender || canvasRenderer.cull)
				return;
			if (m_VertsDirty) {
				UpdateGeometry();
				m_VertsDirty = false;
			}
			if (m_MaterialDirty) {
				UpdateMaterial();
				m_MaterialDirty = false;
			}
		}

		protected virtual void UpdateGeometry()
		{
			if (m_Mesh == null)
				m_Mesh = new Mesh();
			// No IMeshModifier such as Shadow or Outline is applied here, while Unity lets each
			// modify the helper before the mesh is filled.
			using (var vh = new VertexHelper()) {
				OnPopulateMesh(vh);
				vh.FillMesh(m_Mesh);
			}
			canvasRenderer.SetMesh(m_Mesh);
		}

		protected virtual void UpdateMaterial()
		{
			canvasRenderer.materialCount = 1;
			canvasRenderer.SetMaterial(materialForRendering, 0);
			canvasRenderer.SetTexture(mainTexture);
		}

		// Default: one quad over the rect in the graphic's colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public Rect GetPixelAdjustedRect()
		{
			// Returned unsnapped here; Unity rounds the rect to whole pixels on a pixel-perfect
			// screen-space canvas.
			return rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_Graphics.Contains(this))
				s_Graphics.Add(this);
			SetAllDirty();
		}

		protected override void OnDisable()
		{
			if (m_CanvasRenderer != null)
				m_CanvasRenderer.Clear();
			base.OnDisable();
		}

		protected override void OnDestroy()
		{
			s_Graphics.Remove(this);
			base.OnDestroy();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			if (isActiveAndEnabled)
				SetVerticesDirty();
		}

		// Whether a raycast at sp reaches this graphic: the raycast filters on it and its parents
		// (CanvasGroup.blocksRaycasts, masks, ICanvasRaycastFilter) must all let it through.
		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled)
				return false;
			bool ignoreParentGroups = false;
			for (Transform t = transform; t != null; ) {
				bool continueTraversal = true;
				foreach (Component c in t.GetComponents<Component>()) {
					var cv = c as Canvas;
					if (cv != null && cv.overrideSorting)
						continueTraversal = false;
					var filter = c as ICanvasRaycastFilter;
					if (filter == null)
						continue;
					var b = c as Behaviour;
					if (b != null && !b.isActiveAndEnabled)
						continue;
					var group = c as CanvasGroup;
					if (group != null) {
						if (ignoreParentGroups)
							continue;
						if (group.ignoreParentGroups)
							ignoreParentGroups = true;
					}
					if (!filter.IsRaycastLocationValid(sp, eventCamera))
						return false;
				}
				t = continueTraversal ? t.parent : null;
			}
			return true;
		}
	}

	/// <summary>
	/// Adds no stencil masking or RectMask2D clipping in this stub, unlike Unity's MaskableGraphic.
	/// </summary>
	public abstract class MaskableGraphic : Graphic
	{
		[Serializable]
		public class CullStateChangedEvent : UnityEngine.Events.UnityEvent<bool> {}

		[SerializeField] bool m_Maskable = true;
		[SerializeField] CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
	}

	public class VertexHelper : IDisposable
	{
		readonly List<Vector3> m_Positions = new List<Vector3>();
		readonly List<Color32> m_Colors = new List<Color32>();
		readonly List<Vector2> m_Uv0S = new List<Vector2>();
		readonly List<Vector2> m_Uv1S = new List<Vector2>();
		readonly List<Vector3> m_Normals = new List<Vector3>();
		readonly List<Vector4> m_Tangents = new List<Vector4>();
		readonly List<int> m_Indices = new List<int>();

		public VertexHelper() {}

		public int currentVertCount { get { return m_Positions.Count; } }

		public void Clear()
		{
			m_Positions.Clear();
			m_Colors.Clear();
			m_Uv0S.Clear();
			m_Uv1S.Clear();
			m_Normals.Clear();
			m_Tangents.Clear();
			m_Indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
		{
			m_Positions.Add(position);
			m_Colors.Add(color);
			m_Uv0S.Add(uv0);
			m_Uv1S.Add(uv1);
			m_Normals.Add(normal);
			m_Tangents.Add(tangent);
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			AddVert(position, color, uv0, Vector2.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));
		}

		public void AddVert(UIVertex v)
		{
			AddVert(v.position, v.color, v.uv0, v.uv1, v.normal, v.tangent);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}

		public void FillMesh(Mesh mesh)
		{
			// Unity's FillMesh throws at 65000 or more vertices; this stub checks no limit.
			mesh.Clear();
			mesh.SetVertices(m_Positions);
			mesh.SetColors(m_Colors);
			mesh.SetUVs(0, m_Uv0S);
			mesh.SetUVs(1, m_Uv1S);
			mesh.SetNormals(m_Normals);
			mesh.SetTangents(m_Tangents);
			mesh.SetTriangles(m_Indices, 0);
			mesh.RecalculateBounds();
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
