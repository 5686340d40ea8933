/*
 * Counterpart of the added event, carrying one presentation entity. GetEvent pulls a pooled
 * instance and sets Entity, and release does no cleanup, so a reused instance keeps its last
 * entity until it is reassigned.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;


namespace Carbon.Presentation.Events
{
	public class EntityRemovedFromBandboxEvent : SynchronousEvent<EntityRemovedFromBandboxEvent>
	{
		public Entity<Pres> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static EntityRemovedFromBandboxEvent GetEvent(Entity<Pres> entity)
		{
			var instance = GetPoolableInstance<EntityRemovedFromBandboxEvent>();

			instance.Entity = entity;

			return instance;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
		}
	}
}
