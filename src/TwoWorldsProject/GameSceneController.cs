/*
 * Runs the game scene's startup and shutdown. Start copies inspector switches into static
 * ServerDataProcessor and GameData fields, optionally takes tuning values from RemoteParameters,
 * and performs each initialisation step only when its start flag is set. Play begins once four
 * signals have arrived, in any order, through SayEmitMyPlayer, StartProcessCommand,
 * SayFinishInitLocations and SayLoadLocation; each one sets its flag and calls TryToStartGame,
 * which runs StartProcess once. Error handlers clear the game flags, empty the progress bar and
 * put a screen on the canvas whose button calls ExitCommand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UIChat;
using UnityEngine.Events;

namespace TwoWorldsProject
{
public class GameSceneController : MonoBehaviour 
{
	//References
	public Transform cameraTfm;
    public RectTransform canvasTransform;
	public UIKillsShowController killsShowController;
	public ChatController chatController;
	public Text myNameText;
	public Image myHealthImage;
	public Text myHealthText;
	public RectTransform enemyBarRoot;
	public Text enemyNameText;
	public Image enemyHealthImage;
	public Text enemyHealthText;

	/// <summary>
	/// Fetched from this GameObject in Start; EmitBlockScreen and TestCreateScreen depend on that
	/// component being present.
	/// </summary>
	private BlurImage blurImage;
	public Color chatMessageColor;
	public Color chatMessageAdminColor;


	public GameObject audioListener;
	public GameObject startFadeScreen;
	public Image progressVisible;
	/// <summary>
	/// Fraction by which currentStep moves toward 0.5 on each progress report (see
	/// SayLocationLoadProgress).
	/// </summary>
	public float progressStepCoefficient;
    /// <summary>
    /// Scales the share of the remaining bar that each progress report fills.
    /// </summary>
    public float progressStepMultiplier;
    /// <summary>
    /// Bar fill starting at 0. Each report moves it toward 1, and it stays below 1 while
    /// progressStepMultiplier times currentStep is below 1.
    /// </summary>
    private float currentProgress;
	private float currentStep;

    public GameObject startFadeLabel;
    public GameObject fadeScreenPrefab;
    public GameObject blockScreenPrefab;
    /// <summary>
    /// Set by EmitBlockScreen; RemoveBlockScreen does nothing while it is null.
    /// </summary>
    private GameObject blockScreen;

    public GameObject gameDisconnectPrefab;
    public GameObject roomFullPrefab;
	public GameObject networkContentErrorPrefab;

	public Mesh[] monsterMeshes;
	public Mesh[] bulletMeshes;
	public GameObject[] towerPrefabs;
	public GameObject[] collectablePrefabs;
	public GameObject targetType01Prefab;
	public GameObject targetType02Prefab;
	public Material[] unitMaterials;
	public Material[] unitDissolveMaterials;
	public bool unitShadows;
	public GameObject flash0Prefab;
	public float flash0Scale;
	public GameObject flash1Prefab;
	public float flash1Scale;
	public GameObject bullet0Prefab;
	public GameObject bullet1Prefab;
	public Mesh bulletTargetAreaMesh;
	public Material bulletTargetAreaMaterial;
	public Material bulletTargetPathMaterial;
	public float rocketPathWidth;
	public GameObject unit0Prefab;
	public GameObject unit1Prefab;
	public GameObject monsterPrefab;
	public Vector3 collectableAnimatorMin;
	public Vector3 collectableAnimatorMax;

	/// <summary>
	/// Used as the camera's Y in StartProcess and as the audio listener's Z in Start. A remote
	/// value replaces it in Start when one is present.
	/// </summary>
	public float cameraHeight;
	public float groundForce;

	public float lineBulletDistance;
	public float rocketBulletRadius;
	public float rocketBulletDistance;
	public float rocketBulletSpeed; 
	public float rocketBulletStartHeight;
	public float explosionHeightShift;

	public Vector3 flash0ParentShift;
	public Vector3 flash1ParentShift;
	public Vector3 bullet0ParentShift;
	public Vector3 bullet1ParentShift;

	public float verticalBulletSpeed;
	public float monsterDeleteDelayTime;
	public float monsterAtackSpeedCoeeficient;

	/// <summary>
	/// Conditions checked by TryToStartGame. Each is set by one method and reset only in Start.
	/// </summary>
	private bool emitMyPlayer;
	private bool readyToStart;
	private bool initLocations;
	private bool loadFirstLocation;
	public float itemRadiusIncrease;

	/// <summary>
	/// Set by StartProcess so that later signals cannot start the game a second time.
	/// </summary>
	private bool isStart;

	//Server controller
	public bool startRemote;
	/// <summary>
	/// Each start flag gates one step of Start or StartProcess. A few of them, such as
	/// startLocations, startInitDebugData and startFadeStartScreen, run a fallback when they are
	/// off.
	/// </summary>
	public bool startUnloadAssets;
	public bool startProgress;
	public bool startLocations;
	public bool startInitSelector;
	public bool startInitUI;
	public bool startInitDataProcessor;
	public bool startInitDebugData;
	public bool startNetworkState;
	public bool startNetworkSecondaryState;
	public bool startNetworkGameLink;
	public bool startAnalitics;
	public bool startFadeStartScreen;
	public bool startActivateGame;
	public bool startSetupCamera;
	public bool startChangeProgress;

	//Server Data Processor
	public bool processPlayers;
	/// <summary>
	/// Copied once into ServerDataProcessor's static fields in Start, so later inspector changes do
	/// not reach it.
	/// </summary>
	public bool processMonsters;
	public bool processTowers;
	public bool processBullets;

	public bool skipReloading;

	/// <summary>
	/// Also copied once in Start, together with playerEntitiesCopies and the geometry switches
	/// below.
	/// </summary>
	public bool initPlayerEntiy;
	public bool initMonsterEntiy;
	public bool initTowerEntiy;
	public bool initBlockerEntiy;
	public int playerEntitiesCopies = 1;
	public bool initPlayerArchetype;
	public bool initMonsterArchetype;
	public bool initBulletArchetype;
	public bool initTowerArchetype;
	public bool initPrefabs;
	public bool useChildrenSearh;
	public bool addGeoToEntity;
	public bool usePlayerGeo;
	public bool addToPlayerGeoComponents;
	public bool assignPlayerEntitesData;

	void Start () 
	{
		emitMyPlayer = false;
		readyToStart = false;
		initLocations = false;
		loadFirstLocation = false;
		isStart = false;
		// GameData.skipReloading is written on every start, whatever startRemote is.
		GameData.skipReloading = skipReloading;

		ServerDataProcessor.initPlayerEntiy = initPlayerEntiy;
		ServerDataProcessor.initMonsterEntiy = initMonsterEntiy;
		ServerDataProcessor.initTowerEntiy = initTowerEntiy;
		ServerDataProcessor.initBlockerEntiy = initBlockerEntiy;
		ServerDataProcessor.initPlayerArchetype = initPlayerArchetype;
		ServerDataProcessor.initMonsterArchetype = initMonsterArchetype;
		ServerDataProcessor.initBulletArchetype = initBulletArchetype;
		ServerDataProcessor.initTowerArchetype = initTowerArchetype;
		ServerDataProcessor.initPrefabs = initPrefabs;
		ServerDataProcessor.processBullets = processBullets;
		ServerDataProcessor.processMonsters = processMonsters;
		ServerDataProcessor.processPlayers = processPlayers;
		ServerDataProcessor.processTowers = processTowers;
		ServerDataProcessor.playerEntitiesCopies = playerEntitiesCopies;
		ServerDataProcessor.useChildrenSearh = useChildrenSearh;
		ServerDataProcessor.addGeoToEntity = addGeoToEntity;
		ServerDataProcessor.usePlayerGeo = usePlayerGeo;
		ServerDataProcessor.addToPlayerGeoComponents = addToPlayerGeoComponents;
		ServerDataProcessor.assignPlayerEntitesData = assignPlayerEntitesData;

		// Each value below takes the remote parameter when its key exists and otherwise the
		// inspector field. With startRemote off, none of these GameData values is written here.
		if (startRemote) {
			GameData.chatMessageColor = Calculator.ColorToHex (chatMessageColor);

			GameData.chatMessageAdminColor = Calculator.ColorToHex (chatMessageAdminColor);

			GameData.lineBulletDistance = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameLineBulletDistance)? RemoteParameters.parameters[RemoteParameters.NameLineBulletDistance].GetFloat() : lineBulletDistance;
			GameData.rocketBulletRadius = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameRocketBulletRadius)? RemoteParameters.parameters[RemoteParameters.NameRocketBulletRadius].GetFloat() : rocketBulletRadius;
			GameData.rocketBulletDistance = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameRocketBulletDistance)? RemoteParameters.parameters[RemoteParameters.NameRocketBulletDistance].GetFloat() : rocketBulletDistance;
			GameData.rocketBulletSpeed = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameRocketBulletSpeed)? RemoteParameters.parameters[RemoteParameters.NameRocketBulletSpeed].GetFloat() : rocketBulletSpeed;
			GameData.groundForce = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameGroundForce)? RemoteParameters.parameters[RemoteParameters.NameGroundForce].GetFloat() : groundForce;
			GameData.rocketBulletStartHeight = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameRocketBulletStartHeight)? RemoteParameters.parameters[RemoteParameters.NameRocketBulletStartHeight].GetFloat() : rocketBulletStartHeight;
			GameData.rocketBulletPathWidth = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameRocketPathWidth)? RemoteParameters.parameters[RemoteParameters.NameRocketPathWidth].GetFloat() : rocketPathWidth;
			// A fixed value, with no remote override and no inspector field.
			GameData.groundDeltaShift = 0.01f;
			GameData.explosionHeightShift = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameExplosionHeightShift)? RemoteParameters.parameters[RemoteParameters.NameExplosionHeightShift].GetFloat() : explosionHeightShift;
			// Vector parameters are read as Vector3 and converted to float3 for GameData.
			GameData.flash0ParentShift = Calculator.Vector3ToFloat3(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameFlash0Parent)? RemoteParameters.parameters[RemoteParameters.NameFlash0Parent].GetVector3() : flash0ParentShift);
			GameData.flash1ParentShift = Calculator.Vector3ToFloat3(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameFlash1Parent)? RemoteParameters.parameters[RemoteParameters.NameFlash1Parent].GetVector3() : flash1ParentShift);
			GameData.bullet0ParentShift = Calculator.Vector3ToFloat3(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameBullet0Parent)? RemoteParameters.parameters[RemoteParameters.NameBullet0Parent].GetVector3() : bullet0ParentShift);
			GameData.bullet1ParentShift = Calculator.Vector3ToFloat3(RemoteParameters.parameters.ContainsKey(RemoteParameters.NameBullet1Parent)? RemoteParameters.parameters[RemoteParameters.NameBullet1Parent].GetVector3() : bullet1ParentShift);

			GameData.flash0Scale = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameFlash0Scale)? RemoteParameters.parameters[RemoteParameters.NameFlash0Scale].GetFloat() : flash0Scale;
			GameData.flash1Scale = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameFlash1Scale)? RemoteParameters.parameters[RemoteParameters.NameFlash1Scale].GetFloat() : flash1Scale;
			GameData.unitShadows = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameUnitShadows)? RemoteParameters.parameters[RemoteParameters.NameUnitShadows].GetBool() : unitShadows;
			GameData.verticalBulletSpeed = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameVerticalBulletSpeed)? RemoteParameters.parameters[RemoteParameters.NameVerticalBulletSpeed].GetFloat() : verticalBulletSpeed;
			GameData.monsterDeleteDelayTime = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameMonsterDeleteDelayTime)? RemoteParameters.parameters[RemoteParameters.NameMonsterDeleteDelayTime].GetFloat() : monsterDeleteDelayTime;
			GameData.monsterAtackSpeedCoeeficient = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameMonsterAtackSpeedCoefficient)? RemoteParameters.parameters[RemoteParameters.NameMonsterAtackSpeedCoefficient].GetFloat() : monsterAtackSpeedCoeeficient;
			GameData.itemRadiusIncrease = RemoteParameters.parameters.ContainsKey(RemoteParameters.NameItemRadiusIncrease)? RemoteParameters.parameters[RemoteParameters.NameItemRadiusIncrease].GetFloat() : itemRadiusIncrease;


           // These two override fields on components rather than GameData.
           // LocationsGameSceneController must sit on this GameObject whenever its key is present.
           if (RemoteParameters.parameters.ContainsKey(RemoteParameters.NameCameraHight))
            {
                this.cameraHeight = RemoteParameters.parameters[RemoteParameters.NameCameraHight].GetFloat();
            }

            if (RemoteParameters.parameters.ContainsKey(RemoteParameters.NameUnloadTimeInterval))
            {
                this.GetComponent<LocationsGameSceneController>().unloadTimeInterval = RemoteParameters.parameters[RemoteParameters.NameUnloadTimeInterval].GetFloat();
            }
		}

        // Placed after the remote override, so the listener uses the final camera height.
        audioListener.transform.position = new Vector3(0, 0, cameraHeight);
		GameData.initLocations = false;

		GameData.isTotalGameActive = false;
		// Passing true also unloads the objects already loaded from those bundles.
		if (startUnloadAssets) {
			AssetBundle.UnloadAllAssetBundles (true);
		}
        currentProgress = 0;
		currentStep = 0;
		// Fills the first progress step at once, before any location report arrives.
		if (startProgress) {
			SayLocationLoadProgress ();
		}
		blurImage = this.GetComponent<BlurImage> ();

		// Without the locations controller, both location conditions are marked at once, which
		// leaves only the player spawn and the start command to wait for.
		if (startLocations) {
			this.GetComponent<LocationsGameSceneController> ().StartCommand ();
		} else {
			SayFinishInitLocations ();
			SayLoadLocation (0, 0);
		}

		if (startInitSelector) {
			SelectorController.Init ();
		}
		if (startInitUI) {
			UITopbarController.Init (this, myNameText, myHealthImage, myHealthText, enemyBarRoot, enemyNameText, enemyHealthImage, enemyHealthText);
		}
		if (startInitDataProcessor) {
			ServerDataProcessor.Init (this, monsterMeshes, bulletMeshes, towerPrefabs, collectablePrefabs, unitMaterials, unitDissolveMaterials, targetType01Prefab, targetType02Prefab, bulletTargetAreaMesh, bulletTargetAreaMaterial, bulletTargetPathMaterial, flash0Prefab, flash1Prefab, bullet0Prefab, bullet1Prefab, unit0Prefab, unit1Prefab, monsterPrefab, collectableAnimatorMin, collectableAnimatorMax);
		}
		if (startInitDebugData) {
			GameData.Init (this);
		} else {
			GameData.drawDebug = false;
		}

		// Load state 2 is reported only when the network is connected. State 5 is reported only
		// when the network exists but is not connected and the secondary flag is set.
		if (NetworkController.network != null && NetworkController.network.IsConnected()) {
			if (startNetworkState) {
				NetworkController.network.SetLoadState (2, true);
			}
		} else if (NetworkController.network != null && startNetworkSecondaryState) {
			NetworkController.network.SetLoadState (5, true);
		}

        // Without a network object, only a log line is written and no game link is set.
        if (NetworkController.network != null)
        {
            if (startNetworkGameLink)
            {
                NetworkController.network.SetGameLink(this);
            }
        }
        else
        {
            Debug.Log("Network is null, this is wrong.");
        }

        if (startAnalitics)
        {
        AnalyticsController.LoadGame();

	}

	}
	/// <summary>
	/// Ends play and lays a fade screen over the canvas; SetParent with false keeps the prefab's
	/// own local position, rotation and scale under the canvas. The network is left alone.
	/// </summary>
	public void StopGameScene()
	{
        GameData.isGameActive = false;
        GameData.isTotalGameActive = false;
        GameObject fadeScreen = Instantiate (fadeScreenPrefab);
        fadeScreen.transform.SetParent(canvasTransform, false);
        fadeScreen.GetComponent<FadeScreenController>().Activate (true, 0f, false, 0, false, false, false);
    }

    /// <summary>
    /// When this object is destroyed, clears ServerDataProcessor state and unloads every asset
    /// bundle together with the objects loaded from them.
    /// </summary>
    public void OnDestroy()
	{
	    ServerDataProcessor.ClearData ();
		AssetBundle.UnloadAllAssetBundles (true);
	}

    /// <summary>
    /// The reconnect screen, showing message as its secondary text, appears only when a network
    /// exists and its load state is not -1; otherwise only the flags and the bar are reset. The
    /// screen's button calls ExitCommand.
    /// </summary>
    public void DisconnectGame(string message)
    {
        GameData.isGameActive = false;
        GameData.isTotalGameActive = false;
        if (progressVisible != null)
        {
            progressVisible.fillAmount = 0;
        }
        if (NetworkController.network != null && NetworkController.network.GetLoadState() != -1)
        {
            GameObject reconnectScreen = Instantiate(gameDisconnectPrefab);
            reconnectScreen.GetComponent<UIReconnect>().SetSecondaryText(message);
            reconnectScreen.transform.SetParent(canvasTransform, false);
            reconnectScreen.GetComponentInChildren<Button>().onClick.AddListener(ExitCommand);
        }
    }

    /// <summary>
    /// Same reset as DisconnectGame, but the room-full screen is always shown.
    /// </summary>
    public void RoomIsFull()
    {
        GameData.isGameActive = false;
        GameData.isTotalGameActive = false;
        if (progressVisible != null)
        {
            progressVisible.fillAmount = 0;
        }
        GameObject roomFullScreen = Instantiate(roomFullPrefab);
        roomFullScreen.transform.SetParent(canvasTransform, false);
        roomFullScreen.GetComponentInChildren<Button>().onClick.AddListener(ExitCommand);
    }

	/// <summary>
	/// Same reset again, always followed by the content error screen, whose button calls
	/// ExitCommand.
	/// </summary>
	public void NetworkContentError()
	{
		GameData.isGameActive = false;
		GameData.isTotalGameActive = false;
		if (progressVisible != null)
		{
			progressVisible.fillAmount = 0;
		}
		GameObject networkContentErrorScreen = Instantiate(networkContentErrorPrefab);
		networkContentErrorScreen.transform.SetParent(canvasTransform, false);
		networkContentErrorScreen.GetComponentInChildren<Button>().onClick.AddListener(ExitCommand);
	}

    /// <summary>
    /// Stops local movement and the top bar before clearing the flags, then asks the network to
    /// disconnect; NetworkController.network has to be set when this runs.
    /// </summary>
    public void ExitCommand()
    {
        ServerDataProcessor.StopLocalMoving();
		UITopbarController.Deinit ();
        GameData.isGameActive = false;
        GameData.isTotalGameActive = false;
        if (progressVisible != null)
        {
            progressVisible.fillAmount = 0;
        }
        NetworkController.network.DisconnectCommand();

    }

	/// <summary>
	/// Reports load state 7 to the network and marks the server side ready, which is one of the
	/// four start conditions.
	/// </summary>
	public void StartProcessCommand()
	{
		NetworkController.network.SetLoadState (7, true);

		readyToStart = true;
		TryToStartGame ();
	}
	/// <summary>
	/// Stores the local player's id and position and a fire cooldown lengthened by 10% (0.5 becomes
	/// 0.55), then counts as one start condition.
	/// </summary>
	public void SayEmitMyPlayer(int id, float3 position, float coolDown)
	{
		emitMyPlayer = true;
		GameData.myPosition = position;
		GameData.myId = id;
		GameData.myFireCoolDown = coolDown * 1.1f;
		TryToStartGame ();
	}
	/// <summary>
	/// Marks location setup as done; Start also calls it directly when startLocations is off.
	/// </summary>
	public void SayFinishInitLocations()
	{
		initLocations = true;
		TryToStartGame ();
	}
	/// <summary>
	/// Marks the first location as loaded, which also freezes the progress bar in
	/// SayLocationLoadProgress.
	/// </summary>
	public void SayLoadLocation(int u, int v)
	{
		loadFirstLocation = true;
		TryToStartGame ();
	}

	/// <summary>
	/// Eases the bar toward full while the first location is still loading. It has no effect once
	/// loadFirstLocation is set or when startChangeProgress is off.
	/// </summary>
	public void SayLocationLoadProgress()
	{
		if (!loadFirstLocation && startChangeProgress) {
			float dif = 1 - currentProgress;
			// Example with coefficient 0.5 and multiplier 1: the first call gives step 0.25 and
			// progress 0.25; the second gives step 0.375 and progress 0.25 + 0.75 × 0.375 =
			// 0.53125.
			currentStep = (0.5f - currentStep) * progressStepCoefficient + currentStep;
			currentProgress += dif * progressStepMultiplier * currentStep;

			if (progressVisible != null) {
				progressVisible.fillAmount = currentProgress;
			}
		}
	}


	/// <summary>
	/// Starts only when all four conditions hold; isStart makes sure StartProcess runs at most
	/// once.
	/// </summary>
	private void TryToStartGame()
	{
		if (emitMyPlayer && readyToStart && initLocations && loadFirstLocation && !isStart)

        {
            StartProcess ();
        }
    }

    public void ResumeGame()
    {
		float x = GameData.myPosition.x;
		float z = GameData.myPosition.z;
		// Rounds to the nearest location index, with halves going away from zero. With
		// locationSize 100, x = 140 gives (int)1.9 = 1, and x = -160 gives (int)-2.1 = -2.
		int u 	= (int)(x / GameData.locationSize + (x < 0f ? -0.5f : 0.5f));
		int v 	= (int)(z / GameData.locationSize + (z < 0f ? -0.5f : 0.5f));
        // The block screen stays up until that location has been emitted.
        StartCoroutine(WaitLoadLocation(u, v));
    }

    /// <summary>
    /// Calls BlurImage.BlurTexture first, then adds the block screen to the canvas with its prefab
    /// layout.
    /// </summary>
    public void EmitBlockScreen()
    {
        blurImage.BlurTexture();
        blockScreen = Instantiate(blockScreenPrefab);
        blockScreen.transform.SetParent(canvasTransform, false);
    }
    public void TestCreateScreen()
    {
        blurImage.TakeScreen();
    }

    /// <summary>
    /// Fades the block screen out and removes its Text child at once. transform.Find needs a child
    /// named Text, or reading gameObject throws. blockScreen keeps its reference afterwards.
    /// </summary>
    public void RemoveBlockScreen()
    {
        if (blockScreen != null)
        {
            blockScreen.GetComponentInChildren<FadeScreenController>().Activate(false, 1f, false, -1, true, true, false);
            Destroy(blockScreen.transform.Find("Text").gameObject);
        }
    }

    /// <summary>
    /// Marks the game as started, moves the camera above the player's position at cameraHeight and
    /// enables its constraint, then removes the start overlay.
    /// </summary>
    private void StartProcess()
    {
		isStart = true;
		if (startSetupCamera) {
			cameraTfm.GetComponent<CameraConstraint> ().isActive = true;
			cameraTfm.position = new Vector3 (GameData.myPosition.x, cameraHeight, GameData.myPosition.z);
		}
		if (startFadeStartScreen) {
			// The fade runs only if the start screen is still active; otherwise nothing is faded
			// or destroyed.
			if (startFadeScreen.activeSelf == true) {
				startFadeScreen.GetComponent<FadeScreenController> ().Activate (false, 1f, false, -1, false, false, false);
				startFadeLabel.SetActive (false);
				if (progressVisible != null) {
					Destroy (progressVisible.gameObject);
				}
			}
		} else {
			// Without the fade step, the start screen is destroyed outright.
			Destroy (startFadeScreen.gameObject);
		}
		if (startActivateGame) {
			GameData.isGameActive = true;
			GameData.isTotalGameActive = true;
		}
    }

    /// <summary>
    /// Polls once per frame, because yielding 0 makes Unity resume the coroutine on the next frame.
    /// It never ends if the location is never emitted.
    /// </summary>
    IEnumerator<float> WaitLoadLocation(int u, int v)
    {
        while(!LoadLocationsController.IsLocationEmited(u, v))
        {
            yield return 0;
        }

        RemoveBlockScreen();
    }
		
}
}
