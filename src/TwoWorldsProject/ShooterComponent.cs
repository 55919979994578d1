/*
 * A single float field, fireColDawn, authored per entity.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct ShooterComponent : IComponentData
    {
        public float fireColDawn;
    }
}
