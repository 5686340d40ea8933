/*
 * Gives a horizontal radius for presentation targets and entities from their BoxComponent. For an
 * entity target it takes the length of the XZ part of the box's half extent, measured from a new
 * Point2D. Targets that are not entities give 0.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public static class ShapePresHelper
    {
        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetRadius(Target<Pres> target)
        {
            // Only entity targets have a box to measure; every other target type falls through to
            // 0.
            if (target.TargetType == Target<Pres>.Type.Entity)
            {
                return GetRadius(target.Entity.Value);
            }

            return 0.0f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetRadius(Entity<Pres> entity)
        {
            BoxComponent boundingBox = null;

            if (boundingBox == null)
            {
                boundingBox = entity.GetComponent<BoxComponent>();
            }

            var extents = boundingBox.HalfExtent;
            // Only the X and Z half extents are used, so the box's height does not affect the
            // radius.
            var distance = (extents.XZ - new Core.Math.Point2D()).Length;
            return distance;
        }

        #endregion
    }
}
