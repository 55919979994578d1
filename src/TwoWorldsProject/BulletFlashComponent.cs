/*
 * Timing and scale values for a flash on an entity, held as four floats and set through a
 * generated authoring component.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct BulletFlashComponent : IComponentData
    {
        public float startTime;
        public float liveTime;
        public float middleTime;
        public float limitScale;

    }
}
