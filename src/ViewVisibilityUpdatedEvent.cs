/*
 * Pooled synchronous event describing one visibility change of an entity. It carries a
 * before-and-after pair of spot states and a before-and-after pair of spotted substates.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public class ViewVisibilityUpdatedEvent : SynchronousEvent<ViewVisibilityUpdatedEvent>
    {
        public Entity<Pres> EntityToUpdate { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public SpotState FromSpotState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public SpotState ToSpotState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public SpottedSubState FromSubState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public SpottedSubState ToSubState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The four flags test the from and to spot states: Spotted alone counts as spotted, and
        /// Spotted or Revealed counts as at least revealed. Example: Spotted to Revealed gives
        /// EntityWasSpotted true and EntityIsSpotted false, while both at-least-revealed flags stay
        /// true.
        /// </summary>
        public bool EntityWasSpotted => FromSpotState == SpotState.Spotted;
        public bool EntityWasAtLeastRevealed => FromSpotState == SpotState.Spotted || FromSpotState == SpotState.Revealed;
        public bool EntityIsSpotted => ToSpotState == SpotState.Spotted;
        public bool EntityIsAtLeastRevealed => ToSpotState == SpotState.Spotted || ToSpotState == SpotState.Revealed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ViewVisibilityUpdatedEvent GetEvent(Entity<Pres> entityToUpdate, SpotState fromSpotState, SpotState toSpotState, SpottedSubState fromSubState, SpottedSubState toSubState)
        {
            ViewVisibilityUpdatedEvent ev = Reserve();
            ev.EntityToUpdate = entityToUpdate;
            ev.FromSpotState = fromSpotState;
            ev.ToSpotState = toSpotState;
            ev.FromSubState = fromSubState;
            ev.ToSubState = toSubState;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Only the entity reference is cleared on release; the four state values stay until
            // GetEvent overwrites all of them on the next use.
            EntityToUpdate = default;
        }
    }
}
