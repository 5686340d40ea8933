/*
 * Checks how sim-to-presentation events broadcast on a Host are relayed to presentation entities:
 * harvester, host and occupant, objective, store, team and tier-tech events. Most tests start a
 * World, record factory calls through World.FactoryEvents, broadcast sim events carrying IDs or
 * sim entities, and compare the recorded calls as strings with calls built by Call. Entities are
 * spawned on the presentation side, and their sim twins are reached through host.EntityMap. Events
 * naming an entity without a mapping are expected to produce nothing. Enemy is one non-local owner
 * shared by every test in the class.
 */
using System;
using System.Linq;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Presentation.Example;
using Carbon.Presentation.Tags;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Xunit;

namespace Carbon.Presentation.Tests
{
    /// <summary>Harvesters, hosts and occupants, objectives, stores, teams, tech and tiers.</summary>
    public class RelayTests
    {
        private static readonly Guid Enemy = Guid.NewGuid();

        /// <summary>
        /// Expected calls are built as PresFactoryEvent values, the same type as the recorded ones,
        /// and compared through ToString. Argument order and values must therefore match exactly.
        /// </summary>
        private static string Call(string name, params object[] args) => new PresFactoryEvent(name, args).ToString();
        private static string[] Calls(System.Collections.Generic.IEnumerable<PresFactoryEvent> events) => events.Select(e => e.ToString()).ToArray();

        [Fact]
        public void HarvesterEventsBecomePresentationEventsOfTheMappedEntities()
        {
            var host = World.Start();
            var events = World.FactoryEvents(host);
            // The harvester block in the blueprint gives the spawned entity a
            // HarvesterViewComponent; the node is a plain entity used both as the resource node
            // and as the drop-off.
            var harvester = host.Spawn(World.Blueprint((Host.kHarvesterBlock, new HarvesterAttributes())), Enemy);
            var node = host.Spawn(World.Blueprint(), Enemy);
            Assert.NotNull(harvester.GetComponent<HarvesterViewComponent>());

            // Each of the five events is expected to yield exactly one factory call, in broadcast
            // order. Entity IDs are mapped to the presentation harvester and node, while resource
            // ID 77 and the numeric state and content values pass through unchanged.
            host.SimToPresEvents.BroadcastEvent(new ResourceNodeComponentAttachedEvent { HarvesterEntityId = harvester.ID, ResourceNodeEntityId = node.ID });
            host.SimToPresEvents.BroadcastEvent(new ClosestDropOffUpdatedEvent { HarvesterEntityId = harvester.ID, DropOffEntityId = node.ID });
            host.SimToPresEvents.BroadcastEvent(new ResourceNodeTypeUpdatedEvent { HarvesterEntityId = harvester.ID, NodeEntityId = node.ID, PrimaryResourceEntityId = new Pres.ID(77) });
            host.SimToPresEvents.BroadcastEvent(new CargoTypeUpdatedEvent { HarvesterEntityId = harvester.ID, ResourceEntityId = new Pres.ID(77), ContentType = 2 });
            host.SimToPresEvents.BroadcastEvent(new HarvesterCurrentNodeUpdatedEvent { HarvesterEntityId = harvester.ID, NodeEntityId = node.ID, NodeStateType = 1, CurrentStateType = 3 });

            Assert.Equal(new[]
            {
                Call(nameof(EventFactoryPres.CreateResourceNodeComponentAttachedEvent), harvester, node),
                Call(nameof(EventFactoryPres.CreateClosestDropOffUpdatedEvent), harvester, node),
                Call(nameof(EventFactoryPres.CreateResourceNodeTypeUpdatedEvent), harvester, node, new Pres.ID(77)),
                Call(nameof(EventFactoryPres.CreateCargoTypeUpdatedEvent), harvester, new Pres.ID(77), 2),
                Call(nameof(EventFactoryPres.CreateHarvesterCurrenNodeUpdatedEvent), harvester, node, 1, 3),
            }, Calls(events));
            // Running the initializer on an entity without the harvester block throws, and
            // Assert.Throws requires exactly the base Exception type here, not a subclass.
            Assert.Throws<Exception>(() => HarvesterViewInitializer.Initializer(node, new TagConfigAttributes(), node.Blueprint));
        }

        [Fact]
        public void BoardingParentsTheOccupantOnTheNamedBoneAndLeavingReleasesItWithUnoccupiedEvents()
        {
            var host = World.Start();
            // Profile 2 maps to bone 7; the boarding event selects it through AssignmentProfile.
            var transport = host.Spawn(World.Blueprint((Host.kHostBlock, new HostAttributes { OccupantBoneByProfile = { [2] = 7 } })), Enemy);
            var occupant = host.Spawn(World.Blueprint(), Enemy);
            var unoccupied = EventTypeTable.GetEventTypeFromType(typeof(HostComponentAttachedEvent));
            // The transport listens for an unoccupied event type (here the
            // HostComponentAttachedEvent type id); the occupant gets an empty listen list.
            transport.BlueprintDescriptor.Events[EventCategory.Group2EventCategory] = new EventsListenedFor { UnOccupiedEventType = unoccupied };
            occupant.BlueprintDescriptor.Events[EventCategory.Group2EventCategory] = new EventsListenedFor();
            var teleport = transport.RegisterComponent(new TeleportTriggerComponent());
            var weapon = new WeaponListComponent.WeaponComponent();
            occupant.RegisterComponent(new WeaponListComponent()).WeaponComponents.Add(weapon);
            transport.Transform.Position = new Vector3(1, 2, 3);
            // Collects PresEventData raised on the presentation bus, which must stay empty until a
            // frame runs.
            var pending = new System.Collections.Generic.List<PresEventData>();
            host.PresEvents.RegisterReceiver<PresEventData>(pending.Add);

            // Boarding parents the occupant to the transport on bone 7, turns on AutoFire for its
            // weapon and records a teleport request for it.
            host.SimToPresEvents.BroadcastEvent(new OccupantStateChangedEvent<Sim> { Host = transport.ID, Occupant = occupant.ID, OccupiedState = true, AssignmentProfile = 2 });
            Assert.Equal((transport, 7, true), (occupant.Parent.Value, occupant.Parent.AttachBone, weapon.AutoFire));
            Assert.Equal(new[] { occupant }, teleport.Requests);

            // Leaving removes the ParentComponent and turns AutoFire off, and the occupant ends up
            // with the transport's Z of 3.
            host.SimToPresEvents.BroadcastEvent(new OccupantStateChangedEvent<Sim> { Host = transport.ID, Occupant = occupant.ID, OccupiedState = false, AssignmentProfile = 2 });
            Assert.False(occupant.Has<ParentComponent>());
            Assert.False(weapon.AutoFire);
            Assert.Equal(3f, occupant.Transform.Position.Z);
            // The unoccupied event is deferred. Nothing is raised until Frame runs, and then
            // exactly one event of the transport's listened type carries the occupant ID, false
            // and bone 7.
            Assert.Empty(pending);
            host.Frame(0.1f);
            var raised = Assert.Single(pending);
            Assert.Equal(unoccupied, raised.EventType);
            Assert.Equal(new EntityHostedChangedData(occupant.ID, false, 7), raised.Data);
        }

        [Fact]
        public void HostEventsOfUnmappedEntitiesAreIgnoredAndAttachmentIsRelayed()
        {
            var host = World.Start();
            var events = World.FactoryEvents(host);
            var transport = host.Spawn(World.Blueprint(), Enemy);

            // Host ID -1 has no mapping, so the occupant change is dropped and the transport gains
            // no parent.
            host.SimToPresEvents.BroadcastEvent(new OccupantStateChangedEvent<Sim> { Host = new Pres.ID(-1), Occupant = transport.ID, OccupiedState = true });
            // A freshly created sim entity has no presentation twin, so only the attachment for
            // the mapped transport is relayed.
            host.SimToPresEvents.BroadcastEvent(new HostComponentAttachedEvent { Entity = host.SimSystem.CreateEntity() });
            host.SimToPresEvents.BroadcastEvent(new HostComponentAttachedEvent { Entity = host.EntityMap[transport] });

            Assert.Equal(new[] { Call(nameof(EventFactoryPres.CreateHostComponentAttachedEvent), transport) }, Calls(events));
            Assert.False(transport.Has<ParentComponent>());
        }

        [Fact]
        public void MissionProgressRaisesChildrenBeforeParentsAndRecursesIntoMissionItemsWithOwnerFallback()
        {
            var host = World.Start();
            var events = World.FactoryEvents(host);
            // Spawns a local-player entity with the given UI type and appends its children in
            // order. That order becomes the order of the expected events.
            Entity<Pres> Spawn(BlueprintDescriptor.UITypes type, params Entity<Pres>[] children)
            {
                var entity = host.Spawn(World.Blueprint(), Host.LocalPlayer);
                entity.BlueprintDescriptor.UIType = type;
                entity.Children.AddRange(children);
                return entity;
            }
            var owner = Spawn(BlueprintDescriptor.UITypes.None);
            var child = Spawn(BlueprintDescriptor.UITypes.Objective);
            var ownedLeaf = Spawn(BlueprintDescriptor.UITypes.None);
            var unownedLeaf = Spawn(BlueprintDescriptor.UITypes.None);
            var ownedItem = Spawn(BlueprintDescriptor.UITypes.MissionItem, ownedLeaf);
            var unownedItem = Spawn(BlueprintDescriptor.UITypes.PossionObjective, unownedLeaf);
            // Only ownedItem has an owner; the leaf under unownedItem falls back to the
            // objective's ID.
            ownedItem.Owner.Value = owner;
            var objective = Spawn(BlueprintDescriptor.UITypes.Objective, child, ownedItem, unownedItem);

            // An update naming the mission item directly raises nothing; only the top-level
            // objective triggers the walk.
            host.SimToPresEvents.BroadcastEvent(new UpdateObjectiveEvent<Sim> { ObjectiveId = ownedItem.ID, ObjectiveOwnerId = owner.ID });
            Assert.Empty(events);
            // The objective's children are visited in order. The plain Objective child gets a
            // child event with the objective's ID. Each mission item, including the
            // PossionObjective type, first raises child events for its own children, using its
            // owner's ID when set and the objective's ID otherwise, and then raises its own
            // progress event. The objective's progress event comes last.
            host.SimToPresEvents.BroadcastEvent(new UpdateObjectiveEvent<Sim> { ObjectiveId = objective.ID, ObjectiveOwnerId = owner.ID });

            Assert.Equal(new[]
            {
                Call(nameof(EventFactoryPres.CreateUpdateChildObjectiveEvent), child, objective.ID),
                Call(nameof(EventFactoryPres.CreateUpdateChildObjectiveEvent), ownedLeaf, owner.ID),
                Call(nameof(EventFactoryPres.CreateUpdateMissionProgressEvent), ownedItem),
                Call(nameof(EventFactoryPres.CreateUpdateChildObjectiveEvent), unownedLeaf, objective.ID),
                Call(nameof(EventFactoryPres.CreateUpdateMissionProgressEvent), unownedItem),
                Call(nameof(EventFactoryPres.CreateUpdateMissionProgressEvent), objective),
            }, Calls(events));
        }

        [Fact]
        public void ObjectiveEventsAreRelayedAndTalkingHeadsFlaggedForTheLocalCommander()
        {
            var host = World.Start();
            var events = World.FactoryEvents(host);
            var other = host.SpawnCommander(World.Blueprint(), Enemy);
            var local = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var objective = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            // Creates a sim-side entity owned by the sim twin of the given commander.
            Entity<Sim> TalkingHead(Entity<Pres> commander)
            {
                var head = host.EntityMap[host.Spawn(World.Blueprint(), Host.LocalPlayer)];
                head.Owner.Value = host.EntityMap[commander];
                return head;
            }
            var localHead = TalkingHead(local);
            var otherHead = TalkingHead(other);

            // Only the head owned by the local commander gets the true flag. Letterbox is passed
            // on as the last argument and is false for the other head, where it is left unset.
            host.SimToPresEvents.BroadcastEvent(new ShowTalkingHeadEvent { TalkingHead = localHead, EffectBehaviour = 1, Letterbox = true });
            host.SimToPresEvents.BroadcastEvent(new ShowTalkingHeadEvent { TalkingHead = otherHead, EffectBehaviour = 2 });
            host.SimToPresEvents.BroadcastEvent(new HideTalkingHeadEvent { TalkingHead = otherHead, EffectBehaviour = 2 });
            // Payload events keep raw IDs, including the unmapped mode-state ID 9, while the
            // remove, banner and timer events receive the presentation objective entity.
            host.SimToPresEvents.BroadcastEvent(new PayloadDestroyedEvent { PayloadEntityId = objective.ID, ModeStateEntityId = new Pres.ID(9) });
            host.SimToPresEvents.BroadcastEvent(new PayloadDestinationReachedEvent { PayloadEntityId = objective.ID, ModeStateEntityId = new Pres.ID(9) });
            host.SimToPresEvents.BroadcastEvent(new RemoveObjectiveEvent<Sim> { ObjectiveId = objective.ID });
            host.SimToPresEvents.BroadcastEvent(new ShowUIBannerEvent<Sim> { ObjectiveId = objective.ID });
            host.SimToPresEvents.BroadcastEvent(new UpdateMissionTimerEvent<Sim> { MissionTimerId = objective.ID, Time = 30f });
            // Only ObjectiveEntity is turned into an entity; the game-mode ID, owner ID and the
            // remaining values pass through in field order.
            host.SimToPresEvents.BroadcastEvent(new HighlightAbilityEvent<Sim> { GameModeEntity = new Pres.ID(9), SquadAbilityId = 4, OwnerEntity = local.ID, Type = 1, ObjectiveEntity = objective.ID, Label = "l", ButtonPresetId = 5, Header = "h", Description = "d", BodyText = "b" });

            Assert.Equal(new[]
            {
                Call(nameof(EventFactoryPres.CreateShowTalkingHeadEvent), host.EntityMap[localHead.ID], true, 1, true),
                Call(nameof(EventFactoryPres.CreateShowTalkingHeadEvent), host.EntityMap[otherHead.ID], false, 2, false),
                Call(nameof(EventFactoryPres.CreateHideTalkingHeadEvent), host.EntityMap[otherHead.ID], 2),
                Call(nameof(EventFactoryPres.CreatePayloadDestroyedEvent), objective.ID, new Pres.ID(9)),
                Call(nameof(EventFactoryPres.CreatePayloadDestinationReachedEvent), objective.ID, new Pres.ID(9)),
                Call(nameof(EventFactoryPres.CreateRemoveObjectiveEvent), objective),
                Call(nameof(EventFactoryPres.CreateShowUIBannerEvent), objective),
                Call(nameof(EventFactoryPres.CreateUpdateMissionTimerEvent), objective, 30f),
                Call(nameof(EventFactoryPres.CreateHighlightAbilityEvent), new Pres.ID(9), 4, local.ID, 1, objective, "l", 5, "h", "d", "b"),
            }, Calls(events));
        }

        [Fact]
        public void StoreEventsKeepTheMappedInventoryInStepAndRaiseTheCurrencyEventForEachValueSet()
        {
            var host = World.Start();
            var store = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            var bare = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            var notifier = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            var gold = new EntityBlueprint { Id = 50 };
            // Gold has capacity 10 in the store's inventory, so the fractions below scale against
            // 10.
            var inventory = new SimulationInventory { Capacities = { [gold.Id] = 10 } };
            store.RegisterComponent(new InventoryComponent { SimulationInventory = inventory });
            Guid guid = host.EntityMap[store].Guid, bareGuid = host.EntityMap[bare].Guid, notifierGuid = host.EntityMap[notifier].Guid;
            var currency = new System.Collections.Generic.List<(Entity<Pres>, float)>();
            host.PresEvents.RegisterReceiver<BattleCurrencyModificationEvent>(ev => currency.Add((ev.Entity, ev.Percentage)));

            // Registration stores both fractions exactly as given.
            host.SimToPresEvents.BroadcastEvent(new InventoryRegistrationEvent<Sim> { Entity = host.EntityMap[store], ResourceBlueprint = gold, RegisteredFraction = 1f, RuntimeFraction = 0.5f });
            Assert.Equal((1f, 0.5f), inventory.Registered[gold.Id]);
            // Adding 5 and then removing 2 leaves 3.
            host.SimToPresEvents.BroadcastEvent(new TransactionAppliedEvent { EntityGuid = guid, ResourceBlueprint = gold, ResourceAmount = 5 });
            host.SimToPresEvents.BroadcastEvent(new TransactionAppliedEvent { EntityGuid = guid, ResourceBlueprint = gold, ResourceAmount = -2 });
            Assert.Equal(3, inventory[gold.Id]);
            // An active cap of 0.25 of 10 is 2.5, and the amount drops from 3 to 2.
            host.SimToPresEvents.BroadcastEvent(new InventoryActiveCapChangedEvent { EntityGuid = guid, ResourceBlueprint = gold, Fraction = 0.25f });
            Assert.Equal(2, inventory[gold.Id]);
            // A minimum fraction of 0.75 of 10 is 7.5, stored as 8, while the amount stays at 2.
            host.SimToPresEvents.BroadcastEvent(new InventoryMinimumAmountChangedEvent { EntityGuid = guid, ResourceBlueprint = gold, Fraction = 0.75f });
            Assert.Equal((2, 8), (inventory[gold.Id], inventory.Minimums[gold.Id]));
            host.SimToPresEvents.BroadcastEvent(new InventoryTransactionHandlingModeChangedEvent { EntityGuid = guid, HandlingMode = TransactionHandlingMode.Blocked });
            Assert.Equal(TransactionHandlingMode.Blocked, store.Get<InventoryComponent>().HandlingMode);

            // bare has no InventoryComponent, so both the transaction and the value set on it are
            // ignored and raise no currency event.
            host.SimToPresEvents.BroadcastEvent(new TransactionAppliedEvent { EntityGuid = bareGuid, ResourceBlueprint = gold, ResourceAmount = 5 });
            host.SimToPresEvents.BroadcastEvent(new SetInventoryValueEvent { InventoryOwnerGuid = bareGuid, ChangedObjectGuid = notifierGuid, ResourceBlueprint = gold, ResourceValue = 1 });
            Assert.Empty(currency);
            // Setting the same value twice still raises the currency event each time. Each event
            // names the changed object (notifier) and its percentage, and the inventory ends at 6.
            for (int i = 0; i < 2; i++)
                host.SimToPresEvents.BroadcastEvent(new SetInventoryValueEvent { InventoryOwnerGuid = guid, ChangedObjectGuid = notifierGuid, ResourceBlueprint = gold, ResourceValue = 6, Percentage = 0.6f });
            Assert.Equal(6, inventory[gold.Id]);
            Assert.Equal(new[] { (notifier, 0.6f), (notifier, 0.6f) }, currency);
        }

        [Fact]
        public void CreatedTeamCarriesItsAttributesAndJoiningCommandersTakeItsGuid()
        {
            var host = World.Start();
            var team = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            var commander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var attributes = new EntityBlueprint { Name = "team" };

            // The team keeps the same attributes instance in its signal component. Both the team
            // and the joining commander get a TeamComponent holding the team's presentation Guid.
            host.SimToPresEvents.BroadcastEvent(new TeamCreatedEvent<Sim> { Team = host.EntityMap[team], BlueprintAttributes = attributes });
            host.SimToPresEvents.BroadcastEvent(new CommanderJoinedTeamEvent<Sim> { Team = host.EntityMap[team], Commander = host.EntityMap[commander] });

            Assert.Same(attributes, team.Get<PresentationSignalComponent>().Signal.Attributes);
            Assert.Equal(team.Guid, team.Get<TeamComponent>().TeamGuid);
            Assert.Equal(team.Guid, commander.Get<TeamComponent>().TeamGuid);
        }

        [Fact]
        public void TierTechSeedsUnlockTimesAndCopiesTheOnesThatDifferWhileTechChangesNothing()
        {
            var host = World.Start();
            var events = World.FactoryEvents(host);
            // A tier-tech block with null attributes seeds the six default cumulative unlock times
            // asserted below.
            var commander = host.SpawnCommander(World.Blueprint((Host.kTierTechBlock, null)), Host.LocalPlayer);
            var unlockTimes = commander.Get<TierTechMapPresComponent>().UnlockTimes;
            Assert.Equal(new long[] { 0, 0, 300_000, 900_000, 1_200_000, 1_500_000 }, unlockTimes);

            // TechModified changes no unlock time and raises no factory call.
            host.SimToPresEvents.BroadcastEvent(new TechModifiedEvent<Sim> { Commander = host.EntityMap[commander] });
            // The three entries are written over the first three in the same array instance. Only
            // index 1 differs (0 to 60 000), and the last three keep their seeded values.
            host.SimToPresEvents.BroadcastEvent(new TierTechUpdatedEvent { Commander = host.EntityMap[commander], CumulativeUnlockTimes = new long[] { 0, 60_000, 300_000 } });
            // A sim commander without a mapping is ignored, so the stray value 1 never lands.
            host.SimToPresEvents.BroadcastEvent(new TierTechUpdatedEvent { Commander = host.SimSystem.CreateEntity(), CumulativeUnlockTimes = new long[] { 1 } });

            Assert.Same(unlockTimes, commander.Get<TierTechMapPresComponent>().UnlockTimes);
            Assert.Equal(new long[] { 0, 60_000, 300_000, 900_000, 1_200_000, 1_500_000 }, unlockTimes);
            Assert.Empty(events);
        }
    }
}
