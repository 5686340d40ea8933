/*
 * Keeps a presentation-side copy of each simulation entity's suspended flag. It listens for
 * suspension state changes from the simulation and writes IsSuspended into the mapped presentation
 * entity's SimSuspendedComponent.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public sealed class SuspensionStateProcessor : PresentationProcessorBase
    {
        private readonly IEventBroadcaster                      mEventBroadcaster;
        private readonly EntityMap<Sim, Pres>                   mEntityMap;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SuspensionStateProcessor(IEventBroadcaster eventBroadcaster, EntityMap<Sim, Pres> entityMap)
        {
            mEventBroadcaster = eventBroadcaster;
            mEntityMap = entityMap;
        }
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.ConnectHandler<EntitySuspensionStateChangedEvent<Sim>>(OnSuspensionStateChanged);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.DisconnectHandler<EntitySuspensionStateChangedEvent<Sim>>(OnSuspensionStateChanged);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()   { }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()   { }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSuspensionStateChanged(EntitySuspensionStateChangedEvent<Sim> ev)
        {
            // Drops the event when the simulation entity has no presentation counterpart or when
            // that counterpart is no longer valid in the entity system. mEntitySystem is the base
            // class's bound field, so it must be bound before these events arrive.
            if (!mEntityMap.TryGetPresentationEntity(ev.Entity, out var presEntity) || !mEntitySystem.IsValid(presEntity))
            {
                return;
            }
            
            // Uses Get, not GetOrCreate, so the entity is expected to carry this component
            // already.
            ref var simSuspendedComponent = ref presEntity.Get<SimSuspendedComponent>();
            simSuspendedComponent.IsSuspended = ev.IsSuspended;
        }
    }
}
