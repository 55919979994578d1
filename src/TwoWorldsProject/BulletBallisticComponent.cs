/*
 * Four floats of per-entity ballistic state with no logic of their own; a generated authoring
 * component exposes them in the Editor.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct BulletBallisticComponent : IComponentData
    {
        public float startHeight;
        public float startTime;
        public float startVerticalSpeed;
        public float horizontalSpeed;
    }
}
