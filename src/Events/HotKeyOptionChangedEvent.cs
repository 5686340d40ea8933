/*
 * Carries a hotkey binding change for a named action, from a previous to a current configuration,
 * as a reusable synchronous event; GetEvent fills a reserved instance and OnEventReleased clears
 * it.
 */
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Presentation.Events
{
    public class HotKeyOptionChangedEvent : SynchronousEvent<HotKeyOptionChangedEvent>
    {
        public HotkeyConfigData PreConfigData { get; private set; }
        public HotkeyConfigData CurConfigData { get; private set; }
        public string ActionName { get; private set; }

        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public HotKeyOptionChangedEvent() { }

        protected override void OnEventReleased()
        {
            PreConfigData = default;
            CurConfigData = default;
            // Resets to an empty string rather than null, so a released instance keeps no action
            // name from its last use.
            ActionName = string.Empty;
        }

        public static HotKeyOptionChangedEvent GetEvent(HotkeyConfigData preConfigData, HotkeyConfigData curConfigData, string actionName)
        {
            HotKeyOptionChangedEvent hotKeyOptionEvent = Reserve();
            hotKeyOptionEvent.PreConfigData = preConfigData;
            hotKeyOptionEvent.CurConfigData = curConfigData;
            hotKeyOptionEvent.ActionName = actionName;
            return hotKeyOptionEvent;
        }
    }
}
