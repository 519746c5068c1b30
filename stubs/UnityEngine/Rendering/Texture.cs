// Stand-in for UnityEngine rendering: textures keep their pixels in memory (PNG and JPEG read and written by StbImageSharp and StbImageWriteSharp), render textures are blank targets.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum FilterMode { Point = 0, Bilinear = 1 }
	public enum TextureWrapMode { Clamp = 1 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
	public enum RenderTextureReadWrite { Linear = 1 }

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public FilterMode filterMode = FilterMode.Bilinear;
		public int anisoLevel = 1;
		public TextureWrapMode wrapMode;

		protected Texture() {}

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }

		/// <summary>
		/// Empty here; in Unity this sets the global anisotropic filtering limits.
		/// </summary>
		public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax) {}
	}

	public sealed class Texture2D : Texture
	{
		Color32[] m_Pixels;

		internal Texture2D() : this(2, 2) {}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {}

		/// <summary>
		/// The format and mipChain arguments are ignored: every texture stores Color32 pixels, with
		/// no mip data kept.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = Math.Max(1, width);
			m_Height = Math.Max(1, height);
			m_Pixels = new Color32[m_Width * m_Height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			m_Pixels[y * m_Width + x] = color;
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length)
				throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture.");
			Array.Copy(colors, m_Pixels, m_Pixels.Length);
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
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
			// Mips are box-averaged from the top level on each call, so pixel changes show without
			// Apply, unlike Unity, where mips change only when Apply updates them.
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

		/// <summary>
		/// Empty, unlike Unity's upload to the GPU; reads already see the pixel array.
		/// </summary>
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

		// Size and pixels from a PNG or JPEG file's bytes.
		public bool LoadImage(byte[] data)
		{
			ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			m_Width = image.Width;
			m_Height = image.Height;
			m_Pixels = new Color32[m_Width * m_Height];
			for (int i = 0; i < m_Pixels.Length; i++) {
				int o = 4 * ((m_Height - 1 - i / m_Width) * m_Width + i % m_Width);
				m_Pixels[i] = new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]);
			}
			// Gives true whenever it returns, unlike Unity, which returns false for data it cannot
			// read.
			return true;
		}

		public byte[] EncodeToPNG()
		{
			var file = new MemoryStream();
			new ImageWriter().WritePng(Rgba(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
			return file.ToArray();
		}

		public byte[] EncodeToJPG(int quality)
		{
			var file = new MemoryStream();
			new ImageWriter().WriteJpg(Rgba(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file, quality);
			return file.ToArray();
		}

		// The pixels as image files hold them: top row first, four bytes a pixel.
		byte[] Rgba()
		{
			var data = new byte[4 * m_Pixels.Length];
			for (int i = 0; i < m_Pixels.Length; i++) {
				Color32 c = m_Pixels[(m_Height - 1 - i / m_Width) * m_Width + i % m_Width];
				data[4 * i] = c.r;
				data[4 * i + 1] = c.g;
				data[4 * i + 2] = c.b;
				data[4 * i + 3] = c.a;
			}
			return data;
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

		public void DiscardContents() {}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return GetTemporary(width, height, depthBuffer, format, default);
		}

		// Reuses a released texture of the same size and format, as Unity's pool does.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			// readWrite is ignored, and antiAliasing is not compared, unlike Unity's pool, which
			// matches on both.
			for (int i = 0; i < s_Pool.Count; i++) {
				RenderTexture rt = s_Pool[i];
				if (rt != null && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format) {
					s_Pool.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_Pool.Contains(temp))
				s_Pool.Add(temp);
		}
	}
}
