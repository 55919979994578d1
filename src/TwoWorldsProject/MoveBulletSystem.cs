/*
 * Advances the local position of bullets that have a target by their local speed each frame. The
 * direction comes either from an explicit vector or from the look angle.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace TwoWorldsProject
{
    [BurstCompile]
    public class MoveBulletSystem : JobComponentSystem
    {
        [RequireComponentTag(typeof(BulletTagComponent), typeof(TargetComponent))]
        private struct MoveBulletJob : IJobForEach<
            LookComponent,
            SpeedComponent,
            ServeredItemPositionComponent>
        {
            public float deltaTime;

            public void Execute(
                [ReadOnly] ref LookComponent look,
                [ReadOnly] ref SpeedComponent speed,
                ref ServeredItemPositionComponent position)
            {
                // With useSpecialLook, specialLook is multiplied in as given, so its length also
                // scales the step. Otherwise the angle goes through Calculator.AngleToVector. Only
                // localPosition moves here; serverPosition is untouched.
                position.localPosition += ((look.useSpecialLook ? look.specialLook : Calculator.AngleToVector(look.angle)) * speed.localSpeed * deltaTime);
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            MoveBulletJob job = new MoveBulletJob()
            {
                deltaTime = Time.DeltaTime
            };
            return job.Schedule(this, inputDeps);
        }
    }
}
