/*
 * Gives a presentation entity a TierTechMapPresComponent, creating it if needed, and fills its
 * UnlockTimes with a fixed six-entry table whose first two entries are zero.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Presentation.Data;
using Carbon.Presentation.Tags;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public static class TierTechViewInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(
            Entity<Pres> entity, 
            EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint)
        {
            ref var tierTechMapComponent = ref entity.GetOrCreate<TierTechMapPresComponent>();
            tierTechMapComponent.UnlockTimes = new long[] { 0, 0, 300_000, 900_000, 1_200_000, 1_500_000 };
        }
    }
}
