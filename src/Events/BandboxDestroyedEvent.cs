/*
 * Pooled synchronous event that carries a set of presentation entities. GetEvent reuses a pooled
 * instance and sets the set on it, and release clears nothing.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Carbon.Presentation.Events
{
	public class BandboxDestroyedEvent : SynchronousEvent<BandboxDestroyedEvent>
	{
		public HashSet<Entity<Pres>> EntityList { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static BandboxDestroyedEvent GetEvent(HashSet<Entity<Pres>> entityList)
		{
			var instance = GetPoolableInstance<BandboxDestroyedEvent>();

			// Stores the caller's HashSet reference, not a copy, so handlers see any later changes
			// the caller makes to that set.
			instance.EntityList = entityList;

			return instance;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
		}
	}
}
