// Test helper: runs the stand-in server and the example host as the README's commands do, on ports of their own,
// the host fed with input lines as a player types them.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One run of the game (or of a test scene): input lines in, everything it printed out.</summary>
public sealed class Game : IDisposable
{
	public static readonly int TcpPort = FreePort(), HttpPort = FreePort();
	public static readonly string Root = FindRoot();
	static readonly string Build = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
	readonly Process process;
	readonly StringBuilder output = new StringBuilder();
	int marks;

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "TwoWorlds.sln"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}

	public static Process Start(string project, string name, string args, params string[] env)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(Root, project, "bin", Build, "net10.0", name + ".dll") + "\" " + args)
		{
			WorkingDirectory = Root, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
		};
		foreach (string kv in env) { string[] p = kv.Split('=', 2); info.Environment[p[0]] = p[1]; }
		return Process.Start(info);
	}

	/// <summary>Starts the stand-in server on these ports and waits until it takes connections.</summary>
	public static Process StartServer(int tcp, int http, params string[] env)
	{
		Process server = Start("stubs/GameServer", "GameServer", "", Concat(new[] { "GAME_TCP_PORT=" + tcp, "GAME_HTTP_PORT=" + http }, env));
		for (int i = 0; i < 100; i++)
		{
			try { using var c = new TcpClient("127.0.0.1", tcp); break; }
			catch (SocketException) { Thread.Sleep(100); }
		}
		return server;
	}

	/// <summary>The example's remote config moved to the test ports, with the given "key": value pairs replaced.</summary>
	public static string Config(string userData, params (string key, string json)[] values)
	{
		string text = File.ReadAllText(Path.Combine(Root, "example", "content", "remote-config.json")).Replace("9933", TcpPort.ToString()).Replace("8080", HttpPort.ToString());
		foreach (var (key, json) in values) text = Regex.Replace(text, "\"" + key + "\": [^,\\n]*", "\"" + key + "\": " + json);
		string path = Path.Combine(userData, "remote-config.json");
		File.WriteAllText(path, text);
		return path;
	}

	/// <summary>A loopback port that nothing listens on now.</summary>
	public static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>A new empty folder (saved prefs, config copies, an empty content root).</summary>
	public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "twoworlds-test-" + Guid.NewGuid().ToString("N"))).FullName;

	/// <summary>Starts the game with its own saved prefs (UserData) and a remote config on the test ports.</summary>
	public Game(string userData = null, string scene = null, string config = null, params string[] env)
	{
		UserData = userData ?? NewFolder();
		string[] all = new[] { "UNITY_PERSISTENT_DATA=" + UserData, "UNITY_REMOTE_CONFIG=" + (config ?? Config(UserData)), "GAME_TCP_PORT=" + TcpPort, "GAME_HTTP_PORT=" + HttpPort };
		process = Start("example", "Example", scene ?? "", Concat(all, env));
		process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		Do("wait 0.5");
	}

	static string[] Concat(string[] a, string[] b) { var r = new string[a.Length + b.Length]; a.CopyTo(r, 0); b.CopyTo(r, a.Length); return r; }

	public readonly string UserData;

	/// <summary>Everything printed so far.</summary>
	public string Output { get { lock (output) return output.ToString(); } }

	/// <summary>Types the lines and waits until the game has taken all of them; gives back what they printed.</summary>
	public string Do(params string[] lines)
	{
		int from = Output.Length;
		string mark = "#mark " + (++marks);
		foreach (string line in lines) process.StandardInput.WriteLine(line);
		process.StandardInput.WriteLine(mark);
		process.StandardInput.Flush();
		for (int i = 0; i < 1800 && !Output.Contains("> " + mark) && !process.HasExited; i++) Thread.Sleep(100);
		string all = Output;
		return all.Substring(Math.Min(from, all.Length));
	}

	/// <summary>Types the name, picks a character and waits for the game scene to be played.</summary>
	public string EnterGame(string name, int character = 0, float wait = 6f) =>
		Do("type NameInput " + name, "wait 1", "click Character" + character + "Button", "wait " + wait.ToString(System.Globalization.CultureInfo.InvariantCulture), "show");

	/// <summary>Closes the input and waits for the game to end.</summary>
	public bool Exited(int ms = 30000)
	{
		try { process.StandardInput.Close(); } catch (IOException) { }
		return process.WaitForExit(ms);
	}

	public void Dispose()
	{
		if (!Exited(10000)) process.Kill(true);
		process.WaitForExit();
	}
}

/// <summary>The stand-in game server on the test ports, shared by the tests that need it.</summary>
public sealed class ServerFixture : IDisposable
{
	readonly Process server;
	readonly StringBuilder output = new StringBuilder();

	public ServerFixture()
	{
		server = Game.StartServer(Game.TcpPort, Game.HttpPort, "GAME_ROOM_SIZE=3");
		server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		server.BeginOutputReadLine();
	}

	public string Output { get { lock (output) return output.ToString(); } }

	/// <summary>An admin line on the server's stdin.</summary>
	public void Command(string line) { server.StandardInput.WriteLine(line); server.StandardInput.Flush(); }

	public void Dispose()
	{
		server.Kill(true);
		server.WaitForExit();
	}
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
