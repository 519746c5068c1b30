// Stand-in for UnityEngine.UI: CanvasScaler sets its canvas's scale factor from the screen size each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

		const float kLogBase = 2;

		[SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		[SerializeField] protected float m_ReferencePixelsPerUnit = 100;
		[SerializeField] protected float m_ScaleFactor = 1;
		[SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		[SerializeField] protected float m_MatchWidthOrHeight = 0;

		Canvas m_Canvas;
		[System.NonSerialized] float m_PrevScaleFactor = 1;
		[System.NonSerialized] float m_PrevReferencePixelsPerUnit = 100;

		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			m_Canvas = GetComponent<Canvas>();
			Handle();
		}

		protected override void OnDisable()
		{
			SetScaleFactor(1);
			SetReferencePixelsPerUnit(100);
			base.OnDisable();
		}

		protected virtual void Update()
		{
			Handle();
		}

		protected virtual void Handle()
		{
			if (m_Canvas == null)
				m_Canvas = GetComponent<Canvas>();
			if (m_Canvas == null || !m_Canvas.isRootCanvas)
				return;
			if (m_Canvas.renderMode == RenderMode.WorldSpace) {
				// World space canvases get a fixed factor of 1 here; Unity uses the scaler's
				// dynamicPixelsPerUnit, which defaults to 1.
				SetScaleFactor(1);
				SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
				return;
			}
			switch (m_UiScaleMode) {
				case ScaleMode.ConstantPixelSize:
				// ConstantPhysicalSize takes the ConstantPixelSize path in this stub, using
				// m_ScaleFactor, whereas Unity derives the factor from Screen.dpi and the chosen
				// physical unit.
				case ScaleMode.ConstantPhysicalSize:
					HandleConstantPixelSize();
					break;
				case ScaleMode.ScaleWithScreenSize:
					HandleScaleWithScreenSize();
					break;
			}
		}

		protected virtual void HandleConstantPixelSize()
		{
			SetScaleFactor(m_ScaleFactor);
			SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
		}

		protected virtual void HandleScaleWithScreenSize()
		{
			Vector2 screenSize = new Vector2(Screen.width, Screen.height);
			float scale = 1;
			switch (m_ScreenMatchMode) {
				case ScreenMatchMode.MatchWidthOrHeight:
					float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
					float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
					scale = Mathf.Pow(kLogBase, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
					break;
				case ScreenMatchMode.Expand:
					scale = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
					break;
				case ScreenMatchMode.Shrink:
					scale = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
					break;
			}
			SetScaleFactor(scale);
			SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
		}

		protected void SetScaleFactor(float scaleFactor)
		{
			if (scaleFactor == m_PrevScaleFactor && m_Canvas != null && m_Canvas.scaleFactor == scaleFactor)
				return;
			if (m_Canvas != null)
				m_Canvas.scaleFactor = scaleFactor;
			m_PrevScaleFactor = scaleFactor;
		}

		protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
		{
			if (referencePixelsPerUnit == m_PrevReferencePixelsPerUnit && m_Canvas != null && m_Canvas.referencePixelsPerUnit == referencePixelsPerUnit)
				return;
			if (m_Canvas != null)
				m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
			m_PrevReferencePixelsPerUnit = referencePixelsPerUnit;
		}
	}
}
