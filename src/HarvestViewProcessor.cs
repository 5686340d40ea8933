/*
 * Relays harvesting events from the simulation to the presentation side. AttachHandlers subscribes
 * five handlers on the sim-to-presentation receiver, and RemoveHandlers unsubscribes the same
 * five, so the two lists must stay paired. Each handler converts the simulation entity IDs in its
 * event to presentation entities through the entity map given to the constructor. It then passes
 * them to the matching EventFactoryPres creation call, together with the event's other fields
 * unchanged. SetUp and TearDown do no work.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public sealed class HarvestViewProcessor : PresentationProcessorBase
    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HarvestViewProcessor(EntityMap<Sim, Pres> entityMap)
        {
            mEntityMapper = entityMap;
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            // Listeners go only on the sim-to-presentation receiver; presEventSystem is not used
            // here.
            simToPresEventSystem.AddListener<ResourceNodeComponentAttachedEvent>(
                ResourceNodeComponentAttachedEventHandler);

            simToPresEventSystem.AddListener<ClosestDropOffUpdatedEvent>(
                ClosestDropOffUpdatedEventHandler);

            simToPresEventSystem.AddListener<ResourceNodeTypeUpdatedEvent>(
                ResourceNodeTypeUpdatedEventHandler);

            simToPresEventSystem.AddListener<CargoTypeUpdatedEvent>(
                CargoTypeUpdatedEventHandler);

            simToPresEventSystem.AddListener<HarvesterCurrentNodeUpdatedEvent>(
                HarvesterCurrentNodeUpdatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            // Each removal names the same handler method that AttachHandlers added, so the
            // listener registered there is the one taken off.
            simToPresEventSystem.RemoveListener<ResourceNodeComponentAttachedEvent>(
                ResourceNodeComponentAttachedEventHandler);

            simToPresEventSystem.RemoveListener<ClosestDropOffUpdatedEvent>(
                ClosestDropOffUpdatedEventHandler);

            simToPresEventSystem.RemoveListener<ResourceNodeTypeUpdatedEvent>(
                ResourceNodeTypeUpdatedEventHandler);

            simToPresEventSystem.RemoveListener<CargoTypeUpdatedEvent>(
                CargoTypeUpdatedEventHandler);

            simToPresEventSystem.RemoveListener<HarvesterCurrentNodeUpdatedEvent>(
                HarvesterCurrentNodeUpdatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {
            /* do nothing */
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
            /* do nothing */
        }

        #endregion

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResourceNodeComponentAttachedEventHandler(ResourceNodeComponentAttachedEvent ev)
        {
            // Neither ID is checked with ContainsKey first, so the harvester and the node must
            // both already have presentation counterparts.
            var harvesterEntityId = mEntityMapper[ev.HarvesterEntityId];
            var nodeEnitityId = mEntityMapper[ev.ResourceNodeEntityId];

            EventFactoryPres.CreateResourceNodeComponentAttachedEvent(
                harvesterEntityId, nodeEnitityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClosestDropOffUpdatedEventHandler(ClosestDropOffUpdatedEvent ev)
        {
            var harvesterEntityId = mEntityMapper[ev.HarvesterEntityId];
            var dropOffEnitityId = mEntityMapper[ev.DropOffEntityId];

            EventFactoryPres.CreateClosestDropOffUpdatedEvent(
                harvesterEntityId, dropOffEnitityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResourceNodeTypeUpdatedEventHandler(ResourceNodeTypeUpdatedEvent ev)
        {
            var harvesterEntityId = mEntityMapper[ev.HarvesterEntityId];
            var nodeEnitityId = mEntityMapper[ev.NodeEntityId];

            // PrimaryResourceEntityId is passed through as received; only the harvester and node
            // IDs go through the map.
            EventFactoryPres.CreateResourceNodeTypeUpdatedEvent(
                harvesterEntityId, nodeEnitityId, ev.PrimaryResourceEntityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CargoTypeUpdatedEventHandler(CargoTypeUpdatedEvent ev)
        {
            var harvesterEntityId = mEntityMapper[ev.HarvesterEntityId];

            // Only the harvester is mapped; the resource ID and content type are forwarded
            // unchanged.
            EventFactoryPres.CreateCargoTypeUpdatedEvent(
                harvesterEntityId, ev.ResourceEntityId, ev.ContentType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HarvesterCurrentNodeUpdatedEventHandler(HarvesterCurrentNodeUpdatedEvent ev)
        {
            var harvesterEntityId = mEntityMapper[ev.HarvesterEntityId];
            var nodeEnitityId = mEntityMapper[ev.NodeEntityId];

            // Both state values are forwarded unchanged next to the mapped harvester and node.
            EventFactoryPres.CreateHarvesterCurrenNodeUpdatedEvent(
                harvesterEntityId, nodeEnitityId, ev.NodeStateType, ev.CurrentStateType);
        }

        /// <summary>
        /// The one lookup shared by all five handlers; it is assigned once, in the constructor.
        /// </summary>
        private readonly EntityMap<Sim, Pres> mEntityMapper;

        #endregion
    }
}
