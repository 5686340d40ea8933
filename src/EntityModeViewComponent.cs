/*
 * Presentation variant of the pooled entity-mode component; its release override only runs the
 * base release.
 */
using System.Runtime.CompilerServices;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public sealed class EntityModeViewComponent : EntityModeComponentBase<Pres, EntityModeViewComponent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();
        }
    }
}
