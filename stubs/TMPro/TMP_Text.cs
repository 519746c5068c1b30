// Stand-in for TextMesh Pro: TMP_Text keeps its text, formats SetText placeholders, and lays the text out monospace into textInfo and a mesh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		// Monospace metrics as fractions of the font size.
		const float kAdvance = 0.5f;
		const float kAscender = 0.8f;
		const float kLineHeight = 1f;

		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36;
		[SerializeField] protected float m_fontSizeMin = 18;
		[SerializeField] protected float m_fontSizeMax = 72;
		[SerializeField] protected bool m_enableAutoSizing;
		[SerializeField] protected bool m_enableWordWrapping = true;
		[SerializeField] protected bool m_isRichText = true;
		[SerializeField] protected Vector4 m_margin = Vector4.zero;
		[SerializeField] protected TextRenderFlags m_renderMode = TextRenderFlags.Render;
		[SerializeField] protected bool m_ignoreRectMaskCulling;

		protected bool m_havePropertiesChanged = true;
		[NonSerialized] bool m_layoutDirty = true;
		[NonSerialized] Rect m_layoutRect;
		[NonSerialized] TMP_TextInfo m_textInfo;
		[NonSerialized] Mesh m_mesh;
		[NonSerialized] Bounds m_bounds;

		public virtual string text {
			get { return m_text; }
			set {
				if (m_text == value)
					return;
				m_text = value ?? string.Empty;
				SetVerticesDirty();
			}
		}

		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; SetVerticesDirty(); } }
		public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; SetVerticesDirty(); } }
		public TextRenderFlags renderMode { get { return m_renderMode; } set { m_renderMode = value; } }
		public bool ignoreRectMaskCulling { get { return m_ignoreRectMaskCulling; } set { m_ignoreRectMaskCulling = value; } }
		// Set by changes and cleared only by ForceMeshUpdate, so a LateUpdate that checks it sees every change.
		public bool havePropertiesChanged { get { return m_havePropertiesChanged; } set { m_havePropertiesChanged = value; if (value) m_layoutDirty = true; } }

		public float alpha {
			get { return color.a; }
			set {
				Color c = color;
				c.a = value;
				color = c;
			}
		}

		public Mesh mesh {
			get {
				if (m_mesh == null)
					m_mesh = new Mesh();
				return m_mesh;
			}
		}

		// Laid out on first read after a change, as if the canvas had drawn the text.
		public TMP_TextInfo textInfo {
			get {
				EnsureLayout();
				return m_textInfo;
			}
		}

		public Bounds bounds {
			get {
				EnsureLayout();
				return m_bounds;
			}
		}
		public Bounds textBounds { get { return bounds; } }

		public override void SetVerticesDirty()
		{
			m_havePropertiesChanged = true;
			m_layoutDirty = true;
			base.SetVerticesDirty();
		}

		public void SetText(string text)
		{
			this.text = text;
		}

		public void SetText(string text, float arg0)
		{
			this.text = Format(text, arg0, 0, 0);
		}

		public void SetText(string text, float arg0, float arg1)
		{
			this.text = Format(text, arg0, arg1, 0);
		}

		// TMP placeholders: {n} is argument n with no decimals, {n:d} with d decimals.
		static string Format(string format, float arg0, float arg1, float arg2)
		{
			if (format == null)
				return string.Empty;
			var sb = new StringBuilder(format.Length + 8);
			for (int i = 0; i < format.Length; i++) {
				char c = format[i];
				int close = c == '{' ? format.IndexOf('}', i + 1) : -1;
				if (close > i + 1) {
					string inner = format.Substring(i + 1, close - i - 1);
					string[] parts = inner.Split(':');
					int index, decimals = 0;
					if (int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out index) && index <= 2
						&& (parts.Length == 1 || (parts.Length == 2 && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out decimals)))) {
						float v = index == 0 ? arg0 : index == 1 ? arg1 : arg2;
						sb.Append(Math.Round((double)v, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture));
						i = close;
						continue;
					}
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		public void ForceMeshUpdate()
		{
			ForceMeshUpdate(false);
		}

		/// <summary>
		/// The ignoreActiveState argument is ignored here, so an inactive object is laid out as
		/// well; TextMesh Pro skips the update on an inactive object unless the argument is true.
		/// </summary>
		public void ForceMeshUpdate(bool ignoreActiveState)
		{
			GenerateTextMesh();
			m_havePropertiesChanged = false;
		}

		// Uploads the (possibly edited) meshInfo vertices to the mesh: the game passes no other flag.
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
		{
			// The flags are ignored, and only vertex positions are copied to the mesh whatever is
			// asked; TextMesh Pro updates the channels the flags name, for each mesh it holds.
			Mesh m = mesh;
			m.vertices = textInfo.meshInfo[0].vertices;
			m.RecalculateBounds();
			canvasRenderer.SetMesh(m);
		}

		public override void Rebuild(CanvasUpdate update)
		{
			if (update != CanvasUpdate.PreRender)
				return;
			if (m_layoutDirty)
				GenerateTextMesh();
			if (m_MaterialDirty) {
				UpdateMaterial();
				m_MaterialDirty = false;
			}
		}

		struct Glyph
		{
			public char c;
			public int line;
			public float x;
			public bool visible;
		}

		// One glyph per character, rich-text tags left out (<sprite> counts as one visible glyph, <br> as a line break);
		// lines break at '\n' and, when wrapWidth is finite, after the last space that keeps a word inside the width.
		List<Glyph> Layout(string src, float size, float wrapWidth, out int lineCount)
		{
			var glyphs = new List<Glyph>(src.Length);
			float advance = size * kAdvance;
			int line = 0, lineStart = 0, lastSpace = -1;
			float x = 0;
			for (int i = 0; i < src.Length; i++) {
				char c = src[i];
				// Tags other than br and sprite are dropped without effect, so color, size or
				// style tags change nothing here, unlike TextMesh Pro, which applies them.
				if (c == '<' && m_isRichText) {
					int close = src.IndexOf('>', i + 1);
					if (close > i) {
						string tag = src.Substring(i + 1, close - i - 1).Trim().ToLowerInvariant();
						i = close;
						if (tag == "br")
							c = '\n';
						else if (tag.StartsWith("sprite"))
							c = '\uE000';
						else
							continue;
					}
				}
				if (c == '\n') {
					glyphs.Add(new Glyph { c = c, line = line, x = x, visible = false });
					line++;
					x = 0;
					lineStart = glyphs.Count;
					lastSpace = -1;
					continue;
				}
				bool visible = !char.IsWhiteSpace(c) && !char.IsControl(c);
				if (visible && x > 0 && x + advance > wrapWidth + 0.001f) {
					if (lastSpace >= lineStart) {
						line++;
						x = 0;
						for (int k = lastSpace + 1; k < glyphs.Count; k++) {
							Glyph g = glyphs[k];
							g.line = line;
							g.x = x;
							x += advance;
							glyphs[k] = g;
						}
						lineStart = lastSpace + 1;
					}
					else {
						line++;
						x = 0;
						lineStart = glyphs.Count;
					}
					lastSpace = -1;
				}
				glyphs.Add(new Glyph { c = c, line = line, x = x, visible = visible });
				if (c == ' ' || c == '\t')
					lastSpace = glyphs.Count - 1;
				x += advance;
			}
			lineCount = glyphs.Count > 0 ? glyphs[glyphs.Count - 1].line + 1 : 0;
			return glyphs;
		}

		void EnsureLayout()
		{
			if (m_textInfo == null || m_layoutDirty || CurrentRect() != m_layoutRect)
				GenerateTextMesh();
		}

		Rect CurrentRect()
		{
			RectTransform rt = rectTransform;
			return rt != null ? rt.rect : new Rect(0, 0, 0, 0);
		}

		bool Fits(List<Glyph> glyphs, int lines, float size, float width, float height)
		{
			if (lines * size * kLineHeight > height + 0.001f)
				return false;
			foreach (Glyph g in glyphs) {
				if (g.visible && g.x + size * kAdvance > width + 0.001f)
					return false;
			}
			return true;
		}

		// Fills textInfo (characters, lines, one mesh) from the text; uploads the mesh when rendering.
		void GenerateTextMesh()
		{
			if (m_textInfo == null)
				m_textInfo = new TMP_TextInfo();
			TMP_TextInfo info = m_textInfo;
			Rect rect = CurrentRect();
			m_layoutRect = rect;
			m_layoutDirty = false;

			float left = rect.xMin + m_margin.x, right = rect.xMax - m_margin.z;
			float top = rect.yMax - m_margin.y, bottom = rect.yMin + m_margin.w;
			float width = right - left, height = top - bottom;
			bool sized = width > 0 && height > 0;
			float wrapWidth = m_enableWordWrapping && width > 0 ? width : float.PositiveInfinity;

			float size = m_fontSize;
			int lineCount;
			List<Glyph> glyphs;
			if (m_enableAutoSizing && sized) {
				size = Mathf.Max(m_fontSizeMin, m_fontSizeMax);
				glyphs = Layout(m_text, size, wrapWidth, out lineCount);
				while (size > m_fontSizeMin && !Fits(glyphs, lineCount, size, width, height)) {
					size = Mathf.Max(m_fontSizeMin, size - 1);
					glyphs = Layout(m_text, size, wrapWidth, out lineCount);
				}
				m_fontSize = size;
			}
			else {
				glyphs = Layout(m_text, size, wrapWidth, out lineCount);
			}

			// Top-left aligned: line l spans ascender top - l * lineHeight down one line height, glyphs from the left edge.
			float advance = size * kAdvance, lineHeight = size * kLineHeight;
			int count = glyphs.Count, visibleCount = 0;
			foreach (Glyph g in glyphs) {
				if (g.visible)
					visibleCount++;
			}
			info.characterCount = count;
			info.lineCount = lineCount;
			info.characterInfo = new TMP_CharacterInfo[count];
			info.lineInfo = new TMP_LineInfo[lineCount];
			for (int l = 0; l < lineCount; l++) {
				float ascender = top - l * lineHeight;
				info.lineInfo[l] = new TMP_LineInfo { ascender = ascender, baseline = ascender - size * kAscender,
					lineExtents = new Extents(new Vector2(left, ascender - lineHeight), new Vector2(left, ascender)) };
			}

			var vertices = new Vector3[visibleCount * 4];
			var colors = new Color32[visibleCount * 4];
			var uvs = new Vector2[visibleCount * 4];
			var triangles = new int[visibleCount * 6];
			Color32 c32 = color;
			var lineSeen = new bool[lineCount];
			Vector3 bmin = new Vector3(float.MaxValue, float.MaxValue), bmax = new Vector3(float.MinValue, float.MinValue);
			int v = 0;
			for (int i = 0; i < count; i++) {
				Glyph g = glyphs[i];
				info.characterInfo[i] = new TMP_CharacterInfo { character = g.c, isVisible = g.visible, lineNumber = g.line, vertexIndex = v };
				if (!g.visible)
					continue;
				Extents box = info.lineInfo[g.line].lineExtents;
				float x0 = left + g.x, x1 = x0 + advance;
				if (!lineSeen[g.line])
					box.min.x = x0;
				lineSeen[g.line] = true;
				box.max.x = x1;
				info.lineInfo[g.line].lineExtents = box;
				vertices[v] = new Vector3(x0, box.min.y);
				vertices[v + 1] = new Vector3(x0, box.max.y);
				vertices[v + 2] = new Vector3(x1, box.max.y);
				vertices[v + 3] = new Vector3(x1, box.min.y);
				// Each quad maps the whole 0 to 1 UV square, not a glyph's region in a font atlas
				// as TextMesh Pro does.
				uvs[v + 1] = new Vector2(0, 1);
				uvs[v + 2] = new Vector2(1, 1);
				uvs[v + 3] = new Vector2(1, 0);
				for (int k = 0; k < 4; k++)
					colors[v + k] = c32;
				int t = v / 4 * 6;
				triangles[t] = triangles[t + 5] = v;
				triangles[t + 1] = v + 1;
				triangles[t + 2] = triangles[t + 3] = v + 2;
				triangles[t + 4] = v + 3;
				bmin = Vector3.Min(bmin, vertices[v]);
				bmax = Vector3.Max(bmax, vertices[v + 2]);
				v += 4;
			}
			info.meshInfo[0].vertices = vertices;
			m_bounds = visibleCount > 0 ? new Bounds((bmin + bmax) * 0.5f, bmax - bmin) : new Bounds(Vector3.zero, Vector3.zero);

			if (m_renderMode == TextRenderFlags.Render) {
				Mesh m = mesh;
				m.Clear();
				m.vertices = vertices;
				m.uv = uvs;
				m.colors32 = colors;
				m.triangles = triangles;
				m.RecalculateBounds();
				canvasRenderer.SetMesh(m);
			}
		}
	}

	public class TextMeshProUGUI : TMP_Text {}
}
