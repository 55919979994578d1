/*
 * Animates flash entities as a triangular pulse in scale, then deletes them. Scale rises linearly
 * from 0 to limitScale over middleTime and falls linearly back to 0 at liveTime. After that the
 * entity is destroyed through a command buffer that is played back once the main-thread loop has
 * run.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Profiling;

namespace TwoWorldsProject {
	public class BulletsFlashSystem : SystemBase {
		private EntityManager manager;

		protected override void OnCreate() {
			manager = World.EntityManager;

			base.OnCreate();
		}

        protected override void OnUpdate() {
			float time = UnityEngine.Time.time;
		
			EntityCommandBuffer cmdBuffer = new EntityCommandBuffer(Allocator.TempJob);
	
			Entities.WithoutBurst().WithAll<BulletFlashComponent>().ForEach((Entity entity, ref Scale scale, in BulletFlashComponent flash) => {
				float currentTime = time - flash.startTime;
				if (currentTime < flash.middleTime) {
					float currentScale = currentTime * flash.limitScale / flash.middleTime;
				
					scale.Value = currentScale;
				}
				else if (currentTime < flash.liveTime) {
					// Example with limitScale 2, middleTime 0.1 and liveTime 0.3: at 0.2 the scale
					// is -0.2*2/0.2 + 0.3*2/0.2 = -2 + 3 = 1, and it reaches 0 at 0.3.
					float currentScale = -currentTime * flash.limitScale / (flash.liveTime - flash.middleTime) + (flash.liveTime * flash.limitScale / (flash.liveTime - flash.middleTime));
						
					scale.Value = currentScale;
				}
				else {
					// The destroy is recorded rather than done at once because structural changes
					// cannot happen inside the ForEach.
					cmdBuffer.DestroyEntity(entity);
				}
			}).Run();

			cmdBuffer.Playback(manager);
			cmdBuffer.Dispose();
		}
	}
}
