/*
 * Drives a material dissolve effect. For each active DissolveComponent entity it moves the
 * material's _DissLevel up or down by dissolveSpeed times dt. Once the level reaches the end for
 * its direction (above 0.99 when rising, below 0.01 when falling), it calls
 * ServerDataProcessor.ActionDissolveEffect with false instead of stepping.
 */
using Unity.Entities;
using Unity.Rendering;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Collections;
using Unity.Burst;

using UnityEngine;

namespace TwoWorldsProject
{
	[BurstCompile]
	public class DissolveSystem : ComponentSystem
	{
		private EntityQuery group;
		private EntityManager manager;

		protected override void OnCreate()
		{
			manager = World.EntityManager;

			group = GetEntityQuery(typeof(DissolveComponent), typeof(RenderMesh));
		}

		protected override void OnUpdate()
		{
			NativeArray<Entity> entities = group.ToEntityArray(Allocator.TempJob);

			for (int i = 0; i < entities.Length; i++)
			{
				DissolveComponent diss = manager.GetComponentData<DissolveComponent>(entities[i]);
				
				if (diss.isActive)
				{ 
					// The material comes from the shared RenderMesh, so entities that share that
					// RenderMesh also share this material and its level.
					Material material = manager.GetSharedComponentData<RenderMesh>(entities[i]).material;

					float level = material.GetFloat("_DissLevel");

					// One step can take the level slightly past 1 or below 0 before this check
					// catches it on the next frame.
					if ((diss.dissolveDirection && level > 0.99f) || (!diss.dissolveDirection && level < 0.01f))
					{
						ServerDataProcessor.ActionDissolveEffect(entities[i], false, diss.dissolveDirection);
					}
					else
					{
						material.SetFloat("_DissLevel", level + (Time.DeltaTime * diss.dissolveSpeed * (diss.dissolveDirection ? 1 : -1)));
					}
				}
			}

			entities.Dispose();	
		}
	}
}
