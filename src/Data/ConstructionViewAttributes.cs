/*
 * Holds blueprint data for construction previews: a single colour, kept in a private field behind
 * a plain property, used to tint the foundation while a placement is being previewed.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation.Data
{
    [AttributeType]
    public sealed class ConstructionViewAttributes : EntityBlueprintElement
    {
        private Colour m_FoundationPreviewColour;
        [PropertyMetadata(true, "Foundation Preview Colour", "Construction", "The colour of the foundation when previewing construction")]
        public Colour FoundationPreviewColour
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_FoundationPreviewColour;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_FoundationPreviewColour = value;
        }
    }
}
