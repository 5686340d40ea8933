/*
 * Pooled synchronous event that carries the new lead presentation entity. GetEvent reuses a pooled
 * instance and assigns LeadSelection each time, and release resets nothing, so the property holds
 * its last value until the next GetEvent.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;


namespace Carbon.Presentation.Events
{
	public class LeadSelectionChangedEvent : SynchronousEvent<LeadSelectionChangedEvent>
	{
		public Entity<Pres> LeadSelection { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static LeadSelectionChangedEvent GetEvent(Entity<Pres> leadSelection)
		{
			var instance = GetPoolableInstance<LeadSelectionChangedEvent>();

			instance.LeadSelection = leadSelection;

			return instance;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
		}
	}
}
