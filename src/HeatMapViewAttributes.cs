/*
 * Configures a presentation heat map and checks it against the event it should be bound to. The
 * attributes add to the heat-map base the map type, an optional per-entity increase provider,
 * interpolation switches and rates, cluster tracking and a diplomacy setting. On load an invalid
 * provider reference is cleared to null, and GetIncreaseValue reads null as "keep the original
 * value". The validator maps every non-generic map type to its event class and reports the
 * attributes invalid when their EventID reference differs from it.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using Carbon.Simulation;
using LitJson;

namespace Carbon.Presentation
{
    [AttributeType]
    public sealed class HeatMapViewAttributes : HeatMapAttributesBase, IPostProcessed
    {
        #region Public Properties

        [PropertyMetadata(true, "Heat Map Type", "HeatMap", "Which heatmap to initialize")]
        public HeatMapViewType HeatMapType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Optional: when unset, or cleared on load, GetIncreaseValue returns the original value
        /// instead of asking a provider.
        /// </summary>
        [PropertyMetadata(true, "Increase Value Provider", "HeatMap",
            "Value Provider to retrieve the per-entity increase value for this heatmap")]
        public Reference<ValueProviderBase<int, Entity<Pres>>> IncreaseProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Interpolate", "HeatMap", "Changes to the heatmap are interpolated")]
        public bool Interpolate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Interpolation Increase Rate", "HeatMap",
            "Rate (seconds) to approach a larger target heatmap value")]
        public Real InterpolatedIncreaseRate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Interpolation Decrease Rate", "HeatMap",
            "Rate (seconds) to approach a smaller target heatmap value")]
        public Real InterpolatedDecreaseRate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Track Clusters", "HeatMap", "Cluster tracking is performed for this map")]
        public bool Cluster
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Heat Map Diplomacy", "HeatMap", "Friendly or Hostile Heat Map")]
        public DiplomacyState Diplomacy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        #endregion

        #region Private and Internal Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // An invalid reference becomes null, so GetIncreaseValue only has to test for null
            // before using the provider.
            if (IncreaseProvider.IsInvalid)
                IncreaseProvider = null;
        }

        /// <summary>
        /// Maps each specific heat-map type to its event class, so HeatMapPlayerKill yields
        /// typeof(HeatMapPlayerKillEvent). HeatMapGenericEvent and any other unlisted value return
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type GetHeatMapEventType(HeatMapViewType mapType)
        {
            switch (mapType)
            {
                case HeatMapViewType.HeatMapEscortContainer:
                    return typeof(HeatMapEscortContainerEvent);
                case HeatMapViewType.HeatMapEscortWaypoint:
                    return typeof(HeatMapEscortWaypointEvent);
                case HeatMapViewType.HeatMapObjectiveContainer:
                    return typeof(HeatMapObjectiveContainerEvent);
                case HeatMapViewType.HeatMapObjectiveDetection:
                    return typeof(HeatMapObjectiveDetectionEvent);
                case HeatMapViewType.HeatMapObjectiveHP:
                    return typeof(HeatMapObjectiveHPEvent);
                case HeatMapViewType.HeatMapObjectiveWaypoint:
                    return typeof(HeatMapObjectiveWaypointEvent);
                case HeatMapViewType.HeatMapPlayerDetection:
                    return typeof(HeatMapPlayerDetectionEvent);
                case HeatMapViewType.HeatMapPlayerKill:
                    return typeof(HeatMapPlayerKillEvent);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns originalValue when no provider is set, or otherwise the provider's value for the
        /// entity that owns the map's shared data; the cell argument is not read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real GetIncreaseValue(
            InfluenceMap<Real> map,
            GridCellID cell,
            Real originalValue)
        {
            return IncreaseProvider == null
                ? originalValue
                : IncreaseProvider.Value.ProvideValue(map.SharedData.Owner);
        }

        #endregion
    }

    /// <summary>
    /// Checks that a heat map's bound event agrees with its declared map type.
    /// </summary>
    public sealed class HeatMapViewAttributesValidator : AttributeValidatorBase<HeatMapViewAttributes>
    {
        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, HeatMapViewAttributes obj)
        {
            // Generic maps may bind any event, so they pass without a check.
            if (obj.HeatMapType == HeatMapViewType.HeatMapGenericEvent)
            {
                // do nothing
            }
            else
            {
                // EventID is inherited from the base attributes; the expected reference is looked
                // up from the event class for this map type.
                var expectedEventRef = EventTypeTable.GetEventTypeFromType(
                    HeatMapViewAttributes.GetHeatMapEventType(obj.HeatMapType));

                // References are compared as a whole, so a mismatch in either the binder or the
                // type makes the attributes invalid.
                if (!expectedEventRef.Equals(obj.EventID.Reference))
                {
                    // The message prints both references as binder&type, expected first and actual
                    // second, so the part that differs can be seen.
                    var errMsg = $@"{nameof(HeatMapViewType)}:{obj.HeatMapType} expects {nameof(obj.EventID)}:{
                            expectedEventRef.RefBinder
                        }&{
                            expectedEventRef.RefType
                        } but is bound to {nameof(obj.EventID)}:{
                            obj.EventID.Reference.RefBinder
                        }&{obj.EventID.Reference.RefType}";

                    return ValidationResult.CreateInvalid(this, obj, errMsg);
                }
            }

            return ValidationResult.CreateValid(this, obj);
        }

        #endregion
    }
}
