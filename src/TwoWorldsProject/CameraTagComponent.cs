/*
 * A single bool flag on a camera entity, with a generated authoring component; a newly added
 * component has isActive false.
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
    public struct CameraTagComponent : IComponentData
    {
        public bool isActive;
    }
}
