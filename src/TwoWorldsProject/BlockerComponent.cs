/*
 * Holds two timing floats on an entity; [GenerateAuthoringComponent] lets them be set on a
 * GameObject before conversion.
 */
using Unity.Entities;
using UnityEngine;

namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct BlockerComponent : IComponentData
    {
        public float startTime;
        public float blockTime;
    }
}
