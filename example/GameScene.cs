// Host's part: scene 1 (game scene) built as the scene file would have it — controllers with their inspector values,
// camera, UI (top bar, enemy bar, progress, minimap, kills table, chat), screens and the prefabs.
using UnityEngine;
using UnityEngine.UI;
using TwoWorldsProject;
using UIChat;

static class GameScene
{
	public static void Build()
	{
		Make.Reset();
		GamePrefabs.Materials();
		// The click controller returned here is registered for the chat and kills buttons at the
		// end of Build. Program's click command then calls its OnDown and OnUp around each of
		// those presses.
		UIClickController click = StartScene.Clicks();

		// Camera straight above the unit (CameraConstraint keeps x/z on it); the listener at the camera height.
		GameObject cam = Make.Go("Main Camera", null, new Vector3(0, 20, 0));
		// Pitching 90 degrees about x makes the camera look straight down the world's -y axis from
		// height 20, the same value given to gsc.cameraHeight further down.
		cam.transform.rotation = Quaternion.Euler(90, 0, 0);
		cam.AddComponent<Camera>().fieldOfView = 60;
		cam.AddComponent<CameraConstraint>();
		GameObject listener = Make.Go("AudioListener");
		listener.AddComponent<AudioListener>();
		GameObject blurCam = Make.Go("BlurCamera");
		// The blur camera renders into a 640x360 texture, half the 1280x720 canvas in each
		// direction. The same Camera component becomes BlurImage.screenCamera just below.
		blurCam.AddComponent<Camera>().targetTexture = new RenderTexture(640, 360, 0);

		Transform canvas = Make.Rect("Canvas", null, 1280, 720);
		GameObject game = Make.Go("GameSceneController");
		var gsc = game.AddComponent<GameSceneController>();
		// LocationsGameSceneController shares the GameObject of GameSceneController, so the two
		// controllers are created and destroyed together.
		var locations = game.AddComponent<LocationsGameSceneController>();
		Make.Add<BlurImage>(game, b => { b.outTexture = new RenderTexture(640, 360, 0); b.screenCamera = blurCam.GetComponent<Camera>(); });

		// Top bar: my name and life, the selected enemy's bar.
		gsc.myNameText = Make.Label("MyName", canvas, "");
		gsc.myHealthImage = Make.Img("MyHealthBar", canvas, Color.green, 200, 20);
		gsc.myHealthText = Make.Label("MyHealth", canvas, "");
		// The enemy's name, bar and text are children of enemyBarRoot rather than of the canvas,
		// so deactivating that one root hides all three at once.
		gsc.enemyBarRoot = Make.Rect("EnemyBar", canvas, 200, 40);
		gsc.enemyNameText = Make.Label("EnemyName", gsc.enemyBarRoot, "");
		gsc.enemyHealthImage = Make.Img("EnemyHealthBar", gsc.enemyBarRoot, Color.red, 200, 20);
		gsc.enemyHealthText = Make.Label("EnemyHealth", gsc.enemyBarRoot, "");

		// Minimap: tiles and points go under the root, which moves inside the zone.
		RectTransform zone = Make.Rect("MinimapZone", canvas, 200, 200);
		locations.minimapZone = zone;
		locations.minimapRoot = Make.Rect("MinimapRoot", zone, 0, 0);
		// The three point templates sit under Make.Prefabs(); the tower dot is 6x6, against 4x4
		// for monsters and players. Program.Show counts minimap children by these names with
		// "(Clone)" stripped, so renaming them changes its output.
		locations.minimapTowerPointPrefab = Make.Img("MinimapTower", Make.Prefabs(), Color.blue, 6, 6).gameObject;
		locations.minimapMonsterPointPrefab = Make.Img("MinimapMonster", Make.Prefabs(), Color.red, 4, 4).gameObject;
		locations.minimapPlayerPointPrefab = Make.Img("MinimapPlayer", Make.Prefabs(), Color.yellow, 4, 4).gameObject;
		locations.minimapLocationSize = 128;
		locations.removeNonvisibleTowers = true;
		locations.minimapColor = Color.white;

		// World content: StreamingAssets/<last folder of localBundlePath>/..., or over HTTP from the server's
		// address + webStandaloneBundlePath (remote config asset_path_standalone) when GAME_USE_WEB=1.
		locations.localBundlePath = "Assets/StreamingAssets/bundles";
		// The path starts with a colon and the port, so appending it to the server address gives
		// address:port/content/bundles/. With GAME_HTTP_PORT unset it reads
		// ":8080/content/bundles/".
		locations.webStandaloneBundlePath = ":" + StartScene.Env("GAME_HTTP_PORT", "8080") + "/content/bundles/";
		// WebGL loading uses the very same string as standalone loading.
		locations.webWebGLBundlePath = locations.webStandaloneBundlePath;
		locations.locationsXmlFolder = "locations_xml";
		locations.locationsSoFolder = "locations_so";
		locations.useXml = false;
		locations.locationsPrefix = "loc";
		locations.globalLocationName = "global";
		// Only the exact value "1" turns web loading on. "true", "yes" or an unset variable (Env
		// then falls back to "0") all keep the local bundle path.
		locations.useWeb = StartScene.Env("GAME_USE_WEB", "0") == "1";
		locations.unloadTimeInterval = 60f;

		// Kills table with show/hide buttons (state saved by the controller).
		GameObject kills = Make.Go("UIKillsShowController");
		GameObject killsZone = Make.Rect("KillsZone", canvas, 300, 300).gameObject;
		// The row is a template under Make.Prefabs(). Its item controller gets six labels that are
		// the row's own children, and the table below receives the row as itemPrefab.
		GameObject row = Make.Rect("KillsRow", Make.Prefabs(), 300, 20).gameObject;
		Make.Add<UIKillsItemController>(row, r =>
		{
			r.nameLabel = Make.Label("KillsName", row.transform, "");
			r.killsTotalLabel = Make.Label("KillsTotal", row.transform, "");
			r.killsPlayersLabel = Make.Label("KillsPlayers", row.transform, "");
			r.killsMonstersLabel = Make.Label("KillsMonsters", row.transform, "");
			r.killsTowersLabel = Make.Label("KillsTowers", row.transform, "");
			r.deathsLabel = Make.Label("KillsDeaths", row.transform, "");
		});
		var table = Make.Add<UIKillsDataController>(Make.Rect("KillsTable", killsZone.transform, 300, 280).gameObject, t => t.itemPrefab = row);
		var killsShow = Make.Add<UIKillsShowController>(kills, k =>
		{
			k.zone = killsZone;
			k.killsController = table;
			k.maxItemsCount = 10;
			k.playerPrice = 10; k.monsterPrice = 2; k.towerPrice = 5; k.deathPrice = -3;
		});
		// The show and hide buttons are made after UIKillsShowController exists because they take
		// its ClickShowButton and ClickHideButton as handlers. They hang on the canvas, not inside
		// killsZone.
		killsShow.showButtonGO = Make.Btn("KillsShowButton", canvas, "Show kills", killsShow.ClickShowButton).gameObject;
		killsShow.hideButtonGO = Make.Btn("KillsHideButton", canvas, "Hide kills", killsShow.ClickHideButton).gameObject;
		gsc.killsShowController = killsShow;

		// Chat: Enter opens the input line and sends, Escape closes (ChatInputController and InputSystem).
		GameObject chatGo = Make.Go("Chat");
		var chat = chatGo.AddComponent<ChatController>();
		chat.messagesText = Make.Label("ChatMessages", canvas, "");
		chat.inputRoot = Make.Rect("ChatInputRoot", canvas, 400, 30).gameObject;
		// The input field is a child of inputRoot, together with the send and close buttons.
		chat.inputField = Make.Rect("ChatInput", chat.inputRoot.transform, 300).gameObject.AddComponent<InputField>();
		// Send and the canvas Chat button both call PressActiveButton. Only the X button calls
		// PressDeactiveButton, the same method GameData.DeactivateChat uses.
		Button send = Make.Btn("ChatSendButton", chat.inputRoot.transform, "Send", chat.PressActiveButton);
		Button close = Make.Btn("ChatCloseButton", chat.inputRoot.transform, "X", chat.PressDeactiveButton);
		Button open = Make.Btn("ChatButton", canvas, "Chat", chat.PressActiveButton);
		// ChatInputController lives on the same object as ChatController and gets its link to it
		// here.
		Make.Add<ChatInputController>(chatGo, c => c.chatController = chat);
		gsc.chatController = chat;

		// Effects and sounds, named as EffectsController / SoundController ask for them.
		Make.Add<EffectsController>(Make.Go("EffectsController"), e =>
		{
			e.poolSize = 2;
			e.effects = new[] { GamePrefabs.Effect("Explosion_04", 1f), GamePrefabs.Effect("Explosion_05_large", 1.5f), GamePrefabs.Effect("collect_0", 0.5f),
				GamePrefabs.Effect("Explosion_01", 0.5f), GamePrefabs.Effect("MonsterHit_simple", 0.3f), GamePrefabs.Effect("Explosion_03", 1f),
				GamePrefabs.Effect("Explosion_03_large", 1.5f), GamePrefabs.Effect("Smoke_01", 5f) };
		});
		GameObject sounds = Make.Go("SoundController");
		Make.Add<SoundController>(sounds, s =>
		{
			s.startPoolSize = 2;
			s.maxDistance = 60f;
			s.moveSound = Make.Audio(Make.Go("MoveSound", sounds.transform), 2f, true);
			s.moveSound.Play();   // Play On Awake, looping: SoundController only changes its volume
			s.maxMoveSoundVolume = 0.6f;
			s.moveSoundVolumeChangeSpeed = 2f;
			s.audioSources = new[] { GamePrefabs.Sound("AS_Collect_0", 0.5f), GamePrefabs.Sound("AS_Bullet0Start", 0.3f), GamePrefabs.Sound("AS_Bullet1Start", 0.5f),
				GamePrefabs.Sound("AS_Bullet2Start", 0.5f), GamePrefabs.Sound("AS_PlayerDie", 1f), GamePrefabs.Sound("AS_MonsterDie", 1f),
				GamePrefabs.Sound("AS_DestroyTower", 1.5f), GamePrefabs.Sound("AS_Bullet0Damage", 0.3f), GamePrefabs.Sound("AS_MonsterHit", 0.3f),
				GamePrefabs.Sound("AS_Bullet1End", 0.8f) };
		});

		// Start-up screen, progress and the screens the controller instantiates.
		gsc.startFadeScreen = Make.Fade("StartFadeScreen", canvas, 1.5f, 1f);
		gsc.startFadeLabel = Make.Label("StartFadeLabel", canvas, "Loading...").gameObject;
		gsc.progressVisible = Make.Img("ProgressBar", canvas, Color.white, 400, 10);
		// The progress bar starts empty. Program.Show lists any active image with fillAmount below
		// 1, so it reports "fill 0.00" until something raises the fill.
		gsc.progressVisible.fillAmount = 0;
		gsc.fadeScreenPrefab = Make.Fade("FadeScreen", Make.Prefabs(), 1.5f, 0f);
		// The block screen is a full 1280x720 template made of a fade and a text child.
		// GameData.PlayerDead asks the controller for it through EmitBlockScreen when my unit
		// dies.
		GameObject block = Make.Rect("BlockScreen", Make.Prefabs(), 1280, 720).gameObject;
		Make.Fade("BlockFade", block.transform, 1.5f, 0.6f);
		Make.Label("Text", block.transform, "You are dead. Waiting for respawn...");
		gsc.blockScreenPrefab = block;
		gsc.gameDisconnectPrefab = Make.Screen("DisconnectScreen", "Disconnected", "Exit", true);
		gsc.roomFullPrefab = Make.Screen("RoomFullScreen", "The room is full", "Exit", false);
		gsc.networkContentErrorPrefab = Make.Screen("ContentErrorScreen", "Can't load the game content", "Exit", false);

		// Links and tuning (remote config overrides most of these when startRemote is on).
		gsc.cameraTfm = cam.transform;
		// canvas was held as a Transform; the cast recovers the RectTransform that Make.Rect
		// returns, which the minimap zone above receives directly.
		gsc.canvasTransform = (RectTransform)canvas;
		gsc.audioListener = listener;
		gsc.chatMessageColor = Color.white;
		gsc.chatMessageAdminColor = new Color(1f, 0.25f, 0.25f);
		gsc.progressStepCoefficient = 0.3f;
		gsc.progressStepMultiplier = 0.5f;
		// Matches the y of 20 the camera was placed at.
		gsc.cameraHeight = 20f;
		gsc.groundForce = 20f;
		gsc.lineBulletDistance = 12f;
		gsc.rocketBulletRadius = 2f;
		gsc.rocketBulletDistance = 15f;
		gsc.rocketBulletSpeed = 12f;
		gsc.rocketBulletStartHeight = 1f;
		gsc.explosionHeightShift = 0.5f;
		// The flash and the bullet of each weapon type share one offset. GameData.CreateBullet
		// uses flash0ParentShift for bullet type 0 and flash1ParentShift for any other type.
		gsc.flash0ParentShift = gsc.bullet0ParentShift = new Vector3(0, 0.8f, 0.6f);
		gsc.flash1ParentShift = gsc.bullet1ParentShift = new Vector3(0, 1f, 0.5f);
		gsc.flash0Scale = 1f;
		gsc.flash1Scale = 1.5f;
		gsc.rocketPathWidth = 0.3f;
		gsc.unitShadows = true;
		gsc.verticalBulletSpeed = 20f;
		gsc.monsterDeleteDelayTime = 2f;
		gsc.monsterAtackSpeedCoeeficient = 1f;
		gsc.itemRadiusIncrease = 0.5f;
		gsc.collectableAnimatorMin = new Vector3(0.5f, 1f, 0.5f);
		gsc.collectableAnimatorMax = new Vector3(1.5f, 3f, 1.5f);

		// Prefabs and art for ServerDataProcessor.Init.
		gsc.unitMaterials = GamePrefabs.unitMaterials;
		gsc.unitDissolveMaterials = GamePrefabs.dissolveMaterials;
		// One monster mesh, three bullet meshes, three tower prefabs and two collectable prefabs
		// are supplied.
		gsc.monsterMeshes = new[] { Make.Box(1.6f, 1.2f, 1.6f) };
		gsc.bulletMeshes = new[] { Make.Box(0.15f, 0.15f, 0.6f), Make.Box(0.4f, 0.4f, 0.7f), Make.Box(0.5f, 0.5f, 0.5f) };
		gsc.towerPrefabs = new[] { GamePrefabs.Tower(0), GamePrefabs.Tower(1), GamePrefabs.Tower(2) };
		gsc.collectablePrefabs = new[] { GamePrefabs.Collectable(0), GamePrefabs.Collectable(1) };
		gsc.targetType01Prefab = GamePrefabs.Target(1);
		gsc.targetType02Prefab = GamePrefabs.Target(2);
		gsc.bulletTargetAreaMesh = Make.Disc();
		gsc.bulletTargetAreaMaterial = Make.Mat("target_area");
		gsc.bulletTargetPathMaterial = Make.Mat("target_path");
		gsc.flash0Prefab = GamePrefabs.Flash(0);
		gsc.flash1Prefab = GamePrefabs.Flash(1);
		gsc.bullet0Prefab = GamePrefabs.Bullet(0);
		gsc.bullet1Prefab = GamePrefabs.Bullet(1);
		gsc.unit0Prefab = GamePrefabs.Unit(0);
		gsc.unit1Prefab = GamePrefabs.Unit(1);
		gsc.monsterPrefab = GamePrefabs.Monster();

		// Every start-up step and processing switch on, as in the shipped scene.
		gsc.startRemote = gsc.startUnloadAssets = gsc.startProgress = gsc.startLocations = gsc.startInitSelector = gsc.startInitUI = true;
		gsc.startInitDataProcessor = gsc.startInitDebugData = gsc.startNetworkState = gsc.startNetworkSecondaryState = gsc.startNetworkGameLink = true;
		gsc.startAnalitics = gsc.startFadeStartScreen = gsc.startActivateGame = gsc.startSetupCamera = gsc.startChangeProgress = true;
		gsc.processPlayers = gsc.processMonsters = gsc.processTowers = gsc.processBullets = true;
		// GameData.ResurectPlayer branches on ServerDataProcessor.initBlockerEntiy, a flag of the
		// same name. With it, a 0.5 s blocker holds the input after a respawn; without it, the
		// input comes back at once.
		gsc.initPlayerEntiy = gsc.initMonsterEntiy = gsc.initTowerEntiy = gsc.initBlockerEntiy = true;
		gsc.initPlayerArchetype = gsc.initMonsterArchetype = gsc.initBulletArchetype = gsc.initTowerArchetype = gsc.initPrefabs = true;
		gsc.playerEntitiesCopies = 1;
		gsc.useChildrenSearh = gsc.addGeoToEntity = gsc.usePlayerGeo = gsc.addToPlayerGeoComponents = gsc.assignPlayerEntitesData = true;

		// Only these buttons get click sounds in Program's click command. The kills buttons are
		// read back from the controller because they were stored there, not in locals.
		foreach (Button b in new[] { send, close, open }) Program.Pointer(b.gameObject, click);
		foreach (GameObject b in new[] { killsShow.showButtonGO, killsShow.hideButtonGO }) Program.Pointer(b, click);
		// Helpers adds the same FPS counter and time-scale label that the start scene builds.
		StartScene.Helpers(canvas);
	}
}
