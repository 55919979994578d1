/*
 * Removes bullets that have passed their target. Once a bullet's facing direction points away from
 * the vector to its target, GameData.DestroyBullet is told, and every entity with that bullet id
 * in five ServerDataProcessor groups is queued for destruction through PostUpdateCommands.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Burst;
using Unity.Mathematics;

namespace TwoWorldsProject
{
	[BurstCompile]
	[UpdateAfter(typeof(MoveBulletSystem))]
	public class BulletsDestroyerSystem : ComponentSystem
	{
		protected override void OnUpdate()
		{
			Entities.ForEach(
				(ref ServeredItemPositionComponent pos, ref ServeredItemComponent item, ref TargetComponent target, ref LookComponent look, ref BulletTagComponent tag, ref BulletChildGOComponent childGO) =>
				{
					// The facing is either the stored special look vector or the vector built from
					// the look angle.
					float3 dir = look.useSpecialLook ? look.specialLook : Calculator.AngleToVector(look.angle);
					float3 towards = target.targetPosition - pos.localPosition;
					// A negative dot product means the target lies behind the bullet: with dir
					// (1,0,0), the bullet at x=5 and the target at x=4, towards is (-1,0,0) and
					// the dot is -1. A dot of exactly zero does not trigger removal.
					if (math.dot(dir, towards) < 0)
					{
						GameData.DestroyBullet(tag.id, item.type, target.targetPosition, childGO.isActive, childGO.effectPoolIndex, childGO.effectInstanceIndex);
						{
							EntityQuery query = ServerDataProcessor.bulletRootGroup;
							// Each block filters one group by this bullet's id through the shared
							// IdBulletComponent and queues destroying the matching entities.
							query.SetSharedComponentFilter(new IdBulletComponent() { id = tag.id });
							PostUpdateCommands.DestroyEntity(query);
						}
						{
							EntityQuery query = ServerDataProcessor.bulletVisualGroup;
							query.SetSharedComponentFilter(new IdBulletComponent() { id = tag.id });
							PostUpdateCommands.DestroyEntity(query);
						}
						{
							EntityQuery query = ServerDataProcessor.bulletStaticGroup;
							query.SetSharedComponentFilter(new IdBulletComponent() { id = tag.id });
							PostUpdateCommands.DestroyEntity(query);
						}
						{
							EntityQuery query = ServerDataProcessor.bulletMoveGroup;
							query.SetSharedComponentFilter(new IdBulletComponent() { id = tag.id });
							PostUpdateCommands.DestroyEntity(query);
						}
						{
							EntityQuery query = ServerDataProcessor.bulletMoveBallisticGroup;
							query.SetSharedComponentFilter(new IdBulletComponent() { id = tag.id });
							PostUpdateCommands.DestroyEntity(query);
						}
					}
				});
		}
	}
}
