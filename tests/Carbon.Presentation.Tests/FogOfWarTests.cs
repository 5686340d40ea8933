/*
 * Drives fog-of-war presentation through a Host from World.Start. The tests spawn commanders and
 * units, broadcast spot states, spectator toggles and possession events on PresEvents, and advance
 * frames. They capture what the presentation emits by registering receivers for its events, mostly
 * once setup is done, so only reactions to the later frames and toggles are recorded. Assertions
 * read view and execution-time components, transform visibility, the scheduler's commander and the
 * camera's memory colours. The last test uses the view component's pool without a Host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carbon.Core.Entities;
using Carbon.Presentation.Example;
using Carbon.Rendering;
using Carbon.Simulation;
using Xunit;

namespace Carbon.Presentation.Tests
{
    public class FogOfWarTests
    {
        /// <summary>
        /// Delivers a spot state as a SpotStateEvent on PresEvents, addressed by entity ID, instead
        /// of calling the component's setter.
        /// </summary>
        private static void Spot(Host host, Entity<Pres> entity, SpotState state) =>
            host.PresEvents.BroadcastEvent(new SpotStateEvent { EntityId = entity.ID, SpotState = state });

        /// <summary>
        /// Records only ViewVisibilityUpdatedEvents broadcast after the call, as pairs of entity
        /// and target sub-state, so callers register it once their setup is done.
        /// </summary>
        private static List<(Entity<Pres> Entity, SpottedSubState SubState)> RecordUpdates(Host host)
        {
            var updates = new List<(Entity<Pres>, SpottedSubState)>();
            host.PresEvents.RegisterReceiver<ViewVisibilityUpdatedEvent>(ev => updates.Add((ev.EntityToUpdate, ev.ToSubState)));
            return updates;
        }

        [Fact]
        public void CommanderMemoryShowsForeignEntitiesByTheirOwnSpotStateOnChangeOnlyAndNeverFogsOwnOnes()
        {
            var host = World.Start();
            var commander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var enemy = host.Spawn(World.Blueprint(), Guid.NewGuid());
            var own = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            // A freshly spawned foreign entity starts with its view disabled.
            Assert.False(enemy.IsComponentEnabled<FogOfWarViewComponent>());
            // Both entities go straight into the commander's memory registry, one foreign and one
            // owned by the local player.
            commander.GetComponent<FogOfWarComponent>().MemoryRegistry.Members.AddRange(new[] { enemy, own });
            // The own view is switched on here so the later assert shows the frames turning it
            // off.
            own.EnableComponent<FogOfWarViewComponent>();
            var hidden = new List<Entity<Pres>>();
            var shown = new List<(Entity<Pres>, SpottedSubState)>();
            host.PresEvents.RegisterReceiver<HideViewEvent>(ev => hidden.Add(ev.EntityToHide));
            host.PresEvents.RegisterReceiver<ShowViewEvent>(ev => shown.Add((ev.EntityToShow, ev.CurrentSubState)));
            Spot(host, enemy, SpotState.Revealed);
            // A Revealed spot state alone leaves execution time Disabled; it is the frame that
            // raises it.
            Assert.Equal(ExecutionTime.Disabled, enemy.GetComponent<ExecutionTimeComponent>().ExecutionTime);
            var updates = RecordUpdates(host);

            // Two frames but one recorded update and one ShowViewEvent: with an unchanged spot
            // state, the second frame emits nothing.
            host.Frame(0.1f);
            host.Frame(0.1f);

            // Through the commander's memory, Revealed maps to ShowView | HideBuffs. A Revealed
            // SpotStateEvent on its own leaves the sub-state None.
            var revealed = SpottedSubState.ShowView | SpottedSubState.HideBuffs;
            Assert.Equal(new[] { (enemy, revealed) }, updates);
            Assert.Equal(new[] { (enemy, revealed) }, shown);
            Assert.Empty(hidden);
            Assert.True(enemy.IsComponentEnabled<FogOfWarViewComponent>());
            Assert.Equal(ExecutionTime.FullPower, enemy.GetComponent<ExecutionTimeComponent>().ExecutionTime);
            Assert.False(own.IsComponentEnabled<FogOfWarViewComponent>());

            // The spot state is changed on the component itself, with no event, and the next frame
            // alone must hide the entity and disable its execution time.
            enemy.GetComponent<FogOfWarViewComponent>().SetSpotState(SpotState.Unspotted);
            host.Frame(0.1f);
            Assert.Equal(new[] { enemy }, hidden);
            Assert.Equal(ExecutionTime.Disabled, enemy.GetComponent<ExecutionTimeComponent>().ExecutionTime);
        }

        [Fact]
        public void ProcessSkipsUnconfiguredEntitiesAndHidesBuffsOfStealthedOnes()
        {
            var host = World.Start();
            var commander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var stealthed = host.Spawn(World.Blueprint(), Guid.NewGuid());
            var unconfigured = host.Spawn(World.Blueprint(), Guid.NewGuid());
            // A stealthed entity that is Spotted is expected to get ShowView | HideBuffs rather
            // than plain ShowView.
            stealthed.GetComponent<FogOfWarViewComponent>().SetInStealthMode(true);
            // Unconfigured yet in the registry and Spotted: the frame is expected to produce no
            // update for it at all.
            unconfigured.IsConfigured = false;
            commander.GetComponent<FogOfWarComponent>().MemoryRegistry.Members.AddRange(new[] { stealthed, unconfigured });
            Spot(host, stealthed, SpotState.Spotted);
            Spot(host, unconfigured, SpotState.Spotted);
            var updates = RecordUpdates(host);

            host.Frame(0.1f);

            Assert.Equal(new[] { (stealthed, SpottedSubState.ShowView | SpottedSubState.HideBuffs) }, updates);
        }

        [Fact]
        public void SpotStateEventsSetSubStateTransformVisibilityAndExecutionTime()
        {
            var host = World.Start();
            var unit = host.Spawn(World.Blueprint(), Guid.NewGuid());
            var view = unit.GetComponent<FogOfWarViewComponent>();
            var execution = unit.GetComponent<ExecutionTimeComponent>();

            Spot(host, unit, SpotState.Revealed);
            // Outside any frame, the event alone sets everything. Revealed gives sub-state None, a
            // hidden transform and Disabled execution time; Spotted gives ShowView, a visible
            // transform and FullPower.
            Assert.Equal((SpotState.Revealed, SpottedSubState.None, false, ExecutionTime.Disabled), (view.SpotState, view.CurrentSubState, unit.Transform.IsVisible, execution.ExecutionTime));

            Spot(host, unit, SpotState.Spotted);
            Assert.Equal((SpotState.Spotted, SpottedSubState.ShowView, true, ExecutionTime.FullPower), (view.SpotState, view.CurrentSubState, unit.Transform.IsVisible, execution.ExecutionTime));

            // No assertion follows: an ID with no entity passes as long as the broadcast does not
            // throw.
            host.PresEvents.BroadcastEvent(new SpotStateEvent { EntityId = new Pres.ID(-5), SpotState = SpotState.Spotted });
        }

        [Fact]
        public void SpectatorModeFromGameAttributesEnablesEveryViewOnceAndMemorableIsRecordedOnlyOutsideIt()
        {
            var host = World.Start(spectator: true);
            host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var unit = host.Spawn(World.Blueprint(), Guid.NewGuid());
            // Starting in spectator mode, a newly spawned unit's view is enabled at once.
            Assert.True(unit.IsComponentEnabled<FogOfWarViewComponent>());
            unit.DisableComponent<FogOfWarViewComponent>();

            // The first frame re-enables the view turned off above, but after a second disable the
            // next frame leaves it off, so the spectator enabling happens once.
            host.Frame(0.1f);
            Assert.True(unit.IsComponentEnabled<FogOfWarViewComponent>());
            unit.DisableComponent<FogOfWarViewComponent>();
            host.Frame(0.1f);
            Assert.False(unit.IsComponentEnabled<FogOfWarViewComponent>());

            // While in spectator mode the memorable flag is dropped and the view stays enabled.
            // After spectator mode is toggled off, the same event is recorded and the view is left
            // disabled.
            host.PresEvents.BroadcastEvent(new EntityIsMemorableEvent { EntityId = unit.ID, Memorable = true });
            Assert.False(unit.GetComponent<FogOfWarViewComponent>().EntityIsMemorable);
            Assert.True(unit.IsComponentEnabled<FogOfWarViewComponent>());

            host.PresEvents.BroadcastEvent(ToggleSpectatorModeEvent.GetEvent(false));
            host.PresEvents.BroadcastEvent(new EntityIsMemorableEvent { EntityId = unit.ID, Memorable = true });
            Assert.True(unit.GetComponent<FogOfWarViewComponent>().EntityIsMemorable);
            Assert.False(unit.IsComponentEnabled<FogOfWarViewComponent>());
        }

        [Fact]
        public void LeavingSpectatorModeFogsViewsAgainObtainsACommanderAndItsPossessionResetsTheCamera()
        {
            var host = World.Start();
            var oldCommander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var newCommander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var inSight = host.Spawn(World.Blueprint(), Guid.NewGuid());
            var unseen = host.Spawn(World.Blueprint(), Guid.NewGuid());
            oldCommander.GetComponent<FogOfWarComponent>().MemoryRegistry.Members.AddRange(new[] { inSight, unseen });
            newCommander.GetComponent<FogOfWarComponent>().MemoryRegistry.Members.AddRange(new[] { inSight, unseen });
            // One frame runs with the old commander and inSight Spotted, so inSight is the only
            // memory member with a Spotted state when views are evaluated again.
            Spot(host, oldCommander, SpotState.Spotted);
            Spot(host, inSight, SpotState.Spotted);
            host.Frame(0.1f);
            var possessions = new List<(Guid, Pres.ID, Pres.ID)>();
            host.PresEvents.RegisterReceiver<CommanderEntityPossessionEvent>(ev => possessions.Add((ev.Owner, ev.OldCommander, ev.NewCommander)));

            // Inside spectator mode, the old commander's simulation entity gets a foreign owner,
            // leaving newCommander as the local player's only commander. The camera colours are
            // cleared so the asserts see only what leaving spectator mode sets.
            host.PresEvents.BroadcastEvent(ToggleSpectatorModeEvent.GetEvent(true));
            host.EntityMap[oldCommander].AssignedOwner = Guid.NewGuid();
            host.Camera.MemoryColors.Clear();
            host.PresEvents.BroadcastEvent(ToggleSpectatorModeEvent.GetEvent(false));

            // Leaving spectator mode is expected to emit exactly one possession, from the old to
            // the new commander, and make the scheduler return newCommander. It also resets the
            // camera: Unspotted default, Spotted changed, configured as player.
            Assert.Equal(new[] { (Host.LocalPlayer, oldCommander.ID, newCommander.ID) }, possessions);
            Assert.Same(newCommander, host.Scheduler.GetCommanderEntityForThisDevice());
            Assert.Equal(FogOfWarCamera.MemoryColor.Default, host.Camera.MemoryColors[SpotState.Unspotted]);
            Assert.Equal(FogOfWarCamera.MemoryColor.Changed, host.Camera.MemoryColors[SpotState.Spotted]);
            Assert.True(host.Camera.ConfiguredAsPlayer);
            // Every view is off right after the toggle; the next frame re-enables only the Spotted
            // inSight.
            Assert.False(inSight.IsComponentEnabled<FogOfWarViewComponent>() || unseen.IsComponentEnabled<FogOfWarViewComponent>());
            host.Frame(0.1f);
            Assert.True(inSight.IsComponentEnabled<FogOfWarViewComponent>());
            Assert.False(unseen.IsComponentEnabled<FogOfWarViewComponent>());

            host.Camera.MemoryColors.Clear();
            // A possession event for another owner's GUID must leave the camera untouched.
            host.PresEvents.BroadcastEvent(CommanderEntityPossessionEvent.GetEvent(Guid.NewGuid(), oldCommander.ID, newCommander.ID));
            Assert.Empty(host.Camera.MemoryColors);
        }

        [Fact]
        public void ReleasedViewComponentComesBackFromThePoolCleared()
        {
            // Every field set here must come back at its default after Release, on the very
            // instance reserved next.
            var view = FogOfWarViewComponent.ReserveAndInitialize();
            view.SetSpotState(SpotState.Spotted);
            view.SetMemorable(true);
            view.SetInStealthMode(true);
            view.CurrentSubState = SpottedSubState.ShowView;

            view.Release();
            var reused = FogOfWarViewComponent.ReserveAndInitialize();

            Assert.Same(view, reused);
            Assert.Equal((SpotState.Unspotted, SpottedSubState.None, false, false), (reused.SpotState, reused.CurrentSubState, reused.EntityIsMemorable, reused.EntityIsInStealthMode));
        }
    }
}
