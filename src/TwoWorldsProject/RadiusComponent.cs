/*
 * One float radius per entity, authored in the Editor.
 */
using Unity.Entities;

namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct RadiusComponent : IComponentData
    {
        public float radius;
    }
}
