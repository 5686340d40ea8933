/*
 * Pooled synchronous event telling listeners to show an entity's view, along with the spot state
 * and substate that caused it.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public class ShowViewEvent : SynchronousEvent<ShowViewEvent>
    {
        public Entity<Pres> EntityToShow { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public SpotState EntitySpotState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public SpottedSubState CurrentSubState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// EntityIsSpotted holds only for Spotted, while EntityIsAtLeastRevealed also holds for
        /// Revealed, so an Unspotted entity fails both.
        /// </summary>
        public bool EntityIsSpotted => EntitySpotState == SpotState.Spotted;
        public bool EntityIsAtLeastRevealed => EntitySpotState == SpotState.Spotted || EntitySpotState == SpotState.Revealed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ShowViewEvent GetEvent(Entity<Pres> entityToShow, SpotState spotState, SpottedSubState currentSubstate)
        {
            ShowViewEvent ev = Reserve();
            ev.EntityToShow = entityToShow;
            ev.EntitySpotState = spotState;
            ev.CurrentSubState = currentSubstate;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Release resets all three values, so a reused event starts with no entity and default
            // states.
            EntityToShow = default;
            EntitySpotState = default;
            CurrentSubState = default;
        }
    }
}
