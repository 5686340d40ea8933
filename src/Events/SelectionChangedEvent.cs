/*
 * Carries a selection change as a synchronous event. It holds the full current selection, the
 * entities added and removed by the change, and whether the player caused it. GetEvent fills an
 * instance from the caller's collections, and OnEventReleased empties them again.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation.Events
{
    public class SelectionChangedEvent : SynchronousEvent<SelectionChangedEvent>
    {
        public readonly Collection<Entity<Pres>> SelectedEntities = Collection<Entity<Pres>>.Create();
        public readonly Collection<Entity<Pres>> EntitiesAdded = Collection<Entity<Pres>>.Create();
        public readonly Collection<Entity<Pres>> EntitiesRemoved = Collection<Entity<Pres>>.Create();
        private bool m_CausedByPlayer;
        public bool CausedByPlayer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_CausedByPlayer;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => m_CausedByPlayer = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SelectionChangedEvent GetEvent(Collection<Entity<Pres>> selectedEntities, Collection<Entity<Pres>> addedEntities, Collection<Entity<Pres>> removedEntities, bool causedByPlayer)
        {
            // AddRange appends the caller's entries to the event's own lists rather than storing
            // the caller's collections. Those lists must therefore be empty here for the event to
            // hold only this change.
            var result = Create();
            result.SelectedEntities.AddRange(selectedEntities);
            result.EntitiesAdded.AddRange(addedEntities);
            result.EntitiesRemoved.AddRange(removedEntities);
            result.CausedByPlayer = causedByPlayer;
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Empties the lists so that, if Create hands this instance out again, GetEvent's
            // appends start from nothing.
            SelectedEntities.Clear();
            EntitiesAdded.Clear();
            EntitiesRemoved.Clear();
            base.OnEventReleased();
        }
    }
}
