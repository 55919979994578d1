/*
 * A single integer index per entity, authored through a generated component.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct MaterialIndexComponent : IComponentData
    {
        public int index;
    }
}
