/*
 * Subscribes to tech modification events from the simulation. The handler maps the event's
 * commander to a presentation entity and then returns, whether or not the mapping exists.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public sealed class TechTreeViewProcessor : PresentationProcessorBase
    {
        private readonly EntityMap<Sim, Pres> mEntityMapper;
        private IEventBroadcaster mEventBroadcaster;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TechTreeViewProcessor(EntityMap<Sim, Pres> entityMap, IEventBroadcaster eventBroadcaster)
        {
            mEntityMapper = entityMap;
            mEventBroadcaster = eventBroadcaster;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            // Paired with the DisconnectHandler call in RemoveHandlers. Both calls must name the
            // same handler so that the subscription is fully removed.
            simToPresEventSystem.ConnectHandler<TechModifiedEvent<Sim>>(TechModifiedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.DisconnectHandler<TechModifiedEvent<Sim>>(TechModifiedEventHandler);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TechModifiedEventHandler(TechModifiedEvent<Sim> ev)
        {
            // TryGetPresentationEntity is the handler's only call, and both of its outcomes end
            // the method.
            if (!mEntityMapper.TryGetPresentationEntity(ev.Commander, out var commanders))
                return;
        }
    }
}
