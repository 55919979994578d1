/*
 * When a blocker's time since startTime exceeds blockTime, calls GameData.FinishBlocker and queues
 * the destruction of ServerDataProcessor.blockerGroup through PostUpdateCommands, which runs after
 * the iteration.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Burst;
using UnityEngine;

namespace TwoWorldsProject {
	[BurstCompile]
	public class BlockerSystem : ComponentSystem {
		protected override void OnUpdate() {
			Entities.ForEach((ref BlockerComponent blocker) => {
				if (UnityEngine.Time.time - blocker.startTime > blocker.blockTime) {
					GameData.FinishBlocker();
					PostUpdateCommands.DestroyEntity(ServerDataProcessor.blockerGroup);
				}
			});
		}
	}
}
