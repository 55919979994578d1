/*
 * Turns each monster to face its look angle, which MoveMonsterSystem steers. The angle becomes a
 * direction through Calculator.AngleToVector and is applied with world Y as up.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Collections;
using Unity.Jobs;
using Unity.Transforms;
using Unity.Mathematics;

namespace TwoWorldsProject
{
    [BurstCompile]
    public class RotateMonstersSystem : JobComponentSystem
    {
        [RequireComponentTag(typeof(MonsterTagComponent))]
        private struct RotateMonsterJob : IJobForEach<
            LookComponent,
            Rotation>
        {
            public float deltaTime;
            public void Execute(
                [ReadOnly] ref LookComponent look,
                ref Rotation rotation)
            {
                // Rotation is rebuilt from the angle every frame and does not depend on the
                // previous rotation.
                rotation.Value = quaternion.LookRotation(Calculator.AngleToVector(look.angle), new float3(0, 1, 0));
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            RotateMonsterJob job = new RotateMonsterJob()
            {
                deltaTime = Time.DeltaTime,
            };
            return job.Schedule(this, inputDeps);
        }
    }
}
