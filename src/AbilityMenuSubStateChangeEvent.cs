/*
 * Carries a menu target index as a pooled synchronous event. GetEvent takes a reused instance from
 * the pool and stamps the index on it, and releasing the event does no cleanup.
 */
using Carbon.Core;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;

namespace Carbon.Presentation
{
    public class AbilityMenuSubStateChangeEvent : SynchronousEvent<AbilityMenuSubStateChangeEvent>
    {
        public int MenuTargetIndex { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityMenuSubStateChangeEvent GetEvent(int menuTargetIndex)
        {
            // A pooled instance may still hold the index from its last use, so the assignment
            // below must run before the instance is returned.
            var instance = GetPoolableInstance<AbilityMenuSubStateChangeEvent>();
            
            instance.MenuTargetIndex = menuTargetIndex;

            return instance;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            
        }
    }
}
