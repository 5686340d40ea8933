/*
 * Describes how an entity's ability buttons are laid out, nested from outer to inner. Each
 * lifetime stage holds a list of layouts, each layout a list of categories, and each category a
 * list of buttons with panel positions. ButtonLayoutKeyedCollection keys each stage entry by its
 * lifetime stage cast to int, so lookups go through that integer.
 * TryGetAbilityButtonLayoutArrayForLifetimeStage performs the lookup by casting the requested
 * stage the same way and returning that entry's Layouts array.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation;

using System;
using System.Diagnostics.CodeAnalysis;

namespace Carbon.Presentation.Data
{
    /// <summary>
    /// Pairs one button reference with the slot it takes in its category's layout.
    /// </summary>
    [Serializable]
    public class AbilityButtonCategoryEntryAttributes
    {
        [RequiredReference]
        [PropertyMetadata(true, "Button", "Button", "The button to display in the category's layout.")]
        public Reference<AbilityButtonAttributes> Button
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        /// <summary>
        /// The slot index has a floor of 0 and no ceiling set here.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Index", "Position", "The position this button should appear in the CommandPanel.")]
        public int Index
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }
    }

    [Serializable]
    public class AbilityButtonCategoryAttributes
    {
        /// <summary>
        /// RequiredString makes the category ID mandatory.
        /// </summary>
        [RequiredString]
        [PropertyMetadata(true, "Category ID", "Category", "The category in the layout.")]
        public string CategoryID
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        [PropertyMetadata(true, "Buttons", "Layout", "A set of buttons to show for this category on the ability panel when the entity is selected.")]
        public AbilityButtonCategoryEntryAttributes[] Buttons
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }
    }

    [Serializable]
    public class AbilityButtonLayoutAttributes
    {
        [PropertyMetadata(true, "Categories", "Layout", "A set of categories to show on the ability panel when the entity is selected.")]
        public AbilityButtonCategoryAttributes[] Categories
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }
    }

    /// <summary>
    /// The key is not stored separately; it is derived from each item through GetKeyForItem.
    /// </summary>
    public sealed class ButtonLayoutKeyedCollection : KeyedCollection<int, ButtonLayoutsForLifetimeStage>
    {
        [ExcludeFromCodeCoverage]
        protected override int GetKeyForItem(ButtonLayoutsForLifetimeStage item)
        {
            // The key is the enum's underlying integer. For example, a stage whose value is 3 is
            // stored under 3, and the lookup below must cast the same way to find it.
            return (int)item.LifetimeStage;
        }
    }

    public sealed class ButtonLayoutsForLifetimeStage
    {
        /// <summary>
        /// RestrictedEnumView shapes the editor's choice of EntityLifetimeStage using the listed
        /// values Invalid, All and ConstructionCompleted, matched exactly rather than as flags.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.ExactMatch, typeof(EntityLifetimeStage), EntityLifetimeStage.Invalid, EntityLifetimeStage.All, EntityLifetimeStage.ConstructionCompleted)]
        [PropertyMetadata(true, "Lifetime Stage", "Layout", "Which lifetime stage the layout collection below will activate.")]
        public EntityLifetimeStage LifetimeStage
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        [PropertyMetadata(true, "Layouts", "Layout", "Which layouts this entity is going to have when it is on the lifetime stage set above.")]
        public AbilityButtonLayoutAttributes[] Layouts
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }
    }

    [AttributeType]
    public sealed class AbilityLayoutCollectionAttributes : EntityBlueprintElement
    {
        [PropertyMetadata(true, "LayoutPerLifetimeStage", "Layouts", "Which layout to use based on the lifetime stage of the entity.")]
        public ButtonLayoutKeyedCollection ButtonLayoutCollection
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        /// <summary>
        /// On a miss this returns false and a null array. On a hit it returns true and the entry's
        /// Layouts, which is itself null if it was never set.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool TryGetAbilityButtonLayoutArrayForLifetimeStage(EntityLifetimeStage entityLifetimeStage, out AbilityButtonLayoutAttributes[] abilityButtonLayoutCollection)
        {
            // The out parameter must be assigned on every path, so it starts as null and success
            // starts as false before the lookup.
            bool success = false;
            abilityButtonLayoutCollection = null;

            if (ButtonLayoutCollection.TryGetValue((int)entityLifetimeStage, out var buttonLayoutsForLifetimeStage))
            {
                success = true;
                abilityButtonLayoutCollection = buttonLayoutsForLifetimeStage.Layouts;
            }

            return success;
        }
    }
}
