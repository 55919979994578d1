// Stand-in for the Unity engine's input, screen, application, player prefs, debug log and attributes (UnityEngine.Input,
// KeyCode, Screen, Application, PlayerPrefs, Debug, Tooltip/HideInInspector/SerializeField/ExecuteInEditMode/CreateAssetMenu),
// UnityEngine.Rendering.ShadowCastingMode, MEC.Timing and namespaces the scripts import without using:
// plain working replacement for this project's scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	// Fed by the host (EngineHost.KeyDown/KeyUp/SetMouse/MouseButton/Scroll); presses show as "down" in the next frame.
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static float scroll;
		internal static float nextScroll;

		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetKey(string name) => GetKey(Key(name));
		public static bool GetKeyDown(string name) => GetKeyDown(Key(name));
		public static bool GetKeyUp(string name) => GetKeyUp(Key(name));
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		public static bool anyKey => held.Count > 0;

		// No smoothing: the same as GetAxisRaw.
		public static float GetAxis(string axisName) => GetAxisRaw(axisName);
		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				// Only Horizontal, Vertical and Mouse ScrollWheel exist here, and the first two
				// are tied to the WASD and arrow keys. Other axes from Unity's default input
				// settings, such as Mouse X or Jump, throw here.
				case "Horizontal": return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
				case "Vertical": return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0);
				case "Mouse ScrollWheel": return scroll;
				default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			}
		}

		// Unity's key names: "a", "1", "up", "space", "return", "enter", "escape", "left shift", "[1]", "f1"...
		static KeyCode Key(string name)
		{
			string n = name.ToLowerInvariant();
			if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
			if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			switch (n)
			{
				case "up": case "down": case "left": case "right": return Enum.Parse<KeyCode>(n + "arrow", true);
				case "enter": return KeyCode.KeypadEnter;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
			}
			if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		internal static void Press(KeyCode k, bool isDown)
		{
			if (isDown && held.Add(k)) nextDown.Add(k);
			if (!isDown && held.Remove(k)) nextUp.Add(k);
		}

		internal static void NewFrame()
		{
			down = new HashSet<KeyCode>(nextDown); up = new HashSet<KeyCode>(nextUp);
			nextDown.Clear(); nextUp.Clear();
			scroll = nextScroll; nextScroll = 0;
		}

		internal static void Reset() { held.Clear(); nextDown.Clear(); nextUp.Clear(); down.Clear(); up.Clear(); scroll = nextScroll = 0; mousePosition = Vector3.zero; }
	}

	// The window is plain state.
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		/// <summary>
		/// The new size applies at once, while Unity's SetResolution takes effect only when the
		/// current frame finishes.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public static class Application
	{
		public static bool runInBackground { get; set; }
		/// <summary>
		/// Always true here, while in Unity it is false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying => true;
		// UNITY_STREAMING_ASSETS, else StreamingAssets next to the program, else in the working folder.
		public static string streamingAssetsPath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS");
				if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
				string exe = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
				return Directory.Exists(exe) ? exe : Path.GetFullPath("StreamingAssets");
			}
		}
		// UNITY_PERSISTENT_DATA, else ./userdata.
		public static string persistentDataPath => Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA") is string s && s != "" ? s : "userdata");
		// OnApplicationQuit is sent to the scripts now; the host's loop ends (EngineHost.Quit).
		public static void Quit() => EngineHost.ApplicationQuit();
	}

	// Kept in Application.persistentDataPath/PlayerPrefs.txt, one "key=value" a line, written on every change.
	public static class PlayerPrefs
	{
		internal static Dictionary<string, int> loaded;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, int> Prefs
		{
			get
			{
				if (loaded != null) return loaded;
				loaded = new Dictionary<string, int>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int i = line.LastIndexOf('=');
						if (i > 0 && int.TryParse(line.Substring(i + 1), out int v)) loaded[line.Substring(0, i)] = v;
					}
				return loaded;
			}
		}

		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out int v) ? v : defaultValue;
		public static void SetInt(string key, int value) { Prefs[key] = value; Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Prefs.Select(p => p.Key + "=" + p.Value));
		}
	}

	// Writes to standard output.
	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace MEC
{
	public struct CoroutineHandle { }

	// Runs IEnumerator<float> coroutines on the engine loop; a yielded float is the LocalTime to go on at.
	public class Timing
	{
		public static float LocalTime => UnityEngine.Time.time;
		public static CoroutineHandle RunCoroutine(System.Collections.Generic.IEnumerator<float> coroutine)
		{
			UnityEngine.EngineHost.StartCoroutine(null, coroutine);
			// The returned handle is empty and identifies no coroutine, so it cannot be used to
			// stop the one just started, unlike a handle from MEC's Timing.
			return new CoroutineHandle();
		}
	}
}

// Imported by the scripts, nothing used from them.
namespace Mopsicus.Plugins { static class Unused { } }
namespace Unity.Profiling { static class Unused { } }
namespace Unity.Collections.LowLevel.Unsafe { static class Unused { } }
