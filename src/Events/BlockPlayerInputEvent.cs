/*
 * Pooled synchronous event that carries one flag, IsBlocking. GetEvent takes an instance from the
 * pool and overwrites the flag, so no stale value from an earlier use survives.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Presentation.Events
{
    public sealed class BlockPlayerInputEvent : SynchronousEvent<BlockPlayerInputEvent>
    {
        public bool IsBlocking { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BlockPlayerInputEvent GetEvent(bool isBlocking)
        {
            var instance = GetPoolableInstance<BlockPlayerInputEvent>();

            instance.IsBlocking = isBlocking;
            
            return instance;
        }

        /// <summary>
        /// Nothing needs resetting on release, because GetEvent sets the only property every time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            
        }
    }
}
