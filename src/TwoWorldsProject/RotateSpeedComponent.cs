/*
 * One float rotation speed per entity, authored in the Editor.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct RotateSpeedComponent : IComponentData
    {
         public float rotationSpeed;

    }
}
