/*
 * Records each membership change of a simulation entity registry on the matching presentation
 * registry. For every EntityRegistryModifiedEvent with an Added, Removed or Cleared operation, it
 * registers a new EntityRegistryStateComponent. That component holds the event's new member count
 * and its operation.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Processes;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public sealed class EntityRegistryStateProcessor : PresentationProcessorBase
    {
        private EntityMap<Sim, Pres> mEntityMap;
        private IEventBroadcaster mEventBroadcaster;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityRegistryStateProcessor(IEventBroadcaster eventBroadcaster, EntityMap<Sim, Pres> entityMap)
        {
            mEventBroadcaster = eventBroadcaster;
            mEntityMap = entityMap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            // Registered with ProcessOrder.First, so this receiver is ordered first among the
            // event's receivers and the state component is in place before the others run.
            presEventSystem.RegisterReceiver<EntityRegistryModifiedEvent<Sim>>(OnEntityRegistryModifiedEvent, ProcessOrder.First);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            presEventSystem.RemoveReceiver<EntityRegistryModifiedEvent<Sim>>(OnEntityRegistryModifiedEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityRegistryModifiedEvent(EntityRegistryModifiedEvent<Sim> ev)
        {
            // The map is indexed by the simulation registry's id and yields the presentation
            // registry that takes the component.
            EntityRegistry presRegistry = mEntityMap[ev.OwnerRegistry.Id];

            // All three listed operations register the same kind of component built from the
            // event; any other operation value adds nothing. Example: an event with NewMemberCount
            // 4 and operation Removed yields a component holding 4 and Removed.
            switch (ev.Operation)
            {
                case EntityRegistryOperation.Added:
                    presRegistry.RegisterComponent(EntityRegistryStateComponent.ReserveAndInitialize(ev.NewMemberCount, ev.Operation));
                    break;
                case EntityRegistryOperation.Removed:
                    presRegistry.RegisterComponent(EntityRegistryStateComponent.ReserveAndInitialize(ev.NewMemberCount, ev.Operation));
                    break;
                case EntityRegistryOperation.Cleared:
                    presRegistry.RegisterComponent(EntityRegistryStateComponent.ReserveAndInitialize(ev.NewMemberCount, ev.Operation));
                    break;
            }
        }
    }
}
