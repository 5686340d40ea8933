/*
 * Exercises presentation helpers in isolation: an easing playlist player, quadrant and octant
 * lookups, a shape radius, the local commander lookup, a per-player stat updater and the pooled
 * presentation events. The small factories Player and Stats build fresh state for each test, so no
 * test depends on another running first. The stat tests go through a Host that spawns commanders,
 * binds the updater and then broadcasts a slot-initialized event, which the later per-player
 * assertions rely on. The pooled-event test relies on Release handing an instance back so that the
 * next Reserve returns that same object.
 */
using System;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Presentation.Data;
using Carbon.Presentation.Events;
using Carbon.Presentation.Example;
using Carbon.Simulation;
using Xunit;

namespace Carbon.Presentation.Tests
{
    /// <summary>Easing, quadrants, shapes, the local commander, per-player stats and the pooled events.</summary>
    public class HelperTests
    {
        /// <summary>
        /// Two segments of 2 seconds each, so both the playlist duration and the single-loop
        /// duration are 4. The second segment starts at 10, where the first ends, so the eased
        /// value has no jump at the boundary.
        /// </summary>
        private static EasingPlayer Player() => new EasingPlayer(new EasingPlaylistAttributes { Playlist = new[]
        {
            new EasingAttributes { Function = Easing<float>.EasingFunction.Linear, Start = 0f, End = 10f, Duration = 2f },
            new EasingAttributes { Function = Easing<float>.EasingFunction.QuadIn, Start = 10f, End = 20f, Duration = 2f },
        } });

        [Fact]
        public void EasingPlayerAdvancesOnlyWhilePlayingThroughEachSegment()
        {
            var player = Player();

            // Play before Start still returns true but leaves elapsed time and value at zero, so a
            // valid time is accepted without advancing a player that is not playing.
            Assert.True(player.Play(1f));
            Assert.Equal((0f, 0f, 4f, 4f), (player.ElapsedTime, player.EasedValue, player.PlaylistDuration, player.SingleLoopDuration));
            player.Start();
            // Linear segment from 0 to 10 over 2 seconds: at t = 1 the value is 0 + 10 * (1 / 2) =
            // 5.
            player.Play(1f);
            Assert.Equal(5f, player.EasedValue);
            // At t = 3 the player is 1 second into the QuadIn segment: progress 1 / 2 squared is
            // 0.25, so 10 + 10 * 0.25 = 12.5.
            player.Play(2f);
            Assert.Equal(12.5f, player.EasedValue);
            // While paused, a further Play leaves elapsed time at 3 and reports IsPlaying as
            // false.
            player.TogglePause();
            player.Play(1f);
            Assert.Equal((3f, false), (player.ElapsedTime, player.IsPlaying));
            player.TogglePause();
            // Stop after unpausing clears IsPlaying; ResetAndStart then rewinds elapsed time to 0
            // and plays again.
            player.Stop();
            Assert.False(player.IsPlaying);
            player.ResetAndStart();
            Assert.Equal((0f, true), (player.ElapsedTime, player.IsPlaying));
        }

        [Fact]
        public void EasingPlayerRefusesANaNOrInfiniteTime()
        {
            var player = Player();
            player.Start();

            // Non-finite deltas return false and must not touch elapsed time; the finite Play that
            // follows proves this by landing on exactly 1.
            Assert.False(player.Play(float.NaN));
            Assert.False(player.Play(float.PositiveInfinity));
            Assert.True(player.Play(1f));
            Assert.Equal(1f, player.ElapsedTime);
        }

        [Fact]
        public void QuadrantOfADirectionDependsOnHandednessOnlyForNegativeX()
        {
            // Right-handed: the origin and (1, 1) both map to Top and (1, -1) to Bottom. For
            // negative x the result follows the sign of y: (-1, 1) is Left and (-1, -1) is Right.
            Assert.Equal(new[] { QuadrantFlag.Top, QuadrantFlag.Top, QuadrantFlag.Bottom, QuadrantFlag.Left, QuadrantFlag.Right },
                new[] { QuadrantHelper.GetQuadrantFlagRH(0f, 0f), QuadrantHelper.GetQuadrantFlagRH(1f, 1f), QuadrantHelper.GetQuadrantFlagRH(1f, -1f), QuadrantHelper.GetQuadrantFlagRH(-1f, 1f), QuadrantHelper.GetQuadrantFlagRH(-1f, -1f) });
            // Left-handed agrees for positive x but swaps Left and Right for negative x.
            Assert.Equal(new[] { QuadrantFlag.Top, QuadrantFlag.Bottom, QuadrantFlag.Right, QuadrantFlag.Left },
                new[] { QuadrantHelper.GetQuadrantFlagLH(1f, 1f), QuadrantHelper.GetQuadrantFlagLH(1f, -1f), QuadrantHelper.GetQuadrantFlagLH(-1f, 1f), QuadrantHelper.GetQuadrantFlagLH(-1f, -1f) });
        }

        [Fact]
        public void QuadrantCoversItsOctantAndBothNeighbouringDiagonals()
        {
            // Each cardinal quadrant expands to its own octant plus the two diagonals beside it.
            Assert.Equal(OctantFlag.Top | OctantFlag.TopLeft | OctantFlag.TopRight, QuadrantHelper.GetOctantFlag(QuadrantFlag.Top));
            Assert.Equal(OctantFlag.Bottom | OctantFlag.BottomLeft | OctantFlag.BottomRight, QuadrantHelper.GetOctantFlag(QuadrantFlag.Bottom));
            Assert.Equal(OctantFlag.Right | OctantFlag.TopRight | OctantFlag.BottomRight, QuadrantHelper.GetOctantFlag(QuadrantFlag.Right));
            Assert.Equal(OctantFlag.Left | OctantFlag.TopLeft | OctantFlag.BottomLeft, QuadrantHelper.GetOctantFlag(QuadrantFlag.Left));
            // A diagonal quadrant value is not accepted as input and throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => QuadrantHelper.GetOctantFlag(QuadrantFlag.TopRight));
        }

        [Fact]
        public void RadiusIsTheLengthOfTheBoxHalfExtentOnXZAndZeroForAPosition()
        {
            var entity = new EntitySystem<Pres>().CreateEntity();
            entity.RegisterComponent(new BoxComponent { HalfExtent = new Vector3(3f, 100f, 4f) });

            // The Y half-extent of 100 plays no part: sqrt(3² + 4²) = 5, so only X and Z count.
            Assert.Equal(5f, ShapePresHelper.GetRadius(new Target<Pres> { TargetType = Target<Pres>.Type.Entity, Entity = { Value = entity } }));
            // A Position target yields 0 even though it references the same boxed entity, so the
            // target type decides the result before the box is consulted.
            Assert.Equal(0f, ShapePresHelper.GetRadius(new Target<Pres> { TargetType = Target<Pres>.Type.Position, Entity = { Value = entity } }));
        }

        [Fact]
        public void LocalCommanderIsThePresentationTwinOfTheCommanderTheLocalPlayerOwns()
        {
            var host = new Host();
            // A commander with a random owner is spawned first, so the assertion must tell the
            // local player's commander apart from another one.
            host.SpawnCommander(World.Blueprint(), Guid.NewGuid());
            var local = host.SpawnCommander(World.Blueprint(), Host.LocalPlayer);

            Assert.Same(local, host.LocalCommander.GetLocalCommanderPresEntity());
        }

        /// <summary>
        /// Empty attributes type, needed only to satisfy the updater's generic parameter.
        /// </summary>
        private sealed class CountAttributes : StatAttributesBase { }

        /// <summary>
        /// Requirement that never passes, used to show that a filtered change is dropped.
        /// </summary>
        private sealed class Refused : RequirementBase
        {
            public override bool IsSatisfied(object subject, object commander) => false;
        }

        /// <summary>
        /// Exposes the base updater's protected buffer and count and score methods so the tests can
        /// drive them directly. Add forwards an optional filter, while Set and Score pass none.
        /// </summary>
        private sealed class Counter : PresPerPlayerStatUpdaterBase<CountAttributes>
        {
            public Counter(bool round) : base(new CountAttributes { RoundValue = round }) { }
            public StatSampleBuffer<PerPlayerStatSample> Buffer => mBuffer;
            public void Add(Entity<Pres> subject, Entity<Pres> commander, Real count, RequirementBase filter = null) => AddToCount(subject, commander, filter, count);
            public void Set(Entity<Pres> subject, Entity<Pres> commander, Real count) => SetCount(subject, commander, null, count);
            public void Score(Entity<Pres> subject, Entity<Pres> commander, WeightedEntityBlueprintMap weights) => AddToScore(subject, commander, null, weights);
        }

        /// <summary>
        /// Builds a host with the local commander and one other commander, binds the counter and
        /// checks that it starts at zero.
        /// </summary>
        private static (Host, Counter, Entity<Pres>[]) Stats(bool round = false)
        {
            var host = new Host();
            var commanders = new[] { host.SpawnCommander(World.Blueprint(), Host.LocalPlayer), host.SpawnCommander(World.Blueprint(), Guid.NewGuid()) };
            var counter = new Counter(round);
            host.Bind(counter, true);
            Assert.Equal(Real.Zero, counter.GetValue());
            // The slot event lists both sim commanders in order, so commanders[0] becomes slot 0
            // and commanders[1] becomes slot 1.
            host.SimToPresEvents.BroadcastEvent(new SlotCommandersInitializedEvent { SlotInitializedCommanders = { host.EntityMap[commanders[0]], host.EntityMap[commanders[1]] } });
            return (host, counter, commanders);
        }

        [Fact]
        public void CountsAndWeightedScoresGoToTheCommandersSlotAndSumUp()
        {
            var (host, counter, commanders) = Stats();
            var heavy = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            var light = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            // Only heavy's blueprint has an entry, with weight 3.
            var weights = new WeightedEntityBlueprintMap { [heavy.Blueprint] = new WeightedEntityBlueprintEntry { Weight = 3 } };

            // Slot 0 sums to 6: 2 from Add, 3 for heavy and 1 for light, whose blueprint has no
            // entry. Slot 1 ends at 5 because Set replaces the added 4. The total is 5 + 6 = 11.
            counter.Add(light, commanders[0], 2);
            counter.Score(heavy, commanders[0], weights);
            counter.Score(light, commanders[0], weights);
            counter.Add(light, commanders[1], 4);
            counter.Set(light, commanders[1], 5);

            Assert.Equal((Real)6, counter.GetValueForPlayer(0));
            Assert.Equal((Real)5, counter.GetValueForPlayer(1));
            Assert.Equal((Real)11, counter.GetValue());
        }

        [Fact]
        public void ChangesWithoutCommanderFilterPassOrSlotAreDroppedAndRoundingKeepsValuesWhole()
        {
            var (host, counter, commanders) = Stats();
            var unit = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            var slotless = host.Spawn(World.Blueprint(), Host.LocalPlayer);

            // Three changes are dropped: one with no commander (None), one whose filter refuses,
            // and one for an entity that never received a slot. None of them changes the total or
            // marks the updater dirty.
            counter.Add(unit, Entity<Pres>.None, 1);
            counter.Add(unit, commanders[0], 1, new Refused());
            counter.Add(unit, slotless, 1);

            Assert.Equal(Real.Zero, counter.GetValue());
            Assert.False(counter.IsDirty());

            // A second, rounding counter on a fresh host; the unit from the first host is reused
            // as the subject.
            var (_, rounded, roundedCommanders) = Stats(round: true);
            // With RoundValue on, 2.5 becomes 3 and 1.25 becomes 1, both through Add and through
            // Set.
            rounded.Add(unit, roundedCommanders[0], (Real)2.5);
            rounded.Set(unit, roundedCommanders[1], (Real)1.25);
            Assert.Equal(((Real)3, (Real)1), (rounded.GetValueForPlayer(0), rounded.GetValueForPlayer(1)));
        }

        [Fact]
        public void DirtySlotsBecomeSamplesAndStayDirtyWhileTheBufferRefuses()
        {
            var (host, counter, commanders) = Stats();
            var unit = host.Spawn(World.Blueprint(), Host.LocalPlayer);
            // A capacity of one lets only a single sample in before the buffer refuses.
            counter.Buffer.Capacity = 1;
            counter.Add(unit, commanders[0], 2);
            counter.Add(unit, commanders[1], 3);

            // Slot 0 is emitted first; slot 1 is refused by the full buffer and stays dirty.
            counter.ProduceSamples();
            Assert.Equal(new PerPlayerStatSample(0, 2), Assert.Single(counter.Buffer.Samples));
            Assert.True(counter.IsDirty());

            // Clearing makes room, so the next pass emits slot 1 and nothing remains dirty.
            counter.Buffer.Samples.Clear();
            counter.ProduceSamples();
            Assert.Equal(new PerPlayerStatSample(1, 3), Assert.Single(counter.Buffer.Samples));
            Assert.False(counter.IsDirty());
        }

        [Fact]
        public void ReleasedEventsComeBackFromThePoolWithoutStaleState()
        {
            var entity = new EntitySystem<Pres>().CreateEntity();
            var entities = new Collection<Entity<Pres>> { entity };

            var hide = HideViewEvent.GetEvent(entity);
            var show = ShowViewEvent.GetEvent(entity, SpotState.Spotted, SpottedSubState.ShowView);
            var visibility = ViewVisibilityUpdatedEvent.GetEvent(entity, SpotState.Unspotted, SpotState.Spotted, SpottedSubState.None, SpottedSubState.ShowView);
            var killed = PresEntitiesKilledEvent.GetEvent(entities);
            var selection = SelectionChangedEvent.GetEvent(entities, entities, entities, true);
            var hotkey = HotKeyOptionChangedEvent.GetEvent(new HotkeyConfigData { Key = "A" }, new HotkeyConfigData { Key = "B" }, "attack");
            var hovered = HoveredEntityChangedEvent.GetEvent(entity);
            Assert.Equal((entity, entity, entity, entity, entity, entity, "B"), (hide.EntityToHide, show.EntityToShow, visibility.EntityToUpdate, killed.KilledEntities[0], selection.EntitiesAdded[0], hovered.NewHovered, hotkey.CurConfigData.Key));
            // Each Release returns the event to its pool. Reserve must then hand back the same
            // instance with every field reset: null entities, Unspotted and None states, empty
            // collections, null config keys and an empty action name.
            foreach (var pooled in new Core.Events.IPooledEvent[] { hide, show, visibility, killed, selection, hotkey, hovered })
                pooled.Release();

            Assert.Same(hide, HideViewEvent.Reserve());
            Assert.Null(hide.EntityToHide);
            Assert.Same(show, ShowViewEvent.Reserve());
            Assert.Equal((null, SpotState.Unspotted, SpottedSubState.None), (show.EntityToShow, show.EntitySpotState, show.CurrentSubState));
            Assert.Same(visibility, ViewVisibilityUpdatedEvent.Reserve());
            Assert.Null(visibility.EntityToUpdate);
            Assert.Same(killed, PresEntitiesKilledEvent.Reserve());
            Assert.Empty(killed.KilledEntities);
            Assert.Same(selection, SelectionChangedEvent.Reserve());
            Assert.Equal(0, selection.SelectedEntities.Count + selection.EntitiesAdded.Count + selection.EntitiesRemoved.Count);
            Assert.Same(hotkey, HotKeyOptionChangedEvent.Reserve());
            Assert.Equal((null, null, string.Empty), (hotkey.PreConfigData.Key, hotkey.CurConfigData.Key, hotkey.ActionName));
            // The hovered event resets to Entity<Pres>.None, not null.
            Assert.Same(hovered, HoveredEntityChangedEvent.Reserve());
            Assert.Equal(Entity<Pres>.None, hovered.NewHovered);
        }
    }
}
