/*
 * Runs after bullets move and before they can be destroyed. Copies each active bullet's
 * localPosition to its pooled effect object, found by pool index and instance index, through
 * GameData.SetEffectPosition.
 */
using Unity.Entities;
using Unity.Burst;

namespace TwoWorldsProject
{
	[UpdateAfter(typeof(MoveBulletSystem))]
	[UpdateBefore(typeof(BulletsDestroyerSystem))]
	[BurstCompile]
	public class BulletToEffectGOSystem : ComponentSystem
	{
		protected override void OnUpdate()
		{
			Entities
				.WithAllReadOnly<ServeredItemPositionComponent, BulletChildGOComponent>()
				.ForEach(
				(ref ServeredItemPositionComponent pos, ref BulletChildGOComponent childGO) =>
				{
					
						if (childGO.isActive)
						{
							GameData.SetEffectPosition(childGO.effectPoolIndex, childGO.effectInstanceIndex, pos.localPosition);
						}
					
				});
		}
	}
}
