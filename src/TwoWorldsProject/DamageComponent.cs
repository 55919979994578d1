/*
 * An integer damage amount and a float radius per entity, Editor-authored.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct DamageComponent : IComponentData
    {
         public int damage;
         public float damageRadius;
        
    }
}
