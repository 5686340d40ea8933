/*
 * Declares enums naming unit capabilities and upgradeable stats, plus a serializable struct
 * holding one sight easing duration in seconds with a floor of 0. The enums have no explicit
 * values, so each member's number is its position, starting at 0.
 */
using Carbon.Attributes;
using Carbon.Core;

using System;
using System.Diagnostics.CodeAnalysis;

namespace Carbon.Presentation.Data
{
    public enum UnitCapabilityType
    {
        CanAttackGround,
        CanAttackAir,
        IsDetector,
        CanStealth,
        CanAttackAirAndGround
    }

    public enum UnitUpgradeStatType
    {
        Health,
        Shields,
        Mana,
        Armor,
        DamagePerHit,
        DamagePerSecond,
        ReloadTime,
        Bursts,
        ShotsPerBurst,
        Speed,
        Range
    }

    [Serializable]
    public struct SightViewEasingAttributes
    {
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Duration", "Sight", "Easing duration (in seconds)")]
        public float Duration
        {
            [ExcludeFromCodeCoverage]
            get;
            [ExcludeFromCodeCoverage]
            set;
        }
    }
}
