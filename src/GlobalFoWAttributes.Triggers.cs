using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Presentation
{
    public sealed partial class GlobalFoWAttributes
    {
        /// <summary>
        /// Keyed by each trigger's spotted sub-state, so each sub-state has at most one material.
        /// </summary>
        public sealed class FoWSubstateTriggerCollection : KeyedCollection<SpottedSubState, FoWSubstateTrigger>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override SpottedSubState GetKeyForItem(FoWSubstateTrigger item)
            {
                return item.EventID;
            }
        }
    }
}
