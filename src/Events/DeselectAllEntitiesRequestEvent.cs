/*
 * Pooled synchronous event with no payload. GetEvent only hands out a pooled instance, so the
 * event's type alone carries the request, and release needs no cleanup.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Presentation.Data;

namespace Carbon.Presentation.Events
{
    public class DeselectAllEntitiesRequestEvent: SynchronousEvent<DeselectAllEntitiesRequestEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DeselectAllEntitiesRequestEvent GetEvent()
        {
            var instance = GetPoolableInstance<DeselectAllEntitiesRequestEvent>();

            return instance;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            
        }
    }
}
