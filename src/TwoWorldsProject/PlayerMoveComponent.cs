/*
 * A single float angle for player movement, set through generated authoring.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct PlayerMoveComponent : IComponentData
    {
        public float moveAngle;
    }
}
