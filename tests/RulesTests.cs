// Rules the jobs rest on, run in this process through the project's own classes (on the engine stand-in's loop
// where they are scripts or coroutines).
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Sfs2X.Entities.Data;
using TwoWorldsProject;
using UIChat;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each fact builds only the objects it needs, drives frames by hand with EngineHost.Step in 0.02 s
/// steps, and restores any environment variable or console writer it changes in a finally block, so
/// later facts start from the earlier values.
/// </summary>
public class RulesTests
{
	// Runs the location loader's coroutines, as the game scene's controller does.
	public class Runner : MonoBehaviour { }

	/// <summary>
	/// Float results are accepted within 0.001 of the expected value in either direction; the
	/// expected value comes first.
	/// </summary>
	static void Near(float expected, float actual) => Assert.InRange(actual, expected - 0.001f, expected + 0.001f);

	/// <summary>
	/// Each call makes a new GameObject with a Text. Passing false to SetParent keeps the label's
	/// local transform, and without a parent it stays at the root. Labels parented to a row are
	/// copied along with the row.
	/// </summary>
	static Text Label(string name, Transform parent = null)
	{
		var text = new GameObject(name).AddComponent<Text>();
		if (parent != null) text.transform.SetParent(parent, false);
		return text;
	}

	/// <summary>
	/// Builds one kill record with the keys the kills table reads. The total is the plain sum of
	/// the three kill counts, and the id is only the name's length.
	/// </summary>
	static ISFSObject Kills(string name, int players, int monsters, int towers, int deaths)
	{
		ISFSObject o = SFSObject.NewInstance();
		o.PutInt("id", name.Length);
		o.PutUtfString("name", name);
		o.PutInt("totalKills", players + monsters + towers);
		o.PutInt("playerKills", players);
		o.PutInt("monsterKills", monsters);
		o.PutInt("towerKills", towers);
		o.PutInt("death", deaths);
		return o;
	}

	/// <summary>
	/// Wraps an array under a single key, which is the shape of the parameters RPCKillsMessage is
	/// given below.
	/// </summary>
	static ISFSObject Call(string key, ISFSArray array)
	{
		ISFSObject o = SFSObject.NewInstance();
		o.PutSFSArray(key, array);
		return o;
	}

	[Fact]
	public void CalculatorReadsIpsColoursAnglesAndBallistics()
	{
		// A dotted quad of four values from 0 to 255 is accepted. Values over 255, negative
		// values, three parts, an empty part, letters and markup are all rejected.
		Assert.True(Calculator.IsIP("127.0.0.1"));
		foreach (string bad in new[] { "256.0.0.1", "-1.0.0.1", "1.2.3", "1..2.3", "a.b.c.d", "<html>" })
			Assert.False(Calculator.IsIP(bad), bad);

		// Alpha is dropped from the hex string, and 0.5 comes out as 80.
		Assert.Equal("#ff8000", Calculator.ColorToHex(new Color(1f, 0.5f, 0f, 0.2f)));
		// Components above 1 come out as ff and components below 0 as 00, so they are clamped into
		// range.
		Assert.Equal("#4cff00", Calculator.ColorToHex(new Color(0.3f, 1.2f, -1f)));

		// Angle to vector and back must return the same angle across all four quadrants.
		foreach (float angle in new[] { 0.5f, 2f, 3.5f, 5.5f })
			Near(angle, Calculator.DirectionToAngle(Calculator.AngleToVector(angle)));
		// Index 0 gives π/2 and index 7 gives π/4, which is π/2 + 7·π/4 reduced by 2π, so indexes
		// are a quarter-π apart and wrap.
		Near(math.PI / 2, Calculator.DirectionIndexToAngle(0));
		Near(math.PI / 4, Calculator.DirectionIndexToAngle(7));
		// Turning goes the shorter way, through 0, and snaps within one step.
		Near(0.1f, Calculator.GetNextAngle(0.1f, 0.2f, 6f, 1f));
		Near(2 * 3.1415926f - 0.05f, Calculator.GetNextAngle(0.1f, 0.05f, 6f, 1f));
		Near(0f, Calculator.GetNextAngle(0.1f, 6.25f, 0f, 1f));

		// The ray falls 1 in y per unit of t, so from y 10 it meets the ground at t = 10: x = 1 +
		// 0.5·10 = 6 and z = 2 + 0.25·10 = 4.5.
		float3 ground = Calculator.GetGroundRayIntersection(new Ray(new Vector3(1, 10, 2), new Vector3(0.5f, -1, 0.25f)));
		Near(6f, ground.x);
		Near(4.5f, ground.z);

		// A rocket's arc starts at its height and lands on the ground at the total time, symmetric about its apex.
		float speed = Calculator.GetBallisticStartVerticalSpeed(9.81f, 2f, 1.5f);
		// The arguments are gravity, the total time of 2 and the start height of 1.5. At t = 2 the
		// position is 1.5 below the start, so the arc lands on the ground.
		Near(-1.5f, Calculator.GetBallisticPosition(2f, speed, 9.81f));
		// Vertical speed divided by gravity is the time when upward speed reaches zero, which is
		// the top of the arc.
		float apex = speed / 9.81f;
		Near(Calculator.GetBallisticPosition(apex - 0.3f, speed, 9.81f), Calculator.GetBallisticPosition(apex + 0.3f, speed, 9.81f));
		Assert.True(Calculator.GetBallisticPosition(apex, speed, 9.81f) > Calculator.GetBallisticPosition(apex + 0.3f, speed, 9.81f));
		// With 8 segments the mesh has 9 rows of two vertices, which is the 18 checked below.
		Mesh path = Calculator.CreatePathMesh(0.4f, 1f, 8);
		// The last row lies on the target: z 10 and y 0. Its second vertex sits 0.2 to the side,
		// half the 0.4 width.
		Calculator.SetPathMeshPositions(path, new float3(0, 0, 10), 1.5f, 5f, 9.81f);
		Vector3[] rows = path.vertices;
		Assert.Equal(18, rows.Length);
		Near(1.5f, rows[0].y);
		Near(0f, rows[17].y);
		Near(10f, rows[17].z);
		Near(0.2f, rows[17].x);
	}

	[Fact]
	public void LoadOrderBundleBookkeepingAndParsing()
	{
		// Around (0, 0) with bounds of ±2, the whole 3 x 3 neighbourhood fits, and the centre
		// comes first.
		IntInt[] around = OWEHelpers.FormLoadSequence(0, 0, -2, 2, -2, 2);
		Assert.Equal(9, around.Length);
		Assert.Equal((0, 0), (around[0].value01, around[0].value02));
		// At the corner (-2, 2), neighbours outside -2..2 are dropped, so 4 remain. The centre
		// comes first, then the rest row by row with v going down and u going up.
		IntInt[] corner = OWEHelpers.FormLoadSequence(-2, 2, -2, 2, -2, 2);
		Assert.Equal(new[] { (-2, 2), (-1, 2), (-2, 1), (-1, 1) }, corner.Select(l => (l.value01, l.value02)));

		// A trailing slash is ignored, and the same rule works on a URL.
		Assert.Equal("bundles", OWEHelpers.GetLastFolder("Assets/StreamingAssets/bundles/"));
		Assert.Equal("bundles", OWEHelpers.GetLastFolder("http://127.0.0.1:8080/content/bundles"));
		// The type comes from the link's folder. mesh_materials gives Material even though it
		// starts with "mesh", and a folder that isn't known gives Unknown.
		Assert.Equal(AssetType.Mesh, OWEHelpers.GetAssetTypeFromLink("meshes/Rock_MESH"));
		Assert.Equal(AssetType.Material, OWEHelpers.GetAssetTypeFromLink("mesh_materials/rock"));
		Assert.Equal(AssetType.Texture, OWEHelpers.GetAssetTypeFromLink("minimap_texture/loc"));
		Assert.Equal(AssetType.Unknown, OWEHelpers.GetAssetTypeFromLink("locations_so/global"));
		// The arrays are joined end to end and duplicates are kept.
		Assert.Equal(new[] { "a", "b", "b" }, OWEHelpers.UnionArrays(new[] { "a", "b" }, new[] { "b" }));

		// Round or square brackets are stripped, and either comma or semicolon separates
		// components. A missing or unparsable component becomes 0.
		Assert.Equal(new Vector3(1.5f, -2f, 3f), OWEHelpers.StringToVector3("(1.5, -2, 3)"));
		Assert.Equal(new Vector3(1f, 2f, 0f), OWEHelpers.StringToVector3("[1; 2]"));
		Assert.Equal(new Vector3(0f, 2f, 0f), OWEHelpers.StringToVector3("x, 2"));

		var xml = new XmlDocument();
		// Attributes that are absent take neutral values: position y becomes 0 and scale y becomes
		// 1. A 90 degree turn about y carries forward onto +x, hence x = 1 below.
		xml.LoadXml("<t position_x=\"1\" position_z=\"2\" rotation_y=\"90\" scale_x=\"2\"/>");
		Matrix4x4 tfm = OWEHelpers.NodeToMatrix(xml.DocumentElement);
		Assert.Equal(new Vector3(1f, 0f, 2f), OWEHelpers.TfmToPosition(tfm));
		Near(2f, OWEHelpers.TfmToScale(tfm).x);
		Near(1f, OWEHelpers.TfmToScale(tfm).y);
		Near(1f, (OWEHelpers.TfmToRotation(tfm) * Vector3.forward).x);
	}

	[Fact]
	public void UnitStringsAreParsedAndColouredPerUnit()
	{
		// Clears what earlier facts left in the engine loop before new objects are made.
		EngineHost.Reset();
		string config = Path.Combine(Game.NewFolder(), "remote-config.json");
		// Unit 0's string holds a good token, a token with two colons, a token with no colon, and
		// a token with a space before its colon. Only the first and last kinds survive.
		File.WriteAllText(config, "{\"unit_0\": \"SPD: 7, HP: 90:1, bad, DST: 9, DMG : 12\", \"unit_1\": \"SPD: 3\"}");
		// The config path is passed through this variable. Its earlier value is kept so the
		// finally block can put it back.
		string before = Environment.GetEnvironmentVariable("UNITY_REMOTE_CONFIG");
		Environment.SetEnvironmentVariable("UNITY_REMOTE_CONFIG", config);
		try
		{
			// Every field is set before the first Step. That Step is when the component reads the
			// config and rewrites both labels.
			var parameters = new GameObject("Parameters").AddComponent<UIStartParameters>();
			parameters.u0Parameters = Label("Unit0");
			parameters.u1Parameters = Label("Unit1");
			// The label texts list the names to replace. A name with no token in the config, such
			// as HP here, is left as typed.
			parameters.u0Parameters.text = "SPD HP DST DMG";
			parameters.u1Parameters.text = "SPD HP";
			parameters.greenColor = new Color(0f, 1f, 0f);
			parameters.redColor = new Color(1f, 0f, 0f);
			parameters.whiteColor = new Color(1f, 1f, 1f);
			(parameters.unit0Key, parameters.unit1Key, parameters.unit0ModelKey, parameters.unit1ModelKey) = ("unit_0", "unit_1", "model_0", "model_1");
			(parameters.speedFix, parameters.lifeFix, parameters.distanceFix, parameters.damageFix) = ("m/s", "hp", "m", "dmg");
			(parameters.u0SpeedName, parameters.u0LifeName, parameters.u0SizeName, parameters.u0CDName, parameters.u0DistanceName, parameters.u0DamageName) = ("SPD", "HP", "SZ", "CD", "DST", "DMG");
			(parameters.u1SpeedName, parameters.u1LifeName, parameters.u1SizeName, parameters.u1CDName, parameters.u1DistanceName, parameters.u1DamageName) = ("SPD", "HP", "SZ", "CD", "DST", "DMG");
			EngineHost.Step(0.02f);
			// A token with two colons and one with none are dropped, so their placeholders stay; unit 1's signs are the reverse.
			Assert.Equal("<color=#00ff00>7 m/s</color> HP <color=#ffffff>9 m</color> <color=#ff0000>12 dmg</color>", parameters.u0Parameters.text);
			Assert.Equal("<color=#ff0000>3 m/s</color> HP", parameters.u1Parameters.text);
		}
		finally { Environment.SetEnvironmentVariable("UNITY_REMOTE_CONFIG", before); }
	}

	[Fact]
	public void ServerCallsReachTheChatAndTheRankedKillsTable()
	{
		EngineHost.Reset();
		// A fresh persistent-data folder means no saved preferences, so show_stats is read as
		// written by this run alone.
		string before = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA");
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA", Game.NewFolder());
		try
		{
			// Registered as a prefab, so the table can clone the row together with its six labels.
			GameObject row = EngineHost.MakePrefab(new GameObject("Row"));
			var item = row.AddComponent<UIKillsItemController>();
			(item.nameLabel, item.killsTotalLabel, item.killsPlayersLabel) = (Label("Name", row.transform), Label("Total", row.transform), Label("Players", row.transform));
			(item.killsMonstersLabel, item.killsTowersLabel, item.deathsLabel) = (Label("Monsters", row.transform), Label("Towers", row.transform), Label("Deaths", row.transform));
			var table = new GameObject("Table").AddComponent<UIKillsDataController>();
			table.itemPrefab = row;
			var kills = new GameObject("Kills").AddComponent<UIKillsShowController>();
			(kills.zone, kills.showButtonGO, kills.hideButtonGO, kills.killsController) = (table.gameObject, new GameObject("Show"), new GameObject("Hide"), table);
			(kills.maxItemsCount, kills.playerPrice, kills.monsterPrice, kills.towerPrice, kills.deathPrice) = (3, 10f, 1f, 5f, -5f);
			var chat = new GameObject("Chat").AddComponent<ChatController>();
			chat.messagesText = Label("Messages");
			var sceneRoot = new GameObject("Game");
			// The object is kept inactive so the controller's own Awake and Start don't run.
			// GameData.Init only uses its two fields.
			sceneRoot.SetActive(false);
			var game = sceneRoot.AddComponent<GameSceneController>();
			(game.killsShowController, game.chatController) = (kills, chat);
			// One frame lets the kills and chat components start before GameData.Init reaches
			// them.
			EngineHost.Step(0.02f);
			GameData.Init(game);
			Assert.Equal(1, PlayerPrefs.GetInt("show_stats"));

			// Steps a frame first so the table's rebuild is visible, then reads the names in child
			// order, which is the ranked order.
			string[] Rows() { EngineHost.Step(0.02f); return table.GetComponentsInChildren<UIKillsItemController>().Select(r => r.nameLabel.text).ToArray(); }
			ISFSArray scores = SFSArray.NewInstance();
			foreach (ISFSObject o in new[] { Kills("Ann", 0, 1, 0, 0), Kills("Bob", 2, 0, 0, 1), Kills("Cid", 0, 0, 1, 1), Kills("Dan", 0, 3, 0, 0), Kills("Eve", 0, 3, 0, 0) })
				scores.AddSFSObject(o);
			// The call is routed by its name string, and the records go under the key the table
			// expects.
			ServerToClientCalls.RPC("RPCKillsMessage", Call("killsArray", scores));
			// Scores 1, 15, 0, 3, 3: the best three, equal scores in the order they came.
			Assert.Equal(new[] { "Bob", "Dan", "Eve" }, Rows());

			// Hidden, the table keeps taking the data, and shows the newest when shown again.
			kills.ClickHideButton();
			// Hiding saves 0 and turns off the table's zone, but the RPC below still updates the
			// data.
			Assert.Equal(0, PlayerPrefs.GetInt("show_stats"));
			Assert.False(table.gameObject.activeSelf);
			ISFSArray fewer = SFSArray.NewInstance();
			fewer.AddSFSObject(Kills("Ann", 0, 1, 0, 0));
			ServerToClientCalls.RPC("RPCKillsMessage", Call("killsArray", fewer));
			kills.ClickShowButton();
			// Only the newest record is shown. The three rows built from the first call are gone.
			Assert.Equal(new[] { "Ann" }, Rows());

			ISFSObject message = SFSObject.NewInstance();
			message.PutUtfString("sender", "Ann");
			message.PutInt("senderId", 3);
			message.PutUtfString("message", "hello");
			ServerToClientCalls.RPC("RPCChatMessage", message);
			// An RPC name with no handler adds no chat line: the text checked below has just three
			// lines.
			ServerToClientCalls.RPC("RPCUnknown", message);
			GameData.MessageCome("restart soon", "Admin", MessageTypes.Administrator);
			GameData.MessageCome("calm down", "Mod", MessageTypes.Moderator);
			// Lines are joined with newlines, oldest first. Ordinary chat is white, while
			// administrator and moderator messages share one colour.
			Assert.Equal("<color=#ffffff>Ann: hello</color>\n<color=#ff4040>Admin: restart soon</color>\n<color=#ff4040>Mod: calm down</color>", chat.messagesText.text);
		}
		finally { Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA", before); }
	}

	// The example's world through the game scene's loader, within -bound..bound on both axes.
	static void StartLocations(bool skipUnloadTextAssets, int bound)
	{
		// A clean loop and one frame are needed before the runner can start coroutines.
		EngineHost.Reset();
		EngineHost.Step(0.02f);
		var runner = new GameObject("Locations").AddComponent<Runner>();
		var sceneRoot = new GameObject("Game");
		sceneRoot.SetActive(false);
		LoadLocationsController.PreInit(false, Path.Combine(Game.Root, "example", "content", "bundles") + "/", "locations_xml", "locations_so", false, false, skipUnloadTextAssets, true, 10f);
		var loader = new InitialLoaderDataClass();
		// The initial load runs as a coroutine on the runner and fills the loader object as it
		// goes.
		runner.StartCoroutine(LoadLocationsController.InitialLoaderProcess("bundles", "global", loader));
		// Waits at most 600 frames, or 12 s of frame time, for the navmesh, which is set last.
		for (int i = 0; i < 600 && loader.navmesh == null; i++) EngineHost.Step(0.02f);
		Assert.False(loader.isFail);
		// Init takes the bounds on both axes, the manifest from the initial load, and a scene
		// controller on an inactive root.
		LoadLocationsController.Init(-bound, bound, -bound, bound, "loc", runner, loader.manifest, sceneRoot.AddComponent<GameSceneController>());
	}

	/// <summary>
	/// Runs at most 1500 frames, or 30 s of frame time. It stops early on the first recorded
	/// exception so the failure is reported rather than buried.
	/// </summary>
	static void Settle() { for (int i = 0; i < 1500 && EngineHost.Exceptions.Count == 0; i++) EngineHost.Step(0.02f); }

	[Fact]
	public void LocationTasksKeepTheNewestRequestAndFullSlotsEvictTheFarthest()
	{
		// Bounds wider than the world's 5 x 5: a location missing from the manifest still takes a slot.
		StartLocations(false, 5);
		// Slots whose flag is set count as taken.
		int Emitted() => LoadLocationsController.emitedLocations.Count(l => l.boolValue);
		TextWriter console = Console.Out;
		var log = new StringWriter();
		try
		{
			// A delete queued after the load of the same location cancels that load: (1, 0) is never loaded.
			Console.SetOut(log);
			LoadLocationsController.UpdateLoadLocation(0, 0);
			LoadLocationsController.DeleteLocations(-1, 0, true, false);
			Settle();
			Console.SetOut(console);
			Assert.Contains("LoadLocation, locationName: loc_-1_0,", log.ToString());
			Assert.DoesNotContain("LoadLocation, locationName: loc_1_0,", log.ToString());
			Assert.False(LoadLocationsController.IsLocationEmited(1, 0));
			// The 9 locations around (0, 0), less the one cancelled load, make 8.
			Assert.Equal(8, Emitted());
			// Reloading around (0, 0) fills the cancelled location again. (3, 0) covers columns
			// 2..4, which share nothing with -1..1, so 9 + 9 = 18.
			LoadLocationsController.UpdateLoadLocation(0, 0);
			LoadLocationsController.UpdateLoadLocation(3, 0);
			Settle();
			Assert.Equal(18, Emitted());
			// 9 more: the last two find the table full and each takes the slot of the location farthest from it.
			LoadLocationsController.UpdateLoadLocation(0, 3);
			Settle();
			// 9 more were requested on top of 18, making 27, but the count stops at 25, so two
			// slots were reused.
			Assert.Equal(25, Emitted());
			Assert.False(LoadLocationsController.IsLocationEmited(4, -1));
			Assert.False(LoadLocationsController.IsLocationEmited(-1, -1));
			Assert.True(LoadLocationsController.IsLocationEmited(-1, 4));
			Assert.True(LoadLocationsController.IsLocationEmited(1, 4));
			Assert.True(LoadLocationsController.IsLocationEmited(3, -1));
			Assert.Empty(EngineHost.Exceptions);
		}
		finally
		{
			// Restores the console even when an assert fails before the earlier restore. Deinit
			// leaves the static loader empty for the next fact.
			Console.SetOut(console);
			LoadLocationsController.Deinit();
		}
	}

	[Fact]
	public void LocationsReloadedWhileTextAssetsStayLoadedKeepTheirGeometry()
	{
		// This time text assets are kept loaded, with a 5 x 5 bound.
		StartLocations(true, 2);
		// Entities with a render mesh stand for loaded geometry, so their count tracks what is
		// loaded.
		var meshes = LoadLocationsController.manager.CreateEntityQuery(typeof(Unity.Rendering.RenderMesh));
		TextWriter console = Console.Out;
		var log = new StringWriter();
		try
		{
			Console.SetOut(log);
			LoadLocationsController.UpdateLoadLocation(0, 0);
			Settle();
			int loaded = meshes.CalculateEntityCount();
			// The columns u = -1 and 0 are dropped and loaded again from the bundles that stayed loaded.
			LoadLocationsController.DeleteLocations(2, 0, true, false);
			Settle();
			// Fewer meshes confirms the delete really removed locations before they are loaded
			// again.
			Assert.True(meshes.CalculateEntityCount() < loaded);
			LoadLocationsController.UpdateLoadLocation(0, 0);
			Settle();
			Console.SetOut(console);
			Assert.DoesNotContain("Fail to load asset bundle", log.ToString());
			// The same count after reloading means the kept bundles gave back all geometry without
			// any bundle load failing.
			Assert.Equal(loaded, meshes.CalculateEntityCount());
			Assert.Empty(EngineHost.Exceptions);
		}
		finally
		{
			Console.SetOut(console);
			LoadLocationsController.Deinit();
		}
	}

	[Fact]
	public void FadeScreenOnARawImageFadesAndBlocksClicksOnlyWhileFading()
	{
		EngineHost.Reset();
		var screen = new GameObject("Fade");
		// The object starts inactive, so useRawImage is set before the controller's Awake and
		// OnEnable run when it is activated below.
		screen.SetActive(false);
		var raw = screen.AddComponent<RawImage>();
		screen.AddComponent<FadeScreenController>().useRawImage = true;
		screen.SetActive(true);
		var fade = screen.GetComponent<FadeScreenController>();
		fade.speed = 4f;
		// While the fade runs, the image takes raycasts, so clicks under it are blocked.
		fade.Activate(false, 1f);
		Assert.True(raw.raycastTarget);
		// 30 steps give 0.6 s of frame time for the fade at speed 4 to finish.
		for (int i = 0; i < 30; i++) EngineHost.Step(0.02f);
		Assert.Empty(EngineHost.Exceptions);
		Assert.False(fade.isActive);
		Assert.True(raw.color.a <= 0f);
		Assert.False(raw.raycastTarget);
	}

	[Fact]
	public void AControlledEffectsTimerSparesTheEffectThatReusedItsSlot()
	{
		EngineHost.Reset();
		EngineHost.Step(0.02f);
		var runner = new GameObject("Effects").AddComponent<Runner>();
		var prefab = new GameObject("Spark");
		// The prefab is inactive, so clones made by the pool start inactive too.
		prefab.SetActive(false);
		var particles = new GameObject("SparkParticles");
		particles.transform.SetParent(prefab.transform, false);
		var system = particles.AddComponent<ParticleSystem>();
		var main = system.main;
		// The particles last 10 s, longer than any timer here, so only the pool's timers stop the
		// effect.
		main.duration = 10f;
		particles.AddComponent<ParticlesCallbacks>();
		prefab.AddComponent<ParticlesController>().particles = new[] { system };
		// With one slot, the second activation must reuse the first effect's slot and object.
		var pool = new PoolEffectClass(1, prefab, runner);
		// The first effect ends early (its timer would stop it at 1.1 s); the second takes its slot for 3 s.
		int first = pool.ActivateControlled(Vector3.zero, Quaternion.identity, 1f);
		GameObject effect = UnityEngine.Object.FindObjectOfType<ParticlesController>().gameObject;
		pool.DeactivateControlled(first);
		for (int i = 0; i < 5; i++) EngineHost.Step(0.02f);
		Assert.False(effect.activeSelf);
		Assert.Equal(first, pool.ActivateControlled(Vector3.one, Quaternion.identity, 3f));
		// 75 steps is 1.5 s, past the first timer's 1.1 s. The effect is still on because that
		// stale timer left the new one alone.
		for (int i = 0; i < 75; i++) EngineHost.Step(0.02f);
		Assert.True(effect.activeSelf);
		// 100 more steps bring the total to 3.5 s since the second activation, past its 3 s.
		for (int i = 0; i < 100; i++) EngineHost.Step(0.02f);
		Assert.False(effect.activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}
}
