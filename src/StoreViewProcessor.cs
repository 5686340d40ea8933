/*
 * Mirrors simulation inventory changes onto presentation entities. AttachHandlers hooks six
 * simulation-to-presentation inventory events. Each handler resolves the affected simulation
 * entity, maps it to its presentation entity and edits that entity's InventoryComponent in place.
 * Five of the six handlers find the simulation entity by guid in the simulation's entity database,
 * while the registration handler gets the entity directly. Any event whose entity is unmapped or
 * has no InventoryComponent is dropped without notice. The set-value handler also rebroadcasts a
 * currency change through the injected broadcaster.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public sealed class StoreViewProcessor : PresentationProcessorBase
    {
        private readonly EntityMap<Sim, Pres> mEntityMapper;
        /// <summary>
        /// Read only by the set-value handler, which uses it to send the currency modification
        /// event.
        /// </summary>
        private readonly IEventBroadcaster mEventBroadcaster;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StoreViewProcessor(EntityMap<Sim, Pres> entityMap, IEventBroadcaster eventBroadcaster)
        {
            mEntityMapper = entityMap;
            mEventBroadcaster = eventBroadcaster;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            // Each handler connected here must be disconnected in RemoveHandlers. Method-group
            // delegates for the same instance method compare equal, which is what lets
            // DisconnectHandler match them.
            simToPresEventSystem.ConnectHandler<TransactionAppliedEvent>(TransactionAppliedEventHandler);
            simToPresEventSystem.ConnectHandler<InventoryActiveCapChangedEvent>(InventoryActiveCapChangedEventHandler);
            simToPresEventSystem.ConnectHandler<InventoryMinimumAmountChangedEvent>(InventoryMinimumAmountChangedEventHandler);
            simToPresEventSystem.ConnectHandler<InventoryTransactionHandlingModeChangedEvent>(InventoryTransactionHandlingModeChangedEventHandler);
            simToPresEventSystem.ConnectHandler<InventoryRegistrationEvent<Sim>>(InventoryRegisteredEventHandler);
            simToPresEventSystem.ConnectHandler<SetInventoryValueEvent>(SetInventoryEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.DisconnectHandler<TransactionAppliedEvent>(TransactionAppliedEventHandler);
            simToPresEventSystem.DisconnectHandler<InventoryActiveCapChangedEvent>(InventoryActiveCapChangedEventHandler);
            simToPresEventSystem.DisconnectHandler<InventoryMinimumAmountChangedEvent>(InventoryMinimumAmountChangedEventHandler);
            simToPresEventSystem.DisconnectHandler<InventoryTransactionHandlingModeChangedEvent>(InventoryTransactionHandlingModeChangedEventHandler);
            simToPresEventSystem.DisconnectHandler<InventoryRegistrationEvent<Sim>>(InventoryRegisteredEventHandler);
            simToPresEventSystem.DisconnectHandler<SetInventoryValueEvent>(SetInventoryEventHandler);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp() {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown() {}
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransactionAppliedEventHandler(TransactionAppliedEvent ev)
        {
            var guid = ev.EntityGuid.Value;
            // The guid is resolved to a simulation entity first and then through the map. An
            // entity with no presentation counterpart ends the handler with no change.
            if(!mEntityMapper.TryGetPresentationEntity(mEntityMapper.Simulation.EntityDatabase.GetEntityByGuid(guid).Entity, out var target))
                return;

            if (!target.Has<InventoryComponent>())
                return;

            // Taken by ref so that the update writes into the component stored on the entity.
            ref var inventory = ref target.Get<InventoryComponent>();
            // Adds to the amount keyed by the blueprint Id, so a negative ResourceAmount lowers
            // it; for example, 10 plus -3 leaves 7.
            inventory.SimulationInventory[ev.ResourceBlueprint.Id] += ev.ResourceAmount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InventoryActiveCapChangedEventHandler(InventoryActiveCapChangedEvent ev)
        {
            var guid = ev.EntityGuid.Value;
            if (!mEntityMapper.TryGetPresentationEntity(mEntityMapper.Simulation.EntityDatabase.GetEntityByGuid(guid).Entity, out var target))
                return;

            if (!target.Has<InventoryComponent>())
                return;

            ref var inventory = ref target.Get<InventoryComponent>();
            // Overwrites the amount with Fraction times this inventory's capacity for the
            // resource. Math.Round rounds midpoints to even by default, so with capacity 10, a
            // fraction of 0.25 gives 2.5 and stores 2, while 0.75 gives 7.5 and stores 8.
            inventory.SimulationInventory[ev.ResourceBlueprint.Id] = (int)Math.Round(ev.Fraction * inventory.SimulationInventory.GetCapacity(ev.ResourceBlueprint));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InventoryMinimumAmountChangedEventHandler(InventoryMinimumAmountChangedEvent ev)
        {
            var guid = ev.EntityGuid.Value;
            if (!mEntityMapper.TryGetPresentationEntity(mEntityMapper.Simulation.EntityDatabase.GetEntityByGuid(guid).Entity, out var target))
                return;

            if (!target.Has<InventoryComponent>())
                return;

            ref var inventory = ref target.Get<InventoryComponent>();
            // Uses the same fraction-to-capacity rounding as the active cap handler, but sets the
            // resource's minimum and leaves its amount.
            inventory.SimulationInventory.SetMinimum(ev.ResourceBlueprint, (int)Math.Round(ev.Fraction * inventory.SimulationInventory.GetCapacity(ev.ResourceBlueprint)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InventoryTransactionHandlingModeChangedEventHandler(InventoryTransactionHandlingModeChangedEvent ev)
        {
            var guid = ev.EntityGuid.Value;
            if (!mEntityMapper.TryGetPresentationEntity(mEntityMapper.Simulation.EntityDatabase.GetEntityByGuid(guid).Entity, out var target))
                return;

            if (!target.Has<InventoryComponent>())
                return;

            ref var inventory = ref target.Get<InventoryComponent>();
            // Only the handling mode is copied; the stored amounts stay as they are.
            inventory.HandlingMode = ev.HandlingMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InventoryRegisteredEventHandler(InventoryRegistrationEvent<Sim> ev)
        {
            // Unlike the other handlers, this event supplies the simulation entity itself, so no
            // guid lookup is needed.
            if (!mEntityMapper.TryGetPresentationEntity(ev.Entity, out var target))
                return;

            if (!target.Has<InventoryComponent>())
                return;

            ref var inventory = ref target.Get<InventoryComponent>();
            // Passes both fractions from the event straight to the inventory's Register call.
            inventory.SimulationInventory.Register(ev.ResourceBlueprint, ev.RegisteredFraction, ev.RuntimeFraction);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetInventoryEventHandler(SetInventoryValueEvent ev)
        {
            var notifierGuid = ev.InventoryOwnerGuid;
            // Resolved by the inventory owner's guid, which can differ from the ChangedObjectGuid
            // used below for the broadcast.
            if (!mEntityMapper.TryGetPresentationEntity(mEntityMapper.Simulation.EntityDatabase.GetEntityByGuid(notifierGuid).Entity, out var notifierEntity))
                return;

            if (!notifierEntity.Has<InventoryComponent>())
                return;

            ref var inventory = ref notifierEntity.Get<InventoryComponent>();
            // The value is set outright, not added. If the owner is unmapped or has no inventory,
            // the handler has already returned and no currency event is sent either.
            inventory.SimulationInventory[ev.ResourceBlueprint.Id] = ev.ResourceValue;

            // The currency event is sent for each value set while the changed object is mapped; the
            // mapping is only looked up, so later events for that entity still find it.
            if (mEntityMapper.TryGetPresentationEntity(mEntityMapper.Simulation.EntityDatabase.GetEntityByGuid(ev.ChangedObjectGuid).Entity, out var notifyingEntity))
            {
                mEventBroadcaster.BroadcastEvent(BattleCurrencyModificationEvent.GetEvent(notifyingEntity, ev.Percentage));
            }
        }
    }
}
