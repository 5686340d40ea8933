/*
 * Presentation-side harvester component whose Reserve overload accepts harvester attributes and
 * returns the component obtained from the inherited parameterless Reserve.
 */
using System.Runtime.CompilerServices;
using Carbon.Simulation;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Presentation
{
    public sealed class HarvesterViewComponent : HarvesterComponentBase<Pres, HarvesterViewComponent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HarvesterViewComponent Reserve(HarvesterAttributes attributes)
        {
            var ret = Reserve();
            return ret;
        }
    }
}
