/*
 * An integer state code plus four independent bool flags; a default component is state 0 with
 * every flag false.
 */
using Unity.Entities;


namespace TwoWorldsProject
{
    [GenerateAuthoringComponent]
    public struct StateComponent : IComponentData
    {
        public int state;
        public bool isDead;
        public bool isMove;
        public bool isLocalMove;
        public bool isActive;
    }
}
