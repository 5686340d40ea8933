using System.Runtime.CompilerServices;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    /// <summary>
    /// The signal the host gives a presentation entity; it carries the blueprint attributes
    /// attached to it.
    /// </summary>
    public sealed class PresentationSignal
    {
        public EntityBlueprint Attributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAttachment(EntityBlueprint attributes)
        {
            Attributes = attributes;
        }
    }

    /// <summary>
    /// Holds the entity's signal, the same one that is registered as a component of its own.
    /// </summary>
    public struct PresentationSignalComponent
    {
        public PresentationSignal Signal;
    }
}
