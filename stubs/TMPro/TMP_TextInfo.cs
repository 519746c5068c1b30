// Stand-in for TextMesh Pro: the text info (characters, lines, mesh vertices) that TMP_Text fills when it lays out its text, and the enums used.
using UnityEngine;

namespace TMPro
{
	public enum TextRenderFlags { DontRender, Render }

	public enum TMP_VertexDataUpdateFlags { Vertices }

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
		public bool isVisible;
		public int lineNumber;
		public int vertexIndex;
		public int materialReferenceIndex;
	}

	public struct TMP_LineInfo
	{
		public float ascender;
		public float baseline;
		public Extents lineExtents;
	}

	public struct TMP_MeshInfo
	{
		public Vector3[] vertices;
	}

	public class TMP_TextInfo
	{
		public int characterCount;
		public int lineCount;
		public TMP_CharacterInfo[] characterInfo;
		public TMP_LineInfo[] lineInfo;
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];
	}
}
