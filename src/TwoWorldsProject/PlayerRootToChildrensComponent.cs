/*
 * Two Entity references; in the generated authoring component they appear as GameObject fields
 * that conversion turns into entities.
 */
using Unity.Entities;

namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct PlayerRootToChildrensComponent : IComponentData
    {
        public Entity lookEntity;
        public Entity geoRootEntity;
    }
}
