/*
 * A shift and a frequency float per entity, declared in the global namespace and authored in the
 * Editor.
 */
using UnityEngine;

using Unity.Entities;

[GenerateAuthoringComponent]
public struct UnitAnimatorComponent : IComponentData
{
    //Общие поля
    public float shift;
    public float frequency;
}
