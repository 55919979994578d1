/*
 * Places each bullet on a vertical ballistic arc and tilts it along its direction of travel. The
 * height comes from the time since the bullet's startTime. Translation is written as (0, y, 0), so
 * this system sets no horizontal offset.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace TwoWorldsProject
{
    [BurstCompile]
    public class MoveBulletBallisticSystem : JobComponentSystem
    {
        [RequireComponentTag(typeof(BulletTagComponent))]
        private struct MoveBulletBallisticJob : IJobForEach<
            BulletBallisticComponent,
            Translation,
            Rotation>
        {
            public float currentTime;
            public float timeDelta;
            
            public void Execute(
                [ReadOnly] ref BulletBallisticComponent ballistic,
                ref Translation position,
                ref Rotation orientation)
            {
                float y = Calculator.GetBallisticPosition(currentTime - ballistic.startTime, ballistic.startVerticalSpeed, GameData.groundForce);
                // A second sample taken timeDelta later gives the height change over that step. It
                // is used only to find the slope of the flight.
                float y1 = Calculator.GetBallisticPosition(currentTime - ballistic.startTime + timeDelta, ballistic.startVerticalSpeed, GameData.groundForce);
                // Horizontal distance covered in the same step, which pairs with the height change
                // to form the direction vector.
                float xz = timeDelta * ballistic.horizontalSpeed;
                // This is the length of the (xz, dy) step, so the look vector is unit length. For
                // example, xz = 3 and dy = 4 give stepLength = 5 and a vector of (0, 0.8, 0.6).
                float stepLength = math.sqrt(xz*xz + (y1 - y) * (y1 - y));
                position.Value = new float3(0, y, 0);
                // The look vector lies in the Y-Z plane, so the bullet's forward axis follows the
                // slope of the arc while up stays world Y.
                orientation.Value = quaternion.LookRotation(new float3(0, (y1 - y) / stepLength, xz / stepLength), new float3(0, 1, 0));
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            MoveBulletBallisticJob job = new MoveBulletBallisticJob()
            {
                currentTime = UnityEngine.Time.time,
                timeDelta = 0.1f
            };
            return job.Schedule(this, inputDeps);
        }
    }
}
