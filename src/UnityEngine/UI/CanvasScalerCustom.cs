using UnityEngine;

namespace UnityEngine.UI
{
    [AddComponentMenu("Layout/Canvas Scaler Custom", 101)]
    [RequireComponent(typeof(Canvas))]
    [ExecuteInEditMode]
    public class CanvasScalerCustom : CanvasScaler
    {
        private const float kLogBase = 2;

        protected override void HandleScaleWithScreenSize()
        {
            // Screen size comes from ScreenAspectManager rather than the canvas pixel rect, so
            // scaling follows the same dimensions the aspect manager reports.
            Vector2 screenSize = new Vector2(ScreenAspectManager.width, ScreenAspectManager.height);

            float scaleFactor = 0;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.MatchWidthOrHeight:
                    {
                        // We take the log of the relative width and height before taking the average.
                        // Then we transform it back in the original space.
                        // the reason to transform in and out of logarithmic space is to have better behavior.
                        // If one axis has twice resolution and the other has half, it should even out if widthOrHeight value is at 0.5.
                        // In normal space the average would be (0.5 + 2) / 2 = 1.25
                        // In logarithmic space the average is (-1 + 1) / 2 = 0
                        float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
                        float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
                        // Example with a reference of 1920x1080 on a 960x2160 screen: log widths
                        // -1 and +1 at match 0.5 average to 0, giving a scale factor of 1.
                        float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                        scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
                        break;
                    }
                case ScreenMatchMode.Expand:
                    {
                        // Expand uses the smaller ratio so the whole reference area fits on
                        // screen.
                        scaleFactor = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                        break;
                    }
                case ScreenMatchMode.Shrink:
                    {
                        // Shrink uses the larger ratio so the reference area fills the screen,
                        // cropping the other axis.
                        scaleFactor = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                        break;
                    }
            }

            SetScaleFactor(scaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }
    }
}
