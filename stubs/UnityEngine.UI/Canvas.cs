// Stand-in for Unity's UI module: Canvas (drives its RectTransform to the screen and runs the UI rebuild each frame), CanvasGroup, CanvasRenderer.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public float planeDistance = 100f;
		public bool overrideSorting;
		public int sortingOrder;
		public int sortingLayerID;
		public float referencePixelsPerUnit = 100f;

		float m_ScaleFactor = 1f;

		public float scaleFactor {
			get { return m_ScaleFactor; }
			set {
				m_ScaleFactor = Mathf.Max(0.0001f, value);
				UpdateCanvasRect();
			}
		}

		public bool isRootCanvas {
			get {
				for (Transform t = transform.parent; t != null; t = t.parent) {
					Canvas c = t.GetComponent<Canvas>();
					if (c != null && c.isActiveAndEnabled)
						return false;
				}
				return true;
			}
		}

		public Canvas rootCanvas {
			get {
				Canvas root = this;
				for (Transform t = transform.parent; t != null; t = t.parent) {
					Canvas c = t.GetComponent<Canvas>();
					if (c != null && c.isActiveAndEnabled)
						root = c;
				}
				return root;
			}
		}

		/// <summary>
		/// Just repeats sortingOrder in this stub; Unity gives the order in which canvases are
		/// emitted for rendering.
		/// </summary>
		public int renderOrder { get { return sortingOrder; } }

		public Rect pixelRect {
			get {
				if (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null)
					return worldCamera.pixelRect;
				return new Rect(0, 0, Screen.width, Screen.height);
			}
		}

		void OnEnable()
		{
			UpdateCanvasRect();
		}

		// Like Unity's willRenderCanvases: dirty graphics are rebuilt once a frame, here in the first canvas's LateUpdate.
		void LateUpdate()
		{
			UpdateCanvasRect();
			if (s_LastRebuildFrame != Time.frameCount) {
				s_LastRebuildFrame = Time.frameCount;
				CanvasUpdateRegistry.PerformUpdate();
			}
		}

		// A root screen-space canvas covers the screen (or its camera's view), one canvas unit = scaleFactor pixels.
		void UpdateCanvasRect()
		{
			var rt = transform as RectTransform;
			if (rt == null || renderMode == RenderMode.WorldSpace || !isRootCanvas)
				return;
			Rect px = pixelRect;
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.zero;
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(px.width, px.height) / m_ScaleFactor;
			Camera cam = worldCamera;
			if (renderMode == RenderMode.ScreenSpaceOverlay || cam == null) {
				rt.rotation = Quaternion.identity;
				rt.localScale = Vector3.one * m_ScaleFactor;
				rt.position = new Vector3(px.x + px.width * 0.5f, px.y + px.height * 0.5f, 0f);
				return;
			}
			float viewHeight = cam.orthographic
				? 2f * cam.orthographicSize
				: 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float unit = px.height > 0 ? viewHeight / px.height * m_ScaleFactor : 1f;
			rt.rotation = cam.transform.rotation;
			rt.localScale = new Vector3(unit, unit, unit);
			rt.position = cam.transform.position + cam.transform.forward * planeDistance;
		}

		static int s_LastRebuildFrame = -1;
	}

	public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;

		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			return blocksRaycasts;
		}
	}

	public sealed class CanvasRenderer : Component
	{
		float m_Alpha = 1f;
		Material[] m_Materials = new Material[0];
		Mesh m_Mesh;
		Texture m_Texture;

		public bool cull;

		public float GetAlpha() { return m_Alpha; }
		public void SetAlpha(float alpha) { m_Alpha = alpha; }

		public int materialCount {
			get { return m_Materials.Length; }
			set { System.Array.Resize(ref m_Materials, Mathf.Max(0, value)); }
		}

		public void SetMaterial(Material material, int index)
		{
			if (index >= m_Materials.Length)
				materialCount = index + 1;
			m_Materials[index] = material;
		}

		public void SetTexture(Texture texture) { m_Texture = texture; }
		public void SetMesh(Mesh mesh) { m_Mesh = mesh; }

		public void Clear()
		{
			m_Mesh = null;
			m_Texture = null;
			m_Materials = new Material[0];
		}
	}
}
