/*
 * Holds blueprint data for a targeting indicator: a texture loaded from the ui asset sub-path and
 * the colour to draw it in, each kept in a private field behind a plain property.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation.Data
{
    [AttributeType]
    public sealed class DecalAttributes : EntityBlueprintElement
    {
        private StreamableAssetDescriptor m_IndicatorTexture;
        [PropertyMetadata(true, "Indicator Texture", "Indicator", "The UI indicator texture to show when targeting")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor IndicatorTexture
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_IndicatorTexture;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_IndicatorTexture = value;
        }

        /// <summary>
        /// Kept separate from the texture, so the same indicator texture can be given different
        /// colours by different blueprints.
        /// </summary>
        private Colour m_IndicatorColour;
        [PropertyMetadata(true, "Indicator Colour", "Targeting", "The colour of the UI indicator")]
        public Colour IndicatorColour
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_IndicatorColour;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_IndicatorColour = value;
        }
    }
}
