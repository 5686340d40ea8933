/*
 * Holds the tier progress of each tiered inventory on a presentation entity. Create builds one
 * InventoryTiersState per attribute entry, skipping entries flagged DisableSimProcessor, keys the
 * states by their inventory attributes and sets them on a reserved component. Each state starts
 * with an empty status array sized to its tier count and no satisfied tier. Later updates
 * overwrite Tiers and HighestTierIndex, and the two view-side properties read tier attributes at
 * positions relative to that index. InitializeComponentID and ShutdownComponentID assign and reset
 * the static component ID.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Data;

namespace Carbon.Presentation
{
    public partial class InventoryTiersStateCollectionComponent : ComponentBase<Pres, InventoryTiersStateCollectionComponent>
    {
        #region Fields

        /// <summary>
        /// Keyed by InventoryAttributes, so a state is found by the attributes of the inventory it
        /// tracks.
        /// </summary>
        public InventoryTierStateKeyedCollection TieredInventories;

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InventoryTiersStateCollectionComponent Create(
            InventoryTiersCollectionAttributes attributes
            )
        {
            var entityCollction = new InventoryTierStateKeyedCollection();
            var collectionCount = attributes.AttributesList.Count;
            for (var i = 0; i < collectionCount; ++i)
            {
                // Entries flagged DisableSimProcessor get no state, so their key is absent from
                // the collection.
                if (attributes.AttributesList[i].DisableSimProcessor)
                    continue;

                var tierState = InventoryTiersState.Create(attributes.AttributesList[i]);
                entityCollction.Add(tierState);
            }

            // The filled collection is handed to a component obtained from the inherited Reserve.
            return Reserve().Set(entityCollction);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeComponentID(EntitySystem<Pres> entitySystem)
        {
            // An ID is assigned only while the invalid marker is still held, so repeated calls
            // keep the first ID.
            if (ID == Core.IO.UniqueComponentID<InventoryTiersStateCollectionComponent, Pres>.InvalidID)
                ID = entitySystem.CreateUniqueComponentID<InventoryTiersStateCollectionComponent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownComponentID()
        {
            // Going back to the invalid marker lets a later InitializeComponentID create a fresh
            // ID.
            ID = Core.IO.UniqueComponentID<InventoryTiersStateCollectionComponent, Pres>.InvalidID;
        }

        #endregion

        /// <summary>
        /// Derives each state's key from the InventoryAttributes held in its tier attributes.
        /// </summary>
        public class InventoryTierStateKeyedCollection : KeyedCollection<InventoryAttributes, InventoryTiersState>
        {
            #region Protected Methods

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override InventoryAttributes GetKeyForItem(InventoryTiersState item)
            {
                return item.Attributes.InventoryAttributes;
            }

            #endregion
        }
    }

    public class InventoryTiersState
    {
        #region Fields

        /// <summary>
        /// Means no tier is satisfied yet; it is also the starting value of HighestTierIndex.
        /// </summary>
        public const int kInvalidTierIndex = -1;

        /// <summary>
        /// InventoryTiersStateProcessor replaces this array as a whole on each tier change rather
        /// than editing single slots.
        /// </summary>
        public InventoryTierStatus[] Tiers;
        public int HighestTierIndex;

        #endregion

        #region Public Properties

        public InventoryTiersAttribute Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        //WARNING: view-side only value
        public InventoryTierAttribute HighestSatisfiedTier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Null when no tier is satisfied or the index lies past the last tier. With
                // TierCount 3, index 2 gives the tier at 2, and index 3 gives null.
                return (HighestTierIndex == kInvalidTierIndex)
                    ? null
                    : Attributes.TierCount > HighestTierIndex ? Attributes[HighestTierIndex] : null;
            }
        }

        //WARNING: view-side only value
        public InventoryTierAttribute NextSatisfiableTier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // One above the highest satisfied tier, so with none satisfied (-1) it is tier 0.
                // With TierCount 3 and index 2 the next index is 3, so the result is null.
                var nextIndex = HighestTierIndex + 1;
                return (Attributes.TierCount <= nextIndex) ? null : Attributes[nextIndex];
            }
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InventoryTiersState Create(InventoryTiersAttribute attributes)
        {
            // A new state has no satisfied tier, so NextSatisfiableTier starts at tier 0 whenever
            // TierCount is above zero.
            return new InventoryTiersState
            {
                Attributes = attributes,
                Tiers = new InventoryTierStatus[attributes.TierCount],
                HighestTierIndex = kInvalidTierIndex
            };
        }

        #endregion
    }
}
