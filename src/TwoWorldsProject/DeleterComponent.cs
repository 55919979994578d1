/*
 * A start time and a delay per entity, two floats set through generated authoring.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct DeleterComponent : IComponentData
    {
        public float startTime;
        public float delayTime;
    }
}
