/*
 * Two integers and two bool flags per entity, authored in the Editor; all default to 0 and false.
 */
using Unity.Entities;
using Unity.Mathematics;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct PlayerLocationComponent : IComponentData
    {
        public int u;
        public int v;
        public bool positiveU;
        public bool positiveV;
    }

}
