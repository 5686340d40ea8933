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
        private static void Spot(Host host, Entity<Pres> entity, SpotState state) =>
            host.PresEvents.BroadcastEvent(new SpotStateEvent { EntityId = entity.ID, SpotState = state });

        private static List<(Entity<Pres> Entity, SpottedSubState SubState)> RecordUpdates(Host host)
        {
            var updates = new List<(Entity<Pres>, SpottedSubState)>();
            host.PresEvents.RegisterReceiver<ViewVisibilityUpdatedEvent>(ev => updates.Add((ev.EntityToUpdate, ev.ToSubState)));
            return updates;
        }

        [Fact]
        public void CommanderMemoryShowsForeignEntitiesOnChangeOnlyAndNeverFogsOwnOnes()
        {
            var host = World.Start();
            var commander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var enemy = host.Spawn(World.Blueprint(), Guid.NewGuid());
            var own = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            Assert.False(enemy.IsComponentEnabled<FogOfWarViewComponent>());
            commander.GetComponent<FogOfWarComponent>().MemoryRegistry.Members.AddRange(new[] { enemy, own });
            own.EnableComponent<FogOfWarViewComponent>();
            var hidden = new List<Entity<Pres>>();
            var shown = new List<(Entity<Pres>, SpottedSubState)>();
            host.PresEvents.RegisterReceiver<HideViewEvent>(ev => hidden.Add(ev.EntityToHide));
            host.PresEvents.RegisterReceiver<ShowViewEvent>(ev => shown.Add((ev.EntityToShow, ev.CurrentSubState)));
            Spot(host, commander, SpotState.Spotted);
            var updates = RecordUpdates(host);

            host.Frame(0.1f);
            host.Frame(0.1f);

            Assert.Equal(new[] { (enemy, SpottedSubState.ShowView | SpottedSubState.ShowBuffs) }, updates);
            Assert.Equal(new[] { enemy }, hidden);
            Assert.Empty(shown);
            Assert.True(enemy.IsComponentEnabled<FogOfWarViewComponent>());
            Assert.Equal(SpotState.Spotted, enemy.GetComponent<FogOfWarViewComponent>().SpotState);
            Assert.False(own.IsComponentEnabled<FogOfWarViewComponent>());

            Spot(host, commander, SpotState.Unspotted);
            host.Frame(0.1f);
            Assert.Equal((enemy, SpottedSubState.None), shown.Single());
            Assert.Equal(ExecutionTime.Disabled, enemy.GetComponent<ExecutionTimeComponent>().ExecutionTime);
        }

        [Fact]
        public void ProcessSkipsUnconfiguredEntitiesAndHidesBuffsOfStealthedOnes()
        {
            var host = World.Start();
            var commander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var stealthed = host.Spawn(World.Blueprint(), Guid.NewGuid());
            var unconfigured = host.Spawn(World.Blueprint(), Guid.NewGuid());
            stealthed.GetComponent<FogOfWarViewComponent>().SetInStealthMode(true);
            unconfigured.IsConfigured = false;
            commander.GetComponent<FogOfWarComponent>().MemoryRegistry.Members.AddRange(new[] { stealthed, unconfigured });
            Spot(host, commander, SpotState.Spotted);
            var updates = RecordUpdates(host);

            host.Frame(0.1f);

            Assert.Equal(new[] { (stealthed, SpottedSubState.ShowView | SpottedSubState.HideBuffs) }, updates);
            Assert.Equal(SpotState.Unspotted, unconfigured.GetComponent<FogOfWarViewComponent>().SpotState);
        }

        [Fact]
        public void SpotStateEventsSetSubStateTransformVisibilityAndExecutionTime()
        {
            var host = World.Start();
            var unit = host.Spawn(World.Blueprint(), Guid.NewGuid());
            var view = unit.GetComponent<FogOfWarViewComponent>();
            var execution = unit.GetComponent<ExecutionTimeComponent>();

            Spot(host, unit, SpotState.Revealed);
            Assert.Equal((SpotState.Revealed, SpottedSubState.None, false, ExecutionTime.Disabled), (view.SpotState, view.CurrentSubState, unit.Transform.IsVisible, execution.ExecutionTime));

            Spot(host, unit, SpotState.Spotted);
            Assert.Equal((SpotState.Spotted, SpottedSubState.ShowView, true, ExecutionTime.FullPower), (view.SpotState, view.CurrentSubState, unit.Transform.IsVisible, execution.ExecutionTime));

            host.PresEvents.BroadcastEvent(new SpotStateEvent { EntityId = new Pres.ID(-5), SpotState = SpotState.Spotted });
        }

        [Fact]
        public void SpectatorModeFromGameAttributesEnablesEveryViewOnceAndRecordsMemorable()
        {
            var host = World.Start(spectator: true);
            host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var unit = host.Spawn(World.Blueprint(), Guid.NewGuid());
            Assert.True(unit.IsComponentEnabled<FogOfWarViewComponent>());
            unit.DisableComponent<FogOfWarViewComponent>();

            host.Frame(0.1f);
            Assert.True(unit.IsComponentEnabled<FogOfWarViewComponent>());
            unit.DisableComponent<FogOfWarViewComponent>();
            host.Frame(0.1f);
            Assert.False(unit.IsComponentEnabled<FogOfWarViewComponent>());

            host.PresEvents.BroadcastEvent(new EntityIsMemorableEvent { EntityId = unit.ID, Memorable = true });
            Assert.True(unit.GetComponent<FogOfWarViewComponent>().EntityIsMemorable);

            host.PresEvents.BroadcastEvent(ToggleSpectatorModeEvent.GetEvent(false));
            unit.EnableComponent<FogOfWarViewComponent>();
            host.PresEvents.BroadcastEvent(new EntityIsMemorableEvent { EntityId = unit.ID, Memorable = false });
            Assert.True(unit.GetComponent<FogOfWarViewComponent>().EntityIsMemorable);
            Assert.False(unit.IsComponentEnabled<FogOfWarViewComponent>());
        }

        [Fact]
        public void LeavingSpectatorModeObtainsACommanderAndItsPossessionResetsTheCamera()
        {
            var host = World.Start();
            var oldCommander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            var newCommander = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);
            Spot(host, oldCommander, SpotState.Spotted);
            var possessions = new List<(Guid, Pres.ID, Pres.ID)>();
            host.PresEvents.RegisterReceiver<CommanderEntityPossessionEvent>(ev => possessions.Add((ev.Owner, ev.OldCommander, ev.NewCommander)));

            host.PresEvents.BroadcastEvent(ToggleSpectatorModeEvent.GetEvent(true));
            host.EntityMap[oldCommander].AssignedOwner = Guid.NewGuid();
            host.Camera.MemoryColors.Clear();
            host.PresEvents.BroadcastEvent(ToggleSpectatorModeEvent.GetEvent(false));

            Assert.Equal(new[] { (Host.LocalPlayer, oldCommander.ID, newCommander.ID) }, possessions);
            Assert.Same(newCommander, host.Scheduler.GetCommanderEntityForThisDevice());
            Assert.Equal(FogOfWarCamera.MemoryColor.Default, host.Camera.MemoryColors[SpotState.Unspotted]);
            Assert.Equal(FogOfWarCamera.MemoryColor.Changed, host.Camera.MemoryColors[SpotState.Spotted]);
            Assert.True(host.Camera.ConfiguredAsPlayer);

            host.Camera.MemoryColors.Clear();
            host.PresEvents.BroadcastEvent(CommanderEntityPossessionEvent.GetEvent(Guid.NewGuid(), oldCommander.ID, newCommander.ID));
            Assert.Empty(host.Camera.MemoryColors);
        }

        [Fact]
        public void ReleasedViewComponentComesBackFromThePoolCleared()
        {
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
