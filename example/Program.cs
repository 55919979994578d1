// Host's part: what Unity's player does for these scripts. Sets the settings, registers the scene builders, runs
// the engine stand-in's loop and between frames applies input lines read from stdin (see README, "Commands").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Unity.Collections;
using Unity.Entities;
using TwoWorldsProject;
using Object = UnityEngine.Object;

static class Program
{
	// Pointer down/up handlers of buttons (the scene's EventTrigger to UIClickController).
	static readonly Dictionary<GameObject, UIClickController> pointer = new Dictionary<GameObject, UIClickController>();
	/// <summary>
	/// A second call for the same button replaces the earlier controller. Buttons never passed here
	/// are still clicked by the click command but get no OnDown and OnUp.
	/// </summary>
	public static void Pointer(GameObject button, UIClickController click) => pointer[button] = click;

	static int Main(string[] args)
	{
		string content = Path.Combine(AppContext.BaseDirectory, "content");
		// Each default applies only when the variable is unset or empty, so values from the
		// calling environment win. All the default paths hang off the executable's directory.
		Default("UNITY_STREAMING_ASSETS", content);
		Default("UNITY_REMOTE_CONFIG", Path.Combine(content, "remote-config.json"));
		Default("UNITY_PERSISTENT_DATA", Path.Combine(AppContext.BaseDirectory, "userdata"));
		// Build index 0 is the start scene and 1 the game scene; Show prints the world state only
		// while index 1 is active.
		EngineHost.RegisterScene(0, StartScene.Build);
		EngineHost.RegisterScene(1, GameScene.Build);
		// With an argument, the named test scene is built instead. An unknown name ends the
		// process with exit code 1 before the engine starts.
		if (args.Length > 0 && !TestScenes.Build(args[0]))
		{
			Console.WriteLine("Unknown scene: " + args[0]);
			return 1;
		}
		var lines = new BlockingCollection<string>();
		// Console.ReadLine blocks, so a background thread feeds lines into the queue and marks it
		// complete at end of input. Being a background thread, it never keeps the process alive.
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		EngineHost.Start(0);
		EngineHost.Step();   // the scene's Start methods run before the first input
		while (!EngineHost.Quit)
		{
			// Each pass takes at most one command. While none is waiting the game advances 1/60 s;
			// once input has ended and the queue is empty, it runs one more second and stops.
			if (lines.TryTake(out string line))
			{
				Console.WriteLine("> " + line);
				// Split keeps at most three parts, so the last one may hold spaces: "type
				// ChatInput hello there" gives type, ChatInput and "hello there". Missing parts or
				// unknown names throw and are printed with "!" without stopping the loop.
				try { if (!Command(line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries))) break; }
				catch (Exception e) { Console.WriteLine("! " + e.Message); }
			}
			else if (lines.IsCompleted)
			{
				EngineHost.Run(1f);
				break;
			}
			else EngineHost.Run(1f / 60f);
		}
		// The player's window closes: the scripts get OnApplicationQuit.
		if (!EngineHost.Quit) Application.Quit();
		return 0;
	}

	static void Default(string name, string value)
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
	}

	/// <summary>
	/// InvariantCulture makes "0.5" parse the same under any system locale.
	/// </summary>
	static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	/// <summary>
	/// Case is ignored, so "leftshift" gives KeyCode.LeftShift; an unknown name throws.
	/// </summary>
	static KeyCode Key(string s) => Enum.Parse<KeyCode>(s, true);

	// An active object by name; the last one made wins (the newest screen or row).
	static GameObject Find(string name) =>
		Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).LastOrDefault(g => g.name == name && g.activeInHierarchy)
		?? throw new Exception("no active object " + name);

	static bool Command(string[] a)
	{
		// Empty lines and lines starting with # are skipped.
		if (a.Length == 0 || a[0].StartsWith("#")) return true;
		switch (a[0])
		{
			case "type":
				InputField input = Find(a[1]).GetComponent<InputField>();
				input.text = a.Length > 2 ? a[2] : "";
				// Setting text does not end the edit, so onEndEdit is raised by hand with the new
				// text.
				input.onEndEdit.Invoke(input.text);
				break;
			case "click":
				GameObject go = Find(a[1]);
				Image image = go.GetComponent<Image>();
				// An Image with raycastTarget off refuses the click; an object without an Image is
				// clicked anyway.
				if (image != null && !image.raycastTarget) { Console.WriteLine("  " + a[1] + " does not take clicks now"); break; }
				pointer.TryGetValue(go, out UIClickController click);
				click?.OnDown();
				// An object without a Button gives null here, and the resulting exception is
				// reported by Main.
				go.GetComponent<Button>().onClick.Invoke();
				click?.OnUp();
				break;
			// Any word other than "on" switches the toggle off.
			case "toggle": Find(a[1]).GetComponent<Toggle>().isOn = a[2] == "on"; break;
			case "slide": Find(a[1]).GetComponent<Slider>().value = F(a[2]); break;
			case "key":
				// The key is held for the given number of game seconds, so "key W 0.5" runs half a
				// second with W down.
				EngineHost.KeyDown(Key(a[1]));
				EngineHost.Run(F(a[2]));
				EngineHost.KeyUp(Key(a[1]));
				break;
			case "press":
				// Keys joined by + go down together for one step, as in "press LeftShift+F" for
				// the FPS counter.
				KeyCode[] keys = a[1].Split('+').Select(Key).ToArray();
				foreach (KeyCode k in keys) EngineHost.KeyDown(k);
				EngineHost.Step();
				foreach (KeyCode k in keys) EngineHost.KeyUp(k);
				break;
			case "mouse":
				// Clearing PointerOverUI makes the position count as over the game world rather
				// than over the UI.
				EngineHost.PointerOverUI = false;
				EngineHost.SetMouse(F(a[1]), F(a[2]));
				break;
			case "fire":
				EngineHost.PointerOverUI = false;
				EngineHost.SetMouse(F(a[1]), F(a[2]));
				EngineHost.MouseButton(0, true);
				EngineHost.Step();
				EngineHost.MouseButton(0, false);
				break;
			case "wheel":
				// The scroll value lasts one step and is then reset to 0 so it does not repeat.
				EngineHost.Scroll(F(a[1]));
				EngineHost.Step();
				EngineHost.Scroll(0);
				break;
			case "wait": EngineHost.Run(F(a[1])); break;
			case "show": Show(); break;
			case "quit": return false;
			default: Console.WriteLine("  commands: type click toggle slide key press mouse fire wheel wait show quit"); break;
		}
		return true;
	}

	// Every active text by object name, then the state the texts do not show.
	static void Show()
	{
		foreach (Text t in Object.FindObjectsOfType<Text>().Where(t => t.gameObject.activeInHierarchy))
		{
			// The shown alpha is the lower of the text colour's alpha and the canvas renderer's
			// alpha. It is printed only when below 1, and clamped at 0.
			float alpha = Mathf.Min(t.color.a, t.canvasRenderer.GetAlpha());
			Console.WriteLine("  " + t.gameObject.name + (alpha < 1 ? " (alpha " + Mathf.Max(alpha, 0).ToString("0.00") + ")" : "") + ": " + t.text.Replace("\n", " | "));
		}
		foreach (InputField f in Object.FindObjectsOfType<InputField>().Where(f => f.gameObject.activeInHierarchy))
			Console.WriteLine("  " + f.gameObject.name + " [input]: " + f.text);
		foreach (TMPro.TextMeshProUGUI t in Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Where(t => t.gameObject.activeInHierarchy))
			Console.WriteLine("  " + t.gameObject.name + ": " + t.text);
		// Images are listed only when partly filled, when they carry a FadeScreenController, or
		// when they show an _on/_off sprite such as the volume and music icons.
		foreach (Image i in Object.FindObjectsOfType<Image>().Where(i => i.gameObject.activeInHierarchy && (i.fillAmount < 1 || i.GetComponent<FadeScreenController>() != null
			|| i.sprite != null && (i.sprite.name.EndsWith("_on") || i.sprite.name.EndsWith("_off")))))
			Console.WriteLine("  " + i.gameObject.name + " [image]: alpha " + i.color.a.ToString("0.00") + (i.sprite != null && i.sprite.name.Length > 0 ? ", sprite " + i.sprite.name : "") + (i.fillAmount < 1 ? ", fill " + i.fillAmount.ToString("0.00") : ""));
		string playing = string.Join(", ", Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).Select(s => s.gameObject.name + (s.volume < 1 ? " " + s.volume.ToString("0.00") : "")));
		Console.WriteLine("  audio: listener volume " + AudioListener.volume.ToString("0.00") + ", time scale " + Time.timeScale.ToString("0.0") + ", playing [" + playing + "]");
		string effects = string.Join(", ", Object.FindObjectsOfType<ParticlesController>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.gameObject.name));
		if (effects.Length > 0) Console.WriteLine("  effects: " + effects);
		NetworkController n = NetworkController.network;
		Console.WriteLine("  screen " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : " windowed") + (n == null ? "" : "; network " + n.Host + " tcp " + n.socketPort + " http " + n.httpPort
			+ (n.useBlueBox ? " (BlueBox)" : "") + ", zone " + n.zoneName + ", ip page " + n.getTPCommand + ", state " + n.loadState + (n.IsConnected() ? ", connected, lag " + n.clientServerLag + " ms" : "")));
		// Before my unit exists myId is -1, and outside the game scene there is no world to print.
		if (GameData.myId < 0 || SceneManager.GetActiveScene().buildIndex != 1) return;
		// Without an entry, life stays 0.
		GameData.playerLives.TryGetValue(GameData.myId, out int life);
		Console.WriteLine("  my unit " + GameData.myId + ": position (" + GameData.myPosition.x.ToString("0.0") + ", " + GameData.myPosition.z.ToString("0.0") + "), life " + life
			+ ", angle " + GameData.currentInputAngle.ToString("0.00") + (GameData.isGameActive ? "" : ", game inactive")
			+ (GameData.mainCamera != null ? "; camera (" + GameData.mainCamera.transform.position.x.ToString("0.0") + ", " + GameData.mainCamera.transform.position.z.ToString("0.0") + ")" : ""));
		EntityManager em = World.DefaultGameObjectInjectionWorld.EntityManager;
		// The Temp array is disposed at once, so only its length leaves the local function.
		int Count(params ComponentType[] types) { var a = em.CreateEntityQuery(types).ToEntityArray(Allocator.Temp); int n = a.Length; a.Dispose(); return n; }
		// Each item prints as id/name@x,z with whole-number coordinates, and the name is dropped
		// when it is "Monster". For example, id 3 named Red at (12.4, 0, -5.6) gives 3/Red@12,-6.
		string At(Dictionary<int, Unity.Mathematics.float3> d, Dictionary<int, string> names) =>
			string.Join(" ", d.Keys.Select(id => id + (names.TryGetValue(id, out string s) && s != "Monster" ? "/" + s : "") + "@" + d[id].x.ToString("0") + "," + d[id].z.ToString("0")));
		Console.WriteLine("  world: players " + At(GameData.playerPositions, GameData.playerNames) + "; monsters " + At(GameData.monsterPositions, GameData.monsterNames) + " (entities " + Count(typeof(MonsterTagComponent)) + ")"
			+ "; towers " + At(GameData.towerPositions, GameData.towerNames) + " (parts " + Count(typeof(IdTowerComponent), typeof(Unity.Transforms.NonUniformScale)) + "); collectables " + Count(typeof(CollectableTagComponent))
			+ "; bullets " + Count(typeof(BulletTagComponent), typeof(IdBulletComponent), typeof(RadiusComponent)) + "; location meshes " + Count(typeof(LocationPositionComponent)));
		Transform map = Find("MinimapRoot").transform;
		// Minimap children whose names start with Minimap are grouped by that name without
		// "(Clone)"; everything else counts as tile. The output reads like "MinimapPlayer x2, tile
		// x4".
		Console.WriteLine("  minimap: " + string.Join(", ", Enumerable.Range(0, map.childCount).Select(i => map.GetChild(i).name).GroupBy(n => n.StartsWith("Minimap") ? n.Replace("(Clone)", "") : "tile").Select(g => g.Key + " x" + g.Count())));
	}
}
