/*
 * Each update, copies every matching entity's ServeredItemPositionComponent.localPosition into its
 * Translation in a Burst-compiled job, ordered after AvoidCollisionsSystem.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Burst;
using Unity.Transforms;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace TwoWorldsProject
{
    [UpdateAfter(typeof(AvoidCollisionsSystem))]
	[BurstCompile]
    public class SetServerModelTransformSystem : JobComponentSystem
    {
        [BurstCompile]
        private struct SetModelTransformJob : IJobForEach<ServeredItemPositionComponent, Translation>
        {
            public void Execute([ReadOnly] ref ServeredItemPositionComponent itemPosition, ref Translation modelPosition)
            {
                modelPosition.Value = itemPosition.localPosition;
            }
        }


        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            var job = new SetModelTransformJob { };
            // Scheduling on inputDeps and returning the new handle makes later systems wait for
            // the Translation writes.
            return job.Schedule(this, inputDeps);
        }
    }
}
