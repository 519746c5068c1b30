// Stand-in for UnityEngine rendering: Sprite as a rectangle of a texture with pivot and pixels-per-unit.
namespace UnityEngine
{
	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit = 100f;

		internal Sprite() {}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight);
		}

		// pivot is given relative to the rect (0..1), as in Unity; the pivot property is in pixels.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return new Sprite {
				m_Texture = texture,
				m_Rect = rect,
				m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				m_PixelsPerUnit = pixelsPerUnit
			};
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public Rect textureRect { get { return m_Rect; } }
		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

		public Bounds bounds {
			get {
				Vector2 size = new Vector2(m_Rect.width, m_Rect.height) / m_PixelsPerUnit;
				Vector2 center = (new Vector2(m_Rect.width * 0.5f, m_Rect.height * 0.5f) - m_Pivot) / m_PixelsPerUnit;
				return new Bounds(center, size);
			}
		}
	}
}
