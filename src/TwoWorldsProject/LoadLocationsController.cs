/*
 * Streams a grid of world cells addressed by (u, v) from Unity asset bundles, turning each cell's
 * description (XML text or a ScriptableObject, chosen by useXml) into ECS render entities and
 * minimap sprites. Callers queue emit and delete requests through UpdateLoadLocation and
 * DeleteLocations, and a single coroutine, TryToRunLoadProcess, drains that queue. It places
 * emitted cells into a fixed table of slots and evicts the farthest cell when the table is full.
 * Bundles are shared between cells and reference-counted per cell, so a mesh, material or
 * dependency bundle is unloaded only when its count reaches zero as cells are deleted. PreInit
 * must run first because it allocates every collection; InitialLoaderProcess reads the manifest
 * and global data, and Init, which sets the grid bounds, manifest and ECS archetype, must run
 * before any cell request. Deinit clears isActive, which the long-running coroutines check between
 * frames so they stop early.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Collections;
using Unity.Mathematics;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.AI;
using WorldGenerator;

namespace TwoWorldsProject
{
    /// <summary>
    /// All state is static, so only one streaming session exists at a time; PreInit builds the
    /// collections and Deinit empties them.
    /// </summary>
    public static class LoadLocationsController 
    {
        /// <summary>
        /// Table of cell slots: intValue01 and intValue02 hold u and v, and boolValue marks the
        /// slot as occupied. EmitLocation claims a slot before the cell's assets finish loading, so
        /// a cell counts as emitted while it is still loading.
        /// </summary>
        public static IntIntBool[] emitedLocations = null;

        static string bundleRootPath;
        static string locationsFolder;
        static string locationPrefix;
        static MonoBehaviour monobeh = null;

        /// <summary>
        /// Supplies the hash and dependency list for every cell, minimap, mesh and material bundle
        /// requested after Init.
        /// </summary>
        static AssetBundleManifest locationsManifest = null;

        /// <summary>
        /// Open bundles keyed by their path relative to bundleRootPath. LoadAssetBundle checks this
        /// first, so a path present here is not requested again until its entry is removed.
        /// </summary>
        static Dictionary<string, AssetBundle> loadedBundles = null;
        /// <summary>
        /// Reference count per bundle path. Each item or minimap that used the bundle while it was
        /// open raises it by one, and DecreaseCounterForLoadedBundles lowers it by one per recorded
        /// path.
        /// </summary>
        static Dictionary<string, int> bundlesCounts = null;

        /// <summary>
        /// Bundle paths each cell referenced during its load. Every item appends its own links, so
        /// one load can list a path several times, matching the one-count-per-item increases.
        /// </summary>
        static Dictionary<IntInt, string[]> locationBundles = null;

        /// <summary>
        /// Grid bounds handed to OWEHelpers.FormLoadSequence when building an emit sequence.
        /// </summary>
        static int locationMinU;
        static int locationMaxU;
        static int locationMinV;
        static int locationMaxV;

        static bool ignoreCache = false;

        /// <summary>
        /// Pending requests in arrival order: boolValue true means emit the cell, false means
        /// delete it. Only TryToRunLoadProcess consumes and clears this list.
        /// </summary>
        static List<IntIntBool> loadTasks = null;
        /// <summary>
        /// Set while a TryToRunLoadProcess run is draining loadTasks, so a later start does not
        /// process the same queue a second time.
        /// </summary>
        static bool isTaskActive = false;

        //entity parameters
        public static EntityManager manager;
        /// <summary>
        /// One component set serves both the archetype used to create entities and the query used
        /// to find them again.
        /// </summary>
        public static ComponentType[] staticMeshComponents = null;
        public static EntityArchetype staticMeshType;
        /// <summary>
        /// Filtered by LocationPositionComponent in DeleteOneLocation to select a single cell's
        /// entities.
        /// </summary>
        static EntityQuery staticObjectsGroup;

        static bool useXml = false;
        /// <summary>
        /// Cleared by Deinit; coroutines that check it stop at their next frame boundary once it is
        /// false.
        /// </summary>
        static bool isActive = false;

        /// <summary>
        /// Selects UnityWebRequest downloads (with optional caching) instead of reading bundles
        /// from local files.
        /// </summary>
        static bool useWeb;

        static GameSceneController gameScene = null;

        /// <summary>
        /// When set, description, manifest and navmesh bundles stay open after they are read, and
        /// reference-counted bundles stay open even when their count reaches zero.
        /// </summary>
        static bool skipUnloadTextAssets = false;
        /// <summary>
        /// When set, no Resources.UnloadUnusedAssets pass follows a drained task queue.
        /// </summary>
        static bool skipTotalUnload = false;
        /// <summary>
        /// Time of the last unused-asset pass; used with unloadTimeInterval to throttle those
        /// passes.
        /// </summary>
        static float lastUnloadTime = 0f;
        static float unloadTimeInterval;

        /// <summary>
        /// Allocates every collection and stores the paths and switches; InitialLoaderProcess, Init
        /// and every request read these. The collections are replaced, not cleared, so bundles
        /// opened in an earlier session are released only by Deinit.
        /// </summary>
        public static void PreInit(bool _ignoreCache, string _bundleRootPath, string _locationsXmlFolder, string _locationsSoFolder, bool _useXml, bool _useWeb, bool _skipUnloadTextAssets, bool _skipTotalUnload, float _unloadTimeInterval)
        {
            isActive = true;
            useXml = _useXml;

            // Twenty-five slots cap how many cells can be emitted at once; when none is free,
            // EmitLocation evicts the farthest occupied one.
            emitedLocations = new IntIntBool[25];
             
            loadedBundles = new Dictionary<string, AssetBundle>();
            bundlesCounts = new Dictionary<string, int>();

            locationBundles = new Dictionary<IntInt, string[]>();

            loadTasks = new List<IntIntBool>();
            isTaskActive = false;

            lastUnloadTime = Time.time;
            unloadTimeInterval = _unloadTimeInterval;

            ignoreCache = _ignoreCache;
            bundleRootPath = _bundleRootPath;
            // The folder is fixed here for the whole session; global and per-cell bundle paths are
            // both built as this folder plus a name.
            locationsFolder = useXml ? _locationsXmlFolder : _locationsSoFolder;
            skipUnloadTextAssets = _skipUnloadTextAssets;
            skipTotalUnload = _skipTotalUnload;

            useWeb = _useWeb;

            OWEHelpers.Log("Finish PreInit, bunde root: "+bundleRootPath+", location folder: "+locationsFolder);
        }

        /// <summary>
        /// Stores the grid bounds, cell name prefix, manifest, coroutine host and scene link,
        /// empties every slot, and builds the ECS archetype and query. It writes into
        /// emitedLocations, so PreInit must already have allocated it.
        /// </summary>
        public static void Init(int minU, int maxU, int minV, int maxV, string _locationPrefix, MonoBehaviour _monobeh, AssetBundleManifest _locationsManifest, GameSceneController gameLink)
        {
            locationPrefix = _locationPrefix;
            locationsManifest = _locationsManifest;

            locationMinU = minU;
            locationMaxU = maxU;
            locationMinV = minV;
            locationMaxV = maxV;

            monobeh = _monobeh;
            gameScene = gameLink;

            for (int i = 0; i < emitedLocations.Length; i++)
            {
                emitedLocations[i].intValue01 = 0;
                emitedLocations[i].intValue02 = 0;
                emitedLocations[i].boolValue = false;
            }

            //инициализация ECS-компонентов
            manager = World.DefaultGameObjectInjectionWorld.EntityManager;

            // Translation, Rotation and Scale are combined into LocalToWorld by the transform
            // systems, RenderMesh and RenderBounds let the hybrid renderer draw the entity, and
            // LocationPositionComponent tags it with its grid cell.
            staticMeshComponents = new ComponentType[] {
                typeof(RenderMesh),
                typeof(Translation),
                typeof(Rotation),
                typeof(Scale),
                typeof(LocalToWorld),
                typeof(LocationPositionComponent),
                typeof(RenderBounds),
            };

            staticMeshType = manager.CreateArchetype(staticMeshComponents);
            staticObjectsGroup = manager.CreateEntityQuery(staticMeshComponents);

            OWEHelpers.Log("Finish Init, location prefix: "+ locationPrefix);
        }
        /// <summary>
        /// Drops queued work, unloads every bundle and marks every slot free. isActive is cleared
        /// last, and coroutines that check it stop at their next check instead of using the
        /// released collections.
        /// </summary>
        public static void Deinit()
        {
            if (loadTasks != null)
                loadTasks.Clear();

            isTaskActive = false;

            if (isActive)
            {
                if (loadedBundles != null)
                {
                    foreach (string nm in loadedBundles.Keys)
                    {
                        if (loadedBundles[nm] != null)
                            loadedBundles[nm].Unload(true);
                    }

                    // Also unloads any bundle still open that is not a value in loadedBundles.
                    AssetBundle.UnloadAllAssetBundles(true);

                    loadedBundles.Clear();
                    bundlesCounts.Clear();
                    locationBundles.Clear();
                }


                // Only the occupied flags are reset; the stored coordinates remain until a slot is
                // reused.
                if (emitedLocations != null)
                {
                    for (int i = 0; i < emitedLocations.Length; i++)
                    {
                        emitedLocations[i].boolValue = false;
                    }

                }
            }

            isActive = false;
        }

        /// <summary>
        /// Queues an emit task for each coordinate OWEHelpers.FormLoadSequence returns for the
        /// centre (u, v) and the grid bounds, keeping that order, then starts the runner. If a run
        /// is already active, the new coroutine yields once and ends, and the active run still
        /// picks up these tasks because it rereads loadTasks.Count on every pass.
        /// </summary>
        public static void UpdateLoadLocation(int u, int v)
        {
            IntInt[] loadSequence = OWEHelpers.FormLoadSequence(u, v, locationMinU, locationMaxU, locationMinV, locationMaxV);

            for (int i = 0; i < loadSequence.Length; i++)
            {
                loadTasks.Add(new IntIntBool { boolValue = true, intValue01 = loadSequence[i].value01, intValue02 = loadSequence[i].value02 });
            }
          
              monobeh.StartCoroutine(TryToRunLoadProcess());

        }

        /// <summary>
        /// Queues deletes around the centre (u, v) on the enabled axes. An occupied slot two or
        /// more steps away on an enabled axis is queued; with centre (5,5) and only U enabled,
        /// (3,4) and (8,5) are queued but (6,9) is not.
        /// </summary>
        public static void DeleteLocations(int u, int v, bool useUDirection, bool useVDirection)
        {
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                IntIntBool loc = emitedLocations[i];

                if (loc.boolValue)
                {
                    bool udel = useUDirection && (Mathf.Abs(loc.intValue01 - u) >= 2);
                    bool vdel = useVDirection && (Mathf.Abs(loc.intValue02 - v) >= 2);

                    if (udel || vdel)
                    {
                        loadTasks.Add(new IntIntBool { boolValue = false, intValue01 = loc.intValue01, intValue02 = loc.intValue02 });
                    }
                }

            }

            // The two cells at distance two in the centre's row (or column for V) are queued
            // whether or not they are emitted; DeleteOneLocation destroys entities only for
            // emitted cells.
            if (useUDirection)
            {
                loadTasks.Add(new IntIntBool { boolValue = false, intValue01 = (u - 2), intValue02 = v });
                loadTasks.Add(new IntIntBool { boolValue = false, intValue01 = (u + 2), intValue02 = v });
            }

            if (useVDirection)
            {
                loadTasks.Add(new IntIntBool { boolValue = false, intValue01 = u, intValue02 = (v - 2) });
                loadTasks.Add(new IntIntBool { boolValue = false, intValue01 = u, intValue02 = (v + 2) });
            }
            
               monobeh.StartCoroutine(TryToRunLoadProcess());
        }

        /// <summary>
        /// Frees the slot, destroys every entity whose shared LocationPositionComponent equals (u,
        /// v), removes the minimap and releases the cell's bundle references. The minimap removal
        /// and reference release run even for a cell that was not emitted; the release changes
        /// nothing when locationBundles has no entry for it.
        /// </summary>
        static IEnumerator DeleteOneLocation(int u, int v)
        {
            IntBool data = GetIndexOfLocation(u, v);
            if (data.boolValue)
            {
                emitedLocations[data.intValue] = new IntIntBool { boolValue = false, intValue01 = 0, intValue02 = 0 };

                // The filter stays on the query until it is set again, so each delete sets its own
                // cell before reading the entities.
                staticObjectsGroup.SetSharedComponentFilter(new LocationPositionComponent { u = u, v = v });
                // The array is disposed right after the destroy call, so the Persistent allocation
                // does not outlive this step.
                NativeArray<Entity> entities = staticObjectsGroup.ToEntityArray(Allocator.Persistent);
                manager.DestroyEntity(entities);
                entities.Dispose();
            }

            // deleting minimap
            UIMinimapController.DeleteLocationMinimap(u, v);

            // References are released only after the entities are gone, so a bundle unloaded with
            // Unload(true) no longer backs a live RenderMesh of this cell.
            yield return DecreaseCounterForLoadedBundles(u, v);
        }

        /// <summary>
        /// Startup sequence: opens the bundle named lastFolder, reads its AssetBundleManifest, then
        /// opens the global location bundle the manifest lists and parses it into loaderData (size,
        /// grid bounds, navmesh, start positions, manifest). isFail is reset here and afterwards
        /// only ever set to true, so the caller reads it once the coroutine has finished.
        /// </summary>
        public static IEnumerator InitialLoaderProcess(string lastFolder, string globalLocationName, InitialLoaderDataClass loaderData)
        {
            OWEHelpers.Log("InitialLoaderProcess, last folder: " + lastFolder + ", global location name: " + globalLocationName);

            loaderData.isFail = false;

            // No hash is known before the manifest is read, so default(Hash128) is passed and
            // forceIgnoreCache makes the web path request the bundle without the cache.
            yield return LoadAssetBundle(lastFolder, default(Hash128), true);

            if (loadedBundles.ContainsKey(lastFolder) && loadedBundles[lastFolder] != null)
            {
                AssetBundle manifestBundle = loadedBundles[lastFolder];

                OWEHelpers.Log("InitialLoaderProcess, manifestBundle: " + manifestBundle.ToString());

                // The manifest is logged before the null check below; a missing one logs empty and
                // reaches the error branch.
                AssetBundleManifest manifest = manifestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");

                OWEHelpers.Log("InitialLoaderProcess, manifest: " + manifest);

                loaderData.manifest = manifest;

                if (manifest != null)
                {
                    OWEHelpers.Log("InitialLoaderProcess, manifest: " + manifest.ToString());

                    string globalLink = locationsFolder + "/" + globalLocationName;
                    // The global bundle path is the locations folder plus the name, e.g. folder
                    // locations_xml and name global give locations_xml/global; an invalid hash
                    // means the manifest does not list that bundle.
                    Hash128 globalHash = manifest.GetAssetBundleHash(globalLink);

                    if(globalHash.isValid)
                    {
                        OWEHelpers.Log("InitialLoaderProcess, globalLink: " + globalLink);
                        yield return LoadAssetBundle(globalLink, globalHash);

                        OWEHelpers.Log("InitialLoaderProcess, finish load bundle 2");

                        if (loadedBundles.ContainsKey(globalLink) && loadedBundles[globalLink] != null)
                        {
                            OWEHelpers.Log("InitialLoaderProcess, before get globalBundle");

                            AssetBundle globalBundle = loadedBundles[globalLink];

                            // XML data is stored as name.xml at the bundle root, ScriptableObject
                            // data under a fixed generated-assets path.
                            string assetName = useXml ? globalLocationName + ".xml" : "assets/generatedassets/locations_so/" + globalLocationName + ".asset";
                            OWEHelpers.Log("InitialLoaderProcess, globalBundle: " + globalBundle.ToString()+", asset name: "+assetName);
                            AssetBundleRequest abr = globalBundle.LoadAssetAsync(assetName);
                                
                            // Polls once per frame until the asset has been read from the bundle.
                            while (!abr.isDone)
                                yield return 0f;

                            OWEHelpers.Log("InitialLoaderProcess, finish bundle request");

                            if (useXml)
                            {
                                TextAsset globalText = (TextAsset)abr.asset;
                                if (globalText != null)
                                {
                                    OWEHelpers.Log("InitialLoaderProcess, globalText: " + globalText.text);
                                    yield return RecognizeGlobalLocationData(globalText, bundleRootPath, ignoreCache, manifest, loaderData);

                                    // Unload(true) also destroys the TextAsset just read, so it
                                    // runs only after parsing has finished.
                                    if (!skipUnloadTextAssets)
                                    {
                                        globalBundle.Unload(true);
                                        loadedBundles.Remove(globalLink);
                                    }
                                }
                                else
                                {
                                    OWEHelpers.Log("Can't get text asset from the bundle " + abr.ToString(), true);
                                    loaderData.isFail = true;
                                }
                            }
                            else
                            {
                                GlobalLocationDataSO globalSO = (GlobalLocationDataSO)abr.asset;
                                yield return RecognizeGlobalLocationData(globalSO, bundleRootPath, ignoreCache, manifest, loaderData);

                                if (!skipUnloadTextAssets)
                                {
                                    globalBundle.Unload(true);
                                    loadedBundles.Remove(globalLink);
                                }
                            }

                        }
                        else
                        {
                            OWEHelpers.Log("Can't get assetbundle from the path " + bundleRootPath + globalLink, true);
                            loaderData.isFail = true;
                        }
                    }
                    else
                    {
                        OWEHelpers.Log("Hash for " + globalLink + " invalid.", true);
                        loaderData.isFail = true;

                        AnalyticsController.Error(ErrorType.GetManifest, globalLink);
                    }

                    // Unload(false) closes the manifest bundle but keeps the AssetBundleManifest
                    // object already stored in loaderData.manifest.
                    if (!skipUnloadTextAssets)
                    {
                        loadedBundles[lastFolder].Unload(false);
                        loadedBundles.Remove(lastFolder);
                    }
                }
                else
                {
                    loaderData.isFail = true;
                    OWEHelpers.Log("Manifest asset is null.", true);

                    AnalyticsController.Error(ErrorType.GetManifest, globalLocationName);
                }
            }
            else
            {
                loaderData.isFail = true;
                OWEHelpers.Log("Fail to load manifset assetbundle.", true);
            }

            yield return 0f;
        }

        /// <summary>
        /// ScriptableObject form of the global data: copies size and grid bounds directly, loads
        /// the navmesh, then fills the start positions.
        /// </summary>
        static IEnumerator RecognizeGlobalLocationData(GlobalLocationDataSO globalAsset, string rootPath, bool _ignoreCache, AssetBundleManifest manifest, InitialLoaderDataClass loaderData)
        {
            loaderData.locationSize = globalAsset.size;
            loaderData.minU = globalAsset.minU;
            loaderData.minV = globalAsset.minV;
            loaderData.maxU = globalAsset.maxU;
            loaderData.maxV = globalAsset.maxV;

            OWEHelpers.Log("RecognizeGlobalLocationData, navmeshName: "+globalAsset.navmeshName+", navmeshLink: "+globalAsset.navmeshLink);

            // The navmesh load runs before the start positions because it can set isFail, which
            // decides whether they are filled.
            yield return LoadNavmeshData(globalAsset.navmeshName, globalAsset.navmeshLink, rootPath, _ignoreCache, manifest, loaderData);

            if (!loaderData.isFail)
            {
                loaderData.startPositions = new List<Vector3>();
                // With no start positions in the asset, the origin becomes the single start
                // position.
                if (globalAsset.startPositions != null && globalAsset.startPositions.Count > 0)
                {
                    for (int i = 0; i < globalAsset.startPositions.Count; i++)
                    {
                        loaderData.startPositions.Add(globalAsset.startPositions[i]);
                    }
                }
                else
                {
                    loaderData.startPositions.Add(new Vector3(0f, 0f, 0f));
                }
            }
        }

        //recognize text of the global location data
        static IEnumerator RecognizeGlobalLocationData(TextAsset globalText, string rootPath, bool _ignoreCache, AssetBundleManifest manifest, InitialLoaderDataClass loaderData)
        {
            OWEHelpers.Log("RecognizeGlobalLocationData");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(globalText.text);

            // Yielding after the parse spreads XML loading and field reading over separate frames.
            yield return 0f;

            XmlElement root = doc.DocumentElement;

            if (root != null)
            {
                OWEHelpers.Log("RecognizeGlobalLocationData, root xml node: " + root.ToString());

                XmlNode sizeNode = root.SelectSingleNode("size");
                XmlNode navmeshNode = root.SelectSingleNode("navmesh");
                XmlNode boundsNode = root.SelectSingleNode("bounds");
                XmlNode startPositionsNode = root.SelectSingleNode("start_positions");

                if (sizeNode != null && navmeshNode != null && boundsNode != null)
                {
                    XmlAttributeCollection sizeA = sizeNode.Attributes;
                    XmlAttributeCollection navmeshA = navmeshNode.Attributes;
                    XmlAttributeCollection boundsA = boundsNode.Attributes;

                    if (sizeA != null && navmeshA != null && boundsA != null)
                    {
                        XmlNode valueN = sizeA.GetNamedItem("value");

                        XmlNode nameN = navmeshA.GetNamedItem("name");
                        XmlNode linkN = navmeshA.GetNamedItem("link");

                        XmlNode minUN = boundsA.GetNamedItem("min_u");
                        XmlNode minVN = boundsA.GetNamedItem("min_v");
                        XmlNode maxUN = boundsA.GetNamedItem("max_u");
                        XmlNode maxVN = boundsA.GetNamedItem("max_v");

                        if (valueN != null)
                        {
                            if (nameN != null && linkN != null)
                            {
                                if (minUN != null && minVN != null && maxUN != null && maxVN != null)
                                {
                                    // Size is parsed with the invariant culture, so a value such
                                    // as 12.5 reads as 12.5f whatever the device locale.
                                    loaderData.locationSize = (float)Convert.ToDouble(valueN.Value, CultureInfo.InvariantCulture);

                                    loaderData.minU = Convert.ToInt32(minUN.Value);
                                    loaderData.minV = Convert.ToInt32(minVN.Value);
                                    loaderData.maxU = Convert.ToInt32(maxUN.Value);
                                    loaderData.maxV = Convert.ToInt32(maxVN.Value);

                                    string navmeshName = nameN.Value;
                                    string navmeshLink = linkN.Value;

                                    OWEHelpers.Log("RecognizeGlobalLocationData, navmeshName: " + navmeshName + ", navmeshLink: " + navmeshLink);

                                    yield return LoadNavmeshData(navmeshName, navmeshLink, rootPath, _ignoreCache, manifest, loaderData);
                                }
                                else
                                {
                                    loaderData.isFail = true;
                                    OWEHelpers.Log("Global locationa data does not contains min and max values for u and v.", true);
                                }
                            }
                            else
                            {
                                loaderData.isFail = true;
                                OWEHelpers.Log("Global location data does not contains navmesh name and link values.", true);
                            }
                        }
                        else
                        {
                            OWEHelpers.Log("Global location data does not contains location size value.", true);
                            loaderData.isFail = true;
                        }
                    }
                    else
                    {
                        OWEHelpers.Log("Global location data does not contains attributes for size, navmesh or bounds data.", true);
                        loaderData.isFail = true;
                    }
                }
                else
                {
                    OWEHelpers.Log("Global location data does not contains size, navmesh or bounds data", true);
                    loaderData.isFail = true;
                }

                if (!loaderData.isFail)
                {
                    loaderData.startPositions = new List<Vector3>();
                    bool has_start_pos = false;

                    if (startPositionsNode != null)
                    {
                        // A position element missing any of its three attributes is skipped; if
                        // none qualifies, has_start_pos stays false and the origin is used as the
                        // only start position.
                        foreach (XmlNode node in startPositionsNode.ChildNodes)
                        {
                            if (node.Name == "position")
                            {
                                XmlAttributeCollection attr = node.Attributes;
                                if (attr != null)
                                {
                                    XmlNode valX = attr.GetNamedItem("position_x");
                                    XmlNode valY = attr.GetNamedItem("position_y");
                                    XmlNode valZ = attr.GetNamedItem("position_z");

                                    if (valX != null && valY != null && valZ != null)
                                    {
                                        has_start_pos = true;
                                        Vector3 pos = new Vector3((float)Convert.ToDouble(valX.Value, CultureInfo.InvariantCulture),
                                                                  (float)Convert.ToDouble(valY.Value, CultureInfo.InvariantCulture),
                                                                  (float)Convert.ToDouble(valZ.Value, CultureInfo.InvariantCulture));

                                        loaderData.startPositions.Add(pos);
                                    }
                                }
                            }
                        }
                    }

                     OWEHelpers.Log("RecognizeGlobalLocationData, startPositions: "+OWEHelpers.ListToString(loaderData.startPositions));

                    if (!has_start_pos)
                    {
                        loaderData.startPositions.Add(new Vector3(0f, 0f, 0f));
                    }
                }

            }
            else
            {
                loaderData.isFail = true;
                OWEHelpers.Log("Can't recognize root element on the xml-file " + globalText.text, true);
            }

            yield return 0f;
        }

        //загрузка и распознавание данных по навмешу
        static IEnumerator LoadNavmeshData(string name, string link, string rootPath, bool _ignoreCache, AssetBundleManifest manifest, InitialLoaderDataClass loaderData)
        {
            Hash128 hash = manifest.GetAssetBundleHash(link);

            if (hash.isValid)
            {
                yield return LoadAssetBundle(link, hash);
                if (loadedBundles.ContainsKey(link) && loadedBundles[link] != null)
                {
                    AssetBundleRequest abr = loadedBundles[link].LoadAssetAsync<NavMeshData>(name);
                    while (!abr.isDone)
                        yield return 0f;

                    OWEHelpers.Log("LoadNavmeshData");

                    // The as cast gives null when the asset under that name is not NavMeshData.
                    loaderData.navmesh = abr.asset as NavMeshData;

                    if (!skipUnloadTextAssets)
                    {
                        // Unload(false) keeps the NavMeshData object alive after the bundle is
                        // closed.
                        loadedBundles[link].Unload(false);
                        loadedBundles.Remove(link);
                    }

                }
                else
                {
                    OWEHelpers.Log("Navmesh bundle " + link + " has invalid bundle.", true);
                }
            }
            else
            {
                loaderData.isFail = true;
                OWEHelpers.Log("Navmesh data has invalid hash.", true);
            }

            yield return 0f;
        }

        //синхронизация запусков процесса загрузки
        static IEnumerator TryToRunLoadProcess()
        {
            if (!isTaskActive)
            {
                isTaskActive = true;

                int taskNum = 0;
                while (taskNum < loadTasks.Count)
                {
                    IntIntBool task = loadTasks[taskNum];
                    bool pass = false;

                    for (int i = taskNum + 1; i < loadTasks.Count; i++)
                    {
                        IntIntBool nextTask = loadTasks[i];

                        if (nextTask.intValue01 == task.intValue01 && nextTask.intValue02 == task.intValue02)
                        {
                            // пропуск задачи
                            pass = true;
                            // Setting i to Count ends the scan at the first later task for the
                            // same cell.
                            i = loadTasks.Count;
                        }
                    }

                    if(!pass)
                    {
                        if (task.boolValue)
                        {
                            yield return EmitLocation(task.intValue01, task.intValue02);
                        }
                        else
                        {
                            yield return DeleteOneLocation(task.intValue01, task.intValue02);
                        }
                    }

                    // The scene is told about every task, including skipped ones.
                    gameScene.SayLoadLocation(task.intValue01, task.intValue02);

                    taskNum++;

                }

                // No yield lies between the last Count check and Clear, so on Unity's single main
                // thread no task appended by another coroutine is lost here.
                loadTasks.Clear();
                isTaskActive = false;

                if (!skipTotalUnload)
                {
                    //после всего вызывается процесс выгрузки ненужных ресурсов
                    UnloadUnusedAssets();
                }
            }
            else
            {
                yield return 0f;
            }
        }

        /// <summary>
        /// Releases one reference per bundle path recorded for the cell. A count of 3 becomes 2,
        /// while a count of 1 or less removes the count and, unless skipUnloadTextAssets is set,
        /// unloads the bundle with Unload(true), destroying assets loaded from it. Paths with no
        /// count, such as ones that never opened, are passed over.
        /// </summary>
        public static IEnumerator DecreaseCounterForLoadedBundles(int u, int v)
        {
            IntInt loc = new IntInt { value01 = u, value02 = v };

            if (locationBundles.ContainsKey(loc))
            {
                string[] bundlesNames = locationBundles[loc];

                for (int i = 0; i < bundlesNames.Length; i++)
                {
                    string nm = bundlesNames[i];
                    if (bundlesCounts.ContainsKey(nm))
                    {
                        if (bundlesCounts[nm] <= 1)
                        {
                            bundlesCounts.Remove(nm);

                            // Under skipUnloadTextAssets the bundle stays loaded and in loadedBundles,
                            // so the next request reuses it.
                            if (loadedBundles.ContainsKey(nm) && !skipUnloadTextAssets)
                            {
                                if (loadedBundles[nm] != null && isActive)
                                {
                                    loadedBundles[nm].Unload(true);
                                }

                                loadedBundles.Remove(nm);
                            }
                        }
                        else
                        {
                            bundlesCounts[nm] -= 1;
                        }
                    }

                    // Yields once per path to spread unloads over frames; after Deinit it stops
                    // and leaves the cell's locationBundles entry in place.
                    if (isActive)
                    {
                        yield return 0f;
                    }
                    else
                    {
                        yield break;
                    }

                }

                // Removed only after the whole list is processed, so a later load of this cell
                // starts a fresh entry.
                locationBundles.Remove(loc);
            }

            if (isActive)
            {
                yield return 0f;
            }
        }

        /// <summary>
        /// Starts at most one Resources.UnloadUnusedAssets pass per unloadTimeInterval seconds:
        /// with interval 30 and the last pass at 100, a call at 125 does nothing and a call at 131
        /// starts a pass and records 131.
        /// </summary>
        static void UnloadUnusedAssets()
        {
            if (Time.time - lastUnloadTime > unloadTimeInterval)
            {
                OWEHelpers.Log("Unload unused assets", true);
                lastUnloadTime = Time.time;
                monobeh.StartCoroutine(UnloadUnusedAssetsProcess());
            }
        }

        /// <summary>
        /// Stopping the poll after Deinit only stops waiting; the unload operation itself still
        /// completes.
        /// </summary>
        static IEnumerator UnloadUnusedAssetsProcess()
        {
            AsyncOperation unloading = Resources.UnloadUnusedAssets();
            while (!unloading.isDone)
            {
                if (isActive)
                {
                    yield return 0f;
                }
                else
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Compares coordinates only in occupied slots, so the stale coordinates of freed slots
        /// never match.
        /// </summary>
        public static bool IsLocationEmited(int u, int v)
        {
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                IntIntBool data = emitedLocations[i];
                if (data.boolValue)
                {
                    if (data.intValue01 == u && data.intValue02 == v)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the slot index with boolValue true, or false with index 0 when the cell is not
        /// emitted; callers must test boolValue before using the index.
        /// </summary>
        static IntBool GetIndexOfLocation(int u, int v)
        {
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                IntIntBool data = emitedLocations[i];
                if (data.boolValue)
                {
                    if (data.intValue01 == u && data.intValue02 == v)
                    {
                        return new IntBool { boolValue = true, intValue = i };
                    }
                }
            }
            return new IntBool { boolValue = false, intValue = 0 };
        }
        /// <summary>
        /// Returns the lowest unoccupied slot, or false with index 0 when every slot is taken.
        /// </summary>
        static IntBool GetFreeIndex()
        {
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                if (!emitedLocations[i].boolValue)
                {
                    return new IntBool { boolValue = true, intValue = i };
                }
            }
            return new IntBool { boolValue = false, intValue = 0 };
        }
        /// <summary>
        /// Chooses the occupied slot with the largest squared grid distance from (u, v); squaring
        /// keeps the order without a square root. From (0,0), slots at (2,1) (5) and (-2,-2) (8)
        /// give the latter; ties keep the lower index, and index 0 is returned when no occupied
        /// slot is farther than zero.
        /// </summary>
        static int GetMostFarLocationIndex(int u, int v)
        {
            int maxSquareDist = 0;
            int maxIndex = 0;

            for (int i = 0; i < emitedLocations.Length; i++)
            {
                IntIntBool data = emitedLocations[i];

                int offsetU = Mathf.Abs(u - data.intValue01);
                int offsetV = Mathf.Abs(v - data.intValue02);
                int squareDist = offsetU * offsetU + offsetV * offsetV;

                if (data.boolValue && squareDist > maxSquareDist)
                {
                    maxSquareDist = squareDist;
                    maxIndex = i;
                }
            }
            return maxIndex;
        }

        //загрузка и эмитация локаций
        static IEnumerator EmitLocation(int u, int v)
        {
            // An already emitted cell is left untouched, so repeated emit requests do not create
            // duplicate entities.
            if (!IsLocationEmited(u, v))
            {
                IntBool freePlace = GetFreeIndex();
                if (!freePlace.boolValue)
                {
                    // Only reached when every slot is occupied; the farthest cell is fully deleted
                    // before its slot is reused.
                    int delIndex = GetMostFarLocationIndex(u, v);

                    yield return DeleteOneLocation(emitedLocations[delIndex].intValue01, emitedLocations[delIndex].intValue02);

                    freePlace = new IntBool { boolValue = true, intValue = delIndex };
                }

                // The slot is claimed before loading starts, so IsLocationEmited already reports
                // this cell while its assets arrive.
                emitedLocations[freePlace.intValue] = new IntIntBool { boolValue = true, intValue01 = u, intValue02 = v };

                yield return LoadLocation(u, v);

            }
            else
            {
                if (isActive)
                {
                    yield return 0f;
                }
            }

        }

        /// <summary>
        /// Opens the cell's bundle, named locationsFolder/prefix_u_v (prefix loc with u 3 and v -1
        /// gives loc_3_-1), reads its description and builds entities through
        /// LoadLocationsStructure. A cell absent from the manifest is passed over with its slot
        /// still occupied and no entities created.
        /// </summary>
        static IEnumerator LoadLocation(int _u, int _v)
        {
            string locationName = locationPrefix + "_" + _u + "_" + _v;
            string locationRelativePath = locationsFolder + "/" + locationName;

            OWEHelpers.Log("LoadLocation, locationName: "+locationName+", locationRelativePath: "+locationRelativePath);

            Hash128 locationHash = locationsManifest.GetAssetBundleHash(locationRelativePath);

            if (locationHash.isValid)
            {
                yield return LoadAssetBundle(locationRelativePath, locationHash);

                if (loadedBundles.ContainsKey(locationRelativePath) && loadedBundles[locationRelativePath] != null)
                {
                    AssetBundle locationBundle = loadedBundles[locationRelativePath];

                    // The asset name inside the bundle follows the same format rule as the global
                    // data.
                    string assetName = useXml ? locationName + ".xml" : "assets/generatedassets/locations_so/" + locationName + ".asset";
                    AssetBundleRequest abr = locationBundle.LoadAssetAsync(assetName);
                    while (!abr.isDone)
                    {
                        if (isActive)
                        {
                            yield return 0f;
                        }
                        else
                        {
                            yield break;
                        }
                    }

                    if (useXml)
                    {
                        TextAsset locationText = (TextAsset)abr.asset;
                        if (locationText != null)
                        {
                            yield return LoadLocationsStructure(_u, _v, locationText);
                        }
                    }
                    else
                    {
                        LocationDataSO locSO = (LocationDataSO)abr.asset;
                        if (locSO != null)
                        {
                            yield return LoadLocationsStructure(_u, _v, locSO);
                        }
                    }

                    // After Deinit, this exits before the bundle bookkeeping below, since Deinit
                    // already released every bundle.
                    if (isActive)
                    {
                        yield return 0f;
                    }
                    else
                    {
                        yield break;
                    }

                    // The chunk description bundle is not reference-counted. It is dropped as soon
                    // as its structure has been read, unless skipUnloadTextAssets keeps it for reuse.
                    if (!skipUnloadTextAssets)
                    {
                        loadedBundles.Remove(locationRelativePath);

                        if (locationBundle != null && isActive)
                        {
                            locationBundle.Unload(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a cell from a LocationDataSO: the minimap first, then one geometry load per item
        /// using a TRS matrix from its position, rotation and scale. The per-call mesh and material
        /// caches are keyed by bundle link, so within one cell the first asset read from a link is
        /// reused by later items citing it. The paths used are recorded for the cell, merged with
        /// OWEHelpers.UnionArrays when the cell already has an entry.
        /// </summary>
        static IEnumerator LoadLocationsStructure(int _u, int _v, LocationDataSO locationAsset)
        {
            Dictionary<string, Mesh> loadedMeshes = new Dictionary<string, Mesh>();
            Dictionary<string, Material> loadedMaterials = new Dictionary<string, Material>();
            List<string> locationBundlesNames = new List<string>();

            yield return LoadMinimap(_u, _v, locationAsset.minimapName, locationAsset.minimapLink, locationBundlesNames);

            for (int i = 0; i < locationAsset.items.Count; i++)
            {
                ItemSO item = locationAsset.items[i];
                Matrix4x4 tfm = Matrix4x4.TRS(item.position, item.rotation, item.scale);

                yield return LoadGeometry(item.meshName, item.meshLink, item.materialName, item.materialLink, _u, _v, tfm, loadedMeshes, loadedMaterials, locationBundlesNames);
            }

            IntInt loc = new IntInt { value01 = _u, value02 = _v };
            if (!locationBundles.ContainsKey(loc))
            {
                locationBundles.Add(loc, locationBundlesNames.ToArray());
            }
            else
            {
                locationBundles[loc] = OWEHelpers.UnionArrays(locationBundles[loc], locationBundlesNames.ToArray());
            }

            loadedMeshes.Clear();
            loadedMaterials.Clear();
            locationBundlesNames.Clear();

            yield return 0f;

        }

        /// <summary>
        /// Builds a cell from XML: an optional minimap element (name, link), an optional root
        /// transform applied to every item, and item trees walked by RecognizeNode. Every root
        /// child goes to RecognizeNode, which acts only on items and item elements, so the minimap
        /// and transform elements pass through unchanged.
        /// </summary>
        static IEnumerator LoadLocationsStructure(int _u, int _v, TextAsset locationText)
        {
            Dictionary<string, Mesh> loadedMeshes = new Dictionary<string, Mesh>();
            Dictionary<string, Material> loadedMaterials = new Dictionary<string, Material>();
            List<string> locationBundlesNames = new List<string>();

            OWEHelpers.Log("LoadLocationsStructure, locationText: " + locationText.text);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(locationText.text);

            yield return 0f;

            XmlElement root = doc.DocumentElement;

            if (root != null)
            {
                XmlNode minimapNode = root.SelectSingleNode("minimap");
                if (minimapNode != null)
                {
                    XmlAttributeCollection attr = minimapNode.Attributes;
                    if (attr != null)
                    {
                        XmlNode nameN = attr.GetNamedItem("name");
                        XmlNode linkN = attr.GetNamedItem("link");

                        if (nameN != null && linkN != null)
                        {
                            string minimapName = nameN.Value;
                            string minimapLink = linkN.Value;

                            yield return LoadMinimap(_u, _v, minimapName, minimapLink, locationBundlesNames);
                        }

                    }
                }

                // Without a root transform, items are placed by their own matrices alone.
                Matrix4x4 rootTfm = Matrix4x4.identity;

                XmlNode rootTransform = root.SelectSingleNode("transform");
                if (rootTransform != null)
                {
                    rootTfm = OWEHelpers.NodeToMatrix(rootTransform);
                }

                foreach (XmlNode node in root.ChildNodes)
                {
                    yield return RecognizeNode(_u, _v, node, rootTfm, loadedMeshes, loadedMaterials, locationBundlesNames);
                }
            }

            IntInt loc = new IntInt { value01 = _u, value02 = _v };
            if (!locationBundles.ContainsKey(loc))
            {
                locationBundles.Add(loc, locationBundlesNames.ToArray());
            }
            else
            {
                locationBundles[loc] = OWEHelpers.UnionArrays(locationBundles[loc], locationBundlesNames.ToArray());
            }

            loadedMeshes.Clear();
            loadedMaterials.Clear();
            locationBundlesNames.Clear();
        }

        /// <summary>
        /// The link is recorded for the cell before loading, so a failed load still appears in the
        /// list; no count is raised unless the bundle ends up in loadedBundles, and the release
        /// step then passes it over.
        /// </summary>
        static IEnumerator LoadMinimap(int _u, int _v, string minimapName, string minimapLink, List<string> locationBundlesNames)
        {
            locationBundlesNames.Add(minimapLink);

            Hash128 hash = locationsManifest.GetAssetBundleHash(minimapLink);

            yield return LoadAssetBundle(minimapLink, hash);

            if (loadedBundles.ContainsKey(minimapLink) && loadedBundles[minimapLink] != null)
            {
                yield return InstantiateMinimap(loadedBundles[minimapLink], minimapLink, minimapName, _u, _v);
            }

            if (loadedBundles.ContainsKey(minimapLink))
            {
                OWEHelpers.IncreaseCounter(bundlesCounts, minimapLink);
            }
        }


        /// <summary>
        /// Walks the item tree depth-first. An items element forwards each child with the unchanged
        /// parent matrix; an item with at least one attribute composes parentTfm * local transform
        /// and uses that result for its geometry and its nested items. A parent translating by
        /// (10,0,0) and a child translating by (1,0,0) put the child's mesh at (11,0,0). Other
        /// element names are ignored.
        /// </summary>
        static IEnumerator RecognizeNode(int _u, int _v, XmlNode node, Matrix4x4 parentTfm, Dictionary<string, Mesh> loadedMeshes, Dictionary<string, Material> loadedMaterials, List<string> locationBundlesNames)
        {
            string nodeName = node.Name;

            if (nodeName == "items")
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    yield return RecognizeNode(_u, _v, child, parentTfm, loadedMeshes, loadedMaterials, locationBundlesNames);
                }
            }
            else if (nodeName == "item")
            {
                XmlAttributeCollection attributes = node.Attributes;
                if (attributes != null && (attributes.Count > 0))
                {
                    XmlNode transformNode = node.SelectSingleNode("transform");
                    XmlNode geometryNode = node.SelectSingleNode("geometry");
                    XmlNode itemsNode = node.SelectSingleNode("items");

                    Matrix4x4 tfm = Matrix4x4.identity;

                    if (transformNode != null)
                    {
                        tfm = OWEHelpers.NodeToMatrix(transformNode);
                    }

                    tfm = parentTfm * tfm;

                    // Geometry is optional; an item without it still passes its combined matrix to
                    // its children.
                    XmlAttributeCollection geoAttributes = geometryNode?.Attributes;

                    if (geoAttributes != null && (geoAttributes.Count > 0))
                    {
                        XmlNode meshNameNode = geoAttributes.GetNamedItem("mesh_name");
                        XmlNode meshLinkNode = geoAttributes.GetNamedItem("mesh_link");
                        XmlNode materialNameNode = geoAttributes.GetNamedItem("material_name");
                        XmlNode materialLinkNode = geoAttributes.GetNamedItem("material_link");

                        if (meshNameNode != null && meshLinkNode != null && materialNameNode != null && materialLinkNode != null)
                        {
                            string meshName = meshNameNode.Value;
                            string meshLink = meshLinkNode.Value;
                            string materialName = materialNameNode.Value;
                            string materialLink = materialLinkNode.Value;

                            yield return LoadGeometry(meshName, meshLink, materialName, materialLink, _u, _v, tfm, loadedMeshes, loadedMaterials, locationBundlesNames);
                        }
                    }

                    if(itemsNode != null)
                    {
                        foreach (XmlNode child in itemsNode.ChildNodes)
                        {
                            yield return RecognizeNode(_u, _v, child, tfm, loadedMeshes, loadedMaterials, locationBundlesNames);
                        }
                    }
                }


            }
        }


        /// <summary>
        /// Loads one mesh and its material, creates an entity when both are available, then counts
        /// references. The mesh, the material and every manifest dependency of the material are
        /// recorded for the cell before loading, and afterwards each one present in loadedBundles
        /// gets one count, whether this call or an earlier one opened it.
        /// </summary>
        static IEnumerator LoadGeometry(string meshName, string meshLink, string materialName, string materialLink, int _u, int _v, Matrix4x4 tfm, Dictionary<string, Mesh> loadedMeshes, Dictionary<string, Material> loadedMaterials, List<string> locationBundlesNames)
        {
            locationBundlesNames.Add(meshLink);
            locationBundlesNames.Add(materialLink);

            string[] materialDeps = locationsManifest.GetAllDependencies(materialLink);
            for(int i = 0; i < materialDeps.Length; i++)
            {
                locationBundlesNames.Add(materialDeps[i]);
            }

            Hash128 materialHash = locationsManifest.GetAssetBundleHash(materialLink);
            Hash128 meshHash = locationsManifest.GetAssetBundleHash(meshLink);

            // If either hash is invalid, nothing is loaded or instantiated, but bundles already
            // open for these paths are still counted below.
            if (materialHash.isValid && meshHash.isValid)
            {
                // load material
                bool allDepsCorrect = true;

                if (!loadedMaterials.ContainsKey(materialLink))
                {
                    // Only Texture and Shader dependencies are opened here, each only if not
                    // already open. Other known types are neither loaded nor treated as errors,
                    // while an Unknown type marks the material as unusable so its bundle is not
                    // opened.
                    for (int i = 0; i < materialDeps.Length; i++)
                    {
                        string depLink = materialDeps[i];
                        AssetType type = OWEHelpers.GetAssetTypeFromLink(depLink);
                        switch (type)
                        {
                            case AssetType.Texture:
                            case AssetType.Shader:
                                // load only if dependency not loaded yet
                                if (!loadedBundles.ContainsKey(depLink))
                                {
                                    Hash128 depHash = locationsManifest.GetAssetBundleHash(depLink);
                                    if (depHash.isValid)
                                    {
                                        yield return LoadAssetBundle(depLink, depHash);
                                    }
                                    else
                                    {
                                        OWEHelpers.Log("Asset " + depLink + " has invalid hash. Skip it.", true);
                                        allDepsCorrect = false;
                                    }
                                }
                                break;
                            case AssetType.Unknown:
                                OWEHelpers.Log("Dep " + depLink + " for the material " + materialLink + " is unknown type.", true);
                                allDepsCorrect = false;
                                break;
                            default:
                                break;
                        }
                    }

                    // The material bundle is opened after its texture and shader dependencies so
                    // that loading the material can resolve its references to them.
                    if (allDepsCorrect && !loadedMaterials.ContainsKey(materialLink))
                    {
                        yield return LoadAssetBundle(materialLink, materialHash);

                        if (loadedBundles.ContainsKey(materialLink) && loadedBundles[materialLink] != null)
                        {
                            yield return LoadAssetFromBundle(loadedBundles[materialLink], materialLink, materialName, AssetType.Material, loadedMeshes, loadedMaterials);
                        }
                        else
                        {
                            OWEHelpers.Log("Bundle " + materialLink + " did not loaded.", true);
                        }
                    }
                }


                if (!loadedMeshes.ContainsKey(meshLink))
                {
                    yield return LoadAssetBundle(meshLink, meshHash);

                    if (loadedBundles.ContainsKey(meshLink) && loadedBundles[meshLink] != null)
                    {
                        yield return LoadAssetFromBundle(loadedBundles[meshLink], meshLink, meshName, AssetType.Mesh, loadedMeshes, loadedMaterials);
                    }
                    else
                    {
                        OWEHelpers.Log("Bundle " + meshLink + " did not loaded.", true);
                    }
                }

                // The entity is created only when both the mesh and the material were read;
                // otherwise the item gets no entity and only the loading errors are logged.
                if (loadedMaterials.ContainsKey(materialLink) && loadedMeshes.ContainsKey(meshLink))
                {
                    // Position, rotation and scale are taken back out of the combined matrix by
                    // the OWEHelpers conversions.
                    InstantiateMesh(_u, _v, OWEHelpers.TfmToPosition(tfm), OWEHelpers.TfmToRotation(tfm), OWEHelpers.TfmToScale(tfm), loadedMeshes[meshLink], loadedMaterials[materialLink]);
                }

            }

            //adding refs


            if (loadedBundles.ContainsKey(meshLink))
            {
                OWEHelpers.IncreaseCounter(bundlesCounts, meshLink);
            }

            if (loadedBundles.ContainsKey(materialLink))
            {
                OWEHelpers.IncreaseCounter(bundlesCounts, materialLink);
            }

            for (int i = 0; i < materialDeps.Length; i++)
            {
                if (loadedBundles.ContainsKey(materialDeps[i]))
                {
                    OWEHelpers.IncreaseCounter(bundlesCounts, materialDeps[i]);
                }
            }
        }

        /// <summary>
        /// Opens the bundle at bundleRootPath + link unless loadedBundles already has link, and
        /// stores it there on success. Failures only log and report to analytics, so callers test
        /// loadedBundles afterwards. Progress is reported after every completed call, including one
        /// that found the bundle already open, but not after an early exit on Deinit.
        /// </summary>
        static IEnumerator LoadAssetBundle(string link, Hash128 hash, bool forceIgnoreCache = false)
        {
            OWEHelpers.Log("LoadAssetBundle, link: " + bundleRootPath + link);
            OWEHelpers.Log("LoadAssetBundle, loadedBundles keys: " + OWEHelpers.GetKeysString(loadedBundles));

            if (!loadedBundles.ContainsKey(link))
            {
                // Waits until Unity's bundle cache is ready before either path makes a request.
                while (!Caching.ready)
                {
                    if (isActive) { yield return 0f; }
                    else { yield break; }
                }

                if (useWeb)
                {
                    // With caching allowed, the request passes the manifest hash and CRC 0 (no CRC
                    // check), so an unchanged bundle can be served from Unity's cache; otherwise
                    // the plain URL form downloads without the cache.
                    using (UnityWebRequest request = !ignoreCache && !forceIgnoreCache ? UnityWebRequestAssetBundle.GetAssetBundle(bundleRootPath + link, hash, 0)
                                                                                        : UnityWebRequestAssetBundle.GetAssetBundle(bundleRootPath + link))
                    {
                        OWEHelpers.Log("LoadAssetBundle, create request for " + bundleRootPath + link);
                        UnityWebRequestAsyncOperation operation = request.SendWebRequest();

                        while (!operation.isDone)
                        {
                            if (isActive)
                            {
                                yield return 0f;
                            }
                            else
                            {
                                yield break;
                            }
                        }

                        OWEHelpers.Log("LoadAssetBundle, finish load request");

                        if (request.isHttpError || request.isNetworkError)
                        {
                            AnalyticsController.Error(ErrorType.LoadAssetBunde, bundleRootPath + link);
                            OWEHelpers.Log("Load bundle " + link + " error: " + request.error + " (" + request.responseCode + ").", true);
                        }
                        else
                        {
                            // Checked again after the wait because another coroutine may have
                            // stored the same link in the meantime; the stored bundle is then
                            // kept.
                            if (!loadedBundles.ContainsKey(link))
                            {
                                AssetBundle newBundle = DownloadHandlerAssetBundle.GetContent(request);

                                OWEHelpers.Log("LoadAssetBundle, bundle content: " + newBundle.ToString());

                                loadedBundles.Add(link, newBundle);
                            }
                        }
                    }
                }
                else
                {
                    // The local path reads the bundle file directly; no cache or hash is involved.
                    AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(bundleRootPath + link);

                    while (!request.isDone)
                    {
                        if (!isActive)
                        {
                            yield break;
                        }

                        yield return 0f;
                    }

                    AssetBundle bundle = request.assetBundle;

                    if (bundle == null)
                    {
                        AnalyticsController.Error(ErrorType.LoadAssetBunde, bundleRootPath + link);
                        OWEHelpers.Log("Fail to load asset bundle from the path: " + (bundleRootPath + link), true);
                    }
                    else
                    {
                        if (!loadedBundles.ContainsKey(link))
                        {
                            loadedBundles.Add(link, bundle);
                        }
                    }
                }

            }

            if (gameScene != null)
            {
                gameScene.SayLocationLoadProgress();
            }
        }

        /// <summary>
        /// Reads the asset called name and stores it under link in the matching per-cell cache when
        /// it has the expected type; a missing or wrongly typed asset only logs. An existing cache
        /// entry for link is kept unchanged.
        /// </summary>
        static IEnumerator LoadAssetFromBundle(AssetBundle bundle, string link, string name, AssetType type, Dictionary<string, Mesh> loadedMeshes, Dictionary<string, Material> loadedMaterials)
        {
            if (bundle != null)
            {
                AssetBundleRequest loader = bundle.LoadAssetAsync(name);
                while (!loader.isDone)
                {
                    if (isActive)
                    {
                        yield return 0f;
                    }
                    else
                    {
                        yield break;
                    }
                }

                if (type == AssetType.Mesh)
                {
                    if (!loadedMeshes.ContainsKey(link))
                    {
                        Mesh newMesh = loader.asset as Mesh;
                        if (newMesh != null)
                        {
                            loadedMeshes.Add(link, newMesh);
                        }
                        else
                        {

                            OWEHelpers.Log(link + " does not contains mesh data.", true);
                        }
                    }
                }
                else if (type == AssetType.Material)
                {
                    if (!loadedMaterials.ContainsKey(link))
                    {
                        Material newMaterial = loader.asset as Material;
                        if (newMaterial != null)
                        {
                            loadedMaterials.Add(link, newMaterial);
                        }
                        else
                        {
                            OWEHelpers.Log(link + " does not contains material data.", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the minimap texture and hands it to UIMinimapController as a sprite; a missing or
        /// non-texture asset only logs.
        /// </summary>
        static IEnumerator InstantiateMinimap(AssetBundle minimapBundle, string minimapLink, string minimapName, int _u, int _v)
        {
            AssetBundleRequest minimapLoad = minimapBundle.LoadAssetAsync(minimapName);
            while (!minimapLoad.isDone)
            {
                if (isActive)
                {
                    yield return 0f;
                }
                else
                {
                    yield break;
                }
            }

            Texture2D minimapTex = minimapLoad.asset as Texture2D;
            if (minimapTex != null)
            {
                // The sprite covers the whole texture with a centred pivot: a 256 by 256 texture
                // gives Rect(0,0,256,256) and pivot (0.5,0.5).
                Sprite minimapSpr = Sprite.Create(minimapTex, new Rect(0f, 0f, minimapTex.width, minimapTex.height), new Vector2(0.5f, 0.5f));

                UIMinimapController.AddLocationMinimap(minimapSpr, _u, _v);
            }
            else
            {
                OWEHelpers.Log("Texture from " + minimapLink + " is null.", true);
            }
        }


        /// <summary>
        /// Creates one entity of staticMeshType for a placed mesh. Scale is uniform and uses only
        /// the x component, so a scale of (2,3,4) draws at 2 on every axis. RenderBounds holds the
        /// mesh's local bounds, and LocalToWorld is left for the transform systems to compute.
        /// </summary>
        static void InstantiateMesh(int _u, int _v, Vector3 _position, Quaternion _rotation, Vector3 _scale, Mesh _mesh, Material _material)
        {
            Entity statEnt = manager.CreateEntity(staticMeshType);

            Translation transl = new Translation() { Value = new float3(_position.x, _position.y, _position.z) };
            Rotation rot = new Rotation() { Value = _rotation };
            Scale scl = new Scale() { Value = _scale.x };
            LocationPositionComponent pos = new LocationPositionComponent { u = _u, v = _v };

            RenderMesh renderer = new RenderMesh()
            {
                mesh = _mesh,
                material = _material,
                castShadows = UnityEngine.Rendering.ShadowCastingMode.On,
                receiveShadows = true,
            };

            // RenderMesh and LocationPositionComponent are shared components, so entities are
            // grouped by mesh, material and grid cell; DeleteOneLocation's filter selects on that
            // grouping.
            manager.SetSharedComponentData(statEnt, renderer);
            manager.SetComponentData(statEnt, transl);
            manager.SetComponentData(statEnt, rot);
            manager.SetComponentData(statEnt, scl);
            manager.SetSharedComponentData(statEnt, pos);
            manager.SetComponentData(statEnt, new RenderBounds { Value = _mesh.bounds.ToAABB() });
        }
    }
}
