// Stand-in for the lzip compression plug-in: buffers compressed and decompressed with .NET's Deflate.
using System.IO;
using System.IO.Compression;

public static class lzip
{
	// level 0 stores, 1-5 favour speed, 6-9 size.
	public static byte[] compressBuffer(byte[] inBuffer, int level)
	{
		if (inBuffer == null)
			return null;
		// Three Deflate settings stand in for the ten levels, and the plug-in's own compressed
		// format is never produced.
		CompressionLevel compression = level <= 0 ? CompressionLevel.NoCompression : level < 6 ? CompressionLevel.Fastest : CompressionLevel.SmallestSize;
		using (var output = new MemoryStream())
		{
			using (var deflate = new DeflateStream(output, compression))
				deflate.Write(inBuffer, 0, inBuffer.Length);
			return output.ToArray();
		}
	}

	public static byte[] decompressBuffer(byte[] inBuffer)
	{
		if (inBuffer == null)
			return null;
		using (var input = new MemoryStream(inBuffer))
		using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
		using (var output = new MemoryStream())
		{
			deflate.CopyTo(output);
			return output.ToArray();
		}
	}
}
