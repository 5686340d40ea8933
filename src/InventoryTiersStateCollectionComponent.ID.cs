/*
 * Holds the component's static ID, InvalidID until set. Set replaces TieredInventories and returns
 * the same instance for chaining.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public partial class InventoryTiersStateCollectionComponent
    {
        public static Core.IO.UniqueComponentID<InventoryTiersStateCollectionComponent, Pres> ID = Core.IO.UniqueComponentID<InventoryTiersStateCollectionComponent, Pres>.InvalidID;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InventoryTiersStateCollectionComponent Set(InventoryTierStateKeyedCollection tieredInventories)
        {
            TieredInventories = tieredInventories;
            return this;
        }
    }
}
