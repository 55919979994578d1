/*
 * Integer id tag for player entities, addable in the Editor through [GenerateAuthoringComponent].
 */
using Unity.Entities;
using UnityEngine;
using Unity.Burst;
using Unity.Rendering;
using Unity.Mathematics;
using Unity.Transforms;
using TwoWorldsProject;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct PlayerTagComponent : IComponentData
    {
        public int id;
    }
}
