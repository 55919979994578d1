/*
 * A scalar speed with a maximum, plus separate x and z direction components, authored in the
 * Editor.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct CurrentSpeedComponent : IComponentData
    {
        public float currentSpeed;
        public float maxSpeed;
        public float xDirection;
        public float zDirection;
    }
}
