/*
 * Dissolve settings: an on/off flag, a speed, and a direction stored as a bool, so only two
 * directions can be expressed.
 */
using Unity.Entities;
using UnityEngine;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct DissolveComponent : IComponentData
    {
        public bool isActive;
        public float dissolveSpeed;
        public bool dissolveDirection;
    }
}
