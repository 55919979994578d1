/*
 * Plays a one-shot yaw animation on monsters while their animator is active. Elapsed time since
 * startTime, scaled by speed, is mapped onto three consecutive Bezier segments, from point0 to
 * point1, point1 to point2 and point2 back to point0. Once the scaled time passes the sum of the
 * three segment times, the animator switches itself off and Rotation keeps its last value.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;

namespace TwoWorldsProject
{
    [BurstCompile]
    public class MonsterAtackAnimatorSystem : JobComponentSystem
    {
        private struct MonsterAtackAnimatorJob : IJobForEach<MonsterAtackAnimatorComponent, Rotation>
        {
            public float time;
            public void Execute(ref MonsterAtackAnimatorComponent animator, ref Rotation rotation)
            {
                if (animator.isActive)
                {
                    // Example: time 10.5, startTime 10 and speed 2 give current 1. With segment
                    // times 0.5, 1 and 0.5 this falls into the second segment at parameter (1 -
                    // 0.5) / 1 = 0.5.
                    float current = (time - animator.startTime) * animator.speed;
                    if (current < animator.segment0Time)
                    {
                        // quaternion.Euler takes radians, so the sampled Bezier value is a yaw
                        // angle in radians about Y.
                        rotation.Value = quaternion.Euler(0, Calculator.SampleBezierPoint(animator.point0, animator.qoint0, animator.roint0, animator.point1, current / animator.segment0Time), 0);
                    }
                    else if (current < animator.segment0Time + animator.segment1Time)
                    {
                        current -= animator.segment0Time;
                        rotation.Value = quaternion.Euler(0, Calculator.SampleBezierPoint(animator.point1, animator.qoint1, animator.roint1, animator.point2, current / animator.segment1Time), 0);
                    }
                    else if (current < animator.segment0Time + animator.segment1Time + animator.segment2Time)
                    {
                        current = current - animator.segment0Time - animator.segment1Time;
                        rotation.Value = quaternion.Euler(0, Calculator.SampleBezierPoint(animator.point2, animator.qoint2, animator.roint2, animator.point0, current / animator.segment2Time), 0);
                    }
                    else
                    {
                        // The job only animates while isActive is true, so playing the animation
                        // again needs isActive set and startTime reset.
                        animator.isActive = false;
                    }
                }
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            MonsterAtackAnimatorJob job = new MonsterAtackAnimatorJob()
            {
                time = UnityEngine.Time.time
            };
            return job.Schedule(this, inputDeps);
        }
    }
}
