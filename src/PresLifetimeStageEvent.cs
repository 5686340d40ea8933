/*
 * Signals that presentation has reached a new lifetime stage; GetEvent takes a reserved instance
 * and sets the stage on it.
 */
using Carbon.Core.Events;

namespace Carbon.Presentation
{
    public sealed class PresLifetimeStageEvent : SynchronousEvent<PresLifetimeStageEvent>
    {
        public PresLifetimeStage NewStage { get; private set; }

        // Parameterless constructor required for pooling; not intended for use from code.
        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public PresLifetimeStageEvent() { }

        public static PresLifetimeStageEvent GetEvent(PresLifetimeStage newStage)
        {
            PresLifetimeStageEvent presLifetimeStageEvent = Reserve();
            presLifetimeStageEvent.NewStage = newStage;
            return presLifetimeStageEvent;
        }

        /// <summary>
        /// Nothing is cleared here, so a reused instance keeps its last stage until GetEvent writes
        /// a new one.
        /// </summary>
        protected override void OnEventReleased()
        {
        }
    }
}
