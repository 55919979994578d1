/*
 * Animates player models procedurally and overwrites their Translation and Rotation. The tilt
 * follows the per-axis direction values in CurrentSpeedComponent, and sine waves driven by elapsed
 * time add a periodic sway, bob and shift. It is ordered after TransferSpeedToChildSystem and
 * SetServerModelTransformSystem.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;

namespace TwoWorldsProject
{
    [BurstCompile]
    [UpdateAfter(typeof(TransferSpeedToChildSystem))]
    [UpdateAfter(typeof(SetServerModelTransformSystem))]
    public class PlayerModelAnimatorSystem : JobComponentSystem
    {
        private struct PlayerModelAnimatorJob : IJobForEach<
            PlayerModelAnimatorComponent,
            CurrentSpeedComponent,
            Translation,
            Rotation>
        {
            public float time;

            /// <summary>
            /// Linear mapping: a speed equal to maxSpeed gives maxAngle, and half of maxSpeed gives
            /// half of maxAngle.
            /// </summary>
            private float SpeedToAngle(float speed, float maxSpeed, float maxAngle)
            {
                return (speed * maxAngle / maxSpeed);
            }

            public void Execute(
                [ReadOnly] ref PlayerModelAnimatorComponent animator, 
                [ReadOnly] ref CurrentSpeedComponent speed, 
                ref Translation position, 
                ref Rotation rotation)
            {
                float maxSpeed = speed.maxSpeed;
                float maxRotateAngle = animator.rotateLimit;

                // These speeds are divided by maxSpeed again in SpeedToAngle, so the tilt equals
                // the direction times rotateLimit. For example, zDirection 0.5 and rotateLimit 0.3
                // give a pitch of 0.15 rad.
                float speedX = speed.xDirection * maxSpeed;
                float speedZ = speed.zDirection * maxSpeed;

                // timeShift offsets the phase of all three waves for this model.
                float forwardSin = math.sin(animator.xAngleFrequency * time + animator.timeShift);
                float backSin = math.sin(animator.zAngleFrequency * time + animator.timeShift);

                // EulerXYZ takes radians. Forward motion pitches the model about X, and sideways
                // motion rolls it about Z with the sign flipped.
                rotation.Value = quaternion.EulerXYZ(
                        SpeedToAngle(speedZ, maxSpeed, maxRotateAngle) + animator.xAngleDelta * forwardSin,
                        0,
                        -1 * SpeedToAngle(speedX, maxSpeed, maxRotateAngle) + animator.zAngleDelta * backSin);

                // The X shift follows the Z-frequency wave and the Z shift follows the X-frequency
                // wave.
                position.Value = new float3(animator.xShift * backSin,
                            animator.height + animator.heightDelta * math.sin(time * animator.heightFrequency + animator.timeShift),
                            animator.zShift * forwardSin);
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            PlayerModelAnimatorJob job = new PlayerModelAnimatorJob()
            {
                time = (float)Time.ElapsedTime
            };
            return job.Schedule(this, inputDeps);
        }
    }
}
