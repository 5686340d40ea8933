/*
 * Gives each of eight directions its own bit, so any set of octants fits in one value, e.g. Top |
 * Right = 0x41.
 */
using System;

namespace Carbon.Presentation
{
    [Flags]
    public enum OctantFlag
    {
        None        = 0x00000000,
        Top         = 0x00000001,
        TopLeft     = 0x00000002,
        Left        = 0x00000004,
        BottomLeft  = 0x00000008,
        Bottom      = 0x00000010,
        BottomRight = 0x00000020,
        Right       = 0x00000040,
        TopRight    = 0x00000080
    }
}
