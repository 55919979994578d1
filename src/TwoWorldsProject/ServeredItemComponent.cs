/*
 * Two integers, kind and type, that classify an entity; both default to 0.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct ServeredItemComponent : IComponentData
    {
         public int kind;
         public int type;
    }
}
