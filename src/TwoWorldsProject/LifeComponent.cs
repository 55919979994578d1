/*
 * Current and maximum life as integers, plus a separate isDead flag.
 */
using Unity.Entities;

namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct LifeComponent : IComponentData
    {
        public int life;
        public int maxLife;
        public bool isDead;
    }
}
