// Stand-in for the Unity engine: an orthographic Camera converting between screen, viewport and world points; Render does nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox, SolidColor, Depth }

	public class Camera : Behaviour
	{
		static readonly List<Camera> s_Enabled = new List<Camera>();

		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public int eventMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		float m_Aspect = -1f;
		bool m_ProjectionSet;
		Matrix4x4 m_Projection;

		void OnEnable() { s_Enabled.Add(this); }
		void OnDisable() { s_Enabled.Remove(this); }

		public static Camera main {
			get {
				foreach (var c in s_Enabled)
					if (c.m_GameObject.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		public static Camera[] allCameras { get { return s_Enabled.ToArray(); } }

		int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect {
			get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
		}
		public float aspect {
			get { if (m_Aspect > 0f) return m_Aspect; var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
			set { m_Aspect = value; }
		}

		// Points in the camera's own frame: x,y on the view plane, z the distance along forward.
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			// This stub always maps viewport points orthographically, ignoring the orthographic
			// flag and fieldOfView, whereas Unity uses a perspective projection when orthographic
			// is false.
			var local = new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect, (v.y - 0.5f) * 2f * orthographicSize, v.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToViewportPoint(Vector3 w) {
			var local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 s) {
			var r = pixelRect;
			return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 v) {
			var r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }

		public Matrix4x4 projectionMatrix {
			get {
				if (m_ProjectionSet) return m_Projection;
				// The matrix is likewise orthographic even when orthographic is false, unlike
				// Unity.
				float h = orthographicSize, w = orthographicSize * aspect, n = nearClipPlane, f = farClipPlane;
				return new Matrix4x4 { m00 = 1f / w, m11 = 1f / h, m22 = -2f / (f - n), m23 = -(f + n) / (f - n), m33 = 1f };
			}
			set { m_Projection = value; m_ProjectionSet = true; }
		}
		// Camera space looks down -z, as in Unity.
		public Matrix4x4 worldToCameraMatrix {
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		/// <summary>
		/// Render does nothing in this stub, while Unity's Camera.Render draws the camera's view at
		/// once.
		/// </summary>
		public void Render() { }
	}
}
