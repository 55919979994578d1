/*
 * After positions are committed, moves each camera entity whose tag is active to
 * GameData.myPosition on x and z while keeping its own height. The position is read on the main
 * thread and passed into the job as a field.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Collections;

namespace TwoWorldsProject
{
	[BurstCompile]
	[UpdateAfter(typeof(CommitPositionsSystem))]
	public class CameraConstraintSystem : JobComponentSystem
	{
		protected override JobHandle OnUpdate(JobHandle inputDeps)
		{
			return new SetCameraPositionJob() 
			{ 
				position = GameData.myPosition
			}.Schedule(this, inputDeps);
		}

		private struct SetCameraPositionJob : IJobForEach<Translation, CameraTagComponent>
		{
			public float3 position;
			
			public void Execute(ref Translation translation, [ReadOnly]ref CameraTagComponent cameraTag)
			{
				if (cameraTag.isActive)
				{
					translation.Value = new float3(position.x, translation.Value.y, position.z);
				}
			}
		}
	}
}
