using System;
using System.IO;

public static class FileUtility
{
	/// <summary>
	/// Writes the whole stream (whatever its position) to a temporary file beside path, then puts
	/// it in place of path, so a failed write never leaves a half-written file there. Returns
	/// false, and leaves path as it was, when anything fails.
	/// </summary>
	public static bool SafeWriteMemoryStream(string path, MemoryStream stream)
	{
		string temp = path + ".tmp";
		try {
			using (FileStream file = new FileStream(temp, FileMode.Create, FileAccess.Write)) {
				stream.WriteTo(file);
				file.Flush(true);
			}
			File.Move(temp, path, true);
			return true;
		}
		catch (Exception) {
			try {
				if (File.Exists(temp))
					File.Delete(temp);
			}
			catch (Exception) { }
			return false;
		}
	}
}
