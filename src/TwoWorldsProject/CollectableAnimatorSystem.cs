/*
 * Spins collectables. Each frame it advances three Euler angles by their own speeds times delta
 * time, wraps each into the range 0 to 2π, and writes the XYZ rotation built from them.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;
using UnityEngine;
using Unity.Burst;

namespace TwoWorldsProject
{
	[BurstCompile]
	public class CollectableAnimatorSystem : ComponentSystem
	{
		private EntityManager manager;

		protected override void OnCreate()
		{
			manager = World.EntityManager;
		}

		protected override void OnUpdate()
		{
			float dt = Time.DeltaTime;

			Entities.ForEach((ref CollectableAnimatorComponent animator, ref Rotation rotation) =>
			{
				animator.currentX += animator.speedX * dt;
				animator.currentY += animator.speedY * dt;
				animator.currentZ += animator.speedZ * dt;

				// Only one full turn is removed or added per frame, so the wrap holds while speed
				// times dt stays under 2π; for example, 6.5 becomes about 0.217.
				if(animator.currentX > Mathf.PI * 2)
				{
					animator.currentX -= Mathf.PI * 2;
				}
				else
				if(animator.currentX < 0)
				{
					animator.currentX += Mathf.PI * 2;
				}


				if (animator.currentY > Mathf.PI * 2)
				{
					animator.currentY -= Mathf.PI * 2;
				}
				else
				if (animator.currentY < 0)
				{
					animator.currentY += Mathf.PI * 2;
				}


				if (animator.currentZ > Mathf.PI * 2)
				{
					animator.currentZ -= Mathf.PI * 2;
				}
				else
				if (animator.currentZ < 0)
				{
					animator.currentZ += Mathf.PI * 2;
				}

				rotation.Value = quaternion.EulerXYZ(animator.currentX, animator.currentY, animator.currentZ);
			});
		}
	}
}
