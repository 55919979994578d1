/*
 * A target's float3 position, together with integer type and id fields that identify it.
 */
using Unity.Entities;
using Unity.Mathematics;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct TargetComponent : IComponentData
    {
         public float3 targetPosition;

         public int targetType;

         public int targetId;
         
    }
}
