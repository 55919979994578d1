/*
 * Three floats per entity: a minimum and maximum monster radius band and an attack radius.
 */
using Unity.Entities;
using UnityEngine;

namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct TowerBattleRadiusComponent : IComponentData
    {
        public float monsterMinRadius;
        public float monsterMaxRadius;
        public float atackRadius;
    }

    
}
