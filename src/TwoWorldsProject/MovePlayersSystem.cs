/*
 * Moves players each frame and smooths two per-axis direction values. The move angle gives a
 * direction. While the player moves locally, xDirection and zDirection in SpeedComponent ramp
 * toward -1, 0 or 1 along each axis; otherwise they decay to zero. The server position advances at
 * full speed when isMove is set. The local position advances at a ramping local speed and is
 * blended toward the server position by a rising interpolation coefficient. When local movement
 * ends, or the player is dead, it coasts to a stop instead.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;

namespace TwoWorldsProject
{

    [BurstCompile]
    public class MovePlayersSystem : JobComponentSystem
    {

        private struct MovePlayerJob : IJobForEach<
            StateComponent,
            PlayerMoveComponent, 
            LifeComponent,
            SpeedComponent,
            ServeredItemPositionComponent>
        {
            public float deltaTime;
            /// <summary>
            /// Divides the per-frame change of xDirection and zDirection; larger values make both
            /// ramp more slowly.
            /// </summary>
            public float directionAccelerateSpeed;

            public void Execute(
                [ReadOnly] ref StateComponent state,
                [ReadOnly] ref PlayerMoveComponent move,
                [ReadOnly] ref LifeComponent life, 
                ref SpeedComponent speed, 
                ref ServeredItemPositionComponent position)
            {
                //change x direction
                float3 direction = Calculator.AngleToVector(move.moveAngle);

                // Each axis is reduced to -1, 0 or 1 with a 0.1 dead band, and forced to 0 when
                // the player is not moving locally. Example: a direction of (0.05, 0, 1) gives x 0
                // and z 1.
                float xDirection = ((direction.x > 0.1f) ? 1 : ((direction.x < -0.1f) ? -1f : 0)) * (state.isLocalMove ? 1f : 0f);
                float zDirection = ((direction.z > 0.1f) ? 1 : ((direction.z < -0.1f) ? -1f : 0)) * (state.isLocalMove ? 1f : 0f);

                if (xDirection > 0.5f)
                {
                    // The step is deltaTime * acceleration / (speed * directionAccelerateSpeed).
                    // For example, acceleration 10, speed 5, factor 3 and deltaTime 0.03 add 0.02,
                    // so a swing from 0 to 1 takes 50 frames, after which the clamp holds it at 1.
                    speed.xDirection += (deltaTime * speed.acceleration / (speed.speed * directionAccelerateSpeed));
                    speed.xDirection = Calculator.Clamp(speed.xDirection, -1f, 1f);
                }
                else if (xDirection > -0.5f && xDirection < 0.5f)
                {
                    float previousDirection = speed.xDirection;
                    if (speed.xDirection < -0.01f) speed.xDirection += (deltaTime * speed.acceleration / (speed.speed * directionAccelerateSpeed));
                    else if (speed.xDirection > 0.01f) speed.xDirection -= (deltaTime * speed.acceleration / (speed.speed * directionAccelerateSpeed));
                    // Snaps to zero when the value started or ended within 0.01 of zero, or when
                    // the step crossed zero. This stops the decay from overshooting into the
                    // opposite sign.
                    if (math.abs(previousDirection) < 0.01f || math.abs(speed.xDirection) < 0.01f || (previousDirection * speed.xDirection < 0)) speed.xDirection = 0;
                }
                else
                {
                    speed.xDirection -= (deltaTime * speed.acceleration / (speed.speed * directionAccelerateSpeed));
                    speed.xDirection = Calculator.Clamp(speed.xDirection, -1f, 1f);
                }

                if (zDirection > 0.5f)
                {
                    speed.zDirection += (deltaTime * speed.acceleration / (speed.speed * directionAccelerateSpeed));
                    speed.zDirection = Calculator.Clamp(speed.zDirection, -1f, 1f);
                }
                else if (zDirection > -0.5f && zDirection < 0.5f)
                {
                    float previousDirection = speed.zDirection;
                    if (speed.zDirection < -0.01f) speed.zDirection += (deltaTime * speed.acceleration / (speed.speed * directionAccelerateSpeed));
                    else if (speed.zDirection > 0.01f) speed.zDirection -= (deltaTime * speed.acceleration / (speed.speed *directionAccelerateSpeed));
                    // Same snap rule as for the X axis.
                    if (math.abs(previousDirection) < 0.01f || math.abs(speed.zDirection) < 0.01f || (previousDirection * speed.zDirection < 0)) speed.zDirection = 0;
                }
                else
                {
                    speed.zDirection -= (deltaTime * speed.acceleration / (speed.speed * directionAccelerateSpeed));
                    speed.zDirection = Calculator.Clamp(speed.zDirection, -1f, 1f);
                }


                //change position
                //change server position
                if (state.isMove && !life.isDead)
                {
                    // The server position uses the full speed, not the ramping local speed, so the
                    // local position lags behind it until the blend below pulls it in.
                    position.serverPosition += (direction * speed.speed * deltaTime);
                }
                //change local position
                if (state.isLocalMove && !life.isDead)
                {
                    //local speed
                    speed.localSpeed += speed.acceleration * deltaTime;
                    if (speed.localSpeed > speed.speed) speed.localSpeed = speed.speed;
                    position.localPosition += (direction * speed.localSpeed * deltaTime);
                    //local server position interpolation
                    position.interpolationCoefficient += (position.interpolationCoefficientSpeed * deltaTime);
                    if (position.interpolationCoefficient > position.interpolationCoefficientLimit) position.interpolationCoefficient = position.interpolationCoefficientLimit;
                    // The blend is applied after the local step, with a coefficient that rises
                    // each frame up to interpolationCoefficientLimit.
                    position.localPosition = Calculator.Interpolate(position.localPosition, position.serverPosition, position.interpolationCoefficient);
                }
                else
                {
                    //change speed
                    position.interpolationCoefficient -= (position.interpolationCoefficientSpeed * deltaTime);
                    if (position.interpolationCoefficient < 0) position.interpolationCoefficient = 0;

                    speed.localSpeed -= speed.acceleration * deltaTime;
                    if (speed.localSpeed < 0) speed.localSpeed = 0;

                    // Coasting: the local position keeps moving along the current direction while
                    // the local speed decays, and the server position is not blended in.
                    position.localPosition += (direction * speed.localSpeed * deltaTime);
                }


            }
        }


        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            // directionAccelerateSpeed is fixed at 3 for all players.
            MovePlayerJob job = new MovePlayerJob()
            {
                deltaTime = Time.DeltaTime,
                directionAccelerateSpeed = 3
            };
            return job.Schedule(this, inputDeps);
        }
    }
}
