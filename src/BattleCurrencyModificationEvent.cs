/*
 * Pooled event whose setters are private, so only GetEvent fills them, on an instance it reserves.
 * OnEventReleased resets both when the instance goes back, so a reused event never carries the
 * last caller's entity or percentage.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Presentation
{
    /// <summary>
    /// Pooled event naming the entity whose battle currency changed and by what percentage.
    /// </summary>
    public sealed class BattleCurrencyModificationEvent : SynchronousEvent<BattleCurrencyModificationEvent>
    {
        public Entity<Pres> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public float Percentage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BattleCurrencyModificationEvent GetEvent(Entity<Pres> entity, float percentage)
        {
            BattleCurrencyModificationEvent ev = Reserve();
            ev.Entity = entity;
            ev.Percentage = percentage;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity = default;
            Percentage = default;
        }
    }
}
