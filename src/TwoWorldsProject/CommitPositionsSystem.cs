/*
 * Runs after collision avoidance and hands every player's, then every monster's, final
 * localPosition to GameData, keyed by its tag id.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Burst;
namespace TwoWorldsProject
{
	[BurstCompile]
	[UpdateAfter(typeof(AvoidCollisionsSystem))]
	public class CommitPositionsSystem : ComponentSystem
	{
		protected override void OnUpdate()
		{
			Entities
				.WithAllReadOnly<ServeredItemPositionComponent, PlayerTagComponent>()
				.ForEach(
				(ref ServeredItemPositionComponent pos, ref PlayerTagComponent tag) =>
				{ GameData.AddPlayerPosition(tag.id, pos.localPosition);});
			Entities
				.WithAllReadOnly<ServeredItemPositionComponent, MonsterTagComponent>()
				.ForEach(
				(ref ServeredItemPositionComponent pos, ref MonsterTagComponent tag) =>
				{ GameData.AddMonsterPosition(tag.id, pos.localPosition); });
		}
	}
}
