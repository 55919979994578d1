/*
 * Runs after monster movement and moves each monster-tagged entity's localPosition toward its
 * serverPosition with Calculator.Interpolate and interpolationCoefficientLimit. The job carries no
 * data of its own and is scheduled after inputDeps.
 */
using Unity.Entities;
using Unity.Jobs;
using Unity.Burst;

namespace TwoWorldsProject
{
	[BurstCompile]
	[UpdateAfter(typeof(MoveMonsterSystem))]
	public class InterpolationMonsterSystem : JobComponentSystem
	{
		[RequireComponentTag(typeof(MonsterTagComponent))]
		struct InterpolationMonsterJob : IJobForEach<ServeredItemPositionComponent>
		{
			public void Execute(ref ServeredItemPositionComponent position)
			{
				position.localPosition = Calculator.Interpolate(position.localPosition, position.serverPosition, position.interpolationCoefficientLimit);
			}	
		}

		protected override JobHandle OnUpdate(JobHandle inputDeps)
		{
			return new InterpolationMonsterJob().Schedule(this, inputDeps);
		}
	}
}
