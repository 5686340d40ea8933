/*
 * Pooled synchronous event that names one presentation entity. GetEvent reuses a pooled instance
 * and assigns the entity, and release leaves the old value in place until the next GetEvent
 * overwrites it.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;


namespace Carbon.Presentation.Events
{
	public class EntityAddedToBandboxEvent : SynchronousEvent<EntityAddedToBandboxEvent>
	{
		public Entity<Pres> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static EntityAddedToBandboxEvent GetEvent(Entity<Pres> entity)
		{
			var instance = GetPoolableInstance<EntityAddedToBandboxEvent>();

			instance.Entity = entity;
			
			return instance;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
		}
	}
}
