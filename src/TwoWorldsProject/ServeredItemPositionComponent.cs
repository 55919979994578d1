/*
 * Pairs a server position with a local one, plus three floats for an interpolation coefficient,
 * its limit and its rate of change.
 */
using Unity.Entities;
using Unity.Mathematics;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct ServeredItemPositionComponent : IComponentData
    {
        public float3 serverPosition;
        public float3 localPosition;
        public float interpolationCoefficient;
        public float interpolationCoefficientLimit;
        public float interpolationCoefficientSpeed;
    }
}
