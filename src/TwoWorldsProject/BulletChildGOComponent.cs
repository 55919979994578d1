/*
 * Links an entity to an effect slot by two integer indices, with isActive as an on/off flag;
 * authored in the Editor.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct BulletChildGOComponent : IComponentData
    {
        public bool isActive;
        public int effectPoolIndex;
        public int effectInstanceIndex;
    }
}
