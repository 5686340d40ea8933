/*
 * Defines cursor data for the presentation layer. CursorAttributes describes one cursor: a texture
 * loaded from the ui asset sub-path, a hotspot given as a fraction of the texture on each axis,
 * and optional per-diplomacy overrides. The overrides sit in a DiplomacyCursorCollection keyed by
 * diplomacy state. OctantCursorCollection maps octant edges to references to CursorAttributes.
 * GenericCursorAttributes gathers the shared default, hover, ability, invalid and text-input
 * cursors plus the edge-pan set. Each keyed collection takes its key from a field of the item
 * itself, so every item carries its own key.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation.Data
{
    /// <summary>
    /// Pairs one diplomacy state with the cursor texture to show for it. The state also serves as
    /// the item's key inside DiplomacyCursorCollection.
    /// </summary>
    public struct DiplomacyCursor
    {
        private DiplomacyState m_DiplomacyState;
        private StreamableAssetDescriptor m_CursorTexture;
        [PropertyMetadata(true, "Diplomacy Flag", "Targeting", "Relationship between local commander and the hover entity (from the perspective of the local commander) for this cursor to show. Should only have one state")]
        public DiplomacyState DiplomacyFilter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_DiplomacyState;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_DiplomacyState = value;
        }

        [PropertyMetadata(true, "Cursor Texture", "Targeting", "The cursor texture to show when targeting this specific diplomacy state. Texture type must be Cursor.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor Cursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_CursorTexture;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_CursorTexture = value;
        }
    }

    /// <summary>
    /// Keyed by DiplomacyFilter, so two cursors given the same filter share one key.
    /// </summary>
    public class DiplomacyCursorCollection : KeyedCollection<DiplomacyState, DiplomacyCursor>
    {
        private const int kDefaultCapacity = 4;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DiplomacyState GetKeyForItem(DiplomacyCursor item)
        {
            return item.DiplomacyFilter;
        }
    }

    /// <summary>
    /// Unlike GenericCursorAttributes, this type derives from EntityBlueprintElement. It is the
    /// type that OctantCursor and GenericCursorAttributes point at through
    /// Reference&lt;CursorAttributes&gt;.
    /// </summary>
    [AttributeType]
    public sealed class CursorAttributes : EntityBlueprintElement
    {
        private StreamableAssetDescriptor m_CursorTexture;
        [PropertyMetadata(true, "Cursor Texture", "Texture", "The cursor texture to show when targeting. Texture type must be Cursor.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor CursorTexture
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_CursorTexture;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_CursorTexture = value;
        }

        /// <summary>
        /// Overrides chosen by the diplomatic relationship between the local commander and the
        /// hovered entity. The field stays null until assigned, because it has no initialiser.
        /// </summary>
        private DiplomacyCursorCollection m_DiplomacyCollection;
        [PropertyMetadata(true, "Diplomacy Cursors", "Diplomacy", "Collection of different hover states based on diplomatic relationships")]
        public DiplomacyCursorCollection DiplomacyCursors
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_DiplomacyCollection;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_DiplomacyCollection = value;
        }

        /// <summary>
        /// Hotspot position as a fraction of the texture's width, held to [0,1] by ValueRange. A
        /// value of 0.5 puts it halfway across, so on a 32-pixel-wide texture it falls at pixel 16.
        /// </summary>
        private float m_XHotspot;
        [PropertyMetadata(true, "Cursor Hotspot Percent X", "Hotspot", "The hotspot percent [0,1] of the cursor texture for the X axis")]
        [ValueRange(MinValue = 0, MaxValue = 1)]
        public float XHotspot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_XHotspot;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_XHotspot = value;
        }

        /// <summary>
        /// The same rule applies on the vertical axis. Setting both XHotspot and YHotspot to 0.5
        /// places the hotspot at the centre of the texture.
        /// </summary>
        private float m_YHotspot;
        [PropertyMetadata(true, "Cursor Hotspot Percent Y", "Hotspot", "The hotspot percent [0,1] of the cursor texture for the Y axis")]
        [ValueRange(MinValue = 0, MaxValue = 1)]
        public float YHotspot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_YHotspot;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_YHotspot = value;
        }
    }

    /// <summary>
    /// Links one octant edge flag to the CursorAttributes to show for that edge. The edge doubles
    /// as the item's key in OctantCursorCollection.
    /// </summary>
    public struct OctantCursor
    {
        private OctantFlag m_Edge;
        private Reference<CursorAttributes> m_CursorAttributes;
        [PropertyMetadata(true, "Edge Flag", "Targeting", "The edge that triggers the cursor")]
        public OctantFlag Edge
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_Edge;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_Edge = value;
        }

        /// <summary>
        /// Marked RequiredReference, so each OctantCursor is expected to name a cursor for its
        /// edge.
        /// </summary>
        [RequiredReference, PropertyMetadata(true, "Edge Cursor Attributes", "Targeting", "The cursor for the specified octant")]
        public Reference<CursorAttributes> CursorAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_CursorAttributes;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_CursorAttributes = value;
        }
    }

    /// <summary>
    /// Each item's key is its Edge value.
    /// </summary>
    public class OctantCursorCollection : KeyedCollection<OctantFlag, OctantCursor>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override OctantFlag GetKeyForItem(OctantCursor item)
        {
            return item.Edge;
        }
    }

    /// <summary>
    /// Holds the fallback cursors and derives from ObjectBase rather than EntityBlueprintElement.
    /// The first three references carry RequiredReference. InvalidCursor and TextInputCursor do
    /// not, so they can be left unset.
    /// </summary>
    [AttributeType]
    public class GenericCursorAttributes : ObjectBase
    {
        private Reference<CursorAttributes> m_DefaultCursor;
        [RequiredReference, PropertyMetadata(true, "Default Cursor", "UI", "The default cursor, shows if no other cursor overrides it")]
        public Reference<CursorAttributes> DefaultCursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_DefaultCursor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_DefaultCursor = value;
        }

        private Reference<CursorAttributes> m_HoverCursor;
        [RequiredReference, PropertyMetadata(true, "Default Hover Cursor", "UI", "The default hover cursor, shows if no other cursor overrides it when hovering over an entity")]
        public Reference<CursorAttributes> DefaultHoverCursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_HoverCursor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_HoverCursor = value;
        }

        private Reference<CursorAttributes> m_AbilityCursor;
        [RequiredReference, PropertyMetadata(true, "Default Ability Cursor", "UI", "The default ability cursor, shows if no other specific ability cursor is set")]
        public Reference<CursorAttributes> DefaultAbilityCursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_AbilityCursor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_AbilityCursor = value;
        }

        private Reference<CursorAttributes> m_InvalidCursor;
        [PropertyMetadata(true, "Invalid Cursor", "UI", "The invalid cursor, shows if the current action is invalid")]
        public Reference<CursorAttributes> InvalidCursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_InvalidCursor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_InvalidCursor = value;
        }

        private Reference<CursorAttributes> m_TextInputCursor;
        [PropertyMetadata(true, "Text Input Cursor", "UI", "The cursor used if over UI Text Input")]
        public Reference<CursorAttributes> TextInputCursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_TextInputCursor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_TextInputCursor = value;
        }

        /// <summary>
        /// Edge-pan cursors keyed by octant edge. Like the other collections, it stays null until
        /// assigned.
        /// </summary>
        private OctantCursorCollection m_EdgePanCursor;
        [PropertyMetadata(true, "Edge Pan Input", "UI", "The cursors used for the edge pan.")]
        public OctantCursorCollection EdgePanCursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => m_EdgePanCursor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_EdgePanCursor = value;
        }
    }
}
