/*
 * Checks the presentation attribute data without running frames. Attribute objects are built by
 * hand, then handled in one of three ways: checked by the validators of a new Host, added to an
 * AttributeDatabase to run its post-load step, or queried through their keyed collections and
 * layout lookup. The heat-map cases expect a log message naming both the expected and the bound
 * event type, so the test reads both back from the event type table.
 */
using System;
using System.Linq;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Presentation.Data;
using Carbon.Presentation.Example;
using Carbon.Simulation;
using Xunit;

namespace Carbon.Presentation.Tests
{
    public class AttributeDataTests
    {
        /// <summary>
        /// Returns 3 for any entity; it only exists so a heat map can carry an IncreaseProvider
        /// whose Value is set.
        /// </summary>
        private sealed class FixedProvider : ValueProviderBase<int, Entity<Pres>>
        {
            public override int ProvideValue(Entity<Pres> o) => 3;
        }

        /// <summary>
        /// Every heat map gets a fresh, empty IncreaseProvider reference. EventID is rebound only
        /// for a non-null event type, so null keeps the reference the EventIdentifier was
        /// constructed with.
        /// </summary>
        private static HeatMapViewAttributes HeatMap(HeatMapViewType type, Type boundEvent)
        {
            var heatMap = new HeatMapViewAttributes { HeatMapType = type, IncreaseProvider = new Reference<ValueProviderBase<int, Entity<Pres>>>() };
            if (boundEvent != null)
                heatMap.EventID.Reference = EventTypeTable.GetEventTypeFromType(boundEvent);
            return heatMap;
        }

        /// <summary>
        /// A new Host per call supplies the registered validators; ToArray lets the tests use
        /// Assert.Single and index the results.
        /// </summary>
        private static ValidationResult[] Validate(object obj) => new Host().Validation.Validate(obj).ToArray();

        /// <summary>
        /// With no layouts passed, params yields an empty array, not null.
        /// </summary>
        private static ButtonLayoutsForLifetimeStage Stage(EntityLifetimeStage stage, params AbilityButtonLayoutAttributes[] layouts) =>
            new ButtonLayoutsForLifetimeStage { LifetimeStage = stage, Layouts = layouts };

        [Fact]
        public void RegisteredLayoutValidatorAcceptsOneLayoutPerStage()
        {
            // Two distinct stages with one entry each; the validator is expected to report a
            // single valid result for the whole collection.
            var layouts = new AbilityLayoutCollectionAttributes { ButtonLayoutCollection = new ButtonLayoutKeyedCollection { Stage(EntityLifetimeStage.Preroll), Stage(EntityLifetimeStage.Alive) } };

            var result = Assert.Single(Validate(layouts));

            Assert.True(result.IsValid);
        }

        [Fact]
        public void HeatMapValidatorRejectsAnEventOtherThanItsTypeImpliesWithTheBuiltMessage()
        {
            // The matching event passes first, so the failing case below differs only in the bound
            // event.
            Assert.True(Assert.Single(Validate(HeatMap(HeatMapViewType.HeatMapObjectiveHP, typeof(HeatMapObjectiveHPEvent)))).IsValid);

            var result = Assert.Single(Validate(HeatMap(HeatMapViewType.HeatMapObjectiveHP, typeof(HeatMapPlayerKillEvent))));

            // Both event types are looked up from the table, so the expected message holds
            // whatever binder and type values the table assigns.
            var expected = EventTypeTable.GetEventTypeFromType(typeof(HeatMapObjectiveHPEvent));
            var actual = EventTypeTable.GetEventTypeFromType(typeof(HeatMapPlayerKillEvent));
            Assert.Equal($"HeatMapViewType:HeatMapObjectiveHP expects EventID:{expected.RefBinder}&{expected.RefType} but is bound to EventID:{actual.RefBinder}&{actual.RefType}",
                Assert.Single(result.LogEntries).Message);
        }

        [Fact]
        public void HeatMapValidatorPassesTheGenericTypeAndExpectsNoEventForATypeWithoutOne()
        {
            // HeatMapGenericEvent accepts any bound event, while Danger is valid only with no
            // event bound and invalid once one is.
            Assert.True(Validate(HeatMap(HeatMapViewType.HeatMapGenericEvent, typeof(HeatMapPlayerKillEvent)))[0].IsValid);
            Assert.True(Validate(HeatMap(HeatMapViewType.Danger, null))[0].IsValid);
            Assert.False(Validate(HeatMap(HeatMapViewType.Danger, typeof(HeatMapPlayerKillEvent)))[0].IsValid);
        }

        [Fact]
        public void PostLoadStepTurnsOnlyAnInvalidIncreaseProviderIntoNull()
        {
            // Add is expected to run the post-load step on each object in place: the reference
            // without a Value becomes null, and the one holding FixedProvider is kept.
            var database = new AttributeDatabase();
            var unset = HeatMap(HeatMapViewType.Danger, null);
            var set = HeatMap(HeatMapViewType.Danger, null);
            set.IncreaseProvider.Value = new FixedProvider();

            database.Add(unset);
            database.Add(set);

            Assert.Null(unset.IncreaseProvider);
            Assert.IsType<FixedProvider>(set.IncreaseProvider.Value);
        }

        [Fact]
        public void LayoutLookupFindsAStageAndReportsOneWithoutEntry()
        {
            var layout = new AbilityButtonLayoutAttributes();
            var layouts = new AbilityLayoutCollectionAttributes { ButtonLayoutCollection = new ButtonLayoutKeyedCollection { Stage(EntityLifetimeStage.Alive, layout) } };

            // The stored array comes back holding the same layout instance; a stage with no entry
            // returns false and a null array.
            Assert.True(layouts.TryGetAbilityButtonLayoutArrayForLifetimeStage(EntityLifetimeStage.Alive, out var found));
            Assert.Same(layout, Assert.Single(found));
            Assert.False(layouts.TryGetAbilityButtonLayoutArrayForLifetimeStage(EntityLifetimeStage.Dead, out var missing));
            Assert.Null(missing);
        }

        [Fact]
        public void KeyedDataCollectionsFindEachItemByItsOwnKeyAndRefuseASecondOne()
        {
            // ShowView | HideBuffs is a key of its own, distinct from ShowView alone, so the
            // flag-combined lookup must return this trigger and not the first item.
            var trigger = new GlobalFoWAttributes.FoWSubstateTrigger { EventID = SpottedSubState.ShowView | SpottedSubState.HideBuffs };
            var fow = new GlobalFoWAttributes { StealthMaterials = new GlobalFoWAttributes.FoWSubstateTriggerCollection { new GlobalFoWAttributes.FoWSubstateTrigger { EventID = SpottedSubState.ShowView }, trigger } };
            Assert.Same(trigger, fow.StealthMaterials[SpottedSubState.ShowView | SpottedSubState.HideBuffs]);

            var cursors = new DiplomacyCursorCollection { new DiplomacyCursor { DiplomacyFilter = DiplomacyState.Ally }, new DiplomacyCursor { DiplomacyFilter = DiplomacyState.Enemy, Cursor = new StreamableAssetDescriptor { Path = "enemy" } } };
            Assert.Equal("enemy", cursors[DiplomacyState.Enemy].Cursor.Path);

            var edges = new OctantCursorCollection { new OctantCursor { Edge = OctantFlag.TopLeft, CursorAttributes = new Reference<CursorAttributes> { Value = new CursorAttributes { XHotspot = 0.5f } } } };
            Assert.Equal(0.5f, edges[OctantFlag.TopLeft].CursorAttributes.Value.XHotspot);

            var stats = new UnitUpgradeableStatCollection { new UnitUpgradeableStat { UpgradeableStat = UnitUpgradeStatType.Armor }, new UnitUpgradeableStat { UpgradeableStat = UnitUpgradeStatType.Range } };
            Assert.Equal(UnitUpgradeStatType.Range, stats[UnitUpgradeStatType.Range].UpgradeableStat);

            var capabilities = new EntityCapabilityCollection { new UnitCapability { Capability = EntityCapability.Detector } };
            Assert.Equal(EntityCapability.Detector, capabilities[EntityCapability.Detector].Capability);

            var stage = Stage(EntityLifetimeStage.Alive);
            var layouts = new ButtonLayoutKeyedCollection { Stage(EntityLifetimeStage.Preroll), stage };
            // This collection is indexed by the stage as an int, Alive being 3. A second Alive
            // entry is expected to throw ArgumentException rather than replace the first.
            Assert.Same(stage, layouts[(int)EntityLifetimeStage.Alive]);
            Assert.Throws<ArgumentException>(() => layouts.Add(Stage(EntityLifetimeStage.Alive)));
        }
    }
}
