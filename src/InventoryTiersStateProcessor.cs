/*
 * Keeps presentation inventory tier states in step with the simulation by handling one event,
 * InventoryTierChangedEvent, on the sim-to-presentation receiver. Each event is resolved to a
 * presentation entity, then to that entity's tier state for the event's inventory attributes. That
 * state's tier statuses and highest satisfied index are then overwritten.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;
using Carbon.Simulation.Data;

namespace Carbon.Presentation
{
    public class InventoryTiersStateProcessor : PresentationProcessorBase
    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InventoryTiersStateProcessor(EntityMap<Sim, Pres> entityMapper)
        {
            mEntityMap = entityMapper;
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.AddListener<InventoryTierChangedEvent>(OnInventoryTierChanged);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.RemoveListener<InventoryTierChangedEvent>(OnInventoryTierChanged);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
        }

        #endregion

        #region Private and Internal Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnInventoryTierChanged(InventoryTierChangedEvent ev)
        {
            // No mapping or null checks are made. The entity must be mapped, must carry the
            // collection component and must hold a state for these inventory attributes, which
            // entries skipped by the initializer or by Create do not.
            var entity = mEntityMap[ev.EntityID];

            var inventoryTiersState = entity.GetComponent<InventoryTiersStateCollectionComponent>();
            var inventoryState = inventoryTiersState.TieredInventories[ev.InventoryAttributes];

            // The event's array is assigned, not copied, so the state and the event refer to the
            // same array.
            inventoryState.Tiers = ev.TierStates;
            inventoryState.HighestTierIndex = ev.HighestSatisfiedTierIndex;
        }

        #endregion

        private EntityMap<Sim, Pres> mEntityMap;
    }
}
