/*
 * Global and local speed, an acceleration, and x and z direction components, all as floats.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct SpeedComponent : IComponentData
    {
         public float speed;

         public float localSpeed;

         public float acceleration;

         public float xDirection;
         public float zDirection;
    }
}
