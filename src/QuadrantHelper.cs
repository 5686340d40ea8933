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
            // Zero counts as non-negative, so the origin gives North.
            if (x >= 0.0f)
            {
                return y >= 0.0 ? QuadrantFlag.North : QuadrantFlag.South;
            }
            
            // The two handedness variants differ only when x is negative, where East and West
            // swap.
            return y >= 0.0 ? QuadrantFlag.West : QuadrantFlag.East;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QuadrantFlag GetQuadrantFlagLH(float x, float y)
        {
            if (x >= 0.0f)
            {
                return y >= 0.0 ? QuadrantFlag.North : QuadrantFlag.South;
            }
            
            return y >= 0.0 ? QuadrantFlag.East : QuadrantFlag.West;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OctantFlag GetOctantFlag(QuadrantFlag quadrant)
        {
            // Each quadrant covers its own octant plus the two diagonals beside it; for example,
            // North gives N, NW and NE.
            return quadrant switch
            {
                QuadrantFlag.North => OctantFlag.N | OctantFlag.NW | OctantFlag.NE,
                QuadrantFlag.South => OctantFlag.S | OctantFlag.SW | OctantFlag.SE,
                QuadrantFlag.East => OctantFlag.E | OctantFlag.NE | OctantFlag.SE,
                QuadrantFlag.West => OctantFlag.W | OctantFlag.NW | OctantFlag.SW,
                _ => throw new ArgumentOutOfRangeException(nameof(quadrant), $"Unknown or unsupported flag value {(int)quadrant}")
            };
        }
    }
}
