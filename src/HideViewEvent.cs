/*
 * Pooled synchronous event telling listeners to hide an entity's view, raised when its fog-of-war
 * substate becomes None.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public class HideViewEvent : SynchronousEvent<HideViewEvent>
    {
        public Entity<Pres> EntityToHide { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HideViewEvent GetEvent(Entity<Pres> entityToHide)
        {
            HideViewEvent ev = Reserve();
            ev.EntityToHide = entityToHide;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Clearing the reference on release keeps a pooled event from holding on to the
            // entity.
            EntityToHide = default;
        }
    }
}
