/*
 * Attribute data that pairs fog-of-war spotted sub-states with material assets for stealth
 * rendering. Each FoWSubstateTrigger holds a streamable material, found under the units/materials
 * asset path, and the spotted sub-state it applies to. StealthMaterials gathers these triggers
 * into one collection on the global attributes. The post-load hook does no work.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Utility;
using Carbon.Simulation;
using LitJson;

namespace Carbon.Presentation
{
    [AttributeType]
    public sealed partial class GlobalFoWAttributes : ObjectBase, IPostProcessed
    {
        #region Public Classes

        /// <summary>
        /// One trigger entry, keyed as an event trigger by SpottedSubState, so EventID picks the
        /// sub-state that Material is used for.
        /// </summary>
        public sealed class FoWSubstateTrigger : IEventTrigger<SpottedSubState>
        {
            #region Public Properties

            [PropertyMetadata(true, "Custom material", "Rendering", "The material asset to use")]
            [StreamableAssetTypeProperty(AssetBundleSubPath = "units/materials")]
            public StreamableAssetDescriptor Material
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            [PropertyMetadata(true, "Spotted State", "FoW", "The spotted sub-state to use for this material")]
            public SpottedSubState EventID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            /// <summary>
            /// Hidden from the property metadata, excluded from JSON in both directions and copied
            /// directly during migration, so it never appears in the serialized data.
            /// </summary>
            [PropertyMetadata(false)]
            [JsonIgnore(JsonIgnore.Both)]
            [DirectCopyOnMigration]
            public int EventIDInt
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            #endregion
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each entry carries its own sub-state and material, so this collection decides which
        /// material applies to which spotted sub-state.
        /// </summary>
        [PropertyMetadata(true, "Stealth materials", "Rendering", "The material asset to use")]
        public FoWSubstateTriggerCollection StealthMaterials
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        #endregion

        #region Private and Internal Methods

        /// <summary>
        /// Required by IPostProcessed; no post-load adjustment is made to these attributes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
        }

        #endregion
    }
}
