/*
 * Pooled presentation component holding how much linger time an entity has left after death.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public class DeathLingerComponent : PooledComponentBase<Pres, DeathLingerComponent>
    {
        public float RemainingLingerTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DeathLingerComponent Reserve(float lingerTime)
        {
            // Each call builds a new instance holding the given time; release sets it back to
            // zero.
            return new DeathLingerComponent {RemainingLingerTime = lingerTime};
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            RemainingLingerTime = 0f;
        }
    }
}
