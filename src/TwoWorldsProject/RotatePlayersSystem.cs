/*
 * Turns players toward their target look angle at their own rotation speed and writes the matching
 * rotation. Unlike the monster rotation, the angle is stepped here and stored back into
 * LookComponent, so it carries over between frames.
 */
using Unity.Entities;
using Unity.Jobs;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Collections;

namespace TwoWorldsProject
{
    [BurstCompile]
    public class RotatePlayersSystem : JobComponentSystem
    {
        [RequireComponentTag(typeof(PlayerTagComponent))]
        private struct RotatePlayerJob : IJobForEach<
            RotateSpeedComponent,
            LookComponent,
            Rotation>
        {
            public float deltaTime;
            public void Execute(
               [ReadOnly] ref RotateSpeedComponent speed, 
                ref LookComponent look, 
                ref Rotation rotation)
            {
                // Calculator.GetNextAngle steps look.angle toward targetAngle using
                // speed.rotationSpeed and deltaTime. The result is saved for the next frame.
                look.angle = Calculator.GetNextAngle(deltaTime, look.angle, look.targetAngle, speed.rotationSpeed);
                // Up is fixed to world Y, so the rotation is a pure yaw.
                rotation.Value = quaternion.LookRotation(Calculator.AngleToVector(look.angle), new float3(0, 1, 0));
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            RotatePlayerJob job = new RotatePlayerJob()
            {
                deltaTime = Time.DeltaTime,
            };
            return job.Schedule(this, inputDeps);
        }
    }
}
