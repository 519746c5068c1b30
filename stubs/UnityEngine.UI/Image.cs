// Stand-in for UnityEngine.UI: Image, RawImage and the legacy Text as Graphics that keep their state.
using UnityEngine;

namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite {
			get { return m_Sprite; }
			set {
				if (m_Sprite == value)
					return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }

		public override Texture mainTexture {
			// With no sprite this gives null; Unity falls back to the material's texture or a
			// white texture.
			get { return m_Sprite != null ? m_Sprite.texture : null; }
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture {
			get { return m_Texture; }
			set {
				if (m_Texture == value)
					return;
				m_Texture = value;
				SetMaterialDirty();
			}
		}

		/// <summary>
		/// A missing texture gives null here; Unity falls back to a white texture.
		/// </summary>
		public override Texture mainTexture { get { return m_Texture; } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] bool m_SupportRichText = true;

		public virtual string text {
			get { return m_Text; }
			set {
				if (m_Text == value)
					return;
				m_Text = value ?? string.Empty;
				SetVerticesDirty();
			}
		}
	}
}
