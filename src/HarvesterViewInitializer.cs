/*
 * Blueprint initializer that checks the element is HarvesterAttributes, then reserves a
 * HarvesterViewComponent with it and sets that component on the presentation entity.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Data;

namespace Carbon.Presentation
{
    public static class HarvesterViewInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Pres> entity, EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint)
        {
            var cpAttributes = attributes as HarvesterAttributes;
            // Any other element type, or null, fails the as-cast and throws, instead of leaving
            // the entity without the component.
            if (cpAttributes == null)
                throw new Exception("HarvesterViewInitializer: EntityBlueprintElement not of type HarvesterAttributes");

            entity.SetComponent(HarvesterViewComponent.Reserve(cpAttributes));
        }
    }
}
