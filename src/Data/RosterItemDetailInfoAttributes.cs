/*
 * Maps unit traits to the attribute objects that describe them in a roster item's detail view.
 * UnitUpgradeableStat pairs an upgradeable stat type with an info-view reference and is keyed by
 * that type in UnitUpgradeableStatCollection. UnitCapability does the same for an entity
 * capability in EntityCapabilityCollection. RosterItemDetailInfoAttributes holds one collection of
 * each kind, so a stat type or capability value selects the info view to use.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation.Data
{
    /// <summary>
    /// UnitUpgradeableStatCollection reads UpgradeableStat as this item's key.
    /// </summary>
    public struct UnitUpgradeableStat
    {
        private UnitUpgradeStatType m_UpgradeableStat;
        private Reference<ObjectBase> m_InfoView;
        [PropertyMetadata(true, "Upgradeable Stat", "", "Type of inventory requirements failure")]
        public UnitUpgradeStatType UpgradeableStat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_UpgradeableStat;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_UpgradeableStat = value;
        }
        
        /// <summary>
        /// The reference is typed to ObjectBase, so any ObjectBase-derived attributes object can
        /// serve as the info view. RequiredReference marks it as one that must be filled.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Info View Attributes", "", "The info view for the upgradeable stat")]
        public Reference<ObjectBase> InfoView
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_InfoView;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_InfoView = value;
        }
    }

    public class UnitUpgradeableStatCollection : KeyedCollection<UnitUpgradeStatType, UnitUpgradeableStat>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override UnitUpgradeStatType GetKeyForItem(UnitUpgradeableStat item)
        {
            return item.UpgradeableStat;
        }
    }

    /// <summary>
    /// Same shape as UnitUpgradeableStat, but keyed by an EntityCapability instead of a stat type.
    /// </summary>
    public struct UnitCapability
    {
        private EntityCapability m_Capability;
        private Reference<ObjectBase> m_InfoView;
        [PropertyMetadata(true, "Unit Capability", "", "Type of unit capability")]
        public EntityCapability Capability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_Capability;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_Capability = value;
        }

        [RequiredReference]
        [PropertyMetadata(true, "Info View Attributes", "", "The info view for the capability")]
        public Reference<ObjectBase> InfoView
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_InfoView;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_InfoView = value;
        }
    }

    /// <summary>
    /// Keyed by Capability, so entries with the same capability share a key.
    /// </summary>
    public class EntityCapabilityCollection : KeyedCollection<EntityCapability, UnitCapability>
    {
        /// <summary>
        /// The new modifier hides a kDefaultCapacity inherited from the base collection, giving
        /// this type its own value of 10.
        /// </summary>
        public new const int kDefaultCapacity = 10;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override EntityCapability GetKeyForItem(UnitCapability item)
        {
            return item.Capability;
        }
    }

    /// <summary>
    /// Both collections start null, because neither field has an initialiser, and are filled
    /// through their setters.
    /// </summary>
    [AttributeType]
    public class RosterItemDetailInfoAttributes : ObjectBase
    {
        private UnitUpgradeableStatCollection m_UpgradeableStatCollection;
        [PropertyMetadata(true, "Upgradeable Stats Info", "UI", "The keyed collection for upgradeable stats' info views")]
        public UnitUpgradeableStatCollection UpgradeableStatCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_UpgradeableStatCollection;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_UpgradeableStatCollection = value;
        }

        private EntityCapabilityCollection m_CapabilityCollection;
        [PropertyMetadata(true, "Unit Capability Info", "UI", "The keyed collection for unit capabilities' info views")]
        public EntityCapabilityCollection CapabilityCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_CapabilityCollection;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_CapabilityCollection = value;
        }
    }
}
