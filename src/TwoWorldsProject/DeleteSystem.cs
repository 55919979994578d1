/*
 * Destroys entities once more time than delayTime has passed since their DeleterComponent
 * startTime. The job records destroy commands into a parallel buffer taken from the
 * end-of-simulation command buffer system, which plays them back later in the frame.
 */
using Unity.Entities;
using Unity.Jobs;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
namespace TwoWorldsProject
{
	[BurstCompile]
	public class DeleteSystem : JobComponentSystem
	{
		private EntityCommandBufferSystem bufferSource;

		
		protected override void OnCreate()
		{
			bufferSource = this.World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
		}

		protected override JobHandle OnUpdate(JobHandle inputDeps)
		{
			DeleteJob job = new DeleteJob()
			{
				time = UnityEngine.Time.time,
				buffer = bufferSource.CreateCommandBuffer().AsParallelWriter()
			};
			JobHandle jobHandle = job.Schedule(this, inputDeps);

			// Registering the handle makes the buffer system wait for this job before it plays
			// back the recorded commands.
			bufferSource.AddJobHandleForProducer(jobHandle);

			return jobHandle;
		}

		private struct DeleteJob : IJobForEachWithEntity<DeleterComponent>
		{
			public float time;
			[WriteOnly]
			public EntityCommandBuffer.ParallelWriter buffer;

			public void Execute(Entity entity, int jobIndex, [ReadOnly]ref DeleterComponent deleter)
			{
				if (time - deleter.startTime > deleter.delayTime)
				{
					// jobIndex serves as the sort key so that commands recorded in parallel play
					// back in a fixed order.
					buffer.DestroyEntity(jobIndex, entity);
				}
			}
		}
	}
}
