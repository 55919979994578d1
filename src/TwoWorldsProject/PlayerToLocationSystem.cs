/*
 * Tracks which location block holds GameData.myPosition and asks LoadLocationsController to load
 * or drop blocks. The block index is that position rounded to the nearest multiple of
 * locationSize. Per axis, a flag records which side of the block centre the position is on.
 * Entering a new block reloads around it; crossing a centre within the same block deletes along
 * that axis. The stored component changes only when locations are initialised and loading isn't
 * skipped.
 */
using Unity.Entities;
using Unity.Burst;

namespace TwoWorldsProject
{
    [BurstCompile]
    public class PlayerToLocationSystem : ComponentSystem
    {
        protected override void OnUpdate()
        {
            Entities.WithAllReadOnly<PlayerTagComponent>().ForEach((ref PlayerLocationComponent location) => 
            {
                if (GameData.initLocations && !GameData.skipLoadLocations)
                {
                    //block coordinates
                    float x = GameData.myPosition.x;
                    float z = GameData.myPosition.z;

                    // Rounds half away from zero. With locationSize 100, x = 149 gives u = 1 and x
                    // = -150 gives u = -2.
                    int u = (int)(x / GameData.locationSize + (x < 0 ? -0.5f : 0.5f));
                    int v = (int)(z / GameData.locationSize + (z < 0 ? -0.5f : 0.5f));

                    // True when the position lies past the block centre in the positive direction.
                    // For example, u 1, size 100 and x 120 give 100 - 120 < 0, so the flag is
                    // true.
                    bool positiveU = ((u) * GameData.locationSize - x < 0) ? true : false;
                    bool positiveV = ((v) * GameData.locationSize - z < 0) ? true : false;

                    int currentU = location.u;
                    int currentV = location.v;
                    bool currentPositiveU = location.positiveU;
                    bool currentPositiveV = location.positiveV;

                    //circle around
                    if (u != currentU || v != currentV)
                    {
                        // A block change reloads around the new block; the half-side flags are
                        // then simply overwritten.
                        LoadLocationsController.UpdateLoadLocation(u, v);
                    }
                    else
                    {
                        // Within the same block, each axis whose half-side flag changed triggers a
                        // deletion on that axis only.
                        if (currentPositiveU != positiveU) LoadLocationsController.DeleteLocations(u, v, true, false);
                        if (currentPositiveV != positiveV) LoadLocationsController.DeleteLocations(u, v, false, true);
                    }

                    //location update 
                    location = new PlayerLocationComponent()
                    {
                        u = u,
                        v = v,
                        positiveU = positiveU,
                        positiveV = positiveV,
                    };
                }
            });
            
        }
    }
}
