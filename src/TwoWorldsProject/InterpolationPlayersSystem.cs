/*
 * Pulls the local position of other players toward their server position each frame, after
 * NavMeshPlayerSystem has placed both positions on the navmesh. The local player and any player
 * currently moving locally are skipped, and a player whose local position is already within half
 * its radius of the server position is left as is.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace TwoWorldsProject
{
    [BurstCompile]
    [UpdateAfter(typeof(NavMeshPlayerSystem))]
    public class InterpolationPlayersSystem : JobComponentSystem
    {
        private struct InterpolationPlayersJob : IJobForEach<
            PlayerTagComponent,
            StateComponent,
            RadiusComponent,
            ServeredItemPositionComponent>
        {
            public void Execute(
                [ReadOnly] ref PlayerTagComponent tag,
                [ReadOnly] ref StateComponent state,
                [ReadOnly] ref RadiusComponent radius,
                ref ServeredItemPositionComponent position)
            {
                if (tag.id != GameData.myId && !state.isLocalMove)
                {
                    // Half the radius sets a dead zone. With radius 2, a gap of 0.8 changes
                    // nothing, while a gap of 1.5 is passed to Calculator.Interpolate with
                    // interpolationCoefficientLimit as the coefficient.
                    if (math.distance(position.localPosition, position.serverPosition) > radius.radius / 2f)
                    {
                        position.localPosition = Calculator.Interpolate(position.localPosition, position.serverPosition, position.interpolationCoefficientLimit);
                    }
                }
            }
        }

        protected override JobHandle OnUpdate(JobHandle inputDeps)
        {
            InterpolationPlayersJob job = new InterpolationPlayersJob(
                );
            return job.Schedule(this, inputDeps);
        }
    }
}
