/*
 * Two integers giving a host's type and id; both default to 0.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct HostComponent : IComponentData
    {
         public int hostType;
         public int hostId;
         
    }
}
