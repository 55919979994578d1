/*
 * One integer model index per entity, defaulting to 0.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct PlayerModelComponent : IComponentData
    {
         public int modelIndex;
    }
}
