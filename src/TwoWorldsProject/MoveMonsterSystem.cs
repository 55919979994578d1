/*
 * Moves living monsters toward their target each frame, keeping a server position and a local
 * position. State 1 heads for a fixed targetPosition. State 2 chases a player (targetType 0) or a
 * monster (targetType 1) whose position is read from GameData's shared position maps. Any other
 * state, or a dead monster, only decelerates. The server position moves at full speed, while the
 * local one moves at a local speed that ramps up by acceleration. Monsters carrying
 * DeleterComponent are excluded.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace TwoWorldsProject
{
    [BurstCompile]
    public class MoveMonsterSystem : JobComponentSystem
    {
        [ExcludeComponent(typeof(DeleterComponent))]
        private struct MoveMonsterJob : IJobForEach<
            MonsterTagComponent,
            TargetComponent,
            SpeedComponent, 
            LookComponent,
            StateComponent,
            ServeredItemPositionComponent>
        {
            public float deltaTime;

            /// <summary>
            /// Returns a normalized vector from point toward the goal. It returns zero when state
            /// is neither 1 nor 2, when targetType is neither 0 nor 1, or when the chased id is
            /// missing from its map.
            /// </summary>
            private float3 GetDirection(int state, int targetType, int targetId, float3 targetPoint, float3 point)
            {
                float3 direction = new float3(0, 0, 0);
                if (state == 1) direction = math.normalize(targetPoint - point);
                else if (state == 2)
                {
                    if (targetType == 0 && GameData.playerPositions.ContainsKey(targetId)) direction = math.normalize(GameData.playerPositions[targetId] - point);
                    else if (targetType == 1 && GameData.monsterPositions.ContainsKey(targetId)) direction = math.normalize(GameData.monsterPositions[targetId] - point);
                }
                return direction;
            }

            public void Execute(
                [ReadOnly] ref MonsterTagComponent tag,
                [ReadOnly] ref TargetComponent target, 
                ref SpeedComponent speed,
                ref LookComponent look,
                ref StateComponent state,
                ref ServeredItemPositionComponent position)
            {
                // Movement below happens only when both directions have a squared length over 0.1.
                // A zero direction from GetDirection therefore leaves the monster in place, while
                // its local speed still ramps up.
                if (state.state != 0 && !state.isDead)
                {
                    //direction for local server
                    float3 localDirection = GetDirection(state.state, target.targetType, target.targetId, target.targetPosition, position.localPosition);

                    //direction for server
                    float3 serverDirection = GetDirection(state.state, target.targetType, target.targetId, target.targetPosition, position.serverPosition);

                    //local speed
                    speed.localSpeed += speed.acceleration * deltaTime; 
                    // Example: speed 5, acceleration 10 and deltaTime 0.02 add 0.2 per frame, so
                    // local speed reaches the cap of 5 after 25 frames.
                    if(speed.localSpeed > speed.speed) speed.localSpeed = speed.speed;

                    //move
                    if (math.lengthsq(serverDirection) > 0.1f && math.lengthsq(localDirection) > 0.1f)
                    {
                        //server position
                        position.serverPosition = position.serverPosition + (serverDirection * speed.speed * deltaTime);

                        //local position
                        position.localPosition = position.localPosition + (localDirection * speed.localSpeed * deltaTime);

                        //reaction
                        float3 localDirectionCorrection = GetDirection(state.state, target.targetType, target.targetId, target.targetPosition, position.localPosition);

                        // The direction is recomputed from the new local position. If it now
                        // points against the server direction, the local position has passed the
                        // target, and a state-1 monster stops by dropping to state 0. State 2 is
                        // exempt and keeps turning toward its target.
                        if (math.dot(serverDirection, localDirectionCorrection) < 0 && state.state != 2)
                        {
                            state.state = 0;
                        }
                        else
                        {
                            //look
                            float angle = Calculator.DirectionToAngle(localDirectionCorrection);
                            // The new heading comes from the local direction.
                            // Calculator.GetNextAngle steps look.angle toward it using
                            // GameData.rotationSpeed and deltaTime.
                            look.angle = Calculator.GetNextAngle(deltaTime, look.angle, angle, GameData.rotationSpeed);
                        }
                    }
                }
                else
                {
                    //change speed
                    position.interpolationCoefficient -= position.interpolationCoefficientSpeed * deltaTime;
                    // In the idle branch the interpolation coefficient and the local speed both
                    // fall by their rates and are clamped at zero. Neither position moves.
                    if (position.interpolationCoefficient < 0) position.interpolationCoefficient = 0;

                    speed.localSpeed -= speed.acceleration * deltaTime;
                    if (speed.localSpeed < 0) speed.localSpeed = 0;
                }
                
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            MoveMonsterJob job = new MoveMonsterJob()
            {
                deltaTime = Time.DeltaTime
            };
            return job.Schedule(this, inputDeps);
        }
    }
}
