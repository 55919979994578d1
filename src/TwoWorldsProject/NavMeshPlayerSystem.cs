/*
 * Clamps each active player's local and server positions onto the navigation mesh on the main
 * thread. It runs after MovePlayersSystem, so it corrects the positions that system just moved.
 * The interpolation and correction systems are ordered after it. Each frame it copies the query's
 * components into arrays, samples the nearest navmesh point for both positions, and writes the
 * position array back to the entities.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine.AI;
using Unity.Mathematics;

namespace TwoWorldsProject
{
    [BurstCompile]
    [UpdateAfter(typeof(MovePlayersSystem))]
    public class NavMeshPlayerSystem : ComponentSystem
    {
        /// <summary>
        /// Built once in OnCreate. Only entities carrying all five component types match it.
        /// </summary>
        private EntityQuery playerGroup;

        protected override void OnCreate()
        {
            playerGroup = GetEntityQuery(
                ComponentType.ReadOnly<PlayerTagComponent>(),
                ComponentType.ReadOnly<RadiusComponent>(),
                ComponentType.ReadOnly<StateComponent>(), 
                ComponentType.ReadOnly<SpeedComponent>(),
                ComponentType.ReadWrite<ServeredItemPositionComponent>()
                );
        }

        protected override void OnUpdate()
        {

            // Each TempJob array copies the components in query order, so the same index refers to
            // the same entity across all five arrays. Every array is disposed at the end of
            // OnUpdate.
            NativeArray<ServeredItemPositionComponent> position = playerGroup.ToComponentDataArray<ServeredItemPositionComponent>(Allocator.TempJob);
            NativeArray<StateComponent> state = playerGroup.ToComponentDataArray<StateComponent>(Allocator.TempJob);
            NativeArray<RadiusComponent> radius = playerGroup.ToComponentDataArray<RadiusComponent>(Allocator.TempJob);
            NativeArray<SpeedComponent> speed = playerGroup.ToComponentDataArray<SpeedComponent>(Allocator.TempJob);
            NativeArray<PlayerTagComponent> tag = playerGroup.ToComponentDataArray<PlayerTagComponent>(Allocator.TempJob);

            for (int i = 0; i < position.Length; i++)
            {
                if (state[i].isActive)
                {


                    float3 localPosition = position[i].localPosition, serverPosition = position[i].serverPosition;
                    float currentRadius = radius[i].radius;

                    float3 newLocalPosition = localPosition, newServerPosition = serverPosition;

                    NavMeshHit localHit, serverHit;

                    // The search distance is half the radius, so radius 1 searches within 0.5. If
                    // no navmesh point lies that close, the position is kept unchanged.
                    if (NavMesh.SamplePosition(localPosition, out localHit, currentRadius / 2f, NavMesh.AllAreas))
                    {
                        newLocalPosition = localHit.position;
                    }

                    if (NavMesh.SamplePosition(serverPosition, out serverHit, currentRadius / 2f, NavMesh.AllAreas))
                    {
                        newServerPosition = serverHit.position;

                    }



                    // The component is rebuilt with the same interpolation values; only the two
                    // positions are replaced.
                    position[i] = new ServeredItemPositionComponent()
                    {
                        interpolationCoefficient = position[i].interpolationCoefficient,
                        interpolationCoefficientLimit = position[i].interpolationCoefficientLimit,
                        interpolationCoefficientSpeed = position[i].interpolationCoefficientSpeed,
                        localPosition = newLocalPosition,
                        serverPosition = newServerPosition
                    };
                }
            }

            // Writes every element back, including the unchanged values of inactive players. This
            // must happen before the arrays are disposed.
            playerGroup.CopyFromComponentDataArray(position);
            position.Dispose();
            state.Dispose();
            radius.Dispose();
            speed.Dispose();
            tag.Dispose();
        }
    }
}
