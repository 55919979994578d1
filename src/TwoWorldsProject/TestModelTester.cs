/*
 * Interactive test of model entity systems. Start converts modelPrefab once, spawns one instance,
 * and builds queries for attack animators, dissolvable meshes and player roots with a speed
 * component. In Update, a left click restarts every attack animation from now, and Z alternates
 * between swapping in a fresh dissolve material and restoring the normal one. Held axis input
 * drives every player root in one of eight directions.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using Unity.Rendering;

namespace TwoWorldsProject
{
    public class TestModelTester : MonoBehaviour
    {
        public GameObject modelPrefab;
        EntityManager manager;
        Entity modelEntity;

        EntityArchetype monsterArchetype;
        EntityQuery monsterGroup;
        EntityQuery monsterMaterialGroup;
        EntityQuery playerRootGroup;

        public Material monsterMaterial;
        public Material monsterDessolveMaterial;

        /// <summary>
        /// True means the next Z press starts dissolving; flipped after every press.
        /// </summary>
        bool monsterMaterialStatus;

        void Start()
        {
            manager = World.DefaultGameObjectInjectionWorld.EntityManager;
            modelEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(modelPrefab, GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, null));
            manager.Instantiate(modelEntity);

            // One type list defines both the archetype and the attack query.
            ComponentType[] types = new ComponentType[] { typeof(MonsterAtackAnimatorComponent) };

            monsterArchetype = manager.CreateArchetype(types);
            monsterGroup = manager.CreateEntityQuery(types);
            monsterMaterialGroup = manager.CreateEntityQuery(typeof(DissolveComponent));
            playerRootGroup = manager.CreateEntityQuery(typeof(PlayerModelAnimatorComponent), typeof(CurrentSpeedComponent));

            monsterMaterialStatus = true;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Persistent allocation, disposed at the end of this block.
                NativeArray<Entity> entities = monsterGroup.ToEntityArray(Unity.Collections.Allocator.Persistent);
                for(int i = 0; i < entities.Length; i++)
                {
                    MonsterAtackAnimatorComponent c = manager.GetComponentData<MonsterAtackAnimatorComponent>(entities[i]);
                    // Only isActive and startTime change; every other field is copied from the
                    // current value, so the path points, segment times and speed stay as they
                    // were.
                    manager.SetComponentData<MonsterAtackAnimatorComponent>(entities[i], new MonsterAtackAnimatorComponent()
                    {
                        isActive = true,
                        startTime = Time.time,
                        
                        point0 = c.point0, qoint0 = c.qoint0, roint0 = c.roint0, point1 = c.point1, qoint1 = c.qoint1, roint1 = c.roint1, point2 = c.point2, qoint2 = c.qoint2, roint2 = c.roint2, segment0Time = c.segment0Time, segment1Time = c.segment1Time, segment2Time = c.segment2Time, speed = c.speed
                    });
                }
                entities.Dispose();
            }

            if (Input.GetKeyDown("z"))
            {
                if (monsterMaterialStatus)
                {
                    NativeArray<Entity> entities = monsterMaterialGroup.ToEntityArray(Unity.Collections.Allocator.Persistent);
                    Debug.Log("start disolving for objects " + entities.Length);
                    for(int i = 0; i < entities.Length; i++)
                    {
                        // Each entity gets its own copy of monsterDessolveMaterial starting at
                        // _DissLevel 0, set through a new RenderMesh that keeps mesh, submesh,
                        // layer and shadow receiving but turns shadow casting off.
                        RenderMesh mesh = manager.GetSharedComponentData<RenderMesh>(entities[i]);
                        Material mat = new Material(monsterDessolveMaterial);
                        mat.SetFloat("_DissLevel", 0f);
                        manager.SetSharedComponentData<RenderMesh>(entities[i], new RenderMesh()
                        {
                            castShadows = UnityEngine.Rendering.ShadowCastingMode.Off,
                            layer = mesh.layer,
                            material = mat,
                            mesh = mesh.mesh,
                            receiveShadows = mesh.receiveShadows,
                            subMesh = mesh.subMesh
                        });
                        // Turns dissolving on with direction true and speed 0.2.
                        manager.SetComponentData<DissolveComponent>(entities[i], new DissolveComponent()
                        {
                            dissolveDirection = true,
                            dissolveSpeed = 0.2f,
                            isActive = true
                        });
                    }
                    entities.Dispose();
                }
                else
                {
                    NativeArray<Entity> entities = monsterMaterialGroup.ToEntityArray(Unity.Collections.Allocator.Persistent);
                    for(int i = 0; i < entities.Length; i++)
                    {
                        // The dissolve is switched off before the mesh gets its normal material
                        // back.
                        manager.SetComponentData<DissolveComponent>(entities[i], new DissolveComponent()
                        {
                            dissolveDirection = true,
                            dissolveSpeed = 1.0f,
                            isActive = false
                        });
                        RenderMesh mesh = manager.GetSharedComponentData<RenderMesh>(entities[i]);
                        // The entity's own dissolve copy is released along with it.
                        Destroy(mesh.material);
                        // Restores the shared monsterMaterial; shadow casting stays off rather
                        // than returning to its earlier value.
                        manager.SetSharedComponentData<RenderMesh>(entities[i], new RenderMesh()
                        {
                            castShadows = UnityEngine.Rendering.ShadowCastingMode.Off,
                            layer = mesh.layer,
                            material = monsterMaterial,
                            mesh = mesh.mesh,
                            receiveShadows = mesh.receiveShadows,
                            subMesh = mesh.subMesh
                        });
                    }
                    entities.Dispose();
                }
                monsterMaterialStatus = !monsterMaterialStatus;
            }


            // A dead zone of 0.5 gates movement: input is written only when either axis goes
            // beyond it. Inside it nothing is written, so the last direction set stays in the
            // components.
            if (Mathf.Abs(Input.GetAxisRaw("Horizontal")) > 0.5f || Mathf.Abs(Input.GetAxisRaw("Vertical")) > 0.5f)
            {
                NativeArray<Entity> entities = playerRootGroup.ToEntityArray(Unity.Collections.Allocator.Persistent);
                for(int i = 0; i < entities.Length; i++)
                {
                    manager.SetComponentData<CurrentSpeedComponent>(entities[i], new CurrentSpeedComponent()
                    {
                        maxSpeed = 1f,
                        xDirection = Input.GetAxisRaw("Horizontal") > 0.5f ? 1f : (Input.GetAxisRaw("Horizontal") < -0.5f ? -1f : 0f),
                        zDirection = Input.GetAxisRaw("Vertical") > 0.5f ? 1f : (Input.GetAxisRaw("Vertical") < -0.5f ? -1f : 0f)
                    });
                }
                entities.Dispose();
            }
        }

    }
}
