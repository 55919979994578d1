/*
 * On the main thread, copies each player's SpeedComponent values into the CurrentSpeedComponent of
 * the geometry root entity linked from that player.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Burst;
using Unity.Mathematics;

namespace TwoWorldsProject
{
	[BurstCompile]
	public class TransferSpeedToChildSystem : ComponentSystem
	{
		private EntityManager manager;


		protected override void OnCreate()
		{
			manager = World.EntityManager;
		}


		protected override void OnUpdate()
		{
			Entities.ForEach((ref PlayerTagComponent tag, ref PlayerMoveComponent move, ref SpeedComponent speed, ref PlayerRootToChildrensComponent childrens) =>
			{
				// Players with no linked geometry root are skipped; the target must already have
				// CurrentSpeedComponent, since SetComponentData does not add it.
				if (childrens.geoRootEntity != Entity.Null)
				{
					manager.SetComponentData(childrens.geoRootEntity, new CurrentSpeedComponent { currentSpeed = speed.localSpeed, maxSpeed = speed.speed, xDirection = speed.xDirection, zDirection = speed.zDirection });
				}
			});
		}
	}
}
