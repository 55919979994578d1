/*
 * Sends the local player's position to the minimap UI each frame while the game is active. The X
 * and Z of the local position are passed as a 2D point.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

namespace TwoWorldsProject
{
    [BurstCompile]
    public class PlayerMinimapSystem : ComponentSystem
    {
        protected override void OnUpdate()
        {
            // Only players that also carry PlayerLocationComponent are visited, and the id check
            // inside picks out the local one.
            Entities.WithAllReadOnly<PlayerTagComponent, ServeredItemPositionComponent, PlayerLocationComponent>().ForEach((ref ServeredItemPositionComponent position, ref PlayerTagComponent tag) =>
            {
                if(GameData.isGameActive && tag.id == GameData.myId)
                {
                    UIMinimapController.UpdateMinimap(new Vector2(position.localPosition.x, position.localPosition.z));
                }
            });
        }
    }
}
