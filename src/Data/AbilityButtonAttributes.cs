/*
 * Stores the editor-exposed settings for one ability panel button. These cover which ability it
 * triggers, whether it runs that ability or opens a sub menu, requirement references that gate
 * showing and enabling it, and its icon and hotkey strings. Each property's PropertyMetadata
 * supplies a display name, an editor category and help text. The ExcludeFromCodeCoverage marks on
 * every getter and setter keep these accessors out of coverage counts. No logic runs here; the
 * values are only stored for other code to read.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using System.Diagnostics.CodeAnalysis;

namespace Carbon.Presentation.Data
{
    [AttributeType]
    public sealed class AbilityButtonAttributes : ObjectBase
    {
        /// <summary>
        /// Ability and ButtonType both carry RequiredReference, so both must be filled in for every
        /// button.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Ability", "Button Operation - Ability", "The ability tied to the button.")]
        public Reference<AbilityAttributes> Ability
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        [RequiredReference]
        [PropertyMetadata(true, "Button Type", "Button Operation - Type", "What the button does.")]
        public ButtonOperationType ButtonType
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        /// <summary>
        /// ValueRange sets only a floor of 0 here, with no upper bound.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Sub Menu Target", "Button Operation - Sub Menu Target", "The sub menu navigated to by the button.")]
        public int MenuTargetIndex
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        /// <summary>
        /// The metadata text says this requirement is checked against the local commander, so the
        /// same entity can show different buttons to different viewers.
        /// </summary>
        [PropertyMetadata(true, "Display Requirement", "Requirements - Display", @"
        Requirements that must be satisfied by the ability owner before the ability can be displayed in the ability panel
        (e.g. when selecting shared units, such as the JOC, only display abilities relevant to the faction viewing the abilities panel).
        Button is hidden if these requirements are not met by the local commander.")]
        public Reference<RequirementBase> DisplayRequirement
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        /// <summary>
        /// The metadata text says failing this requirement only disables the button, whereas
        /// failing DisplayRequirement hides it.
        /// </summary>
        [PropertyMetadata(true, "Enable Requirement", "Requirements - Enable", @"
        Requirements that must be satisfied by the ability owner before the ability can be activated in the ability panel
        (e.g. buttons that require an entity registry to have entities registered before being enabled).
        Button is disabled if these requirements are not met by the ability owning entity.")]
        public Reference<RequirementBase> EnableRequirement
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        /// <summary>
        /// Unlike CategoryID in the layout data, Icon has no RequiredString attribute, so it may be
        /// left empty.
        /// </summary>
        [PropertyMetadata(true, "Icon", "UI", "Icon for the button")]
        public string Icon
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        [PropertyMetadata(true, "Hide In Frontend", "Frontend", "Hides the ability from the tooltips in the lobby.")]
        public bool HideInFrontend
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        [PropertyMetadata(true, "Hotkey", "Hotkeys", "Hotkey for the button")]
        public string Hotkey
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        /// <summary>
        /// Quickcast, selfcast and toggle-autocast each get their own hotkey string beside the
        /// plain Hotkey.
        /// </summary>
        [PropertyMetadata(true, "Quickcast Hotkey", "Hotkeys", "Hotkey for quickcast")]
        public string QuickcastHotkey
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        /// <summary>
        /// This switches the quickcast trigger from key press to key release.
        /// </summary>
        [PropertyMetadata(true, "Quickcast On Release", "Hotkeys", "If true, then ability is quickcast when the quickcast hotkey is released instead of pressed")]
        public bool QuickcastOnRelease
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        [PropertyMetadata(true, "Selfcast Hotkey", "Hotkeys", "Hotkey for selfcast")]
        public string SelfcastHotkey
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }

        [PropertyMetadata(true, "Toggle Autocast Hotkey", "Hotkeys", "Hotkey for toggling autocast")]
        public string ToggleAutocastHotkey
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }
    }
}
