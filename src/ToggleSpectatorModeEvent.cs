/*
 * Pooled synchronous event carrying whether spectator mode is being turned on or off.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public sealed class ToggleSpectatorModeEvent : SynchronousEvent<ToggleSpectatorModeEvent>
    {
        public bool SpectatorModeEnabled { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ToggleSpectatorModeEvent GetEvent(bool spectatorModeEnabled)
        {
            ToggleSpectatorModeEvent ev = Reserve();
            ev.SpectatorModeEnabled = spectatorModeEnabled;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() { }
    }
}
