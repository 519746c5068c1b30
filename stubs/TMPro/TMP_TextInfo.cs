// Stand-in for TextMesh Pro: the text info (characters, lines, mesh data) that TMP_Text fills when it lays out its text, and the enums used.
using System;
using UnityEngine;

namespace TMPro
{
	public enum TextRenderFlags { DontRender = 0x0, Render = 0xFF }

	[Flags]
	public enum TMP_VertexDataUpdateFlags { None = 0x0, Vertices = 0x1, Uv0 = 0x2, Uv2 = 0x4, Uv4 = 0x8, Colors32 = 0x10, All = 0xFF }

	// Horizontal part in the low byte (1 left, 2 centre, 4 right), vertical in the high bits (0x100 top, 0x200 middle, 0x400 bottom).
	public enum TextAlignmentOptions
	{
		TopLeft = 0x101, Top = 0x102, TopRight = 0x104,
		Left = 0x201, Center = 0x202, Right = 0x204,
		BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404
	}

	public struct Extents
	{
		public Vector2 min;
		public Vector2 max;

		public Extents(Vector2 min, Vector2 max)
		{
			this.min = min;
			this.max = max;
		}
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index;
		public bool isVisible;
		public int lineNumber;
		public int pageNumber;
		public int vertexIndex;
		public int materialReferenceIndex;
		public Vector3 bottomLeft;
		public Vector3 topLeft;
		public Vector3 topRight;
		public Vector3 bottomRight;
		public Vector3 origin;
		public float xAdvance;
		public float ascender;
		public float baseLine;
		public float descender;
		public float pointSize;
		public float scale;
		public Color32 color;
	}

	public struct TMP_LineInfo
	{
		public int characterCount;
		public int visibleCharacterCount;
		public int spaceCount;
		public int firstCharacterIndex;
		public int firstVisibleCharacterIndex;
		public int lastCharacterIndex;
		public int lastVisibleCharacterIndex;
		public float length;
		public float lineHeight;
		public float ascender;
		public float baseline;
		public float descender;
		public float width;
		public Extents lineExtents;
		public TextAlignmentOptions alignment;
	}

	public struct TMP_MeshInfo
	{
		public Mesh mesh;
		public int vertexCount;
		public Vector3[] vertices;
		public Vector3[] normals;
		public Vector4[] tangents;
		public Vector2[] uvs0;
		public Vector2[] uvs2;
		public Color32[] colors32;
		public int[] triangles;
		public Material material;
	}

	public class TMP_TextInfo
	{
		public TMP_Text textComponent;
		public int characterCount;
		public int spriteCount;
		public int spaceCount;
		public int wordCount;
		public int linkCount;
		public int lineCount;
		public int pageCount;
		public int materialCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[2];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];

		public TMP_TextInfo() {}

		public TMP_TextInfo(TMP_Text textComponent)
		{
			this.textComponent = textComponent;
		}
	}

	public class TMP_FontAsset : ScriptableObject
	{
		public Material material;
	}

	public class TMP_SubMeshUI : UnityEngine.UI.MaskableGraphic
	{
		public TMP_FontAsset fontAsset;
	}
}
