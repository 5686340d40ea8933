/*
 * Presentation-side host component whose Reserve overload takes a component from the inherited
 * parameterless Reserve and stores the given host attributes on it before returning it.
 */
using System.Runtime.CompilerServices;
using Carbon.Simulation;
using Carbon.Core.Entities;

namespace Carbon.Presentation
{
    public sealed class HostViewComponent : HostComponentBase<Pres, HostViewComponent>
    {
        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HostViewComponent Reserve(IHostAttributes attributes)
        {
            var ret = Reserve();
            ret.Attributes = attributes;
            return ret;
        }

        #endregion
    }
}
