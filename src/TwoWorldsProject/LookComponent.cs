/*
 * Current and target angles, plus a bool and a float3 for a special look; those default to false
 * and zero.
 */
using Unity.Entities;
using Unity.Mathematics;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct LookComponent : IComponentData
    {
        public float angle;
        public float targetAngle;
        public bool useSpecialLook;
        public float3 specialLook;
    }
}
