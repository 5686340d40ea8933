/*
 * Keeps each commander's presentation-side tier unlock times in step with the simulation. On a
 * tier tech update it maps the commander and copies the event's cumulative unlock times into that
 * entity's TierTechMapPresComponent.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public sealed class TierTechViewProcessor : PresentationProcessorBase
    {
        private readonly EntityMap<Sim, Pres> mEntityMapper;
        private readonly IEventBroadcaster mEventBroadcaster;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TierTechViewProcessor(EntityMap<Sim, Pres> entityMap, IEventBroadcaster eventBroadcaster)
        {
            mEntityMapper = entityMap;
            mEventBroadcaster = eventBroadcaster;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.ConnectHandler<TierTechUpdatedEvent>(TierTechUpdatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.DisconnectHandler<TierTechUpdatedEvent>(TierTechUpdatedEventHandler);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()  {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()  {}
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TierTechUpdatedEventHandler(TierTechUpdatedEvent ev)
        {
            if (!mEntityMapper.TryGetPresentationEntity(ev.Commander, out var targetEntity))
            {
                return;
            }

            // Get assumes the component already exists, as TierTechViewInitializer's GetOrCreate
            // provides. The array is edited in place rather than replaced.
            ref var tierTechMapComponent =  ref targetEntity.Get<TierTechMapPresComponent>();
            // Both arrays are indexed with the same i, so UnlockTimes must have at least as many
            // entries as CumulativeUnlockTimes. With six stored entries and a six-entry event,
            // each entry i takes the event's entry i; if the event is shorter, the extra stored
            // entries keep their values.
            for (int i = 0; i < ev.CumulativeUnlockTimes.Length; i++)
            {
                if (tierTechMapComponent.UnlockTimes[i] == ev.CumulativeUnlockTimes[i])
                    continue;
                
                tierTechMapComponent.UnlockTimes[i] = ev.CumulativeUnlockTimes[i];
            }
        }
    }
}
