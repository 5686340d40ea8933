/*
 * Pooled synchronous event carrying a batch of killed presentation entities in its own collection.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public sealed class PresEntitiesKilledEvent : SynchronousEvent<PresEntitiesKilledEvent>
    {
        public readonly Collection<Entity<Pres>> KilledEntities = new Collection<Entity<Pres>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PresEntitiesKilledEvent GetEvent(Collection<Entity<Pres>> entities)
        {
            PresEntitiesKilledEvent ev = Reserve();
            // Clearing first keeps entries from an earlier use of this pooled event out of the new
            // batch; release clears the collection again.
            ev.KilledEntities.Clear();
            ev.KilledEntities.AddRange(entities);
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            KilledEntities.Clear();
        }
    }
}
