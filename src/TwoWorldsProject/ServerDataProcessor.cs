/*
 * Mirrors server state, received as Sfs2X user variables and MMO item variables, into Unity ECS
 * entities in the default world and keeps them in step with later updates. Init must run first: it
 * caches the EntityManager, builds the archetypes and queries, and converts GameObject prefabs
 * into entity prefabs, and the static flags it reads decide which of these exist. The Add, Update
 * and Remove methods then find entities by setting a shared Id component as a query filter,
 * rewrite component data, and copy key values into GameData. Players, monsters, towers, bullets
 * and collectables each consist of a root entity plus instantiated geometry tagged with the same
 * Id, so every piece of one item can be found and destroyed together.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Transforms;
using Unity.Rendering;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Unity.Collections;

namespace TwoWorldsProject
{
    /// <summary>
    /// All state is static, so one set of archetypes, queries and prefab entities serves every
    /// caller. Each query is reused for many ids by overwriting its shared-component filter right
    /// before ToEntityArray. Every lookup in this class sets the filter and copies the result
    /// immediately, so a filter left over from an earlier call never affects a later one.
    /// </summary>
    public static class ServerDataProcessor
    {
        //BINARY DATA KEYS
        //general item
        private static string key_location_position_x = "x";
        /// <summary>
        /// Variable names read from Sfs2X users and MMO items; they must match the names the server
        /// writes. A name missing from an item reads as 0, false or "Unknown" through the Read
        /// helpers below, except in GetKind, which returns -1.
        /// </summary>
        private static string key_location_position_y = "y";
        private static string key_speed = "sp";
        private static string key_name = "n";
        private static string key_id = "i";
        private static string key_state = "st";
        private static string key_serverItem_kind = "sik";
        private static string key_serverItem_type = "sit";
        private static string key_targetLocation_x = "tlx";
        private static string key_targetLocation_y = "tly";
        private static string key_targetEnemy_type = "tet";
        private static string key_targetEnemy_id = "tei";
        //client person data
        private static string key_client_moveAngle = "ma";
        private static string key_client_isMove = "im";
        private static string key_client_modelIndex = "mi";
        private static string key_client_angle = "a";
        private static string key_client_fireCoolDown = "cd";

        /// <summary>
        /// Life, max life and radius names are shared by players, monsters and towers. The radius
        /// name also carries a bullet's damage radius in AddBullet(IMMOItem) and a collectable's
        /// pick-up radius in AddCollectable(IMMOItem).
        /// </summary>
        private static string key_person_life = "l";
        private static string key_person_maxLife = "ml";
        private static string key_person_radius = "r";

        //tower data
        private static string key_tower_monsterMinRadius = "tmmi";
        /// <summary>
        /// Tower radii are copied into TowerBattleRadiusComponent and also passed to
        /// GameData.UpdateTowerData.
        /// </summary>
        private static string key_tower_monsterMaxRadius = "tmma";
        private static string key_tower_atackRadius = "tar";

        //monster data
        private static string key_monster_damage = "md";
        /// <summary>
        /// Read only by SetMonsterEntityData into DamageComponent.
        /// </summary>
        private static string key_monster_damageRadius = "mdr";

        //bullet data
        private static string key_bullet_hostType = "bht";
        /// <summary>
        /// Host type decides where a bullet starts in AddBullet: 0 uses GameData.playerPositions, 1
        /// uses GameData.monsterPositions, and 2 places the bullet above its target when a delay is
        /// given.
        /// </summary>
        private static string key_bullet_hostId = "bhi";

        /// <summary>
        /// Each flag is checked only by the entry points that read it. AddPlayer and UpdatePlayer
        /// check processPlayers, AddMonster checks processMonsters, AddTower checks processTowers,
        /// and both AddBullet overloads check processBullets. Remove, life-update and
        /// minimal-update methods run whatever these flags hold.
        /// </summary>
        public static bool processPlayers = true;
        public static bool processMonsters = true;
        public static bool processTowers = true;
        public static bool processBullets = true;

        //ENTITY PARAMS
        private static EntityArchetype playerRootArchetype;
        /// <summary>
        /// Differs from playerRootArchetype only by PlayerLocationComponent. AddPlayer uses it for
        /// the user the network controller reports as mine.
        /// </summary>
        private static EntityArchetype myPlayerRootArchetype;

        /// <summary>
        /// Created only when initMonsterArchetype is set. AddMonster builds every monster root from
        /// it, and SetMonsterEntityData writes components to it without checking they exist.
        /// </summary>
        private static EntityArchetype monsterArchetype;

        private static EntityArchetype towerArchetype;

        private static EntityArchetype collectableArchetype;

        /// <summary>
        /// A bullet is split into up to four entities that share one IdBulletComponent. The root
        /// holds host and radius. The move part is interpolated toward the target and parents the
        /// visual. The ballistic part, for type 1 only, sits between the move part and the visual.
        /// The static target-area marker, for types 1 and 2, is parented to the root.
        /// </summary>
        private static EntityArchetype bulletRootPartArchetype;
        private static EntityArchetype bulletStaticPartArchetype;
        private static EntityArchetype bulletMovePartArchetype;
        private static EntityArchetype bulletMoveBallisticPartArchetype;

        /// <summary>
        /// Blocker entities carry only BlockerComponent, with a duration and a start time written
        /// by CreateBlocker.
        /// </summary>
        private static EntityArchetype blockerArchetype;

        //queries
        private static EntityQuery playerRootGroup;
        /// <summary>
        /// Besides the root queries, the "AllEntities", "Geometry" and "Visual" queries match
        /// pieces of instantiated prefabs. They rely on AddGeoToEntity, SetBulletData,
        /// EmitVisualTower and CreateCollectable adding the owner's Id to every linked child.
        /// </summary>
        private static EntityQuery playerAllEntitiesGroup;
        private static EntityQuery playerGeometryGroup;
        private static EntityQuery myPlayerRootGroup;

        private static EntityQuery monsterGroup;
        private static EntityQuery monsterAllEntitiesGroup;
        private static EntityQuery monsterGeometryGroup;
        private static EntityQuery monsterAtackAnimatorGroup;

        /// <summary>
        /// Public, so code outside this class can query bullet parts through the same component
        /// sets. RemoveBullet sets their filters here in a fixed order.
        /// </summary>
        public static EntityQuery bulletRootGroup;
        public static EntityQuery bulletStaticGroup;
        public static EntityQuery bulletVisualGroup;
        public static EntityQuery bulletMoveGroup;
        public static EntityQuery bulletMoveBallisticGroup;

        /// <summary>
        /// towerGroup matches roots built from towerArchetype. towerVisualGroup needs
        /// NonUniformScale, which that archetype lacks, so it finds only instantiated tower
        /// geometry.
        /// </summary>
        private static EntityQuery towerGroup;
        private static EntityQuery towerVisualGroup;

        /// <summary>
        /// collectableVisualGroup needs only Translation, Rotation and the id, so besides geometry
        /// it also matches a collectable root.
        /// </summary>
        private static EntityQuery collectableGroup;
        private static EntityQuery collectableVisualGroup;

        /// <summary>
        /// Created only when initBlockerEntiy is set, together with blockerArchetype.
        /// </summary>
        public static EntityQuery blockerGroup;

        //PARAMS
        private static EntityManager manager;

        /// <summary>
        /// Root of the local player. It is valid only while myPlayerEntityExist is true.
        /// SetPlayerEntityData sets the flag, RemovePlayer for GameData.myId and ClearEntities
        /// reset it, and every local-input method checks it before touching the entity.
        /// </summary>
        private static Entity myPlayerEntity;
        private static bool myPlayerEntityExist = false;
        /// <summary>
        /// Model index of the local player. It chooses which aim marker SetPlayerEntityData creates
        /// and whether SetMyPlayerCursor moves that marker.
        /// </summary>
        private static int myModelIndex;

        /// <summary>
        /// Aim marker of the local player, instantiated from targetType01Entity for model 0 or from
        /// targetType02Entity for model 1. setTarget becomes true once either one exists.
        /// </summary>
        private static Entity targetEntity;
        private static Entity targetPathEntity;
        private static Mesh pathMesh;
        private static bool setTarget;
        private static Entity targetType01Entity;
        private static Entity targetType02Entity;
        /// <summary>
        /// True only after Init converted the target, flash and bullet prefabs. Otherwise those
        /// fields hold default entities.
        /// </summary>
        private static bool isTargetPrefabInit = false;

        /// <summary>
        /// Prefab entities for muzzle flashes and bullet visuals. CreateFlash and SetBulletData
        /// pick between index 0 and 1 using the flash or bullet type.
        /// </summary>
        private static Entity flash0Entity;
        private static Entity flash1Entity;
        private static Entity bullet0Entity;
        private static Entity bullet1Entity;

        /// <summary>
        /// Converted unit and monster prefabs. unitEntitiesArray holds both units indexed by model
        /// index, and monsterEntitiesArray holds only the monster, used with index 0.
        /// </summary>
        private static Entity unit0Entity;
        private static Entity unit1Entity;
        private static Entity monsterEntity;

        /// <summary>
        /// Index in this list equals index in the prefab array given to Init, so a tower's server
        /// type selects its prefab in EmitVisualTower.
        /// </summary>
        private static List<Entity> towerPrefabEntities;

        /// <summary>
        /// Indexed by collectable type. CreateCollectable attaches geometry only when the type is
        /// below Count.
        /// </summary>
        private static List<Entity> collectablePrefabEntities;

        private static Entity[] unitEntitiesArray;
        private static Entity[] monsterEntitiesArray;
        /// <summary>
        /// Public and stored whatever initBulletArchetype holds.
        /// </summary>
        public static Mesh[] bulletMeshes;
        private static Mesh[] playerMeshes;
        private static Material playerMaterial;
        private static Mesh bulletTargetAreaMesh;
        private static Material bulletTargetAreaMaterial;
        private static Material bulletTargetPathMaterial;
        private static Material[] unitMaterials;
        private static Material[] unitDissolveMaterials;

        /// <summary>
        /// Scene controller told about the local player's spawn through SayEmitMyPlayer.
        /// </summary>
        private static GameSceneController game;

        /// <summary>
        /// Conversion settings bound to the default world, so every converted prefab lands in the
        /// same world as the entities built from archetypes.
        /// </summary>
        private static GameObjectConversionSettings settings;

        /// <summary>
        /// Per-axis bounds for the random spin speeds given to CollectableAnimatorComponent
        /// children in CreateCollectable.
        /// </summary>
        private static float3 collectableAnimatorMin, collectableAnimatorMax;

        //PALYER CONSTS
        public static bool initPlayerEntiy = true;
        public static bool initMonsterEntiy= true;
        public static bool initTowerEntiy= true;
        public static bool initBlockerEntiy = true;
        public static bool initPlayerArchetype = true;
        public static bool initMonsterArchetype = true;
        public static bool initBulletArchetype = true;
        public static bool initTowerArchetype = true;
        public static bool initPrefabs = false;

        /// <summary>
        /// Number of root entities AddPlayer creates for each user. Every per-id lookup then
        /// returns all of them, and update methods loop over every copy.
        /// </summary>
        public static int playerEntitiesCopies = 1;
        /// <summary>
        /// When false, AddGeoToEntity skips the walk over linked children. No look entity is found,
        /// no id is added to the children, and no dissolve setup is done.
        /// </summary>
        public static bool useChildrenSearh = true;
        public static bool addGeoToEntity = true;
        /// <summary>
        /// Left false by default. While false, AddGeoToEntity works on a default entity instead of
        /// instantiating a model.
        /// </summary>
        public static bool usePlayerGeo;
        /// <summary>
        /// When false, SetPlayerEntityData skips writing the id, tag, state, model, move, shooter,
        /// radius, life, position and translation data. The root then keeps the default id it was
        /// created with, so id-filtered lookups do not find it.
        /// </summary>
        public static bool assignPlayerEntitesData = true;
        /// <summary>
        /// When true, Init gives the unit prefabs Parent and LocalToParent, so AddGeoToEntity can
        /// attach each instance under its player root.
        /// </summary>
        public static bool addToPlayerGeoComponents = false;

        //INIT
        public static void Init(GameSceneController gameLink, Mesh[] _monsterMeshes, Mesh[] _bulletMeshes, GameObject[] _towerPrefabs, GameObject[] _collectablePrefabs, Material[] _unitMats, Material[] _unitDissMats, GameObject target01, GameObject target02, Mesh _bulletTargetAreaMesh, Material _bulletTargetAreaMaterial, Material _bulletTargetPathMaterial, GameObject flash0, GameObject flash1, GameObject bullet0, GameObject bullet1, GameObject unit0, GameObject unit1, GameObject monster, Vector3 _collectableAnimatorMin, Vector3 _collectableAnimatorMax)
        {
            // Everything below uses the default injection world. That world must exist before Init
            // runs, and every other public method here relies on the fields Init fills.
            manager = World.DefaultGameObjectInjectionWorld.EntityManager;
            settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, null);
            unitMaterials = _unitMats;
            unitDissolveMaterials = _unitDissMats;
            // Copied into float3 so CreateCollectable can pass each axis straight to Random.Range.
            collectableAnimatorMin = new float3(_collectableAnimatorMin.x, _collectableAnimatorMin.y, _collectableAnimatorMin.z);
            collectableAnimatorMax = new float3(_collectableAnimatorMax.x, _collectableAnimatorMax.y, _collectableAnimatorMax.z);

            // Parent and LocalToParent are added to the prefab so that every instance already has
            // them. AddGeoToEntity then only has to set Parent to the monster root.
            if (initMonsterEntiy)
            {
                //create monster entity
                monsterEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(monster, settings);
                manager.AddComponentData(monsterEntity, new LocalToParent { });
                manager.AddComponentData(monsterEntity, new Parent { });
                monsterEntitiesArray = new Entity[] { monsterEntity };
            }

            //archetypes
            if (initMonsterArchetype)
            {
                // The same array builds both the archetype and monsterGroup, so that query matches
                // every root created from monsterArchetype. Because IdMonsterComponent is a shared
                // component, the query can be narrowed to one monster with
                // SetSharedComponentFilter.
                ComponentType[] monsterComponents = new ComponentType[]
                {
                    typeof(MonsterTagComponent),
                    typeof(DamageComponent),

                    typeof(LifeComponent),
                    typeof(SpeedComponent),
                    typeof(StateComponent),
                    typeof(TargetComponent),
                    typeof(LookComponent),

                    typeof(IdMonsterComponent),
                    typeof(RadiusComponent),
                    typeof(ServeredItemComponent),
                    typeof(ServeredItemPositionComponent),

                    typeof(Unity.Transforms.Translation),
                    typeof(Unity.Transforms.Rotation),
                    typeof(Unity.Transforms.Scale),
                    typeof(Unity.Transforms.LocalToWorld)
                };

                monsterArchetype = manager.CreateArchetype(monsterComponents);

                //queries
                monsterGroup = manager.CreateEntityQuery(monsterComponents);

                // Needs only the id, Translation and Rotation. It matches the monster root and
                // every geometry child that received the id in AddGeoToEntity and carries those
                // transforms, which is why RemoveMonster uses it to tag all pieces.
                monsterAllEntitiesGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdMonsterComponent),
                    typeof(Unity.Transforms.Translation),
                    typeof(Unity.Transforms.Rotation)
                });

                // Matches geometry children that can dissolve: they need a material index, a
                // DissolveComponent and a RenderMesh for ActionDissolveEffect to swap the
                // material.
                monsterGeometryGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdMonsterComponent),
                    typeof(MaterialIndexComponent),
                    typeof(DissolveComponent),

                    typeof(RenderMesh),
                    typeof(Unity.Rendering.RenderBounds)
                });

                // Children carrying MonsterAtackAnimatorComponent. StartMonsterAtack restarts them
                // by id.
                monsterAtackAnimatorGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdMonsterComponent),
                    typeof(MonsterAtackAnimatorComponent)
                });
            }
            else
            {
                // Without the full archetype, both lookups fall back to any entity carrying the
                // monster id. monsterArchetype, monsterGeometryGroup and monsterAtackAnimatorGroup
                // are not created in this branch.
                monsterGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdMonsterComponent)
                });

                monsterAllEntitiesGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdMonsterComponent)
                });
            }

            if (initBulletArchetype)
            {
                // Root part: identity, host, damage radius and a transform, with no mesh.
                // RemoveBullet finds it through bulletRootGroup, and AddBullet also uses that
                // query to skip ids that already exist.
                ComponentType[] bulletRootPartComponents = new ComponentType[]
                {
                     typeof(BulletTagComponent),
                     typeof(IdBulletComponent),

                     typeof(ServeredItemComponent),
                     typeof(RadiusComponent),
                     typeof(HostComponent),

                     typeof(Unity.Transforms.Translation),
                     typeof(Unity.Transforms.Rotation),
                     typeof(Unity.Transforms.Scale),
                     typeof(Unity.Transforms.LocalToWorld)
                };

                // Static part: the drawn target-area marker. It has RenderMesh and sits under the
                // root through Parent and LocalToParent.
                ComponentType[] bulletStaticPartComponents = new ComponentType[]
                {
                     typeof(BulletTagComponent),
                     typeof(IdBulletComponent),

                     typeof(Unity.Rendering.RenderMesh),
                     typeof(Unity.Rendering.RenderBounds),

                     typeof(Unity.Transforms.Translation),
                     typeof(Unity.Transforms.Rotation),
                     typeof(Unity.Transforms.Scale),
                     typeof(Unity.Transforms.LocalToWorld),
                     typeof(Unity.Transforms.Parent),
                     typeof(Unity.Transforms.LocalToParent)
                };

                // Move part: speed, interpolated position, target and look data.
                // BulletChildGOComponent records whether a pooled effect is linked instead of ECS
                // geometry.
                ComponentType[] bulletMovePartComponents = new ComponentType[]
                {
                             typeof(BulletTagComponent),
                             typeof(IdBulletComponent),

                             typeof(BulletChildGOComponent),
                             typeof(SpeedComponent),
                             typeof(ServeredItemPositionComponent),

                             typeof(ServeredItemComponent),
                             typeof(TargetComponent),
                             typeof(LookComponent),

                             typeof(Unity.Transforms.Translation),
                             typeof(Unity.Transforms.Rotation),
                             typeof(Unity.Transforms.Scale),
                             typeof(Unity.Transforms.LocalToWorld)
                };

                // Ballistic part: holds only BulletBallisticComponent plus a transform under the
                // move part. The type 1 visual hangs below it.
                ComponentType[] bulletMoveBallisticPartComponents = new ComponentType[]
                {
                             typeof(BulletTagComponent),
                             typeof(IdBulletComponent),

                             typeof(BulletBallisticComponent),

                             typeof(Unity.Transforms.Translation),
                             typeof(Unity.Transforms.Rotation),
                             typeof(Unity.Transforms.Scale),
                             typeof(Unity.Transforms.LocalToWorld),
                             typeof(Unity.Transforms.Parent),
                             typeof(Unity.Transforms.LocalToParent)
                };

                bulletRootPartArchetype = manager.CreateArchetype(bulletRootPartComponents);
                bulletStaticPartArchetype = manager.CreateArchetype(bulletStaticPartComponents);
                bulletMovePartArchetype = manager.CreateArchetype(bulletMovePartComponents);
                bulletMoveBallisticPartArchetype = manager.CreateArchetype(bulletMoveBallisticPartComponents);

                //queries
                bulletRootGroup = manager.CreateEntityQuery(bulletRootPartComponents);
                bulletStaticGroup = manager.CreateEntityQuery(bulletStaticPartComponents);
                bulletMoveGroup = manager.CreateEntityQuery(bulletMovePartComponents);
                bulletMoveBallisticGroup = manager.CreateEntityQuery(bulletMoveBallisticPartComponents);

                // Needs NonUniformScale, which none of the four part archetypes include. It
                // therefore finds instantiated bullet geometry that carries the bullet id, not the
                // parts built from archetypes.
                bulletVisualGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdBulletComponent),
                    typeof(Unity.Transforms.Translation),
                    typeof(Unity.Transforms.Rotation),
                    typeof(Unity.Transforms.NonUniformScale)
                });
            }

            //bullet meshes
            bulletMeshes = _bulletMeshes;
            bulletTargetAreaMesh = _bulletTargetAreaMesh;
            bulletTargetAreaMaterial = _bulletTargetAreaMaterial;
            bulletTargetPathMaterial = _bulletTargetPathMaterial;

            // Towers also need the tower prefab list below. AddTower builds every root from this
            // archetype.
            if (initTowerArchetype)
            {
                ComponentType[] towerComponents = new ComponentType[]
               {
                     typeof(TowerTagComponent),
                     typeof(IdTowerComponent),

                     typeof(ServeredItemComponent),
                     typeof(LifeComponent),
                     typeof(RadiusComponent),
                     typeof(ServeredItemPositionComponent),
                     typeof(TowerBattleRadiusComponent),

                     typeof(Unity.Transforms.Translation),
                     typeof(Unity.Transforms.Rotation),
                     typeof(Unity.Transforms.Scale),
                     typeof(Unity.Transforms.LocalToWorld)
               };

                towerArchetype = manager.CreateArchetype(towerComponents);

                towerGroup = manager.CreateEntityQuery(towerComponents);
            }

            // Collectables are set up whatever the init flags hold, so AddCollectable and
            // CreateCollectable work after any Init call.
            ComponentType[] collectableComponents = new ComponentType[]
            {
                     typeof(CollectableTagComponent),
                     typeof(IdCollectableComponent),

                     typeof(ServeredItemComponent),
                     typeof(RadiusComponent),
                     typeof(ServeredItemPositionComponent),

                     typeof(Unity.Transforms.Translation),
                     typeof(Unity.Transforms.Rotation),
                     typeof(Unity.Transforms.Scale),
                     typeof(Unity.Transforms.LocalToWorld)
            };

            collectableArchetype = manager.CreateArchetype(collectableComponents);

            collectableGroup = manager.CreateEntityQuery(collectableComponents);

            //TOWERS
            if (initTowerEntiy)
            {
                // The list is rebuilt on every Init. Each converted prefab gets Parent and
                // LocalToParent so EmitVisualTower can attach an instance to a tower root.
                towerPrefabEntities = new List<Entity>();
                for (int i = 0; i < _towerPrefabs.Length; i++)
                {
                    towerPrefabEntities.Add(GameObjectConversionUtility.ConvertGameObjectHierarchy(_towerPrefabs[i], settings));
                    manager.AddComponentData(towerPrefabEntities[i], new LocalToParent { });
                    manager.AddComponentData(towerPrefabEntities[i], new Parent { });
                }

                // Created only inside the tower branch. RemoveVisualTower, called from
                // UpdateTowerLife and RemoveTower, depends on it.
                towerVisualGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(Unity.Transforms.Translation),
                    typeof(Unity.Transforms.Rotation),
                    typeof(Unity.Transforms.NonUniformScale),
                    typeof(IdTowerComponent)
                });
            }

            //COLL
            collectablePrefabEntities = new List<Entity>();
            for (int i = 0; i < _collectablePrefabs.Length; i++)
            {
                collectablePrefabEntities.Add(GameObjectConversionUtility.ConvertGameObjectHierarchy(_collectablePrefabs[i], settings));
                manager.AddComponentData(collectablePrefabEntities[i], new LocalToParent { });
                manager.AddComponentData(collectablePrefabEntities[i], new Parent { });
            }

            collectableVisualGroup = manager.CreateEntityQuery(new ComponentType[]
            {
                typeof(Unity.Transforms.Translation),
                typeof(Unity.Transforms.Rotation),
                typeof(IdCollectableComponent)
            });

            // No local player exists right after Init, so local-input calls do nothing until
            // SetPlayerEntityData runs for the user that is mine.
            myPlayerEntityExist = false;

            game = gameLink;

            //BLOCK
            if (initBlockerEntiy)
            {
                // Single-component archetype. CreateBlocker fills in the data.
                ComponentType[] blockerComponents = new ComponentType[]
                {
                    typeof(BlockerComponent),
                };

                blockerArchetype = manager.CreateArchetype(blockerComponents);

                blockerGroup = manager.CreateEntityQuery(blockerComponents);
            }

            if (initPlayerEntiy)
            {
                // Unit prefabs at index 0 and 1 match the model index read from the user, which
                // AddGeoToEntity uses to pick one.
                unit0Entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(unit0, settings);
                unit1Entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(unit1, settings);

                // Off by default. Then the unit prefabs have no Parent, and AddGeoToEntity's
                // Parent step does nothing for players.
                if (addToPlayerGeoComponents)
                {
                    manager.AddComponentData(unit0Entity, new LocalToParent { });
                    manager.AddComponentData(unit1Entity, new LocalToParent { });
                    manager.AddComponentData(unit0Entity, new Parent { });
                    manager.AddComponentData(unit1Entity, new Parent { });
                }
                unitEntitiesArray = new Entity[] { unit0Entity, unit1Entity };
            }
            else
            {
                // An empty model array makes AddGeoToEntity's bounds check fail for every player,
                // so no player geometry is attached.
                unitEntitiesArray = new Entity[0];
            }

            if (initPlayerArchetype)
            {
                //player components
                ComponentType[] playerRootComponents = new ComponentType[]
                {
                    typeof(PlayerTagComponent),

                    typeof(IdPlayerComponent),
                    typeof(ServeredItemPositionComponent),

                    typeof(LifeComponent),
                    typeof(SpeedComponent),
                    typeof(StateComponent),
                    typeof(RadiusComponent),

                    typeof(PlayerModelComponent),
                    typeof(PlayerMoveComponent),
                    typeof(ShooterComponent),

                    typeof(PlayerRootToChildrensComponent),

                    typeof(Unity.Transforms.Translation),
                    typeof(Unity.Transforms.Rotation),
                    typeof(Unity.Transforms.Scale),
                    typeof(Unity.Transforms.LocalToWorld)
                };

                // Same as the player root plus PlayerLocationComponent, which only the local
                // player's root carries.
                ComponentType[] myPlayerRootComponents = new ComponentType[]
                {
                    typeof(PlayerTagComponent),

                    typeof(IdPlayerComponent),
                    typeof(ServeredItemPositionComponent),

                    typeof(LifeComponent),
                    typeof(SpeedComponent),
                    typeof(StateComponent),
                    typeof(RadiusComponent),

                    typeof(PlayerModelComponent),
                    typeof(PlayerMoveComponent),
                    typeof(ShooterComponent),

                    typeof(PlayerLocationComponent),
                    typeof(PlayerRootToChildrensComponent),

                    typeof(Unity.Transforms.Translation),
                    typeof(Unity.Transforms.Rotation),
                    typeof(Unity.Transforms.Scale),
                    typeof(Unity.Transforms.LocalToWorld)
                };

                playerRootArchetype = manager.CreateArchetype(playerRootComponents);

                myPlayerRootArchetype = manager.CreateArchetype(myPlayerRootComponents);

                playerRootGroup = manager.CreateEntityQuery(playerRootComponents);

                myPlayerRootGroup = manager.CreateEntityQuery(myPlayerRootComponents);

                // Matches every entity tagged with a player id that also has Translation and
                // Rotation: roots and geometry children alike. RemovePlayer destroys them all
                // through it.
                playerAllEntitiesGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdPlayerComponent),
                    typeof(Unity.Transforms.Translation),
                    typeof(Unity.Transforms.Rotation)
                });

                // Player geometry able to dissolve. CheckPlayerDeadEvent and
                // ResurectEffectDissolvePlayer drive ActionDissolveEffect on these entities.
                playerGeometryGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdPlayerComponent),
                    typeof(MaterialIndexComponent),
                    typeof(DissolveComponent),

                    typeof(RenderMesh),
                    typeof(Unity.Rendering.RenderBounds)
                });
            }
            else
            {
                // Fallback when player archetypes are off: both lookups match any entity with a
                // player id. Only an id-only archetype is made for the local player, and
                // playerRootArchetype is not created.
                playerRootGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdPlayerComponent),
                });

                myPlayerRootGroup = manager.CreateEntityQuery(new ComponentType[]
                {
                    typeof(IdPlayerComponent),
                });

                myPlayerRootArchetype = manager.CreateArchetype(new ComponentType[]
                {
                    typeof(IdPlayerComponent),
                });
            }

            //additional prefabs
            if (initPrefabs)
            {
                // Aim markers, flashes and bullet visuals are converted only when initPrefabs is
                // set, which is false by default.
                targetType01Entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(target01, settings);
                
                targetType02Entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(target02, settings);

                flash0Entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(flash0, settings);
                flash1Entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(flash1, settings);

                // Flashes and bullets are parented at runtime, to a look entity in CreateFlash and
                // to a bullet part in SetBulletData, so they need Parent and LocalToParent on
                // every instance.
                manager.AddComponentData(flash0Entity, new LocalToParent { });
                manager.AddComponentData(flash1Entity, new LocalToParent { });
                manager.AddComponentData(flash0Entity, new Parent { });
                manager.AddComponentData(flash1Entity, new Parent { });

                bullet0Entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(bullet0, settings);
                bullet1Entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(bullet1, settings);

                manager.AddComponentData(bullet0Entity, new LocalToParent { });
                manager.AddComponentData(bullet1Entity, new LocalToParent { });
                manager.AddComponentData(bullet0Entity, new Parent { });
                manager.AddComponentData(bullet1Entity, new Parent { });

                // SetPlayerEntityData checks this flag before it instantiates the model 1 aim
                // marker.
                isTargetPrefabInit = true;
                
            }
            else
            {
                // Every prefab field is reset to the default entity, so no field keeps an entity
                // from an earlier Init.
                isTargetPrefabInit = false;
                targetType01Entity = new Entity();
                targetType02Entity = new Entity();

                flash0Entity = new Entity();
                flash1Entity = new Entity();
                bullet0Entity = new Entity();
                bullet1Entity = new Entity();
            }
        }

        /// <summary>
        /// Emptying the model array first makes AddGeoToEntity attach no player geometry until Init
        /// runs again. Then every entity in the world is destroyed.
        /// </summary>
        public static void ClearData()
        {
            unitEntitiesArray = new Entity[0];
            ClearEntities();
        }

        /// <summary>
        /// Destroys every entity in the world, including the prefab entities converted by Init.
        /// Items added afterwards have no geometry or prefabs to instantiate until Init is called
        /// again.
        /// </summary>
        private static void ClearEntities()
        {
            //player
            myPlayerEntityExist = false;
            // A default EntityManager means Init never ran, so there is nothing to destroy and the
            // call only clears the local-player flag.
            if (manager != default(EntityManager))
            {
                // The array is allocated Persistent and disposed right after DestroyEntity.
                var allEntities = manager.GetAllEntities(Allocator.Persistent);
                manager.DestroyEntity(allEntities);
                allEntities.Dispose();
            }
        }

        /// <summary>
        /// Returns -1 when the kind variable is absent, unlike ReadInt's 0, so callers can tell a
        /// missing kind from kind 0.
        /// </summary>
        public static int GetKind(IMMOItem item)
        {
            int kind = -1;

            if (item.ContainsVariable(key_serverItem_kind))
            {
                 kind = item.GetVariable(key_serverItem_kind).GetIntValue();
            }

            return kind;
        }

        /// <summary>
        /// The server value is read as a double and narrowed to float. A missing variable gives 0,
        /// so for example a missing radius yields a zero scale in AddGeoToEntity.
        /// </summary>
        private static float ReadFloat(IMMOItem item, string key)
        {
            if (item.ContainsVariable(key))
                return (float)item.GetVariable(key).GetDoubleValue();
            else
                return 0;
        }

        /// <summary>
        /// User overload with the same rules as the item version.
        /// </summary>
        private static float ReadFloat(User user, string key)
        {
            if (user.ContainsVariable(key))
                return (float)user.GetVariable(key).GetDoubleValue();
            else
                return 0;
        }

        /// <summary>
        /// Missing variables read as 0. Ids, types and life therefore default to 0, and a missing
        /// life makes the item count as dead wherever life &lt;= 0 is tested.
        /// </summary>
        private static int ReadInt(IMMOItem item, string key)
        {
            if (item.ContainsVariable(key))
                return item.GetVariable(key).GetIntValue();
            else
                return 0;
        }

        /// <summary>
        /// User overload of ReadInt with the same default.
        /// </summary>
        private static int ReadInt(User user, string key)
        {
            if (user.ContainsVariable(key))
                return user.GetVariable(key).GetIntValue();
            else
                return 0;
        }

        /// <summary>
        /// "Unknown" is the fallback name, and it is passed on to GameData like any real name.
        /// </summary>
        private static string ReadString(IMMOItem item, string key)
        {
            if (item.ContainsVariable(key))
                return item.GetVariable(key).GetStringValue();
            else
                return "Unknown";
        }

        /// <summary>
        /// User overload with the same "Unknown" fallback.
        /// </summary>
        private static string ReadString(User user, string key)
        {
            if (user.ContainsVariable(key))
                return user.GetVariable(key).GetStringValue();
            else
                return "Unknown";
        }

        /// <summary>
        /// Missing flags read as false.
        /// </summary>
        private static bool ReadBool(IMMOItem item, string key)
        {
            return item.ContainsVariable(key) ? item.GetVariable(key).GetBoolValue() : false;
        }

        /// <summary>
        /// User overload with the same false default.
        /// </summary>
        private static bool ReadBool(User user, string key)
        {
            return user.ContainsVariable(key) ? user.GetVariable(key).GetBoolValue() : false;
        }

        //PLAYER
        //GET PLAYER ENTITIES BY ID
        private static NativeArray<Entity> GetPlayerEntitiesById(int playerId)
        {
            // The local player is looked up through myPlayerRootGroup and everyone else through
            // playerRootGroup. playerRootGroup's components are a subset, so it would match the
            // local root too. The returned array is Persistent, and every caller disposes it.
            NativeArray<Entity> result;
            if (playerId == GameData.myId)
            {
                myPlayerRootGroup.SetSharedComponentFilter(new IdPlayerComponent { id = playerId });
                result = myPlayerRootGroup.ToEntityArray(Allocator.Persistent);
            }
            else
            {
                playerRootGroup.SetSharedComponentFilter(new IdPlayerComponent { id = playerId });
                result = playerRootGroup.ToEntityArray(Allocator.Persistent);
            }

            return result;
        }

        //ADD PLAYER GEO TO ROOT
        private static Entity AddGeoToEntity(Entity[] modelsArray, int index, Entity root, float radius, IdPlayerComponent playerId, IdMonsterComponent monsterId, bool usePlayer)
        {
            // Geometry is added only when the global switch is on and the index exists in
            // modelsArray. Otherwise the default entity is returned and the root gets no children.
            if (addGeoToEntity && index < modelsArray.Length)
            {
                Entity entity;
                // Instantiate copies the prefab together with its LinkedEntityGroup, giving this
                // root its own geometry.
                if (usePlayerGeo)
                    entity = manager.Instantiate(modelsArray[index]);
                else
                    entity = new Entity();

                 // Parent is set only when the instance has it. The monster prefab always does;
                 // unit prefabs do only when addToPlayerGeoComponents was set during Init.
                 if (manager.HasComponent<Parent>(entity))
                    manager.SetComponentData(entity, new Parent { Value = root });

                // Geometry is sized from the server radius: a radius of 3 gives Scale 1.5, and a
                // missing radius reads as 0 and gives Scale 0.
                float scale = radius / 2f;

                if (manager.HasComponent<Scale>(entity))
                    manager.SetComponentData(entity, new Scale { Value = scale });

                //animator
                if (manager.HasComponent<PlayerModelAnimatorComponent>(entity))
                {
                    var data = manager.GetComponentData<PlayerModelAnimatorComponent>(entity);
                    manager.SetComponentData(entity, new PlayerModelAnimatorComponent
                    {
                        height = data.height,
                        heightDelta = data.heightDelta,
                        heightFrequency = data.heightFrequency,
                        rotateLimit = data.rotateLimit,
                        timeShift = UnityEngine.Random.Range(0, 100f),
                        xAngleDelta = data.xAngleDelta,
                        xAngleFrequency = data.xAngleFrequency,
                        xShift = data.xShift,
                        zAngleDelta = data.zAngleDelta,
                        zAngleFrequency = data.zAngleFrequency,
                        zShift = data.zShift
                    });
                }

                // Stays the default entity when children are not searched or no child has a
                // LookComponent.
                Entity lookEntity = new Entity();
                //search look entity
                if (useChildrenSearh && manager.HasComponent<LinkedEntityGroup>(entity))
                {
                    // The buffer is copied into a NativeArray first because adding a shared
                    // component is a structural change, which invalidates a DynamicBuffer. The
                    // copy is disposed after the loop.
                    var buffer = manager.GetBuffer<LinkedEntityGroup>(entity);
                    NativeArray<Entity> children = buffer.Reinterpret<Entity>().ToNativeArray(Allocator.TempJob);
                    for (int i = 0; i < children.Length; i++)
                    {
                        // If several children have a LookComponent, the last one in the buffer
                        // wins.
                        if (manager.HasComponent<LookComponent>(children[i]))
                            lookEntity = children[i];

                        //id setting
                        if (usePlayer)
                            manager.AddSharedComponentData(children[i], playerId);
                        else
                            manager.AddSharedComponentData(children[i], monsterId);

                        //diss
                        if (manager.HasComponent<MaterialIndexComponent>(children[i]) && manager.HasComponent<RenderMesh>(children[i]) && manager.HasComponent<DissolveComponent>(children[i]))
                        {
                            // The stored index selects from unitDissolveMaterials, so it must be
                            // within that array's bounds.
                            int materialIndex = manager.GetComponentData<MaterialIndexComponent>(children[i]).index;

                            //material
                            Material dissolveMaterial = new Material(unitDissolveMaterials[materialIndex]);
                            dissolveMaterial.SetFloat("_DissLevel", 1);

                            RenderMesh mesh = manager.GetSharedComponentData<RenderMesh>(children[i]);
                            // RenderMesh is a shared component, so it is rebuilt with the new
                            // material while the mesh, layer, submesh and receive-shadow setting
                            // are kept.
                            manager.SetSharedComponentData(children[i], new RenderMesh
                            {
                                castShadows = UnityEngine.Rendering.ShadowCastingMode.Off,
                                layer = mesh.layer,
                                material = dissolveMaterial,
                                mesh = mesh.mesh,
                                receiveShadows = mesh.receiveShadows,
                                subMesh = mesh.subMesh
                            });

                            DissolveComponent source = manager.GetComponentData<DissolveComponent>(children[i]);
                            manager.SetComponentData(children[i], new DissolveComponent
                            {
                                dissolveDirection = false,
                                dissolveSpeed = source.dissolveSpeed,
                                isActive = true
                            });
                        }

                        //if monster - point0
                        if (!usePlayer && manager.HasComponent<MonsterAtackAnimatorComponent>(children[i]))
                        {
                            MonsterAtackAnimatorComponent data = manager.GetComponentData<MonsterAtackAnimatorComponent>(children[i]);
                            manager.SetComponentData(children[i], new Rotation { Value = quaternion.Euler(0, data.point0, 0) });
                        }
                    }
                    // Frees the TempJob copy of the child list.
                    children.Dispose();
                }

                //set root data
                if (manager.HasComponent<PlayerRootToChildrensComponent>(root))
                    manager.SetComponentData(root, new PlayerRootToChildrensComponent
                    {
                        lookEntity = lookEntity,
                        geoRootEntity = entity
                    });

                // The look entity is returned and, when the root has
                // PlayerRootToChildrensComponent, also stored there together with the geometry
                // root. Monster roots lack that component, so for monsters the link exists only in
                // this return value, which SetMonsterEntityData does not keep.
                return lookEntity;
            }
            else
            {
                return new Entity();
            }
        }

        //SET PLAYER DATA
        private static float3 SetPlayerEntityData(Entity e, User user, bool isNew)
        {
            //user data
            //read params
            int playerId = user.Id;
            // The name is forwarded to GameData at the end of the method for both new and existing
            // players.
            string name = ReadString(user, key_name);
            IdPlayerComponent idPlayerData = new IdPlayerComponent
            {
                id = playerId
            };

            PlayerTagComponent tagData = new PlayerTagComponent
            {
                id = playerId
            };

            // Server x and y map to world x and z. Height is always 0 here.
            float3 position = new float3(ReadFloat(user, key_location_position_x), 0f, ReadFloat(user, key_location_position_y));

            int life = ReadInt(user, key_person_life);
            int maxLife = ReadInt(user, key_person_maxLife);
            bool isMove = ReadBool(user, key_client_isMove);
            // isLocalMove starts equal to the server's isMove. For the local player,
            // StartLocalMoving and StopLocalMoving later change only that local flag.
            StateComponent statusData = new StateComponent
            {
                isMove = isMove,
                isLocalMove = isMove,
                isDead = life <= 0,
                isActive = true
            };

            RadiusComponent radiusComponent = new RadiusComponent
            {
                radius = ReadFloat(key: key_person_radius, user: user)
            };

            // The model index selects the unit prefab in AddGeoToEntity and, for the local player,
            // the aim marker type.
            int modelIndex = ReadInt(user, key_client_modelIndex);

            PlayerModelComponent model = new PlayerModelComponent
            {
                modelIndex = modelIndex
            };

            float angle = ReadFloat(user, key_client_angle);

            PlayerMoveComponent playerMove = new PlayerMoveComponent
            {
                moveAngle = ReadFloat(user, key_client_moveAngle),
            };

            // The cooldown is stored on ShooterComponent and, for the local player, also passed to
            // SayEmitMyPlayer.
            ShooterComponent shooter = new ShooterComponent
            {
                fireColDawn = ReadFloat(user, key_client_fireCoolDown)
            };

            //PLAYER ROOT
            Scale scale = new Scale { Value = 1f };

            // The shared id is set or added depending on whether the entity already has it. Roots
            // from either player archetype already do, so Set is the usual path.
            if (assignPlayerEntitesData)
            {
                if (manager.HasComponent<IdPlayerComponent>(e))
                    manager.SetSharedComponentData(e, idPlayerData);
                else
                    manager.AddSharedComponentData(e, idPlayerData);
            }

            //if root
            if (manager.HasComponent<PlayerTagComponent>(e))
            {
                if (assignPlayerEntitesData)
                {
                    manager.SetComponentData(e, tagData);
                    manager.SetComponentData(e, statusData);//status
                    manager.SetComponentData(e, model);//model index
                    manager.SetComponentData(e, playerMove);//move angle
                    manager.SetComponentData(e, shooter);//recharge
                    manager.SetComponentData(e, radiusComponent);
                }

                manager.SetComponentData(e, scale);//resize
            }

            //CHILDS
            LookComponent lookComponent = new LookComponent();

            //entity must be add
            if (isNew)
            {
                //CHILDREN
                //look
                Entity lookEntity = AddGeoToEntity(modelsArray: unitEntitiesArray, index: modelIndex, root: e, radius: radiusComponent.radius, playerId: idPlayerData, monsterId: default, usePlayer: true);

                //add data to look entity
                if (manager.HasComponent<PlayerTagComponent>(lookEntity))
                    manager.SetComponentData(lookEntity, tagData);

                // From here to the else, a newly created root is filled in. Geometry has just been
                // attached; life, look, speed, rotation speed and interpolation start from the
                // server values, with local and server position equal so the entity appears
                // without gliding.
                LifeComponent lifeComponent = new LifeComponent
                {
                    isDead = life <= 0,
                    life = life,
                    maxLife = maxLife
                };

                lookComponent = new LookComponent
                {
                    angle = angle,
                    targetAngle = angle,
                    useSpecialLook = false,
                    specialLook = new float3()
                };

                // A new player starts at rest: localSpeed is 0 and acceleration comes from
                // GameData.
                SpeedComponent speedComponent = new SpeedComponent
                {
                    speed = ReadFloat(user, key_speed),
                    acceleration = GameData.acceleration,
                    localSpeed = 0
                };

                // The local player turns at GameData.myRotationSpeed and everyone else at
                // GameData.rotationSpeed. The update branch below makes the same choice.
                float rotSpeed = playerId == GameData.myId ? GameData.myRotationSpeed : GameData.rotationSpeed;
                RotateSpeedComponent rotateSpeedComponent = new RotateSpeedComponent
                {
                    rotationSpeed = rotSpeed
                };

                // The interpolation coefficient starts at 0, with limit and speed taken from
                // GameData.
                ServeredItemPositionComponent itemPosition = new ServeredItemPositionComponent
                {
                    localPosition = position,
                    serverPosition = position,
                    interpolationCoefficient = 0f,
                    interpolationCoefficientLimit = GameData.interpolationLimit,
                    interpolationCoefficientSpeed = GameData.interpolationSpeed
                };

                Translation translation = new Translation
                {
                    Value = position
                };

                // Speed is written whenever the root has LifeComponent, even when
                // assignPlayerEntitesData is false. Life, position and translation need that flag
                // too.
                if (manager.HasComponent<LifeComponent>(e))
                {
                    if (assignPlayerEntitesData)
                    {
                        manager.SetComponentData(e, lifeComponent);

                        manager.SetComponentData(e, itemPosition);

                        manager.SetComponentData(e, translation);
                    }

                    manager.SetComponentData(e, speedComponent);
                }

                // Look and rotation speed go to the look entity only when it has both components.
                // With no geometry, the default look entity fails this check.
                if (manager.HasComponent<LookComponent>(lookEntity) && manager.HasComponent<RotateSpeedComponent>(lookEntity))
                {
                    manager.SetComponentData(lookEntity, lookComponent);
                    manager.SetComponentData(lookEntity, rotateSpeedComponent);
                }

                //input
                GameData.currentInputAngle = angle;

                // Only for the user the network controller reports as mine: the scene is told the
                // spawn position and cooldown, the location component is reset, the root is
                // cached, and an aim marker is made.
                if (NetworkController.network.IsUserMine(user))
                {
                    game.SayEmitMyPlayer(user.Id, itemPosition.serverPosition, shooter.fireColDawn);

                    // Written only when assignPlayerEntitesData is on and the root has the
                    // component, which only myPlayerRootArchetype provides.
                    PlayerLocationComponent location = new PlayerLocationComponent
                    {
                        u = int.MinValue,
                        v = int.MinValue,
                        positiveU = false,
                        positiveV = false
                    };

                    if (assignPlayerEntitesData && manager.HasComponent<PlayerLocationComponent>(e))
                        manager.SetComponentData(e, location);

                    //create myPlayer target
                    myPlayerEntity = e;
                    // From here on StartLocalMoving, StopLocalMoving and SetMyPlayerCursor act on
                    // this root. With playerEntitiesCopies above 1, each copy overwrites
                    // myPlayerEntity, so the last copy created is the one kept.
                    myPlayerEntityExist = true;
                    myModelIndex = model.modelIndex;

                    // Model 0 gets a line-shaped marker sized width by 1 by length. It is shifted
                    // by flash0ParentShift and parented to the look entity, so it turns whenever
                    // the look entity turns.
                    if (myModelIndex == 0)
                    {
                        targetEntity = manager.Instantiate(targetType01Entity);
                        //set shift
                        if (manager.HasComponent<Translation>(targetEntity))
                            manager.SetComponentData(targetEntity, new Translation
                            {
                                Value = GameData.flash0ParentShift
                            });

                        //SET TARGET
                        if (manager.HasComponent<NonUniformScale>(targetEntity))
                            manager.SetComponentData(targetEntity, new NonUniformScale
                            {
                                Value = new float3(GameData.rocketBulletPathWidth,
                                1f,
                                GameData.lineBulletDistance)
                            });
                        else
                            manager.AddComponentData(targetEntity, new NonUniformScale
                            {
                                Value = new float3(GameData.rocketBulletPathWidth,
                                1f,
                                GameData.lineBulletDistance)
                            });


                        // Parent and LocalToParent are added here because the target prefab was
                        // converted without them, unlike the flash and bullet prefabs.
                        manager.AddComponentData(targetEntity, new Parent
                        {
                            Value = lookEntity
                        });

                        manager.AddComponentData(targetEntity, new LocalToParent
                        {
                        });

                        setTarget = true;
                    }
                    else
                    if (myModelIndex == 1 && isTargetPrefabInit)
                    {
                        //add individual target
                        targetEntity = manager.Instantiate(targetType02Entity);

                        // Model 1 gets a circular marker scaled to the rocket radius. It is not
                        // parented; it is placed in world space on the ground at the spawn point,
                        // lifted by groundDeltaShift.
                        manager.AddComponentData(targetEntity, new Scale
                        {
                            Value = GameData.rocketBulletRadius
                        });

                        //create ground shift

                        if (manager.HasComponent<Translation>(targetEntity))
                        {
                            manager.SetComponentData(targetEntity, new Translation
                            {
                                Value = itemPosition.serverPosition + new float3(0, GameData.groundDeltaShift, 0)
                            });
                        }

                        // setTarget lets SetMyPlayerCursor move the marker, which it does only for
                        // model 1.
                        setTarget = true;
                    }
                }
            }
            else
            {
                // Update path: the stored life is read before being overwritten, so a change from
                // dead to alive can be detected further down.
                LifeComponent oldLife = manager.GetComponentData<LifeComponent>(e);

                LifeComponent lifeComponent = new LifeComponent
                {
                    isDead = life <= 0,
                    life = life,
                    maxLife = maxLife
                };

                // Only the target speed comes from the server. Acceleration, localSpeed and the x
                // and z directions carry over from the stored component.
                SpeedComponent oldSpeed = manager.GetComponentData<SpeedComponent>(e);

                SpeedComponent speedComponent = new SpeedComponent
                {
                    speed = ReadFloat(user, key_speed),
                    acceleration = oldSpeed.acceleration,
                    localSpeed = oldSpeed.localSpeed,
                    xDirection = oldSpeed.xDirection,
                    zDirection = oldSpeed.zDirection
                };

                // Rotation speed is recomputed from GameData on every update, so a change in
                // GameData takes effect at the next server update.
                float rotSpeed = playerId == GameData.myId ? GameData.myRotationSpeed : GameData.rotationSpeed;
                RotateSpeedComponent rotateSpeedComponent = new RotateSpeedComponent
                {
                    rotationSpeed = rotSpeed
                };

                if (manager.HasComponent<LifeComponent>(e))
                {
                    manager.SetComponentData(e, lifeComponent);
                    manager.SetComponentData(e, speedComponent);
                }

                // The look entity is found through the root's PlayerRootToChildrensComponent. Its
                // current angle is kept and only targetAngle changes, so the turn continues from
                // where it is.
                Entity lookEntity = manager.GetComponentData<PlayerRootToChildrensComponent>(e).lookEntity;
                LookComponent oldLook = manager.GetComponentData<LookComponent>(lookEntity);

                lookComponent = new LookComponent
                {
                    angle = oldLook.angle,
                    targetAngle = angle,
                    useSpecialLook = oldLook.useSpecialLook,
                    specialLook = oldLook.specialLook
                };

                if (manager.HasComponent<LookComponent>(lookEntity))
                {
                    manager.SetComponentData(lookEntity, lookComponent);
                    manager.SetComponentData(lookEntity, rotateSpeedComponent);
                }

                //data update
                ServeredItemPositionComponent oldItemPosition = manager.GetComponentData<ServeredItemPositionComponent>(e);

                // localPosition snaps to the server position only on resurrection; otherwise
                // interpolation continues from the current local position. Example: dead at
                // (10,0,5) and respawned at (40,0,2), localPosition becomes (40,0,2) at once
                // instead of gliding across the map.
                ServeredItemPositionComponent newItemPosition = new ServeredItemPositionComponent
                {
                    localPosition = oldLife.isDead && !lifeComponent.isDead ? position : oldItemPosition.localPosition,
                    serverPosition = position,
                    interpolationCoefficient = oldItemPosition.interpolationCoefficient,
                    interpolationCoefficientLimit = oldItemPosition.interpolationCoefficientLimit,
                    interpolationCoefficientSpeed = oldItemPosition.interpolationCoefficientSpeed
                };

                if (manager.HasComponent<ServeredItemPositionComponent>(e))
                    manager.SetComponentData(e, newItemPosition);

                //add effect
                if (oldLife.isDead && !lifeComponent.isDead)
                {
                    // A resurrection is reported to GameData, marked as the local player when the
                    // id is GameData.myId, and the geometry is dissolved back in.
                    GameData.ResurectPlayer(position, playerId == GameData.myId);
                    ResurectEffectDissolvePlayer(playerId);
                }
            }

            //save name
            GameData.AddPlayerName(playerId, name);
            // Names and data go to GameData on every call, for new and updated players alike.
            GameData.UpdateName(0, playerId, name);
            GameData.UpdatePlayerData(playerId, radiusComponent.radius, life, maxLife);

            // Returned so AddPlayer can pass the spawn position to GameData.CreatePlayer.
            return position;
        }

        //ADD EVERY PLAYER
        public static void AddPlayer(User user)
        {
            // Always creates new roots. Duplicate checks happen in UpdatePlayer, which calls this
            // only when no root exists for the id.
            if (processPlayers)
            {
                int playerId = user.Id;
                //create player me
                float3 pos = default;

                // pos holds the last copy's position. With playerEntitiesCopies at 0 no entity is
                // made and CreatePlayer receives the default (0,0,0).
                for (int j = 0; j < playerEntitiesCopies; j++)
                {
                    // The local player gets the archetype with PlayerLocationComponent, which is
                    // what myPlayerRootGroup in GetPlayerEntitiesById matches.
                    if (NetworkController.network.IsUserMine(user))
                        pos = SetPlayerEntityData(manager.CreateEntity(myPlayerRootArchetype), user, true);
                    else
                        pos = SetPlayerEntityData(manager.CreateEntity(playerRootArchetype), user, true);
                }

                // GameData is told once per user, however many copies were made.
                GameData.CreatePlayer(playerId, pos);
            }
        }

        //LOCAL MOVING
        public static void StartLocalMoving(int dirIndex)
        {
            // dirIndex -1 means no direction: isLocalMove becomes false and moveAngle 0. Any other
            // index is turned into an angle by Calculator. The server's isMove is left as it was.
            if (myPlayerEntityExist)
            {
                StateComponent oldStatus = manager.GetComponentData<StateComponent>(myPlayerEntity);

                manager.SetComponentData(myPlayerEntity, new StateComponent
                {
                    isMove = oldStatus.isMove,
                    isLocalMove = dirIndex != -1,
                    isDead = oldStatus.isDead,
                    isActive = oldStatus.isActive
                });

                manager.SetComponentData(myPlayerEntity, new PlayerMoveComponent
                {
                    moveAngle = dirIndex == -1 ? 0 : Calculator.DirectionIndexToAngle(dirIndex)
                });
            }
        }

        /// <summary>
        /// Clears only the local move flag. moveAngle keeps its last value.
        /// </summary>
        public static void StopLocalMoving()
        {
            if (myPlayerEntityExist)
            {
                StateComponent oldStatus = manager.GetComponentData<StateComponent>(myPlayerEntity);

                manager.SetComponentData(myPlayerEntity, new StateComponent
                {
                    isMove = oldStatus.isMove,
                    isLocalMove = false,
                    isDead = oldStatus.isDead,
                    isActive = oldStatus.isActive
                });
            }
        }

        /// <summary>
        /// Does nothing before the local player exists. All math uses the interpolated local
        /// position, not the last server position.
        /// </summary>
        public static void SetMyPlayerCursor(float3 targetPoint)
        {
            if (myPlayerEntityExist)
            {
                //various model type logic

                //MODEL 0 - cursor direct
                ServeredItemPositionComponent playerData = manager.GetComponentData<ServeredItemPositionComponent>(myPlayerEntity);
                // The angle also goes to GameData.currentInputAngle for the input side.
                float3 dir = math.normalize(targetPoint - playerData.localPosition);
                float angle = Calculator.DirectionToAngle(dir);

                //set game data angle
                GameData.currentInputAngle = angle;

                //local set - change on server responce!
                Entity lookEntity = manager.GetComponentData<PlayerRootToChildrensComponent>(myPlayerEntity).lookEntity;
                // Only targetAngle is set locally. The next server update writes targetAngle again
                // from the server's value.
                LookComponent look = manager.GetComponentData<LookComponent>(lookEntity);
                manager.SetComponentData(lookEntity, new LookComponent
                {
                    angle = look.angle,
                    targetAngle = angle,
                    useSpecialLook = look.useSpecialLook,
                    specialLook = look.specialLook
                });

                // Only the model 1 marker follows the cursor, clamped to the rocket range.
                // Example: range 10, player at (0,0,0), cursor at (30,0,40): the distance is 50,
                // the direction (0.6,0,0.8), so the marker goes to (6,0,8) and is lifted by
                // groundDeltaShift.
                if (setTarget && myModelIndex != 0)
                    if (myModelIndex == 1)
                    {
                        //create realTarget
                        float3 realTarget = targetPoint;
                        if (math.distance(targetPoint, playerData.localPosition) > GameData.rocketBulletDistance)
                        {
                            float3 realDir = math.normalize(targetPoint - playerData.localPosition);
                            realTarget = playerData.localPosition + GameData.rocketBulletDistance * realDir;
                        }

                        manager.SetComponentData(targetEntity, new Translation
                        {
                            Value = realTarget + new float3(0f, GameData.groundDeltaShift, 0)
                        });
                    }
            }
        }

        //PLAYER EVENTS
        public static void RemovePlayer(User user)
        {
            // Not gated by processPlayers. GameData forgets the player first, the local flag is
            // cleared for the local id, and then every entity with this player id plus Translation
            // and Rotation is destroyed, geometry included.
            int playerId = user.Id;
            GameData.RemovePlayer(playerId);

            if (playerId == GameData.myId)
                myPlayerEntityExist = false;

            playerAllEntitiesGroup.SetSharedComponentFilter(new IdPlayerComponent { id = playerId });
            var allPlayerEntities = playerAllEntitiesGroup.ToEntityArray(Allocator.Persistent);

            manager.DestroyEntity(allPlayerEntities);
            allPlayerEntities.Dispose();
        }

        //UPDATE PLAYER
        public static void UpdatePlayer(User user)
        {
            // The first update for an unknown id creates the player through AddPlayer, so callers
            // need not call AddPlayer separately.
            if (processPlayers)
            {
                NativeArray<Entity> playerEntities = GetPlayerEntitiesById(user.Id);
                if (playerEntities.Length > 0)
                {
                    for (int i = 0; i < playerEntities.Length; i++)
                    {
                        SetPlayerEntityData(playerEntities[i], user, false);
                    }
                }
                else
                {
                    AddPlayer(user);
                }
                playerEntities.Dispose();
            }
        }

        /// <summary>
        /// Sets targetAngle on the look entity of every root with this id. Each root must have
        /// PlayerRootToChildrensComponent pointing at a look entity that carries a LookComponent.
        /// </summary>
        public static void UpdatePlayerRotation(int playerId, float angle)
        {
            NativeArray<Entity> playerEntities = GetPlayerEntitiesById(playerId);
            for (int i = 0; i < playerEntities.Length; i++)
            {
                Entity lookEntity = manager.GetComponentData<PlayerRootToChildrensComponent>(playerEntities[i]).lookEntity;
                LookComponent look = manager.GetComponentData<LookComponent>(lookEntity);

                manager.SetComponentData(lookEntity, new LookComponent
                {
                    angle = look.angle,
                    targetAngle = angle,
                    useSpecialLook = look.useSpecialLook,
                    specialLook = look.specialLook
                });
            }

            playerEntities.Dispose();
        }

        /// <summary>
        /// CheckPlayerDeadEvent must run before LifeComponent is overwritten, because it compares
        /// the stored isDead with the incoming one.
        /// </summary>
        public static void UpdatePlayerLife(int playerId, int life, int maxLife, bool isDead)
        {
            NativeArray<Entity> playerEntities = GetPlayerEntitiesById(playerId);
            for (int i = 0; i < playerEntities.Length; i++)
            {
                CheckPlayerDeadEvent(playerEntities[i], playerId, life, isDead);

                manager.SetComponentData(playerEntities[i], new LifeComponent
                {
                    isDead = isDead,
                    life = life,
                    maxLife = maxLife
                });
            }

            playerEntities.Dispose();

            // GameData receives life once per call, after all copies are updated.
            GameData.UpdatePlayerData(playerId, life, maxLife);
        }

        /// <summary>
        /// Fires only on a change from alive to dead. The single &amp; evaluates both sides but
        /// gives the same result as &amp;&amp;. The life parameter is not read here.
        /// </summary>
        public static void CheckPlayerDeadEvent(Entity entity, int playerId, int life, bool isDead)
        {
            if (manager.GetComponentData<LifeComponent>(entity).isDead == false & isDead == true)
            {
                //die effect
                ServeredItemPositionComponent itemPosition = manager.GetComponentData<ServeredItemPositionComponent>(entity);

                // direction true starts the geometry dissolving out, from level 0 in
                // ActionDissolveEffect.
                playerGeometryGroup.SetSharedComponentFilter(new IdPlayerComponent { id = playerId });
                NativeArray<Entity> playerGeoEntities = playerGeometryGroup.ToEntityArray(Allocator.Persistent);
                for (int i = 0; i < playerGeoEntities.Length; i++)
                {
                    ActionDissolveEffect(playerGeoEntities[i], true, true);
                }
                playerGeoEntities.Dispose();

                // GameData receives both the interpolated local position and the last server
                // position of the dead player.
                GameData.PlayerDead(playerId, itemPosition.localPosition, itemPosition.serverPosition);
            }
        }

        /// <summary>
        /// Compact update path: death is derived from life &lt;= 0 instead of an explicit flag, and
        /// every listed component on each copy is rewritten.
        /// </summary>
        public static void UpdatePlayerMinimalData(int playerId, int life, int maxLife, float3 position, float angle, float moveAngle, bool isMove, float speed)
        {
            NativeArray<Entity> playerEntities = GetPlayerEntitiesById(playerId);
            for (int i = 0; i < playerEntities.Length; i++)
            {
                // The death check runs before LifeComponent is overwritten a few lines below.
                CheckPlayerDeadEvent(playerEntities[i], playerId, life, isDead: life <= 0);

                //life
                LifeComponent oldLife = manager.GetComponentData<LifeComponent>(playerEntities[i]);

                // The previous life was read just above, so a resurrection can still be detected
                // after this write.
                manager.SetComponentData(playerEntities[i], new LifeComponent
                {
                    isDead = life <= 0,
                    life = life,
                    maxLife = maxLife
                });

                //speed
                SpeedComponent oldSpeed = manager.GetComponentData<SpeedComponent>(playerEntities[i]);

                // Only the speed comes from the server. Acceleration, localSpeed and directions
                // are kept.
                manager.SetComponentData(playerEntities[i], new SpeedComponent
                {
                    acceleration = oldSpeed.acceleration,
                    speed = speed,
                    localSpeed = oldSpeed.localSpeed,
                    xDirection = oldSpeed.xDirection,
                    zDirection = oldSpeed.zDirection
                });

                //position
                ServeredItemPositionComponent oldItemPosition = manager.GetComponentData<ServeredItemPositionComponent>(playerEntities[i]);

                // Same resurrection snap as in SetPlayerEntityData: local position jumps to the
                // server position only when the player was dead and now has life above 0.
                ServeredItemPositionComponent newItemPosition = new ServeredItemPositionComponent
                {
                    localPosition = oldLife.isDead && life > 0 ? position : oldItemPosition.localPosition,
                    serverPosition = position,
                    interpolationCoefficient = oldItemPosition.interpolationCoefficient,
                    interpolationCoefficientLimit = oldItemPosition.interpolationCoefficientLimit,
                    interpolationCoefficientSpeed = oldItemPosition.interpolationCoefficientSpeed
                };

                // Written without a HasComponent check, so the root must carry
                // ServeredItemPositionComponent.
                manager.SetComponentData(playerEntities[i], newItemPosition);

                //move
                manager.SetComponentData(playerEntities[i], new PlayerMoveComponent
                {
                    moveAngle = moveAngle
                });

                //angle
                //child
                Entity lookEntity = manager.GetComponentData<PlayerRootToChildrensComponent>(playerEntities[i]).lookEntity;
                LookComponent look = manager.GetComponentData<LookComponent>(lookEntity);


                // As elsewhere, the current angle is kept and only the target changes.
                manager.SetComponentData(lookEntity, new LookComponent
                {
                    angle = look.angle,
                    targetAngle = angle,
                    useSpecialLook = look.useSpecialLook,
                    specialLook = look.specialLook
                });

                //is move - root
                manager.SetComponentData(playerEntities[i], new StateComponent
                {
                    isMove = isMove,
                    isLocalMove = isMove,
                    isDead = life <= 0,
                    isActive = true
                });


                // Resurrection is reported after all components are updated for this copy.
                if (oldLife.isDead && life > 0)
                {
                    GameData.ResurectPlayer(position, playerId == GameData.myId);
                    ResurectEffectDissolvePlayer(playerId);
                }
            }

            playerEntities.Dispose();

            // GameData receives life once per call, after the loop.
            GameData.UpdatePlayerData(playerId, life, maxLife);
        }

        /// <summary>
        /// Reads the first matching root only. boolValue reports whether a player was found,
        /// intValue01 holds life and intValue02 holds max life.
        /// </summary>
        private static IntIntBool GetPlayerLife(int playerId)
        {
            IntIntBool result = new IntIntBool { boolValue = false };
            playerRootGroup.SetSharedComponentFilter(new IdPlayerComponent { id = playerId });
            var playerEntities = playerRootGroup.ToEntityArray(Allocator.Persistent);
            if (playerEntities.Length > 0)
            {
                LifeComponent lifeComponent = manager.GetComponentData<LifeComponent>(playerEntities[0]);
                result.boolValue = true;
                result.intValue01 = lifeComponent.life;
                result.intValue02 = lifeComponent.maxLife;
            }

            playerEntities.Dispose();

            return result;
        }

        //DISSOLVER
        public static void ResurectEffectDissolvePlayer(int playerId)
        {
            // Starts every dissolvable geometry piece of this player dissolving in, with direction
            // false from level 1.
            playerGeometryGroup.SetSharedComponentFilter(new IdPlayerComponent { id = playerId });
            NativeArray<Entity> playerGeoEntities = playerGeometryGroup.ToEntityArray(Allocator.Persistent);
            for (int i = 0; i < playerGeoEntities.Length; i++)
            {
                ActionDissolveEffect(playerGeoEntities[i], true, false);
            }
            playerGeoEntities.Dispose();
        }

        /// <summary>
        /// The entity must carry DissolveComponent, RenderMesh and MaterialIndexComponent, which
        /// the geometry queries guarantee. direction true means dissolving out and false means
        /// dissolving in.
        /// </summary>
        public static void ActionDissolveEffect(Entity entity, bool activate, bool direction)
        {
            DissolveComponent data = manager.GetComponentData<DissolveComponent>(entity);
            RenderMesh mesh = manager.GetSharedComponentData<RenderMesh>(entity);

            MaterialIndexComponent materialIndex = manager.GetComponentData<MaterialIndexComponent>(entity);

            // dissolveSpeed is kept from the stored component; only the direction and active flag
            // change.
            manager.SetComponentData(entity, new DissolveComponent
            {
                dissolveDirection = direction,
                dissolveSpeed = data.dissolveSpeed,
                isActive = activate
            });

            if (activate)
            {
                // Each activation makes a new copy of the dissolve material, so every piece
                // animates its own _DissLevel.
                Material dissMat = new Material(unitDissolveMaterials[materialIndex.index]);

                // Dissolving out starts at level 0 and dissolving in starts at level 1.
                dissMat.SetFloat("_DissLevel", direction ? 0f : 1f);

                manager.SetSharedComponentData(entity, new RenderMesh
                {
                    castShadows = UnityEngine.Rendering.ShadowCastingMode.Off,
                    layer = mesh.layer,
                    material = dissMat,
                    mesh = mesh.mesh,
                    receiveShadows = mesh.receiveShadows,
                    subMesh = mesh.subMesh
                });
            }
            else
            {
                //end of dissolve - to base cast shadows
                if (direction == false)
                {
                    // Only when an in-dissolve is switched off is the normal unit material
                    // restored, with shadows on only if GameData.unitShadows is set. Switching off
                    // an out-dissolve leaves the dissolve material in place.
                    manager.SetSharedComponentData(entity, new RenderMesh
                    {
                        castShadows = GameData.unitShadows ? UnityEngine.Rendering.ShadowCastingMode.On: UnityEngine.Rendering.ShadowCastingMode.Off,
                        layer = mesh.layer,
                        material = unitMaterials[materialIndex.index],
                        mesh = mesh.mesh,
                        receiveShadows = mesh.receiveShadows,
                        subMesh = mesh.subMesh
                    });
                }
            }
        }

        //MONSTER
        private static float3 RandomDirection()
        {
            // Returns a unit vector in the XZ plane: t = π/2 gives roughly (0,0,1).
            float t = UnityEngine.Random.Range(0f, Mathf.PI * 2f);

            return new float3(
                Mathf.Cos(t),
                0,
                Mathf.Sin(t));
        }

        private static float3 SetMonsterEntityData(Entity e, IMMOItem item, bool isNew)
        {
            // The monster id is read from the item's own id variable, and this value is what every
            // monster query filters on.
            int serverId = ReadInt(item, key_id);
            string name = ReadString(item, key_name);

            DamageComponent damageComponent = new DamageComponent
            {
                damage = ReadInt(item, key_monster_damage),
                damageRadius = ReadFloat(item, key_monster_damageRadius),
            };

            int life = ReadInt(item, key_person_life);
            LifeComponent lifeComponent = new LifeComponent
            {
                isDead = life <= 0,
                life = life,
                maxLife = ReadInt(item, key_person_maxLife)
            };

            // A state of 0 means not moving; any other state counts as moving.
            int state = ReadInt(item, key_state);
            StateComponent status = new StateComponent
            {
                state = state,
                isMove = state != 0,
                isDead = lifeComponent.isDead,
                isActive = true
            };

            // The target's x and y map to world x and z, like positions.
            TargetComponent targetComponent = new TargetComponent
            {
                targetId = ReadInt(item, key_targetEnemy_id),
                targetType = ReadInt(item, key_targetEnemy_type),
                targetPosition = new float3(ReadFloat(item, key_targetLocation_x), 0, ReadFloat(item, key_targetLocation_y))
            };

            // Read with ReadInt, so a missing kind stores 0 here even though GetKind would report
            // -1.
            int kind = ReadInt(item, key_serverItem_kind);

            IdMonsterComponent idMonsterComponent = new IdMonsterComponent
            {
                id = serverId
            };

            RadiusComponent radiusComponent = new RadiusComponent
            {
                radius = ReadFloat(item, key_person_radius)
            };

            ServeredItemComponent itemComponent = new ServeredItemComponent
            {
                kind = kind,
                type = ReadInt(item, key_serverItem_type)
            };

            MonsterTagComponent monsterTagComponent = new MonsterTagComponent
            {
                id = serverId
            };

            // The root keeps scale 1; geometry size comes from the radius in AddGeoToEntity.
            Scale scale = new Scale { Value = 1 };

            // These writes have no HasComponent checks, so the entity must come from
            // monsterArchetype or carry all of its components.
            manager.SetComponentData(e, damageComponent);
            manager.SetComponentData(e, monsterTagComponent);

            manager.SetComponentData(e, lifeComponent);
            manager.SetComponentData(e, status);
            manager.SetComponentData(e, radiusComponent);
            manager.SetComponentData(e, targetComponent);

            //custom filter monster
            if (manager.HasComponent<IdMonsterComponent>(e))
                manager.SetSharedComponentData(e, idMonsterComponent);
            else
                manager.AddSharedComponentData(e, idMonsterComponent);

            manager.SetComponentData(e, itemComponent);
            manager.SetComponentData(e, scale);

            //draw 
            float3 position = new float3(ReadFloat(item, key_location_position_x), 0, ReadFloat(item, key_location_position_y));

            if (isNew)
            {
                // Monsters always use prefab index 0. The returned look entity is not kept, so
                // look data is written on the root itself below.
                AddGeoToEntity(modelsArray: monsterEntitiesArray, index: 0, root: e, radius: radiusComponent.radius, playerId: default, monsterId: idMonsterComponent, usePlayer: false);

                // A new monster starts at rest, with acceleration taken from GameData.
                SpeedComponent speedComponent = new SpeedComponent
                {
                    speed = ReadFloat(item, key_speed),
                    acceleration = GameData.acceleration,
                    localSpeed = 0
                };

                // Local and server position start equal, so the monster appears in place.
                ServeredItemPositionComponent itemPosition = new ServeredItemPositionComponent
                {
                    localPosition = position,
                    serverPosition = position,
                    interpolationCoefficient = 0,
                    interpolationCoefficientSpeed = GameData.interpolationSpeed,
                    interpolationCoefficientLimit = GameData.interpolationLimit
                };

                manager.SetComponentData(e, speedComponent);
                manager.SetComponentData(e, itemPosition);

                // Translation is set only for new monsters. After that, position changes arrive
                // through serverPosition.
                manager.SetComponentData(e, new Translation
                {
                    Value = position
                });

                //random angle
                float lookAngle = UnityEngine.Random.Range(0, Mathf.PI * 2f);
                // A new monster faces a random direction between 0 and 2π, with angle and target
                // equal so it does not turn at spawn.
                LookComponent lookComponent = new LookComponent
                {
                    angle = lookAngle,
                    targetAngle = lookAngle,
                    useSpecialLook = false,
                    specialLook = new float3()
                };

                manager.SetComponentData(e, lookComponent);
            }
            else
            {
                // Update path: only the server speed and server position change. Local position
                // and interpolation state carry over, and unlike players there is no snap on
                // revival.
                SpeedComponent oldSpeed = manager.GetComponentData<SpeedComponent>(e);
                SpeedComponent speedComponent = new SpeedComponent
                {
                    speed = ReadFloat(item, key_speed),
                    acceleration = oldSpeed.acceleration,
                    localSpeed = oldSpeed.localSpeed
                };

                manager.SetComponentData(e, speedComponent);

                ServeredItemPositionComponent oldItemPosition = manager.GetComponentData<ServeredItemPositionComponent>(e);
                ServeredItemPositionComponent newItemPosition = new ServeredItemPositionComponent
                {
                    localPosition = oldItemPosition.localPosition,
                    serverPosition = position,
                    interpolationCoefficient = oldItemPosition.interpolationCoefficient,
                    interpolationCoefficientSpeed = oldItemPosition.interpolationCoefficientSpeed,
                    interpolationCoefficientLimit = oldItemPosition.interpolationCoefficientLimit
                };

                manager.SetComponentData(e, newItemPosition);
            }

            // GameData gets the name, radius and life for both new and updated monsters.
            GameData.AddMonsterName(serverId, name);
            GameData.UpdateMonsterData(serverId, radiusComponent.radius, life);

            return position;
        }

        //ADD EVERY MONSTER
        public static void AddMonster(IMMOItem item)
        {
            // No existing-id check is made here, so a repeated add creates a second root, and
            // every id-filtered method then updates both.
            if (processMonsters)
            {
                int monsterId = ReadInt(item, key_id);

                float3 pos = SetMonsterEntityData(manager.CreateEntity(monsterArchetype), item, true);

                //pos
                GameData.CreateMonster(monsterId, pos);
            }
        }

        /// <summary>
        /// The geometry starts dissolving out before RemoveMonster runs. RemoveMonster does not
        /// destroy anything itself; it only tags the entities with a DeleterComponent carrying a
        /// delay.
        /// </summary>
        public static void MonsterDead(int monsterId)
        {
            //EFFECT

            monsterGeometryGroup.SetSharedComponentFilter(new IdMonsterComponent { id = monsterId });
            NativeArray<Entity> monsterGeoEntities = monsterGeometryGroup.ToEntityArray(Allocator.Persistent);
            for (int i = 0; i < monsterGeoEntities.Length; i++)
            {
                ActionDissolveEffect(monsterGeoEntities[i], true, true);
            }
            monsterGeoEntities.Dispose();

            RemoveMonster(monsterId);
        }

        /// <summary>
        /// Not gated by processMonsters. Entities already tagged keep their original
        /// DeleterComponent, so repeated removals do not restart the delay.
        /// </summary>
        public static void RemoveMonster(int monsterId)
        {
            GameData.RemoveMonster(monsterId);

            monsterAllEntitiesGroup.SetSharedComponentFilter(new IdMonsterComponent { id = monsterId });
            NativeArray<Entity> monsterEntities = monsterAllEntitiesGroup.ToEntityArray(Allocator.Persistent);
            for (int i = 0; i < monsterEntities.Length; i++)
            {
                if (manager.HasComponent<DeleterComponent>(monsterEntities[i]) == false)
                    manager.AddComponentData(monsterEntities[i], new DeleterComponent
                    {
                        startTime = Time.time,
                        delayTime = GameData.monsterDeleteDelayTime
                    });
            }
            monsterEntities.Dispose();
        }

        public static void RemoveMonster(IMMOItem item)
        {
            // The item overload resolves the id the same way SetMonsterEntityData does.
            RemoveMonster(ReadInt(item, key_id));
        }

        /// <summary>
        /// When no root exists for the id nothing happens; unlike UpdatePlayer, this method does
        /// not create one.
        /// </summary>
        public static void UpdateMonsterData(IMMOItem item)
        {
            int monsterId = ReadInt(item, key_id);

            monsterGroup.SetSharedComponentFilter(new IdMonsterComponent { id = monsterId });
            NativeArray<Entity> monsterEntities = monsterGroup.ToEntityArray(Allocator.Persistent);

            for (int i = 0; i < monsterEntities.Length; i++)
            {
                //update coord
                SetMonsterEntityData(monsterEntities[i], item, false);
            }

            monsterEntities.Dispose();
        }

        public static void UpdateMonsterRotation(int monsterId, float angle)
        {
        }

        /// <summary>
        /// Restarts every attack animator of the monster, keeping its curve points and segment
        /// times. Speed scales the first two segments to the attack time: coefficient 1, segments
        /// 0.2 and 0.3, and atackTime 0.5 give speed 1; segment2Time is not part of the sum.
        /// </summary>
        public static void StartMonsterAtack(int monsterId, float atackTime)
        {
            monsterAtackAnimatorGroup.SetSharedComponentFilter(new IdMonsterComponent { id = monsterId });
            NativeArray<Entity> monsterEntities = monsterAtackAnimatorGroup.ToEntityArray(Allocator.Persistent);

            for (int i = 0; i < monsterEntities.Length; i++)
            {
                //update params
                MonsterAtackAnimatorComponent data = manager.GetComponentData<MonsterAtackAnimatorComponent>(monsterEntities[i]);

                manager.SetComponentData(monsterEntities[i], new MonsterAtackAnimatorComponent
                {
                    isActive = true,
                    startTime = Time.time,
                    point0 = data.point0,
                    qoint0 = data.qoint0,
                    roint0 = data.roint0,
                    point1 = data.point1,
                    qoint1 = data.qoint1,
                    roint1 = data.roint1,
                    point2 = data.point2,
                    qoint2 = data.qoint2,
                    roint2 = data.roint2,
                    segment0Time = data.segment0Time,
                    segment1Time = data.segment1Time,
                    segment2Time = data.segment2Time,
                    speed = GameData.monsterAtackSpeedCoeeficient * (data.segment0Time + data.segment1Time) / atackTime
                });
            }

            monsterEntities.Dispose();
        }

        /// <summary>
        /// Writes the given life and dead flag. Unlike players and towers, no death effect is
        /// started here; MonsterDead does that.
        /// </summary>
        public static void UpdateMonsterLife(int monsterId, int life, int maxLife, bool isDead)
        {
            monsterGroup.SetSharedComponentFilter(new IdMonsterComponent { id = monsterId });
            NativeArray<Entity> monsterEntities = monsterGroup.ToEntityArray(Allocator.Persistent);

            for (int i = 0; i < monsterEntities.Length; i++)
            {
                manager.SetComponentData(monsterEntities[i], new LifeComponent
                {
                    isDead = isDead,
                    life = life,
                    maxLife = maxLife
                });
            }

            monsterEntities.Dispose();

            GameData.UpdateMonsterData(monsterId, life, maxLife);
        }

        /// <summary>
        /// Rewrites life, state, target, speed and server position on every root with this id.
        /// Local position and interpolation state are kept.
        /// </summary>
        public static void UpdateMonsterMinimalData(int monsterId, int life, int maxLife, int state, int targetType, int targetId, float3 targetPosition, float3 position, float speed)
        {
            monsterGroup.SetSharedComponentFilter(new IdMonsterComponent { id = monsterId });
            NativeArray<Entity> monsterEntities = monsterGroup.ToEntityArray(Allocator.Persistent);

            for (int i = 0; i < monsterEntities.Length; i++)
            {
                manager.SetComponentData(monsterEntities[i], new LifeComponent
                {
                    isDead = (life <= 0),
                    life = life,
                    maxLife = maxLife
                });

                manager.SetComponentData(monsterEntities[i], new StateComponent
                {
                    state = state,
                    isMove = state != 0,
                    isDead = (life <= 0),
                    isActive = true
                });

                manager.SetComponentData(monsterEntities[i], new TargetComponent
                {
                    targetId = targetId,
                    targetType = targetType,
                    targetPosition = targetPosition
                });

                SpeedComponent oldSpeed = manager.GetComponentData<SpeedComponent>(monsterEntities[i]);
                SpeedComponent speedComponent = new SpeedComponent
                {
                    speed = speed,
                    acceleration = oldSpeed.acceleration,
                    localSpeed = oldSpeed.localSpeed
                };

                manager.SetComponentData(monsterEntities[i], speedComponent);

                ServeredItemPositionComponent oldItemPosition = manager.GetComponentData<ServeredItemPositionComponent>(monsterEntities[i]);
                ServeredItemPositionComponent newItemPosition = new ServeredItemPositionComponent
                {
                    localPosition = oldItemPosition.localPosition,
                    serverPosition = position,
                    interpolationCoefficient = oldItemPosition.interpolationCoefficient,
                    interpolationCoefficientSpeed = oldItemPosition.interpolationCoefficientSpeed,
                    interpolationCoefficientLimit = oldItemPosition.interpolationCoefficientLimit
                };

                manager.SetComponentData(monsterEntities[i], newItemPosition);

            }

            monsterEntities.Dispose();

            GameData.UpdateMonsterData(monsterId, life, maxLife);
        }

        /// <summary>
        /// Returns the interpolated local position of the first root found, or the origin when none
        /// exists. The origin is therefore also what an unknown id produces.
        /// </summary>
        public static float3 GetMonsterPosition(int monsterId)
        {
            monsterGroup.SetSharedComponentFilter(new IdMonsterComponent { id = monsterId });

            float3 pos = new float3(0, 0, 0);

            NativeArray<Entity> monsterEntities = monsterGroup.ToEntityArray(Allocator.Persistent);
            if (monsterEntities.Length > 0)
            {
                pos = manager.GetComponentData<ServeredItemPositionComponent>(monsterEntities[0]).localPosition;
            }
            monsterEntities.Dispose();

            return pos;
        }

        /// <summary>
        /// Same contract as GetPlayerLife: boolValue tells whether a monster was found.
        /// </summary>
        private static IntIntBool GetMonsterLife(int monsterId)
        {
            IntIntBool result = new IntIntBool { boolValue = false };
            monsterGroup.SetSharedComponentFilter(new IdMonsterComponent { id = monsterId });
            var monsterEntities = monsterGroup.ToEntityArray(Allocator.Persistent);
            if (monsterEntities.Length > 0)
            {
                LifeComponent lifeComponent = manager.GetComponentData<LifeComponent>(monsterEntities[0]);
                result.boolValue = true;
                result.intValue01 = lifeComponent.life;
                result.intValue02 = lifeComponent.maxLife;
            }
            monsterEntities.Dispose();

            return result;
        }

        //BLOCKER
        public static void CreateBlocker(float blockTime)
        {
            // The start time is Time.time at creation.
            Entity blockerEntity = manager.CreateEntity(blockerArchetype);
            manager.SetComponentData(blockerEntity, new BlockerComponent { blockTime = blockTime, startTime = Time.time });
        }

        //BULLET
        private static void SetBulletData(
            int itemId,
            int itemType,
            int itemHostType,
            int itemHostId,
            float itemSpeed,
            float itemRadius,
            float3 itemTarget,
            float3 startPosition,
            bool useSpecialLook)
        {
            // Bullets always store kind 1 in ServeredItemComponent.
            int kind = 1; //const
            //normalized dir
            float3 normalizedDir = math.normalize(itemTarget - startPosition);

            // The same id goes into the tag component and into the shared IdBulletComponent. Only
            // the shared one is used to find the parts again.
            BulletTagComponent bulletTagComponent = new BulletTagComponent
            {
                id = itemId
            };

            IdBulletComponent idBulletComponent = new IdBulletComponent
            {
                id = itemId
            };

            //bullet static
            SpeedComponent speedComponent = new SpeedComponent
            {
                acceleration = GameData.acceleration,
                speed = itemSpeed,
                localSpeed = itemSpeed
            };

            // Root and move part share this component. RemoveBullet reads its type from the move
            // part.
            ServeredItemComponent itemComponent = new ServeredItemComponent
            {
                kind = kind,
                type = itemType
            };

            RadiusComponent radiusComponent = new RadiusComponent
            {
                radius = itemRadius
            };

            HostComponent host = new HostComponent
            {
                hostId = itemHostId,
                hostType = itemHostType
            };

            // Player-fired bullets, host type 0, start lifted by the parent shift's y and pushed
            // forward along the flight direction by its z; type 0 uses bullet0ParentShift and
            // every other type uses bullet1ParentShift. Example: shift (0,1.2,0.5), direction
            // (1,0,0), start (10,0,4) give local (10.5,1.2,4). Other hosts start at the server
            // point.
            ServeredItemPositionComponent itemPosition = new ServeredItemPositionComponent
            {
                interpolationCoefficient = 0.5f,
                localPosition = startPosition +
                    (itemHostType == 0 ? new float3(0, itemType == 0 ? GameData.bullet0ParentShift.y : GameData.bullet1ParentShift.y, 0) + (normalizedDir * (itemType == 0 ? GameData.bullet0ParentShift.z : GameData.bullet1ParentShift.z)) : new float3(0, 0, 0)),
                serverPosition = startPosition,
                interpolationCoefficientSpeed = GameData.interpolationSpeed,
                interpolationCoefficientLimit = 0.5f
            };

            TargetComponent targetComponent = new TargetComponent
            {
                targetPosition = itemTarget
            };

            // specialLook keeps the full direction. It matters only when useSpecialLook is set,
            // which AddBullet does for delayed host-type-2 bullets.
            float angle = Calculator.DirectionToAngle(normalizedDir);
            LookComponent lookComponent = new LookComponent
            {
                angle = angle,
                targetAngle = angle,
                useSpecialLook = useSpecialLook,
                specialLook = normalizedDir
            };


            // The root is created first, and the static target-area marker is parented to it at
            // the end of the method.
            Entity rootEntity = manager.CreateEntity(bulletRootPartArchetype);

            manager.SetComponentData(rootEntity, bulletTagComponent);
            // The archetype already includes IdBulletComponent, so Set is the path taken for
            // roots.
            if (manager.HasComponent<IdBulletComponent>(rootEntity))
                manager.SetSharedComponentData(rootEntity, idBulletComponent);
            else
                manager.AddSharedComponentData(rootEntity, idBulletComponent);

            manager.SetComponentData(rootEntity, itemComponent);
            manager.SetComponentData(rootEntity, radiusComponent);
            manager.SetComponentData(rootEntity, host);
            manager.SetComponentData(rootEntity, new Scale { Value = 1 });

            // The move part carries the interpolated position. Every visual piece ends up below
            // it, directly or through the ballistic part.
            Entity moveEntity = manager.CreateEntity(bulletMovePartArchetype);

            manager.SetComponentData(moveEntity, bulletTagComponent);

            if (manager.HasComponent<IdBulletComponent>(moveEntity))
                manager.SetSharedComponentData(moveEntity, idBulletComponent);
            else
                manager.AddSharedComponentData(moveEntity, idBulletComponent);

            manager.SetComponentData(moveEntity, itemComponent);
            manager.SetComponentData(moveEntity, speedComponent);
            manager.SetComponentData(moveEntity, itemPosition);
            manager.SetComponentData(moveEntity, targetComponent);
            manager.SetComponentData(moveEntity, lookComponent);
            // The first Translation uses the shifted local position, so the visual starts at the
            // muzzle rather than at the server point.
            manager.SetComponentData(moveEntity, new Translation { Value = itemPosition.localPosition });
            manager.SetComponentData(moveEntity, new Rotation { Value = quaternion.LookRotation(normalizedDir, new float3(0, 1, 0)) });
            // The visual depends on itemType. Types 0 and 1 instantiate ECS prefabs with no linked
            // effect recorded. Type 2 asks GameData.LinkBulletGOEffect for a pooled effect with
            // flight time distance/speed (30 units at speed 15 gives 2) and stores its pool index
            // (intValue01) and instance index (intValue02). Other types get no visual.
            manager.SetComponentData(moveEntity, new Scale { Value = 1f });

            //child bullet go
            if (itemType == 0 || itemType == 1)
            {
                //bullet delayed go
                manager.SetComponentData(moveEntity, new BulletChildGOComponent
                {
                    isActive = false,
                    effectInstanceIndex = -1,
                    effectPoolIndex = -1
                });

                // Type 0 uses bullet0Entity and type 1 uses bullet1Entity. Every linked child gets
                // the bullet id so bulletVisualGroup finds it when the bullet is removed.
                Entity childEntity = manager.Instantiate(itemType == 0 ? bullet0Entity : bullet1Entity);
                if (manager.HasComponent<LinkedEntityGroup>(childEntity))
                {
                    var buffer = manager.GetBuffer<LinkedEntityGroup>(childEntity);
                    NativeArray<Entity> children = buffer.Reinterpret<Entity>().ToNativeArray(Allocator.TempJob);
                    for (int i = 0; i < children.Length; i++)
                    {
                        manager.AddSharedComponentData(children[i], idBulletComponent);
                    }
                    children.Dispose();
                }

                // Type 1 flies a ballistic arc: an extra entity sits between the move part and the
                // visual, so the vertical motion is added on top of the horizontal interpolation.
                if (itemType == 1)
                {
                    //bullet ballistic
                    Entity ballisticEntity = manager.CreateEntity(bulletMoveBallisticPartArchetype);

                    manager.SetComponentData(ballisticEntity, bulletTagComponent);
                    manager.AddSharedComponentData(ballisticEntity, idBulletComponent);//no visibleGroup here
                    // Flight time is the horizontal distance from the local start to the target
                    // divided by speed. Example: local (0,1,0), target (20,0,0), speed 10 give
                    // time 2, with start height rocketBulletStartHeight plus 1. Calculator turns
                    // groundForce, time and height into the initial vertical speed.
                    manager.SetComponentData(ballisticEntity, new BulletBallisticComponent
                    {
                        startHeight = GameData.rocketBulletStartHeight + itemPosition.localPosition.y,
                        horizontalSpeed = speedComponent.speed,
                        startTime = Time.time,
                        startVerticalSpeed = Calculator.GetBallisticStartVerticalSpeed(GameData.groundForce, math.length(itemTarget - new float3(itemPosition.localPosition.x, 0, itemPosition.localPosition.z)) / speedComponent.speed, GameData.rocketBulletStartHeight + itemPosition.localPosition.y),
                    });
                    manager.SetComponentData(ballisticEntity, new Scale { Value = 1 });
                    manager.SetComponentData(ballisticEntity, new Parent { Value = moveEntity });

                    // The visual hangs under the ballistic part, so it follows the arc.
                    manager.SetComponentData(childEntity, new Parent { Value = ballisticEntity });
                }
                else
                {
                    // Type 0 visuals hang directly under the move part.
                    manager.SetComponentData(childEntity, new Parent { Value = moveEntity });//move entity
                }
            }
            else
            if (itemType == 2)
            {
                //length (target - start)/(speed)
                IntIntBool effectLink = GameData.LinkBulletGOEffect(itemType, startPosition, math.length(itemTarget - startPosition)/itemSpeed);

                //delayed go
                manager.SetComponentData(moveEntity, new BulletChildGOComponent
                {
                    isActive = effectLink.boolValue,
                    effectInstanceIndex = effectLink.intValue02,
                    effectPoolIndex = effectLink.intValue01
                });
            }

            //show target distance with 'empty circle'
            //child static entity
            if (itemComponent.type != 0)
            {
                // Types 1 and 2 show a target-area circle on the ground at the target, lifted by
                // groundDeltaShift. Its scale is twice the damage radius, so a radius of 1.5 gives
                // scale 3. It is parented to the root, so it stays put while the move part flies.
                if (itemComponent.type == 1 || itemComponent.type == 2)
                {
                    Entity staticEntity = manager.CreateEntity(bulletStaticPartArchetype);

                    manager.SetComponentData(staticEntity, bulletTagComponent);
                    // The static archetype already includes IdBulletComponent and RenderMesh, so
                    // both are set rather than added.
                    manager.SetSharedComponentData(staticEntity, idBulletComponent);
                    manager.SetSharedComponentData(staticEntity, new RenderMesh
                    {
                        material = bulletTargetAreaMaterial,
                        mesh = bulletTargetAreaMesh
                    });

                    manager.SetComponentData(staticEntity, new Translation
                    {
                        Value = targetComponent.targetPosition + new float3(0f, GameData.groundDeltaShift, 0f)
                    });

                    manager.SetComponentData(staticEntity, new Scale { Value = 2 * radiusComponent.radius });
                    manager.SetComponentData(staticEntity, new Parent { Value = rootEntity });//root
                }
            }
        }

        public static void AddBullet(int hostType, int hostId, float hostAngle, int bulletId, float speed, int bulletType, float damageRadius, float3 target, float delay)
        {
            // The start point depends on the host. Only a bullet with a known start position is
            // created, and without one neither entities nor GameData.CreateBullet are produced.
            if (processBullets)
            {
                //get position
                float3 startPos = new float3();

                bool hasStartPosition = false;//smooth angle
                bool useSpecialLook = false;

                if (hostType == 0)
                {
                    // A player host first gets its look target turned to the firing angle. The
                    // start is the player's position as stored in GameData.
                    UpdatePlayerRotation(hostId, hostAngle);
                    //client physics angle smooth

                    if (GameData.playerPositions.ContainsKey(hostId))
                    {
                        startPos = GameData.playerPositions[hostId];
                        hasStartPosition = true;
                    }
                }
                else
                if (hostType == 1)
                {
                    UpdateMonsterRotation(hostId, hostAngle);

                    // A monster host starts at the position stored in GameData.monsterPositions,
                    // if that entry exists.
                    if (GameData.monsterPositions.ContainsKey(hostId))
                    {
                        startPos = GameData.monsterPositions[hostId];
                        hasStartPosition = true;
                    }
                }
                else
                if (hostType == 2)
                {
                    // Host type 2 only works with a positive delay. The bullet drops straight onto
                    // its target at verticalBulletSpeed, starting speed × delay above it: speed 20
                    // and delay 0.5 start it 10 units up.
                    if (delay > 0)
                    {
                        hasStartPosition = true;
                        useSpecialLook = true;

                        speed = GameData.verticalBulletSpeed;

                        startPos = target + new float3(0, speed * delay, 0);
                    }
                }

                //add bullet
                if (hasStartPosition)
                {
                    // If a root with this id already exists no new entities are made, but
                    // GameData.CreateBullet is still called below.
                    bulletRootGroup.SetSharedComponentFilter(new IdBulletComponent { id = bulletId });
                    var bulletEntities = bulletRootGroup.ToEntityArray(Allocator.Persistent);

                    if (bulletEntities.Length == 0)
                    {
                        SetBulletData(

                            itemId: bulletId,
                            itemType: bulletType,
                            itemHostType: hostType,
                            itemHostId: hostId,
                            itemSpeed: speed,
                            itemRadius: damageRadius,
                            itemTarget: target,
                            startPosition: startPos,
                            useSpecialLook: useSpecialLook
                            );
                    }

                    bulletEntities.Dispose();

                    // GameData receives the unshifted start position and the delay.
                    GameData.CreateBullet(bulletId, bulletType, startPos, hostType, hostId, delay);
                }
            }
        }

        /// <summary>
        /// Builds the bullet entirely from item variables, with no special look and no
        /// GameData.CreateBullet call. Player-hosted bullets still get the muzzle shift in
        /// SetBulletData.
        /// </summary>
        public static void AddBullet(IMMOItem item)
        {
            if (processBullets)
            {
                int bulletId = ReadInt(item, key_id);

                bulletRootGroup.SetSharedComponentFilter(new IdBulletComponent { id = bulletId });
                var bulletEntities = bulletRootGroup.ToEntityArray(Allocator.Persistent);

                if (bulletEntities.Length == 0)
                    SetBulletData(

                        itemId: bulletId,
                        itemType: ReadInt(item, key_serverItem_type),
                        itemHostType: ReadInt(item, key_bullet_hostType),
                        itemHostId: ReadInt(item, key_bullet_hostId),
                        itemSpeed: ReadFloat(item, key_speed),
                        itemRadius: ReadFloat(item, key_person_radius),
                        itemTarget: new float3(ReadFloat(item, key_targetLocation_x), 0, ReadFloat(item, key_targetLocation_y)),
                        startPosition: new float3(ReadFloat(item, key_location_position_x), 0, ReadFloat(item, key_location_position_y)),
                        useSpecialLook: false);

                // The lookup array is disposed whether or not a bullet was created.
                bulletEntities.Dispose();
            }
        }

        /// <summary>
        /// Only flash types 0 and 1 exist. One flash is made for every root with this player id,
        /// including the local player, since playerRootGroup also matches that root.
        /// </summary>
        public static void CreateFlash(int type, int hostId, float3 shift)
        {
            if (type == 0 || type == 1)
            {
                //add to multiple entities
                playerRootGroup.SetSharedComponentFilter(new IdPlayerComponent { id = hostId });
                NativeArray<Entity> playerEntities = playerRootGroup.ToEntityArray(Allocator.Persistent);
                for (int i = 0; i < playerEntities.Length; i++)
                {
                    // Instantiates from the flash prefab chosen by type. Init converted these only
                    // when initPrefabs was set.
                    Entity flashEntity = manager.Instantiate(type == 0 ? flash0Entity : flash1Entity);

                    manager.AddComponent(flashEntity, typeof(Scale));

                    // Type 0 lives 0.2 s with its middle at 0.06 s; type 1 lives 0.3 s with its
                    // middle at 0.12 s. limitScale varies by ±15%: with flash0Scale 2 it falls
                    // between 1.7 and 2.3.
                    manager.SetComponentData(flashEntity, new BulletFlashComponent
                    {
                        liveTime = type == 0 ? 0.2f : 0.3f,
                        middleTime = type == 0 ? 0.06f : 0.12f,
                        startTime = Time.time,
                        limitScale = UnityEngine.Random.Range(0.85f, 1.15f) * (type == 0 ? GameData.flash0Scale : GameData.flash1Scale)
                    });

                    // shift is a local offset under the look entity, so the flash turns with the
                    // player's aim.
                    manager.SetComponentData(flashEntity, new Translation { Value = shift });

                    // The look entity comes from the player root's PlayerRootToChildrensComponent.
                    manager.SetComponentData(flashEntity, new Parent { Value = manager.GetComponentData<PlayerRootToChildrensComponent>(playerEntities[i]).lookEntity });
                }

                playerEntities.Dispose();
            }
        }

        /// <summary>
        /// Server-driven removal ends the bullet without a visible end event and then clears its
        /// positions in GameData.
        /// </summary>
        public static void RemoveBullet(IMMOItem item)
        {
            int bulletId = ReadInt(item, key_id);

            // visibleEnd is false here, so GameData.DestroyBullet is not called.
            RemoveBullet(bulletId, false);

            GameData.RemoveBulletPositions(bulletId);
        }

        /// <summary>
        /// Parts are destroyed in this order: target marker, visual geometry, root, move part,
        /// ballistic part. With visibleEnd set, the first move part's type, local position and
        /// effect link are read and passed to GameData.DestroyBullet before that part is destroyed.
        /// </summary>
        public static void RemoveBullet(int bulletId, bool visibleEnd)
        {
            bulletStaticGroup.SetSharedComponentFilter(new IdBulletComponent { id = bulletId });
            // The array is reused for each part and disposed after every DestroyEntity.
            var bulletEntities = bulletStaticGroup.ToEntityArray(Allocator.Persistent);
            manager.DestroyEntity(bulletEntities);
            bulletEntities.Dispose();

            bulletVisualGroup.SetSharedComponentFilter(new IdBulletComponent { id = bulletId });
            bulletEntities = bulletVisualGroup.ToEntityArray(Allocator.Persistent);
            manager.DestroyEntity(bulletEntities);
            bulletEntities.Dispose();

            bulletRootGroup.SetSharedComponentFilter(new IdBulletComponent { id = bulletId });
            bulletEntities = bulletRootGroup.ToEntityArray(Allocator.Persistent);
            manager.DestroyEntity(bulletEntities);
            bulletEntities.Dispose();

            bulletMoveGroup.SetSharedComponentFilter(new IdBulletComponent { id = bulletId });
            bulletEntities = bulletMoveGroup.ToEntityArray(Allocator.Persistent);
            // Only the first move part is reported, even if more than one carries the id.
            if (visibleEnd)
                if (bulletEntities.Length > 0)
                {
                    ServeredItemComponent itemComponent = manager.GetComponentData<ServeredItemComponent>(bulletEntities[0]);
                    ServeredItemPositionComponent itemPosition = manager.GetComponentData<ServeredItemPositionComponent>(bulletEntities[0]);
                    BulletChildGOComponent childGO = manager.GetComponentData<BulletChildGOComponent>(bulletEntities[0]);

                    GameData.DestroyBullet(bulletId, itemComponent.type, itemPosition.localPosition, childGO.isActive, childGO.effectPoolIndex, childGO.effectInstanceIndex);
                }
            manager.DestroyEntity(bulletEntities);
            bulletEntities.Dispose();

            // The ballistic part goes last; its visual child was already removed through
            // bulletVisualGroup.
            bulletMoveBallisticGroup.SetSharedComponentFilter(new IdBulletComponent { id = bulletId });
            bulletEntities = bulletMoveBallisticGroup.ToEntityArray(Allocator.Persistent);
            manager.DestroyEntity(bulletEntities);
            bulletEntities.Dispose();
        }

        //TOWER  
        public static void SetTowerEntityData(Entity e, int towerId, IMMOItem item, bool isNew)
        {
            // Server x and y map to world x and z.
            float3 position = new float3(ReadFloat(item, key_location_position_x), 0, ReadFloat(item, key_location_position_y));

            float radius = ReadFloat(item, key_person_radius);
            string name = ReadString(item, key_name);

            // Set when an existing tower goes from dead to alive in this update.
            bool isEndDead = false;

            TowerTagComponent towerTagComponent = new TowerTagComponent
            {
                id = towerId
            };

            IdTowerComponent idTowerComponent = new IdTowerComponent
            {
                id = towerId
            };

            ServeredItemComponent itemComponent = new ServeredItemComponent
            {
                kind = ReadInt(item, key_serverItem_kind),
                type = ReadInt(item, key_serverItem_type)
            };

            int life = ReadInt(item, key_person_life);
            LifeComponent lifeComponent = new LifeComponent
            {
                life = life,
                maxLife = ReadInt(item, key_person_maxLife),
                isDead = life <= 0,
            };

            RadiusComponent radiusComponent = new RadiusComponent
            {
                radius = radius,
            };

            // The position is rewritten on every update with interpolation reset to 0, so towers
            // always sit exactly at the server position.
            ServeredItemPositionComponent itemPosition = new ServeredItemPositionComponent
            {
                interpolationCoefficient = 0,
                localPosition = position,
                interpolationCoefficientLimit = GameData.interpolationLimit,
                interpolationCoefficientSpeed = GameData.interpolationSpeed,
                serverPosition = position
            };

            TowerBattleRadiusComponent towerBattleRadius = new TowerBattleRadiusComponent
            {
                monsterMinRadius = ReadFloat(item, key_tower_monsterMinRadius),
                monsterMaxRadius = ReadFloat(item, key_tower_monsterMaxRadius),
                atackRadius = ReadFloat(item, key_tower_atackRadius),
            };

            // The stored life must be read before LifeComponent is overwritten a few lines below,
            // or the revival cannot be seen.
            if (isNew == false && manager.GetComponentData<LifeComponent>(e).isDead && !lifeComponent.isDead)
                isEndDead = true;

            manager.SetComponentData(e, towerTagComponent);

            // Roots from towerArchetype already carry the id, so Set is the usual path.
            if (manager.HasComponent<IdTowerComponent>(e))
                manager.SetSharedComponentData(e, idTowerComponent);
            else
                manager.AddSharedComponentData(e, idTowerComponent);

            manager.SetComponentData(e, itemComponent);
            manager.SetComponentData(e, lifeComponent);
            manager.SetComponentData(e, radiusComponent);
            manager.SetComponentData(e, itemPosition);
            manager.SetComponentData(e, towerBattleRadius);

            // Transform components are set only when the tower is created.
            if (isNew)
            {
                manager.SetComponentData(e, new Translation
                {
                    Value = position
                });

                manager.SetComponentData(e, new Rotation
                {
                });

                manager.SetComponentData(e, new Scale { Value = 1 });
            }

            // GameData.ResurectTower runs for a new tower that is alive and for a revived one. A
            // tower created dead gets no call until it comes back.
            if ((isNew && life > 0) || isEndDead)
            {
                GameData.ResurectTower(towerId, position);
            }

            // GameData receives name, position and all three battle radii on every call.
            GameData.UpdateTowerData(towerId, name, position, radius, towerBattleRadius.monsterMinRadius, towerBattleRadius.monsterMaxRadius, towerBattleRadius.atackRadius);
        }

        /// <summary>
        /// Not gated by processTowers. If no root exists for the id nothing happens.
        /// </summary>
        public static void UpdateTowerData(IMMOItem item)
        {
            int towerId = ReadInt(item, key_id);

            towerGroup.SetSharedComponentFilter(new IdTowerComponent { id = towerId });

            NativeArray<Entity> towerEntities = towerGroup.ToEntityArray(Allocator.Persistent);

            for (int i = 0; i < towerEntities.Length; i++)
            {
                SetTowerEntityData(towerEntities[i], towerId, item, false);
            }

            towerEntities.Dispose();
        }

        /// <summary>
        /// On a change from alive to dead, GameData is told and the tower's geometry is destroyed.
        /// The root stays and records isDead, which lets SetTowerEntityData detect a later revival.
        /// </summary>
        public static void UpdateTowerLife(int towerId, int life, int maxLife, bool isDead)
        {
            towerGroup.SetSharedComponentFilter(new IdTowerComponent { id = towerId });

            NativeArray<Entity> towerEntities = towerGroup.ToEntityArray(Allocator.Persistent);

            for (int i = 0; i < towerEntities.Length; i++)
            {
                if (manager.GetComponentData<LifeComponent>(towerEntities[i]).isDead == false & isDead == true)
                {
                    //die effect
                    ServeredItemPositionComponent itemPosition = manager.GetComponentData<ServeredItemPositionComponent>(towerEntities[i]);

                    GameData.TowerDead(towerId, itemPosition.localPosition);

                    RemoveVisualTower(towerId);
                }

                manager.SetComponentData(towerEntities[i], new LifeComponent
                {
                    isDead = isDead,
                    life = life,
                    maxLife = maxLife
                });
            }

            towerEntities.Dispose();
        }

        /// <summary>
        /// Same contract as GetPlayerLife: boolValue tells whether a tower was found.
        /// </summary>
        private static IntIntBool GetTowerLife(int towerId)
        {
            IntIntBool result = new IntIntBool { boolValue = false };
            towerGroup.SetSharedComponentFilter(new IdTowerComponent { id = towerId });
            var towerEntities = towerGroup.ToEntityArray(Allocator.Persistent);
            if (towerEntities.Length > 0)
            {
                LifeComponent lifeComponent = manager.GetComponentData<LifeComponent>(towerEntities[0]);
                result.boolValue = true;
                result.intValue01 = lifeComponent.life;
                result.intValue02 = lifeComponent.maxLife;
            }
            towerEntities.Dispose();

            return result;
        }

        /// <summary>
        /// GameData.CreateTower runs before SetTowerEntityData, which itself calls
        /// GameData.UpdateTowerData and, when the tower is alive, GameData.ResurectTower for the
        /// same id.
        /// </summary>
        public static void AddTower(IMMOItem item)
        {
            if (processTowers)
            {
                int towerId = ReadInt(item, key_id);
                GameData.CreateTower(towerId);

                SetTowerEntityData(manager.CreateEntity(towerArchetype), towerId, item, true);
            }
        }

        /// <summary>
        /// towerType indexes towerPrefabEntities, so it must be below the number of tower prefabs
        /// given to Init or the list indexer throws. Every linked child gets the tower id so
        /// towerVisualGroup can find it.
        /// </summary>
        private static void EmitVisualTower(int towerId, int towerType, Entity parent)
        {
            Entity tower = manager.Instantiate(towerPrefabEntities[towerType]);

            if (manager.HasComponent<LinkedEntityGroup>(tower))
            {
                var buffer = manager.GetBuffer<LinkedEntityGroup>(tower);
                NativeArray<Entity> children = buffer.Reinterpret<Entity>().ToNativeArray(Allocator.TempJob);
                int childCount = children.Length;
                for (int i = 0; i < childCount; i++)
                {
                    //id setting
                    manager.AddSharedComponentData(children[i], new IdTowerComponent { id = towerId });
                }
                children.Dispose();
            }

            // The instance is placed under the tower root, which supplies its world position.
            manager.SetComponentData(tower, new Parent { Value = parent });
        }

        /// <summary>
        /// Attaches one geometry instance under each root with this id, choosing the prefab by the
        /// type stored on that root.
        /// </summary>
        public static void EmitVisualTower(int towerId, float3 position)
        {
            towerGroup.SetSharedComponentFilter(new IdTowerComponent { id = towerId });

            NativeArray<Entity> towerEntities = towerGroup.ToEntityArray(Allocator.Persistent);
            for (int i = 0; i < towerEntities.Length; i++)
            {
                ServeredItemComponent component = manager.GetComponentData<ServeredItemComponent>(towerEntities[i]);
                EmitVisualTower(towerId, component.type, towerEntities[i]);
            }

            towerEntities.Dispose();
        }

        /// <summary>
        /// Destroys only the geometry; the root lacks NonUniformScale and is not matched.
        /// </summary>
        public static void RemoveVisualTower(int towerId)
        {
            towerVisualGroup.SetSharedComponentFilter(new IdTowerComponent { id = towerId });

            NativeArray<Entity> towerEntities = towerVisualGroup.ToEntityArray(Allocator.Persistent);
            manager.DestroyEntity(towerEntities);
            towerEntities.Dispose();
        }

        /// <summary>
        /// GameData forgets the tower, then the roots are destroyed, then their geometry.
        /// </summary>
        public static void RemoveTower(IMMOItem item)
        {
            int id = ReadInt(item, key_id);

            GameData.RemoveTower(id);
            //root removeing
            towerGroup.SetSharedComponentFilter(new IdTowerComponent { id = id });
            NativeArray<Entity> towerEntities = towerGroup.ToEntityArray(Allocator.Persistent);
            manager.DestroyEntity(towerEntities);
            towerEntities.Dispose();

            //geo removing
            RemoveVisualTower(id);
        }

        //COLLECTABLE
        public static void AddCollectable(IMMOItem item)
        {
            // A collectable whose id already exists is left alone, so repeated adds are harmless.
            int id = ReadInt(item, key_id);

            collectableGroup.SetSharedComponentFilter(new IdCollectableComponent { id = id });
            NativeArray<Entity> collectableEntities = collectableGroup.ToEntityArray(Allocator.Persistent);
            if (collectableEntities.Length == 0)
            {
                CreateCollectable(id, ReadInt(item, key_serverItem_type), ReadFloat(item, key_location_position_x), ReadFloat(item, key_location_position_y), ReadFloat(item, key_person_radius));
            }

            collectableEntities.Dispose();
        }

        /// <summary>
        /// Same duplicate check for callers that pass the values directly.
        /// </summary>
        public static void AddCollectable(int collId, int type, float posX, float posY, float radius)
        {
            collectableGroup.SetSharedComponentFilter(new IdCollectableComponent { id = collId });
            NativeArray<Entity> collectableEntities = collectableGroup.ToEntityArray(Allocator.Persistent);
            if (collectableEntities.Length == 0)
            {
                CreateCollectable(collId, type, posX, posY, radius);
            }

            collectableEntities.Dispose();
        }

        public static void UpdateCollectable(IMMOItem item)
        {
            // Collectable updates are only logged; no entity data changes.
            Debug.Log("update collectable " + item);
        }

        /// <summary>
        /// Roots are destroyed first. The second pass removes geometry that carries the id along
        /// with Translation and Rotation.
        /// </summary>
        public static void RemoveCollectable(int collId)
        {
            collectableGroup.SetSharedComponentFilter(new IdCollectableComponent { id = collId });

            NativeArray<Entity> collEntities = collectableGroup.ToEntityArray(Allocator.Persistent);
            manager.DestroyEntity(collEntities);
            collEntities.Dispose();

            collectableVisualGroup.SetSharedComponentFilter(new IdCollectableComponent { id = collId });

            collEntities = collectableVisualGroup.ToEntityArray(Allocator.Persistent);
            manager.DestroyEntity(collEntities);
            collEntities.Dispose();
        }

        public static void RemoveCollectable(IMMOItem item)
        {
            // The item overload resolves the id the same way AddCollectable does.
            RemoveCollectable(ReadInt(item, key_id));
        }

        //MOVING ITEM (COLLECTABLE + AVATAR + BUILDING?)
        public static void CreateCollectable(int itemId, int itemType, float posX, float posY, float collectRadius)
        {
            // Collectables always store kind 3. With all interpolation values at 0, local and
            // server position stay equal.
            Entity itemEntity = manager.CreateEntity(collectableArchetype);

            CollectableTagComponent collTagComponent = new CollectableTagComponent
            {
                id = itemId,
            };

            IdCollectableComponent idComponent = new IdCollectableComponent
            {
                id = itemId
            };

            ServeredItemComponent itemComponent = new ServeredItemComponent
            {
                kind = 3,
                type = itemType
            };

            RadiusComponent radiusComponent = new RadiusComponent
            {
                radius = collectRadius
            };

            ServeredItemPositionComponent itemPosition = new ServeredItemPositionComponent
            {
                interpolationCoefficient = 0f,
                interpolationCoefficientLimit = 0f,
                interpolationCoefficientSpeed = 0f,
                localPosition = new float3(posX, 0, posY),
                serverPosition = new float3(posX, 0, posY)
            };

            // The values are written onto the fresh entity with the Add methods, whose data ends
            // up on the entity.
            manager.AddComponentData(itemEntity, collTagComponent);
            manager.AddSharedComponentData(itemEntity, idComponent);
            manager.AddComponentData(itemEntity, itemComponent);
            manager.AddComponentData(itemEntity, radiusComponent);
            manager.AddComponentData(itemEntity, itemPosition);

            // The transform is set straight from the server position: y is 0, x comes from posX
            // and z from posY.
            manager.SetComponentData(itemEntity, new Translation { Value = itemPosition.localPosition });
            manager.SetComponentData(itemEntity, new Scale { Value = 1 });
            manager.SetComponentData(itemEntity, new Rotation { Value = quaternion.identity });

            //geo init
            if (itemType < collectablePrefabEntities.Count)
            {
                // Geometry is attached only for a type that has a prefab. Every linked child gets
                // the collectable id so RemoveCollectable finds it.
                Entity geoEntity = manager.Instantiate(collectablePrefabEntities[itemType]);
                if (manager.HasComponent<LinkedEntityGroup>(geoEntity))
                {
                    var buffer = manager.GetBuffer<LinkedEntityGroup>(geoEntity);
                    NativeArray<Entity> children = buffer.Reinterpret<Entity>().ToNativeArray(Allocator.TempJob);
                    int childCount = children.Length;
                    for (int i = 0; i < childCount; i++)
                    {
                        manager.AddSharedComponentData(children[i], idComponent);

                        // Each animated child starts at random angles between 0 and 2π on every
                        // axis and spins at speeds drawn between the Init min and max for that
                        // axis.
                        if (manager.HasComponent<CollectableAnimatorComponent>(children[i]))
                        {
                            manager.SetComponentData(children[i], new CollectableAnimatorComponent
                            {
                                currentX = UnityEngine.Random.Range(0, Mathf.PI * 2),
                                currentY = UnityEngine.Random.Range(0, Mathf.PI * 2),
                                currentZ = UnityEngine.Random.Range(0, Mathf.PI * 2),

                                speedX = UnityEngine.Random.Range(collectableAnimatorMin.x, collectableAnimatorMax.x),
                                speedY = UnityEngine.Random.Range(collectableAnimatorMin.y, collectableAnimatorMax.y),
                                speedZ = UnityEngine.Random.Range(collectableAnimatorMin.z, collectableAnimatorMax.z),
                            });
                        }
                    }
                    children.Dispose();
                }

                // The instance is placed under the collectable root.
                manager.SetComponentData(geoEntity, new Parent { Value = itemEntity });

            }
        }

        //GET ITEM LIFE
        //получение данных для монстров, игроков и стен
        public static IntIntBool GetItemLife(int type, int id)
        {
            // Type 0 looks up players, 1 monsters and 2 towers. Any other type returns a result
            // with boolValue false and zeroed values.
            if (type == 0)
                return GetPlayerLife(id);
            else
            if (type == 1)
                return GetMonsterLife(id);
            else
            if (type == 2)
                return GetTowerLife(id);

            return new IntIntBool { boolValue = false };
        }
    }
}
