/*
 * xUnit tests that drive the example Host by broadcasting events and then checking components on
 * the presentation entities it spawned. Most tests start the host through World.Start with every
 * processor, spawn entities from blueprints, and use host.EntityMap to get each presentation
 * entity's simulation twin, which is what the simulation-to-presentation events carry. The asserts
 * follow BroadcastEvent directly, so the processors' reactions are expected to have run by the
 * time it returns. Pool counters and component IDs are static, so tests read them relative to a
 * captured baseline or reset them first.
 */
using System;
using System.Collections.Generic;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Presentation.Example;
using Carbon.Presentation.Tags;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Xunit;

namespace Carbon.Presentation.Tests
{
    /// <summary>The start, buffs, entity modes, registries, inventory tiers, suspension, tags and targets.</summary>
    public class StateTests
    {
        /// <summary>
        /// A single fresh Guid passed as Spawn's second argument for every entity that is not
        /// spawned for Host.LocalPlayer.
        /// </summary>
        private static readonly Guid Enemy = Guid.NewGuid();

        [Fact]
        public void TwoProcessorsWiredAsTheExampleDoesTurnEventsIntoState()
        {
            var host = new Host();
            // Only the buff view processor and the target nomination processor are started, so the
            // asserts below show that these two alone turn the four events into state.
            host.Start(new BuffableViewProcessor(host.PresEvents, host.EntityMap), new TargetNominationStateProcessor());
            var source = host.Spawn(World.Blueprint(), Enemy);
            var target = host.Spawn(World.Blueprint(), Enemy);

            host.SimToPresEvents.BroadcastEvent(new TargetsComponentAttachedEvent { Entity = host.EntityMap[source], MaxTargets = 2 });
            host.SimToPresEvents.BroadcastEvent(new TargetNominationChangedEvent { Source = host.EntityMap[source], Target = host.EntityMap[target], Add = true });
            // The buff is only queued here; the flush event on the next line applies it, giving an
            // intensity of 2 for buff type 4 from this single request.
            host.SimToPresEvents.BroadcastEvent(new ImmediateBuffProcessedEvent { TargetId = target.ID, BuffType = 4, IntensityPerBuff = 2 });
            host.SimToPresEvents.BroadcastEvent(new BuffRequestsProcessedEvent());

            Assert.Equal(new[] { target }, source.Get<PresentationTargetsComponent>().Targets);
            Assert.Equal(2, target.GetComponent<BuffableComponent>().Intensities[4]);
        }

        [Fact]
        public void EveryProcessorDisconnectsEveryHandlerItAttached()
        {
            var host = World.Start();
            // The sum must be nonzero first, otherwise the zero checked after Stop would prove
            // nothing.
            Assert.NotEqual(0, host.SimToPresEvents.HandlerCount + host.PresEvents.HandlerCount);

            host.Stop();

            Assert.Equal(0, host.SimToPresEvents.HandlerCount + host.PresEvents.HandlerCount);
        }

        [Fact]
        public void QueuedBuffsApplyToLiveTargetsOnlyAndEveryRequestGoesBackToThePool()
        {
            var host = World.Start();
            var alive = host.Spawn(World.Blueprint(), Enemy);
            var dying = host.Spawn(World.Blueprint(), Enemy);
            // The pool counter is static and shared across tests, so the test compares against
            // this baseline rather than against zero.
            int outstanding = ModifyBuffRequest<Pres>.Outstanding;

            host.SimToPresEvents.BroadcastEvent(new ImmediateBuffProcessedEvent { TargetId = alive.ID, BuffType = 1, IntensityPerBuff = 2 });
            host.SimToPresEvents.BroadcastEvent(new ImmediateBuffProcessedEvent { TargetId = dying.ID, BuffType = 1, IntensityPerBuff = 3 });
            // Nothing is applied before the flush event, which shows the buffs are queued.
            Assert.Empty(alive.GetComponent<BuffableComponent>().Intensities);
            // The entity is marked dead after its buff was queued but before the flush, so
            // liveness is judged when the queue is applied.
            dying.IsAlive = false;
            host.SimToPresEvents.BroadcastEvent(new BuffRequestsProcessedEvent());

            Assert.Equal(2, alive.GetComponent<BuffableComponent>().Intensities[1]);
            Assert.Empty(dying.GetComponent<BuffableComponent>().Intensities);
            // Both requests, including the one skipped for the dead target, are back in the pool.
            Assert.Equal(outstanding, ModifyBuffRequest<Pres>.Outstanding);

            // This request is still queued when Stop runs, and the check after it expects Stop to
            // return it to the pool as well.
            host.SimToPresEvents.BroadcastEvent(new ImmediateBuffProcessedEvent { TargetId = alive.ID, BuffType = 1, IntensityPerBuff = 2 });
            host.Stop();
            Assert.Equal(outstanding, ModifyBuffRequest<Pres>.Outstanding);
        }

        [Fact]
        public void ManualModeViewStartsDisabledAndTheGroupsViewEntityIsEnabledByATransition()
        {
            var host = World.Start();
            var manual = host.Spawn(World.Blueprint((Host.kEntityModeBlock, new EntityModeAttributes { EnableManually = true })), Enemy);
            var other = host.Spawn(World.Blueprint((Host.kEntityModeBlock, new EntityModeAttributes { EnableManually = true })), Enemy);
            // With default attributes the view component is enabled at spawn; with EnableManually
            // it starts disabled, as the next assert shows.
            Assert.True(host.Spawn(World.Blueprint((Host.kEntityModeBlock, new EntityModeAttributes())), Enemy).IsComponentEnabled<EntityModeViewComponent>());
            Assert.False(manual.IsComponentEnabled<EntityModeViewComponent>());
            // Disabled on purpose so the transition can be seen enabling this component too.
            manual.DisableComponent<ExecutionTimeComponent>();
            var group = host.Spawn(World.Blueprint(), Enemy);
            // The group's View slot points at the manual entity, and the transition on the group
            // is what enables it.
            group.RegisterComponent(new ViewComponent()).Entities[EntityMode.View] = manual;
            var deadGroup = host.Spawn(World.Blueprint(), Enemy);
            deadGroup.RegisterComponent(new ViewComponent()).Entities[EntityMode.View] = other;
            // Because the group is dead, its transition must leave the entity in its View slot
            // disabled.
            deadGroup.IsAlive = false;

            host.PresEvents.BroadcastEvent(new GroupEntityModeTransitionEvent { GroupEntityId = group.ID });
            host.PresEvents.BroadcastEvent(new GroupEntityModeTransitionEvent { GroupEntityId = deadGroup.ID });
            // An id of -1 is not expected to match any entity; the event must be ignored without
            // throwing.
            host.PresEvents.BroadcastEvent(new GroupEntityModeTransitionEvent { GroupEntityId = new Pres.ID(-1) });

            Assert.True(manual.IsComponentEnabled<EntityModeViewComponent>());
            Assert.True(manual.IsComponentEnabled<ExecutionTimeComponent>());
            Assert.False(other.IsComponentEnabled<EntityModeViewComponent>());
        }

        [Fact]
        public void RegistryOperationsRegisterTheNewCountOnThePresentationRegistryBeforeOtherHandlers()
        {
            // A bare host is used so the receiver below can be registered before any processor. It
            // still sees the updated state, so the processor's handler must run first even though
            // it was attached later.
            var host = new Host();
            EntityRegistry simRegistry = new EntityRegistry(), presRegistry = new EntityRegistry();
            // Links the simulation registry named in the events to the presentation registry that
            // holds EntityRegistryStateComponent.
            host.EntityMap.MapRegistry(simRegistry, presRegistry);
            var seen = new List<(EntityRegistryOperation, int)>();
            host.PresEvents.RegisterReceiver<EntityRegistryModifiedEvent<Sim>>(_ =>
            {
                var state = presRegistry.GetComponent<EntityRegistryStateComponent>();
                seen.Add((state.Operation, state.MemberCount));
            });
            host.Start(host.CreateAllProcessors());

            foreach (var (operation, count) in new[] { (EntityRegistryOperation.Added, 2), (EntityRegistryOperation.Removed, 1), (EntityRegistryOperation.Cleared, 0), (EntityRegistryOperation.None, 5) })
                host.PresEvents.BroadcastEvent(new EntityRegistryModifiedEvent<Sim> { OwnerRegistry = simRegistry, Operation = operation, NewMemberCount = count });

            // The None event with a count of 5 leaves the state from the previous Cleared event
            // unchanged, hence a repeated (Cleared, 0).
            Assert.Equal(new[] { (EntityRegistryOperation.Added, 2), (EntityRegistryOperation.Removed, 1), (EntityRegistryOperation.Cleared, 0), (EntityRegistryOperation.Cleared, 0) }, seen);
        }

        [Fact]
        public void TierChangeSetsTheTierStateOfEveryTrackedInventory()
        {
            var host = World.Start();
            // The same instance is passed in the tier events to pick this tracked inventory.
            var supplies = new InventoryAttributes();
            var tiers = new[] { new InventoryTierAttribute(), new InventoryTierAttribute(), new InventoryTierAttribute() };
            var attributes = new InventoryTiersCollectionAttributes { AttributesList =
            {
                new InventoryTiersAttribute { InventoryAttributes = supplies, Tiers = tiers },
                new InventoryTiersAttribute { InventoryAttributes = new InventoryAttributes(), DisableSimProcessor = true },
            } };
            var commander = host.Spawn(World.Blueprint((Host.kInventoryTiersBlock, attributes)), Host.LocalPlayer);
            var hidden = host.Spawn(World.Blueprint((Host.kInventoryTiersBlock, new InventoryTiersCollectionAttributes { DisableViewProcessor = true })), Host.LocalPlayer);
            // DisableViewProcessor keeps the state component off the entity entirely.
            Assert.Null(hidden.GetComponent<InventoryTiersStateCollectionComponent>());
            var state = Assert.Single(commander.GetComponent<InventoryTiersStateCollectionComponent>().TieredInventories);
            // Before any event, no tier is satisfied and the first tier is the next one.
            Assert.Equal((null, tiers[0]), (state.HighestSatisfiedTier, state.NextSatisfiableTier));

            var statuses = new[] { InventoryTierStatus.Satisfied, InventoryTierStatus.Satisfied, InventoryTierStatus.Locked };
            // A highest index of 1 gives tiers[1] as highest and tiers[2] as next.
            host.SimToPresEvents.BroadcastEvent(new InventoryTierChangedEvent { EntityID = commander.ID, InventoryAttributes = supplies, TierStates = statuses, HighestSatisfiedTierIndex = 1 });
            // The status array is kept by reference, not copied.
            Assert.Same(statuses, state.Tiers);
            Assert.Equal((tiers[1], tiers[2]), (state.HighestSatisfiedTier, state.NextSatisfiableTier));

            host.SimToPresEvents.BroadcastEvent(new InventoryTierChangedEvent { EntityID = commander.ID, InventoryAttributes = supplies, TierStates = statuses, HighestSatisfiedTierIndex = 2 });
            // An index of 2 is the last tier, so there is no next tier.
            Assert.Equal((tiers[2], null), (state.HighestSatisfiedTier, state.NextSatisfiableTier));
            // An index of 3, equal to the tier count, is out of range, and both tiers read as
            // null.
            state.HighestTierIndex = tiers.Length;
            Assert.Equal((null, null), (state.HighestSatisfiedTier, state.NextSatisfiableTier));
        }

        [Fact]
        public void TierStateComponentIdIsCreatedOnceAndResetByShutdown()
        {
            var system = new EntitySystem<Pres>();
            // The ID is static and may already be set by another test, so it is reset before the
            // first initialization.
            InventoryTiersStateCollectionComponent.ShutdownComponentID();

            InventoryTiersStateCollectionComponent.InitializeComponentID(system);
            var id = InventoryTiersStateCollectionComponent.ID;
            // A second initialization keeps the ID from the first.
            InventoryTiersStateCollectionComponent.InitializeComponentID(system);

            Assert.NotEqual(Core.IO.UniqueComponentID<InventoryTiersStateCollectionComponent, Pres>.InvalidID, id);
            Assert.Equal(id, InventoryTiersStateCollectionComponent.ID);
            InventoryTiersStateCollectionComponent.ShutdownComponentID();
            Assert.Equal(Core.IO.UniqueComponentID<InventoryTiersStateCollectionComponent, Pres>.InvalidID, InventoryTiersStateCollectionComponent.ID);
        }

        [Fact]
        public void SuspendedFlagReachesOnlyAValidTwin()
        {
            var host = World.Start();
            var unit = host.Spawn(World.Blueprint(), Enemy);
            var destroyed = host.Spawn(World.Blueprint(), Enemy);
            // The twin is looked up after destruction, so the event below targets a simulation
            // entity whose presentation twin is gone.
            host.PresSystem.DestroyEntity(destroyed);

            // The third entity is a fresh simulation entity with no twin at all.
            foreach (var entity in new[] { host.EntityMap[unit], host.EntityMap[destroyed], host.SimSystem.CreateEntity() })
                host.SimToPresEvents.BroadcastEvent(new EntitySuspensionStateChangedEvent<Sim> { Entity = entity, IsSuspended = true });

            Assert.True(unit.Get<SimSuspendedComponent>().IsSuspended);
            Assert.False(destroyed.Get<SimSuspendedComponent>().IsSuspended);
        }

        [Fact]
        public void TagsAreAddedThenRemovedOnlyWhenTheSignalHasATagBlock()
        {
            var host = World.Start();
            var tagged = host.Spawn(World.Blueprint((Constants.StandardAttribute.TagConfig, new TagConfigAttributes())), Enemy);
            var untagged = host.Spawn(World.Blueprint(), Enemy);

            foreach (var entity in new[] { tagged, untagged })
                host.SimToPresEvents.BroadcastEvent(new ApplyTagsModificationEvent { Target = host.EntityMap[entity], AddTags = new[] { "armored", "mechanical" }, RemoveTags = new[] { "mechanical", "light" } });

            Assert.Equal(new[] { "armored" }, tagged.Get<PresenceTagsComponent>().Tags);
            // Without a TagConfig block no tags are set, and the component's Tags stays null.
            Assert.Null(untagged.Get<PresenceTagsComponent>().Tags);
        }

        [Fact]
        public void NominationsStayWithinCapacityReplacingTheOldestOnlyWhenCyclic()
        {
            var host = World.Start();
            var cyclic = host.Spawn(World.Blueprint(), Enemy);
            var single = host.Spawn(World.Blueprint(), Enemy);
            var targets = new[] { host.Spawn(World.Blueprint(), Enemy), host.Spawn(World.Blueprint(), Enemy), host.Spawn(World.Blueprint(), Enemy) };
            void Attach(Entity<Pres> source, int max, bool isCyclic) =>
                host.SimToPresEvents.BroadcastEvent(new TargetsComponentAttachedEvent { Entity = host.EntityMap[source], MaxTargets = max, CyclicTargetAllocation = isCyclic });
            void Nominate(Entity<Pres> source, Entity<Sim> target, bool add) =>
                host.SimToPresEvents.BroadcastEvent(new TargetNominationChangedEvent { Source = host.EntityMap[source], Target = target, Add = add });
            // The cyclic source holds 2 targets, while the non-cyclic one holds 1.
            Attach(cyclic, 2, true);
            Attach(single, 1, false);

            // Cyclic: targets 0 and 1 fill it, then target 2 replaces the oldest, target 0.
            // Single: target 0 fills it, and targets 1 and 2 are refused.
            foreach (var target in targets)
            {
                Nominate(cyclic, host.EntityMap[target], true);
                Nominate(single, host.EntityMap[target], true);
            }
            // A simulation entity with no presentation twin; the expected targets below show it is
            // ignored.
            Nominate(cyclic, host.SimSystem.CreateEntity(), true);
            host.SimToPresEvents.BroadcastEvent(new CasterFaceTargetEvent<Sim> { Caster = host.EntityMap[cyclic], FaceTarget = true });

            Assert.Equal(new[] { targets[1], targets[2] }, cyclic.Get<PresentationTargetsComponent>().Targets);
            Assert.Equal(new[] { targets[0] }, single.Get<PresentationTargetsComponent>().Targets);
            Assert.True(cyclic.Get<PresentationTargetsComponent>().FaceTarget);
            Nominate(cyclic, host.EntityMap[targets[1]], false);
            Assert.Equal(new[] { targets[2] }, cyclic.Get<PresentationTargetsComponent>().Targets);
            // Attaching again with the same capacity clears the existing targets.
            Attach(cyclic, 2, true);
            Assert.Empty(cyclic.Get<PresentationTargetsComponent>().Targets);
        }
    }
}
