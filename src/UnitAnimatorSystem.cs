/*
 * Bobs each animated entity up and down along y with a sine wave.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

public class UnitAnimatorSystem: SystemBase
{
    protected override void OnUpdate()
    {
        // Elapsed time is read once and captured by the parallel job.
        float time = (float)Time.ElapsedTime;
        Entities.
            ForEach((ref Translation position, in UnitAnimatorComponent animator)=> {
                // The y value is overwritten and not added to, so it stays within ±shift of zero.
                position.Value.y = animator.shift*math.sin(time*animator.frequency);
            }).ScheduleParallel();
    }
}
