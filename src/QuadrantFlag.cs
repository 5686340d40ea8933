/*
 * Four side bits, with each corner the OR of its two sides, e.g. TopRight 0x3 = Top 0x1 | Right
 * 0x2.
 */
using System;

namespace Carbon.Presentation
{
    [Flags]
    public enum QuadrantFlag
    {
        None        = 0x00000000,
        Top         = 0x00000001,
        Right       = 0x00000002,
        Bottom      = 0x00000004,
        Left        = 0x00000008,
        TopRight    = 0x00000003,
        BottomRight = 0x00000006,
        BottomLeft  = 0x0000000C,
        TopLeft     = 0x00000009
    }
}
