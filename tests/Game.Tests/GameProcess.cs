using System;
using System.Diagnostics;
using System.IO;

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
}
