/*
 * Blueprint initializer that adds the tier-state collection component to a presentation entity,
 * unless the element disables the view processor. An element of any other type throws. Otherwise
 * InventoryTiersStateCollectionComponent.Create builds the component from the attributes.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Data;

namespace Carbon.Presentation
{
    public static class InventoryTiersStateCollectionInitializer
    {
        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(
            Entity<Pres> entity,
            EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint)
        {
            var cpAttributes = attributes as InventoryTiersCollectionAttributes;
            if (cpAttributes == null)
                throw new Exception(
                    "InventoryTiersStateCollectionInitializer: EntityBlueprintElement not of type InventoryTiersCollectionAttributes");

            // This flag skips the whole collection, while Create skips single entries that are
            // flagged DisableSimProcessor.
            if (cpAttributes.DisableViewProcessor)
                return;

            entity.SetComponent(InventoryTiersStateCollectionComponent.Create(cpAttributes));
        }

        #endregion
    }
}
