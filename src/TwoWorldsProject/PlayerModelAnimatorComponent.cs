/*
 * Parameters for a procedural model animation: a base height and rotation limit, frequency and
 * delta pairs for height and the x and z angles, a time shift, and x and z shifts.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct PlayerModelAnimatorComponent : IComponentData
    {
        public float height;
        public float rotateLimit;

        public float heightDelta;
        public float heightFrequency;
        public float timeShift;

        public float xAngleFrequency;
        public float xAngleDelta;

        public float zAngleFrequency;
        public float zAngleDelta;

        public float xShift;
        public float zShift;
    }
}
