// Test helper: runs the stand-in server and the example host as the README's commands do, the host fed with input lines.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Host
{
	public static readonly string Root = FindRoot();
	static readonly string Build = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "TwoWorlds.sln"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}

	static string Dll(string project, string name) => Path.Combine(Root, project, "bin", Build, "net10.0", name + ".dll");

	public static Process Start(string project, string name, string args, string workDir, params string[] env)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Dll(project, name) + "\" " + args)
		{
			WorkingDirectory = workDir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
		};
		foreach (string kv in env) { string[] p = kv.Split('=', 2); info.Environment[p[0]] = p[1]; }
		return Process.Start(info);
	}

	/// <summary>Runs the game (or a test scene) on the input lines and gives back everything it printed.</summary>
	public static string Play(string userData, string scene, params string[] lines)
	{
		Directory.CreateDirectory(userData);
		using Process game = Start("example", "Example", scene ?? "", Root, "UNITY_PERSISTENT_DATA=" + userData);
		var output = new System.Text.StringBuilder();
		game.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		game.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		game.BeginOutputReadLine();
		game.BeginErrorReadLine();
		foreach (string line in lines) game.StandardInput.WriteLine(line);
		game.StandardInput.Close();
		if (!game.WaitForExit(120000)) game.Kill(true);
		game.WaitForExit();
		lock (output) return output.ToString();
	}

	public static string NewUserData() => Path.Combine(Path.GetTempPath(), "twoworlds-test-" + Guid.NewGuid().ToString("N"));
}

/// <summary>The stand-in game server on this machine's default ports, shared by the tests that need it.</summary>
public sealed class ServerFixture : IDisposable
{
	public readonly Process Server;

	public ServerFixture()
	{
		Server = Host.Start("stubs/GameServer", "GameServer", "", Host.Root);
		Server.OutputDataReceived += (s, e) => { };
		Server.BeginOutputReadLine();
		for (int i = 0; i < 100; i++)
		{
			try { using var c = new TcpClient("127.0.0.1", 9933); return; }
			catch (SocketException) { Thread.Sleep(100); }
		}
	}

	/// <summary>Sends an admin command line to the server's stdin.</summary>
	public void Command(string line) => Server.StandardInput.WriteLine(line);

	public void Dispose()
	{
		Server.Kill(true);
		Server.WaitForExit();
	}
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
