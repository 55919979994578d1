/*
 * Shared component with two integers; entities are grouped into chunks by each distinct pair.
 */
using Unity.Entities;
using Unity.Mathematics;


namespace TwoWorldsProject
{
    public struct LocationPositionComponent : Unity.Entities.ISharedComponentData
    {
        public int u;
        public int v;
    }

}
