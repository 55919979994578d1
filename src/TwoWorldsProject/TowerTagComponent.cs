/*
 * Integer id tag for tower entities; as [System.Serializable] without
 * [GenerateAuthoringComponent], it gets no generated authoring MonoBehaviour.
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
    [System.Serializable]
    public struct TowerTagComponent : IComponentData
    {
        public int id;
    }
}
