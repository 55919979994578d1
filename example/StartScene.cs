// Host's part: scene 0 (start scene) built as the scene file would have it — its objects, the inspector values the
// scripts read and the UI events wired to their handlers.
using System;
using UnityEngine;
using UnityEngine.UI;
using TwoWorldsProject;

static class StartScene
{
	/// <summary>
	/// An empty variable counts as unset: GAME_ZONE="" yields the fallback just as a missing one
	/// does.
	/// </summary>
	public static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string v && v.Length > 0 ? v : fallback;

	// Kept by DontDestroyOnLoad (NetworkController.Awake); a second copy made on a reload removes itself.
	static void Network()
	{
		// The HTTP port is read once and used both in the /ip address and as httpPort. int.Parse
		// throws on a non-numeric GAME_TCP_PORT or GAME_HTTP_PORT.
		string http = Env("GAME_HTTP_PORT", "8080");
		Make.Add<NetworkController>(Make.Go("NetworkController"), n =>
		{
			n.Host = "127.0.0.1";
			n.getTPCommand = "http://127.0.0.1:" + http + "/ip";
			n.socketPort = int.Parse(Env("GAME_TCP_PORT", "9933"));
			n.httpPort = int.Parse(http);
			n.zoneName = Env("GAME_ZONE", "TwoWorlds");
			n.adminName = "Admin";
			n.reconnectSecondaryMessage = "The server does not answer";
			n.waitConnectionTime = 10f;
			n.enableLagMonitor = true;
		});
	}

	// Shared by both scenes: FPS counter (LeftShift+F) and time scale (mouse wheel).
	public static void Helpers(Transform canvas)
	{
		// The FPS label is a child of zone, which FPSCounter also receives separately as its zone.
		GameObject zone = Make.Rect("FpsZone", canvas).gameObject;
		Make.Add<FPSCounter>(Make.Go("FPSCounter"), f => { f.zone = zone; f.fpsCount = Make.Label("FpsCount", zone.transform, "0"); f.updateTime = 0.5f; });
		// The time-scale text starts at "Time Scale : 1", and AdjustTimeScale sits on that same
		// text object.
		Make.Add<TMPro.TextMeshProUGUI>(Make.Rect("TimeScale", canvas).gameObject, t => t.text = "Time Scale : 1").gameObject.AddComponent<AdjustTimeScale>();
	}

	// Press and release sounds of every button (the scene's pointer down/up events).
	public static UIClickController Clicks()
	{
		GameObject go = Make.Go("UIClickController");
		return Make.Add<UIClickController>(go, c =>
		{
			// The down and up sources hang on child objects of the UIClickController object.
			c.downSource = Make.Audio(Make.Go("ClickDown", go.transform), 0.1f);
			c.upSource = Make.Audio(Make.Go("ClickUp", go.transform), 0.1f);
			c.delayTime = 0.1f;
		});
	}

	public static void Build()
	{
		Make.Reset();
		Network();
		GameObject cam = Make.Go("Main Camera", null, new Vector3(0, 1, -10));
		cam.AddComponent<Camera>();
		// Here the listener sits on the camera itself, unlike the game scene's separate
		// AudioListener object.
		cam.AddComponent<AudioListener>();
		UIClickController click = Clicks();
		Transform canvas = Make.Rect("Canvas", null, 1280, 720);

		// Prefabs
		GameObject fade = Make.Fade("FadeScreen", Make.Prefabs(), 1.5f, 0f);
		GameObject connecting = Make.Label("ConnectingLabel", Make.Prefabs(), "Connecting...").gameObject;
		GameObject retry = Make.Screen("RetryScreen", "No connection", "Retry", true);
		Make.Add<UIRetry>(retry, r => r.delayTime = 1f);

		// Name, hints and the two characters
		var start = Make.Add<StartSceneController>(Make.Go("StartSceneController"));
		InputField name = Make.Rect("NameInput", canvas, 300).gameObject.AddComponent<InputField>();
		// Every change of the text, including one made by Program's type command, calls
		// NameEditEvent with the field.
		name.onValueChanged.AddListener(_ => start.NameEditEvent(name));
		GameObject hint = Make.Label("SelectHint", canvas, "Enter your name to choose a unit").gameObject;
		GameObject hintArrow = Make.Img("SelectArrow", canvas).gameObject;
		Button c0 = Make.Btn("Character0Button", canvas, null, () => start.SelectCharacterCommand(0));
		Button c1 = Make.Btn("Character1Button", canvas, null, () => start.SelectCharacterCommand(1));
		// Both character buttons get a fully transparent image, so only the Choose labels show.
		// Alpha does not stop Program's click command, which only checks raycastTarget.
		c0.GetComponent<Image>().color = c1.GetComponent<Image>().color = new Color(1, 1, 1, 0);
		Text l0 = Make.Label("Character0Label", canvas, "Choose");
		Text l1 = Make.Label("Character1Label", canvas, "Choose");
		Button exit = Make.Btn("ExitButton", canvas, "Exit", start.ExitCommand);

		// Volume, music, HTTP port
		Slider slider = Make.Rect("VolumeSlider", canvas, 200).gameObject.AddComponent<Slider>();
		// The volume slider runs in whole steps from 0 to 100.
		slider.minValue = 0;
		slider.maxValue = 100;
		slider.wholeNumbers = true;
		var volume = Make.Add<UIVolumeController>(Make.Go("UIVolumeController"), v =>
		{
			v.volumeValue = Make.Label("VolumeValue", canvas, "");
			v.volumeSlider = slider;
			v.volumeIcon = Make.Img("VolumeIcon", canvas, null, 30, 30);
			v.volumeOnSprite = Make.Sprite("volume_on");
			v.volumeOffSprite = Make.Sprite("volume_off");
		});
		// Each slider move calls UpdateVolumeValue on the controller that holds the value label,
		// icon and on/off sprites set above.
		slider.onValueChanged.AddListener(_ => volume.UpdateVolumeValue());
		GameObject musicGo = Make.Go("BackgroundMusic");
		Make.Audio(musicGo, 120f, true);
		var music = Make.Add<UIBackgroundMusicController>(musicGo, m =>
		{
			m.musciOnSprite = Make.Sprite("music_on");
			m.musciOffSprite = Make.Sprite("music_off");
		});
		// The music button has no label. Its Image is handed to the controller as buttonImage,
		// next to the music_on and music_off sprites.
		Button musicButton = Make.Btn("MusicButton", canvas, null, music.SwitchMusic);
		music.buttonImage = musicButton.GetComponent<Image>();
		Toggle toggle = Make.Rect("HttpToggle", canvas, 30, 30).gameObject.AddComponent<Toggle>();
		// The HTTP port toggle starts off and calls TogglePort with itself on each change.
		toggle.isOn = false;
		Make.Label("HttpToggleLabel", toggle.transform, "HTTP port");
		var port = Make.Add<UIToggleConnectionPort>(Make.Go("UIToggleConnectionPort"), p => p.httpCheckbox = toggle);
		toggle.onValueChanged.AddListener(_ => port.TogglePort(toggle));

		// Unit stats: the label texts are templates with the stat names as placeholders.
		const string template = "Speed: SPEED\nLife: LIFE\nSize: SIZE\nCooldown: COOLDOWN\nRange: DISTANCE\nDamage: DAMAGE";
		Make.Add<UIStartParameters>(Make.Go("UIStartParameters"), p =>
		{
			p.u0Parameters = Make.Label("Unit0Parameters", canvas, template);
			p.u1Parameters = Make.Label("Unit1Parameters", canvas, template);
			p.u0ModelName = Make.Label("Unit0Model", canvas, "Unit 0");
			p.u1ModelName = Make.Label("Unit1Model", canvas, "Unit 1");
			p.redColor = new Color(1f, 0.3f, 0.3f);
			p.greenColor = new Color(0.3f, 1f, 0.3f);
			p.whiteColor = Color.white;
			p.unit0Key = "unit_0"; p.unit1Key = "unit_1"; p.unit0ModelKey = "unit_0_model"; p.unit1ModelKey = "unit_1_model";
			p.speedFix = "m/s"; p.lifeFix = "hp"; p.sizeFix = "m"; p.collDawnFix = "s"; p.distanceFix = "m"; p.damageFix = "hp";
			// Each placeholder name here matches a word in the template above, for both units.
			p.u0SpeedName = p.u1SpeedName = "SPEED"; p.u0LifeName = p.u1LifeName = "LIFE"; p.u0SizeName = p.u1SizeName = "SIZE";
			p.u0CDName = p.u1CDName = "COOLDOWN"; p.u0DistanceName = p.u1DistanceName = "DISTANCE"; p.u0DamageName = p.u1DamageName = "DAMAGE";
			p.u0DefaultSpeed = 5; p.u0DefaultLife = 100; p.u0DefaultSize = 1; p.u0DefaultCollDawn = 0.5f; p.u0DefaultDistance = 10; p.u0DefaultDamage = 10;
			p.u1DefaultSpeed = 4; p.u1DefaultLife = 150; p.u1DefaultSize = 1.2f; p.u1DefaultCollDawn = 1.5f; p.u1DefaultDistance = 12; p.u1DefaultDamage = 25;
		});

		start.canvasTansform = (RectTransform)canvas;
		start.fadeScreenPrefab = fade;
		start.connectingLabelPrefab = connecting;
		start.retryPrefab = retry;
		start.exitButton = exit;
		start.volumeSlider = slider;
		start.sliderRightPosition = 20f;
		// The hint text and arrow go in selectObjects, and the two buttons and their labels in
		// buttonsObject, each group with a fade speed of 2.
		start.selectObjects = new[] { hint, hintArrow };
		start.selectFadeSpeed = 2f;
		start.disappearCoefficient = 1f;
		start.buttonsObject = new[] { c0.gameObject, c1.gameObject, l0.gameObject, l1.gameObject };
		start.buttonsFadeSpeed = 2f;
		start.standaloneWidth = 1280;
		start.standaloneHeigh = 720;

		// Only these four buttons are registered for click sounds; the slider, toggle and name
		// field are not buttons.
		foreach (Button b in new[] { c0, c1, exit, musicButton }) Program.Pointer(b.gameObject, click);
		Helpers(canvas);
	}
}
