using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics;
using Carbon.Presentation.Data;
namespace Carbon.Presentation
{
    /// <summary>
    /// Maps a 2D direction to a quadrant flag and a quadrant to the octants it covers.
    /// </summary>
    public static class QuadrantHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QuadrantFlag GetQuadrantFlagRH(float x, float y)
        {
            // Zero counts as non-negative, so the origin gives Top.
            if (x >= 0.0f)
            {
                return y >= 0.0 ? QuadrantFlag.Top : QuadrantFlag.Bottom;
            }
            
            // The two handedness variants differ only when x is negative, where Right and Left
            // swap.
            return y >= 0.0 ? QuadrantFlag.Left : QuadrantFlag.Right;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QuadrantFlag GetQuadrantFlagLH(float x, float y)
        {
            if (x >= 0.0f)
            {
                return y >= 0.0 ? QuadrantFlag.Top : QuadrantFlag.Bottom;
            }
            
            return y >= 0.0 ? QuadrantFlag.Right : QuadrantFlag.Left;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OctantFlag GetOctantFlag(QuadrantFlag quadrant)
        {
            // Each quadrant covers its own octant plus the two diagonals beside it; for example,
            // Top gives Top, TopLeft and TopRight.
            return quadrant switch
            {
                QuadrantFlag.Top => OctantFlag.Top | OctantFlag.TopLeft | OctantFlag.TopRight,
                QuadrantFlag.Bottom => OctantFlag.Bottom | OctantFlag.BottomLeft | OctantFlag.BottomRight,
                QuadrantFlag.Right => OctantFlag.Right | OctantFlag.TopRight | OctantFlag.BottomRight,
                QuadrantFlag.Left => OctantFlag.Left | OctantFlag.TopLeft | OctantFlag.BottomLeft,
                _ => throw new ArgumentOutOfRangeException(nameof(quadrant), $"Unknown or unsupported flag value {(int)quadrant}")
            };
        }
    }
}
