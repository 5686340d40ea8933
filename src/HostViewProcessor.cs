/*
 * Mirrors simulation host and occupant changes onto presentation entities. Two handlers listen on
 * the sim-to-presentation receiver. One forwards the host-attached event for entities that are
 * mapped. The other keeps an occupant's parent link, weapons and events in step with whether it is
 * inside a host. On entry it sets the parent and attach bone, turns on auto-fire and has any
 * teleport trigger on the host raise a request. On exit it removes the parent, moves the occupant
 * to the host's position, turns auto-fire off and queues un-occupied events on the broadcaster.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public sealed class HostViewProcessor : PresentationProcessorBase
    {
        #region Fields

        /// <summary>
        /// Looks up the presentation counterparts of the simulation IDs carried by the events.
        /// </summary>
        private readonly EntityMap<Sim, Pres> mEntityMapper;
        /// <summary>
        /// Receives the pending un-occupied events that are built when an occupant leaves its host.
        /// </summary>
        private readonly IEventBroadcaster mEventBroadcaster;

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HostViewProcessor(EntityMap<Sim, Pres> entityMapper, IEventBroadcaster eventBroadcaster)
        {
            mEntityMapper = entityMapper;
            mEventBroadcaster = eventBroadcaster;
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.AddListener<HostComponentAttachedEvent>(HostComponentAttachedEventHandler);
            simToPresEventSystem.AddListener<OccupantStateChangedEvent<Sim>>(OccupantStateChangedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.RemoveListener<HostComponentAttachedEvent>(HostComponentAttachedEventHandler);
            simToPresEventSystem.RemoveListener<OccupantStateChangedEvent<Sim>>(OccupantStateChangedEventHandler);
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

        #region Private and Internal Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HostComponentAttachedEventHandler(HostComponentAttachedEvent ev)
        {
            // Simulation entities with no presentation counterpart are ignored rather than looked
            // up.
            if (!mEntityMapper.ContainsKey(ev.Entity.ID))
                return;

            var targetEntityId = mEntityMapper[ev.Entity.ID];
            EventFactoryPres.CreateHostComponentAttachedEvent(targetEntityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OccupantStateChangedEventHandler(OccupantStateChangedEvent<Sim> ev)
        {
            // Only the host is checked here; the occupant lookups below assume the occupant is
            // mapped too.
            if (!mEntityMapper.ContainsKey(ev.Host))
                return;

            var hostEntity = mEntityMapper[ev.Host];
            // Socket for this assignment profile on the host's component; only the entering branch
            // applies it as the attach bone.
            var attachmentBone = hostEntity.BlueprintDescriptor.GetOccupantAttachBoneSocketId(
                ev.AssignmentProfile, hostEntity.GetComponent<Presentation.HostViewComponent>());

            // When the occupant leaves, its current attach bone is read before ParentComponent is
            // removed, because the host's un-occupied event carries that bone afterwards.
            if (ev.OccupiedState)
            {
                var occupantEntity = mEntityMapper[ev.Occupant];

                //setup the parent/child relationship
                occupantEntity.Parent.Value = mEntityMapper[ev.Host];
                // Parent and bone are set together, so the occupant is attached to the host at the
                // profile's socket.
                occupantEntity.Parent.AttachBone = attachmentBone;

                //if this occupant has a weapon - lets enable it
                var weaponListComp = occupantEntity.GetComponent<Presentation.WeaponListComponent>();
                if (weaponListComp != null)
                {
                    // Every weapon in the list is switched on; occupants without a weapon list are
                    // left as they are.
                    foreach (var weapon in weaponListComp.WeaponComponents)
                        weapon.AutoFire = true;
                }

                //if any teleport triggers exist on the host entity raise a command
                var teleportTriggerComponent = hostEntity.GetComponent<TeleportTriggerComponent>();
                if (teleportTriggerComponent != null)
                {
                    // Only a host that carries a teleport trigger raises a request, and it names
                    // this occupant.
                    teleportTriggerComponent.RaiseTeleportRequest(occupantEntity);
                }
            }
            else
            {
                //get the occupant entity
                var occupantEntity = mEntityMapper[ev.Occupant];

                //fetch the current id of the linked parent bone
                var hostBone = occupantEntity.Parent.AttachBone;

                //release the parent
                occupantEntity.RemoveComponent<Presentation.ParentComponent>();

                //make sure that the last hosted position gets assigned again
                occupantEntity.Transform.Position = hostEntity.Transform.Position;

                //if this occupant has a weapon - lets disable it
                var weaponListComp = occupantEntity.GetComponent<Presentation.WeaponListComponent>();
                if (weaponListComp != null)
                {
                    // Every weapon is switched off, mirroring the entering branch.
                    foreach (var weapon in weaponListComp.WeaponComponents)
                        weapon.AutoFire = false;
                }

                //request that the occupant event gets raised that it is now un-occupied - if the event conversion is
                //known and not null
                var occupantEvents =
                    occupantEntity.BlueprintDescriptor.GetEventsListenedFor(EventCategory.Group2EventCategory);
                // A null event set or a null UnOccupiedEventType both skip queuing, so no occupant
                // event is raised.
                if ((occupantEvents != null) && (occupantEvents.UnOccupiedEventType != null))
                {
                    //make sure that it gets raised
                    var occupantEventData = EventFactoryPres.CreateEntitySimData(occupantEntity.ID);
                    // The pending event carries only the occupant's ID, wrapped as entity data of
                    // the occupant's own un-occupied type.
                    mEventBroadcaster.AddPendingEvent(
                        EventFactoryPres.CreatePresEventData(occupantEvents.UnOccupiedEventType, occupantEventData));
                }

                //request that the occupied event gets raised that this entity has been removed from the unit
                var hostEvents = hostEntity.BlueprintDescriptor.GetEventsListenedFor(EventCategory.Group2EventCategory);
                // The event type comes from the host's blueprint, but its data names the occupant,
                // with state false and the bone it was attached to.
                if ((hostEvents != null) && (hostEvents.UnOccupiedEventType != null))
                {
                    var hostEventData = EventFactoryPres.CreateEntityHostedChangedData(
                        occupantEntity.ID, state: false, attachmentBone: hostBone);
                    mEventBroadcaster.AddPendingEvent(
                        EventFactoryPres.CreatePresEventData(hostEvents.UnOccupiedEventType, hostEventData));
                }
            }
        }

        #endregion
    }
}
