// Stand-in for UnityEngine rendering: textures keep their pixels in memory (PNG encoding is real), render textures are blank targets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, R8 = 16 }
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public FilterMode filterMode = FilterMode.Bilinear;
		public int anisoLevel = 1;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public float mipMapBias;

		protected Texture() {}

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }

		public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax) {}
	}

	public sealed class Texture2D : Texture
	{
		Color32[] m_Pixels;

		public TextureFormat format { get; private set; }

		internal Texture2D() : this(2, 2) {}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) {}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			m_Width = Math.Max(1, width);
			m_Height = Math.Max(1, height);
			format = textureFormat;
			m_Pixels = new Color32[m_Width * m_Height];
		}

		public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D width is fixed; use Resize."); } }
		public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D height is fixed; use Resize."); } }

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			m_Pixels[y * m_Width + x] = color;
		}

		public void SetPixels(Color[] colors, int miplevel)
		{
			SetPixels32(Array.ConvertAll(colors, c => (Color32)c), miplevel);
		}

		public Color[] GetPixels()
		{
			return Array.ConvertAll(m_Pixels, c => (Color)c);
		}

		public void SetPixels32(Color32[] colors)
		{
			SetPixels32(colors, 0);
		}

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			if (colors == null || colors.Length != m_Pixels.Length)
				throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture.");
			Array.Copy(colors, m_Pixels, m_Pixels.Length);
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			SetPixels32(x, y, blockWidth, blockHeight, colors, 0);
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight)
				throw new ArgumentException("Texture2D.SetPixels32: array is smaller than the block.");
			for (int j = 0; j < blockHeight; j++) {
				for (int i = 0; i < blockWidth; i++) {
					int px = x + i, py = y + j;
					if (px >= 0 && py >= 0 && px < m_Width && py < m_Height)
						m_Pixels[py * m_Width + px] = colors[j * blockWidth + i];
				}
			}
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])m_Pixels.Clone();
		}

		// Mip level n: each texel the mean of a 2^n square of the top level.
		public Color32[] GetPixels32(int miplevel)
		{
			if (miplevel <= 0)
				return GetPixels32();
			int s = 1 << miplevel, w = Math.Max(1, m_Width >> miplevel), h = Math.Max(1, m_Height >> miplevel);
			var res = new Color32[w * h];
			for (int y = 0; y < h; y++) {
				for (int x = 0; x < w; x++) {
					int r = 0, g = 0, b = 0, a = 0, n = 0;
					for (int j = 0; j < s && y * s + j < m_Height; j++) {
						for (int i = 0; i < s && x * s + i < m_Width; i++, n++) {
							Color32 c = m_Pixels[(y * s + j) * m_Width + x * s + i];
							r += c.r; g += c.g; b += c.b; a += c.a;
						}
					}
					res[y * w + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
				}
			}
			return res;
		}

		public void Apply() {}
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) {}

		// Nothing is rendered here, so the active render target reads back as transparent black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
			for (int j = 0; j < h; j++) {
				for (int i = 0; i < w; i++) {
					int px = destX + i, py = destY + j;
					if (px >= 0 && py >= 0 && px < m_Width && py < m_Height)
						m_Pixels[py * m_Width + px] = new Color32(0, 0, 0, 0);
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			return Png.Encode(m_Pixels, m_Width, m_Height);
		}

		public byte[] EncodeToJPG(int quality)
		{
			return EncodeToPNG();
		}
	}

	// A minimal PNG writer: 8-bit RGBA, no filtering, zlib-compressed, rows top first.
	static class Png
	{
		static uint[] s_CrcTable;

		public static byte[] Encode(Color32[] pixels, int width, int height)
		{
			var raw = new byte[(width * 4 + 1) * height];
			int o = 0;
			for (int y = height - 1; y >= 0; y--) {
				raw[o++] = 0;
				for (int x = 0; x < width; x++) {
					Color32 c = pixels[y * width + x];
					raw[o++] = c.r;
					raw[o++] = c.g;
					raw[o++] = c.b;
					raw[o++] = c.a;
				}
			}
			byte[] compressed;
			using (var ms = new MemoryStream()) {
				using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
					z.Write(raw, 0, raw.Length);
				compressed = ms.ToArray();
			}
			using (var png = new MemoryStream()) {
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				var ihdr = new List<byte>();
				ihdr.AddRange(BigEndian((uint)width));
				ihdr.AddRange(BigEndian((uint)height));
				ihdr.AddRange(new byte[] { 8, 6, 0, 0, 0 });
				Chunk(png, "IHDR", ihdr.ToArray());
				Chunk(png, "IDAT", compressed);
				Chunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		static byte[] BigEndian(uint v)
		{
			return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(BigEndian((uint)data.Length), 0, 4);
			s.Write(t, 0, 4);
			s.Write(data, 0, data.Length);
			uint crc = Crc(0xFFFFFFFFu, t);
			crc = Crc(crc, data) ^ 0xFFFFFFFFu;
			s.Write(BigEndian(crc), 0, 4);
		}

		static uint Crc(uint crc, byte[] data)
		{
			if (s_CrcTable == null) {
				var table = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				s_CrcTable = table;
			}
			foreach (byte b in data)
				crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

		public static RenderTexture active;

		public int depth;
		public RenderTextureFormat format;
		public int antiAliasing = 1;
		public bool autoGenerateMips = true;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) {}

		public bool Create() { return true; }
		public void DiscardContents() {}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
		}

		// Reuses a released texture of the same size and format, as Unity's pool does.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			for (int i = 0; i < s_Pool.Count; i++) {
				RenderTexture rt = s_Pool[i];
				if (rt != null && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format) {
					s_Pool.RemoveAt(i);
					return rt;
				}
			}
			var t = new RenderTexture(width, height, depthBuffer, format, readWrite);
			t.Create();
			return t;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_Pool.Contains(temp))
				s_Pool.Add(temp);
		}
	}
}
