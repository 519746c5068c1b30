using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// Starts the game the way the README says (the built Game.dll with --data and --scene), types the
/// commands into it and returns what it printed.
public static class GameProcess
{
	public static string NewDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "foam-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string Run(string scene, string commands, string data = null)
	{
		data = data ?? NewDataFolder();
		var info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Game.dll"));
		info.ArgumentList.Add("--data");
		info.ArgumentList.Add(data);
		info.ArgumentList.Add("--scene");
		info.ArgumentList.Add(scene);
		using var p = Process.Start(info);
		var error = p.StandardError.ReadToEndAsync();
		var output = p.StandardOutput.ReadToEndAsync();
		p.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
		p.StandardInput.Close();
		if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException(output.Result); }
		return output.Result + error.Result;
	}

	/// A copy of a data folder, so a test can go on from a saved state without changing it.
	public static string Copy(string data)
	{
		string copy = NewDataFolder();
		foreach (string f in Directory.GetFiles(data, "*", SearchOption.AllDirectories)) {
			string to = Path.Combine(copy, Path.GetRelativePath(data, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		return copy;
	}

	/// The output with each line's indent taken off.
	public static string Flat(string output)
	{
		return Regex.Replace(output, @"^ +", "", RegexOptions.Multiline);
	}

	/// Each part is found in the (flat) output after the one before it.
	public static void InOrder(string output, params string[] parts)
	{
		output = Flat(output);
		int at = 0;
		foreach (string part in parts) {
			int found = output.IndexOf(part, at, StringComparison.Ordinal);
			Assert.True(found >= 0, "missing, in order: " + part + "\n" + output);
			at = found + part.Length;
		}
	}
}
