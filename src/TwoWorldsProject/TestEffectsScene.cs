/*
 * Test harness for effects. On each left mouse click it plays a particle effect, plays one and
 * stops it after playTime seconds, or spawns a copy of a converted entity prefab at a random
 * ground point, optionally with a flash component. Start converts the prefab once, only in the two
 * entity modes, and Update instantiates from that converted entity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using MEC;

namespace TwoWorldsProject
{
    public class TestEffectsScene : MonoBehaviour
    {
        public GameObject explosion01;

        public GameObject entityPrefab;

        Entity entity;
        EntityManager manager;

        public TestMode mode;
        public float playTime;

        private void Start()
        {
            manager = World.DefaultGameObjectInjectionWorld.EntityManager;
            if(mode == TestMode.EntityFlash || mode == TestMode.Entity)
            {
                entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(entityPrefab, GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, null));
                // Reads the shared IdBulletComponent of each entity in the prefab's linked group
                // and discards the values. The temporary array is disposed in finally, so it is
                // freed even if a lookup throws.
                NativeArray<Entity> linkedEntities = manager.GetBuffer<LinkedEntityGroup>(entity).Reinterpret<Entity>().ToNativeArray(Unity.Collections.Allocator.TempJob);
                try
                {
                    for(int i = 0; i < linkedEntities.Length; i++)
                    {
                        manager.GetSharedComponentData<IdBulletComponent>(linkedEntities[i]);
                    }
                }
                finally
                {
                    linkedEntities.Dispose();
                }
            }
            
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                if(mode == TestMode.Particles)
                {
                    explosion01.GetComponent<ParticlesController>().Play();
                }
                else if(mode == TestMode.LoopParticles)
                {
                    explosion01.GetComponent<ParticlesController>().Play();
                    // A separate MEC coroutine starts on every click, each timing from its own
                    // click.
                    Timing.RunCoroutine(WaitParticleLife(Time.time));
                }
                else if(mode == TestMode.Entity)
                {
                    Entity entityObject = manager.Instantiate(entity);
                    // x and z are drawn from -5 to 5 and y is 0, so spawns fall in a 10 by 10
                    // square.
                    manager.SetComponentData<Translation>(entityObject, new Translation() { Value = new float3(UnityEngine.Random.Range(-5f, 5f), 0f, UnityEngine.Random.Range(-5f, 5f)) });

                }
                else if(mode == TestMode.EntityFlash)
                {
                    Entity entityObject = manager.Instantiate(entity);
                    // The flash lives 0.2 s with its middle time at 0.06 s, measured from the
                    // click.
                    manager.SetComponentData<BulletFlashComponent>(entityObject, new BulletFlashComponent()
                    {
                        liveTime = 0.2f,
                        middleTime = 0.06f,
                        startTime = Time.time
                    });
                    manager.SetComponentData<Translation>(entityObject, new Translation() { Value = new float3(UnityEngine.Random.Range(-5f, 5f), 0f, UnityEngine.Random.Range(-5f, 5f)) });
                }
			}
        }

        IEnumerator<float> WaitParticleLife(float startTime)
        {
            // Loops until playTime seconds have passed since the click, then stops the effect.
            while(Time.time - startTime < playTime)
            {
                yield return -1f;
            }
            explosion01.GetComponent<ParticlesController>().Stop();
        }
    }
}
