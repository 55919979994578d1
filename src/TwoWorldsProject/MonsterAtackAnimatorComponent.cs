/*
 * Keyframe data for an attack animation: three groups of three floats (point, qoint, roint), a
 * start time, three segment times and a speed, gated by an isActive flag.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct MonsterAtackAnimatorComponent : IComponentData
    {
        public bool isActive;
        public float point0;
        public float qoint0;
        public float roint0;
        public float point1;
        public float qoint1;
        public float roint1;
        public float point2;
        public float qoint2;
        public float roint2;
        public float startTime;
        public float segment0Time;
        public float segment1Time;
        public float segment2Time;
        public float speed;
    }
}
