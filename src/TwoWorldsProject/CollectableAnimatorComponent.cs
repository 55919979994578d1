/*
 * Per-entity animation state for collectables: a current value and a speed on each of three axes,
 * kept as six separate floats instead of float3 values.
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
    public struct CollectableAnimatorComponent : IComponentData
    {
       public float currentX;
       public float currentY;
       public float currentZ;
       /// <summary>
       /// The speed fields pair with the current fields axis by axis, X with X, Y with Y and Z with
       /// Z.
       /// </summary>
       public float speedX;
       public float speedY;
       public float speedZ;

    }
}
