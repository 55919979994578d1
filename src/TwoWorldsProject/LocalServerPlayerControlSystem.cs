/*
 * Snaps every player's local position onto its server position when the two drift further apart
 * than GameData.localServerDistanceControl. This is a hard correction that runs after
 * NavMeshPlayerSystem.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Burst;
using Unity.Jobs;
using Unity.Mathematics;

namespace TwoWorldsProject
{
    [BurstCompile]
    [UpdateAfter(typeof(NavMeshPlayerSystem))]
    public class LocalServerPlayerControlSystem : JobComponentSystem
    {
        /// <summary>
        /// The tag limits the query to players, the local player included, without reading the
        /// tag's data.
        /// </summary>
        [RequireComponentTag(typeof(PlayerTagComponent))]
        private struct LocalServerPlayerControlJob : IJobForEach<
            ServeredItemPositionComponent>
        {
            public void Execute(
                ref ServeredItemPositionComponent position)
            {

                // A gap exactly equal to the limit is kept; only a strictly larger gap resets the
                // position.
                if (math.distance(position.localPosition, position.serverPosition) > GameData.localServerDistanceControl)
                {
                    position.localPosition = position.serverPosition;
                }
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            LocalServerPlayerControlJob job = new LocalServerPlayerControlJob(
                );
            return job.Schedule(this, inputDeps);
        }


    }
}
