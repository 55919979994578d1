/*
 * Sets up location streaming for the game scene. StartCommand takes bundle paths and minimap size
 * from remote parameters when present, builds the bundle root path and pre-initializes
 * LoadLocationsController. It then either runs the initial loader coroutine or, when skipInit is
 * set, tells GameSceneController at once that init is finished and asks for location (0,0). The
 * loader fills an InitialLoaderDataClass and treats a missing manifest or navmesh as failure. On
 * success it initializes the location controller, publishes size and readiness in GameData,
 * registers the navmesh and starts the minimap; OnDestroy tears these down.
 */
using System.Collections;
using UnityEngine;
using MEC;
using UnityEngine.AI;

namespace TwoWorldsProject
{
    /// <summary>
    /// Контроллер сцены игры. Здесь все генерируется
    /// </summary>
    public class LocationsGameSceneController : MonoBehaviour
    {
        /// <summary>
        /// When true, StartCommand skips the loader coroutine, reports init finished right away and
        /// requests location (0,0).
        /// </summary>
        public bool skipInit;
        /// <summary>
        /// Copied into GameData.skipLoadLocations in Awake; after a successful init it also forces
        /// loading of location (0,0).
        /// </summary>
        public bool skipLoadLocarions;
        //настройки минимапы
        public RectTransform minimapRoot;
        public RectTransform minimapZone;
        public GameObject minimapTowerPointPrefab;
        public GameObject minimapMonsterPointPrefab;
        public GameObject minimapPlayerPointPrefab;
        /// <summary>
        /// Minimap size of one location; StartCommand may replace it with the remote minimap-size
        /// parameter before UIMinimapController.Init receives it.
        /// </summary>
        public int minimapLocationSize = 128;
        public bool removeNonvisibleTowers;
        public Color minimapColor;
        //Относительный путь к корневой папке c локациями относительно корня приложения
        public string bundleIP;
        public string localBundlePath;
        public string webWebGLBundlePath;
        public string webStandaloneBundlePath;

        /// <summary>
        /// Built in StartCommand as either a web URL or a streaming-assets folder; its last folder
        /// also gives the standalone location name for the initial loader.
        /// </summary>
        private string bundleRootPath;
        //Название xml файла, из которого тянутся локации
        public string locationsXmlFolder;
        //Название asset файла, из которого тянутся локации
        public string locationsSoFolder;
        //Для прогрева загрузки
        public bool useXml;
        //С какого префикса начинаются локации
        public string locationsPrefix;
        //Имя глобального файла
        public string globalLocationName;

        public bool ignoreCache;

        public bool useWeb;
        //признак фейловой загрузки
        bool isFail;
        public bool skipUnloadTextAssets;
        public bool skipTotalUnload;
        public float unloadTimeInterval;

        /// <summary>
        /// Handle from NavMesh.AddNavMeshData after a successful init; OnDestroy passes it to
        /// RemoveNavMeshData.
        /// </summary>
        NavMeshDataInstance navmeshInstance;

        private void Awake()
        {
            isFail = false;
            GameData.skipLoadLocations = skipLoadLocarions;
        }

        public void StartCommand()
        {
            // Each remote override applies only when its key is present; otherwise the inspector
            // value stays.
            if (RemoteParameters.parameters.ContainsKey(RemoteParameters.NameAssetPathStandalone))
            {
                webStandaloneBundlePath = RemoteParameters.parameters[RemoteParameters.NameAssetPathStandalone].GetString();
            }

            if (RemoteParameters.parameters.ContainsKey(RemoteParameters.NameAssetPathWebgl))
            {
                webWebGLBundlePath = RemoteParameters.parameters[RemoteParameters.NameAssetPathWebgl].GetString();
            }

            if (RemoteParameters.parameters.ContainsKey(RemoteParameters.NameMinimapSize))
            {
                minimapLocationSize = RemoteParameters.parameters[RemoteParameters.NameMinimapSize].GetInt();
            }

            // Cleared here, so the length check below always takes GameData.serverIP as the host.
            bundleIP = "";
            // Web mode builds "http" or "https" (by loadContentSecure) + "://" + serverIP +
            // webStandaloneBundlePath. Local mode joins the streaming assets path, the folder
            // GetLastFolder returns for localBundlePath, and a trailing slash.
            bundleRootPath = useWeb ? "http" + (NetworkController.network.loadContentSecure ? "s" : "") + "://" + (bundleIP.Length == 0 ? GameData.serverIP : bundleIP) + webStandaloneBundlePath : Application.streamingAssetsPath + "/" + OWEHelpers.GetLastFolder(localBundlePath) + "/";

            //Инициируем контроллер
            LoadLocationsController.PreInit(ignoreCache, bundleRootPath,locationsXmlFolder, locationsSoFolder, useXml, useWeb, skipUnloadTextAssets, skipTotalUnload, unloadTimeInterval);
            //Переходим в сцену локаций
            if (!skipInit)
            {
                // The result is not returned; the coroutine reports success or failure to
                // GameSceneController itself.
                StartCoroutine(StartProcess());
            }
            else
            {
                // Even without loading, completion is signalled and location (0,0) requested so
                // the scene can continue.
                GetComponent<GameSceneController>().SayFinishInitLocations();
                GetComponent<GameSceneController>().SayLoadLocation(0,0);
            }
        }

        IEnumerator StartProcess()
        {
            // Yielding the nested IEnumerator makes Unity run it to the end before StartProcess
            // goes on.
            yield return InitLocationLoader();
            yield return 0f;
        }

        IEnumerator InitLocationLoader()
        {
            string standaloneLocationName = OWEHelpers.GetLastFolder(bundleRootPath);
            InitialLoaderDataClass initialData = new InitialLoaderDataClass();

            // InitialLoaderProcess fills initialData in place; its fields are read only after it
            // finishes.
            yield return LoadLocationsController.InitialLoaderProcess(standaloneLocationName, globalLocationName, initialData);
            GetComponent<GameSceneController>().SayLocationLoadProgress();

            // Failure if the loader says so or if the manifest or the navmesh came back null;
            // every later step branches on this flag.
            isFail = initialData.isFail || initialData.manifest == null || initialData.navmesh == null;
            if (!isFail)
            {
                // The U and V bounds from the initial data and the location prefix define the grid
                // handed to LoadLocationsController.
                LoadLocationsController.Init(initialData.minU, initialData.maxU, initialData.minV, initialData.maxV, locationsPrefix, this, initialData.manifest, GetComponent<GameSceneController>());
                GameData.locationSize = initialData.locationSize;
                //Сообщаем, что локации загружены, разрешаем активные действия
                GameData.initLocations = true;
                navmeshInstance = NavMesh.AddNavMeshData(initialData.navmesh);
                // The minimap gets minimapZone's pixel width truncated to int, plus both the
                // minimap and the world location sizes.
                UIMinimapController.Init(this, minimapRoot, (int)(minimapZone.rect.width), minimapLocationSize, initialData.locationSize, minimapColor, removeNonvisibleTowers, minimapTowerPointPrefab, minimapMonsterPointPrefab, minimapPlayerPointPrefab);
            }
            // One frame passes between setup and the success or error report.
            yield return 0f;

            if (isFail)
            {
                GetComponent<GameSceneController>().NetworkContentError();
            }
            else
            {
                GetComponent<GameSceneController>().SayFinishInitLocations();
            }
            //принудительно загружаем начальную локацию
            if (skipLoadLocarions && !isFail)
            {
                // With location loading skipped, the start location (0,0) is requested explicitly,
                // but only after a successful init.
                GetComponent<GameSceneController>().SayLoadLocation(0,0);
            }
        }

        private void OnDestroy()
        {
            // Teardown order is minimap, location controller, then the navmesh handle, and it runs
            // whether or not init succeeded.
            UIMinimapController.Deinit();
            LoadLocationsController.Deinit();
            NavMesh.RemoveNavMeshData(navmeshInstance);
        }
    }
}
