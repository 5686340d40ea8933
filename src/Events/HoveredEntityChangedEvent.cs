/*
 * Announces which presentation entity is now hovered, using a reusable synchronous event that
 * GetEvent fills and OnEventReleased resets.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Presentation.Events
{
    public class HoveredEntityChangedEvent : SynchronousEvent<HoveredEntityChangedEvent>
    {
        public Entity<Pres> NewHovered { get; private set; }

        // Parameterless constructor required for singleton; not intended for use from code.
        [System.Obsolete("Parameterless constructor required for singleton; not intended for use from code.")]
        public HoveredEntityChangedEvent()
        {
            NewHovered = Entity<Pres>.None;
        }

        public static HoveredEntityChangedEvent GetEvent(Entity<Pres> newHovered)
        {
            HoveredEntityChangedEvent hoveredEvent = Reserve();
            hoveredEvent.NewHovered = newHovered;
            return hoveredEvent;
        }

        protected override void OnEventReleased()
        {
            // Entity<Pres>.None, not the previous entity, marks a released instance; the
            // constructor sets the same value, so a fresh instance and a released one look alike
            // to handlers.
            NewHovered = Entity<Pres>.None;
        }
    }
}
