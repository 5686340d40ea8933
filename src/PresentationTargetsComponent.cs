/*
 * A value type holding a list reference, so copies share the target list, while FaceTarget set on
 * a copy stays on that copy.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Presentation
{
    /// <summary>
    /// The targets an entity has nominated, at most MaxTargets of them: when full, a cyclic
    /// allocation replaces its oldest nomination and any other refuses the new one.
    /// </summary>
    public struct PresentationTargetsComponent
    {
        private readonly List<Entity<Pres>> mTargets;

        public int MaxTargets { [MethodImpl(MethodImplOptions.NoInlining)] get; }
        public bool CyclicTargetAllocation { [MethodImpl(MethodImplOptions.NoInlining)] get; }
        public bool FaceTarget { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IReadOnlyList<Entity<Pres>> Targets => mTargets;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PresentationTargetsComponent(int maxTargets, bool cyclicTargetAllocation)
        {
            mTargets = new List<Entity<Pres>>(maxTargets);
            MaxTargets = maxTargets;
            CyclicTargetAllocation = cyclicTargetAllocation;
            FaceTarget = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NominateTarget(Entity<Pres> target, bool add)
        {
            if (!add)
            {
                // Removing a target that is not in the list changes nothing.
                mTargets.Remove(target);
                return;
            }

            // When full, with MaxTargets 2 and cyclic allocation, [a, b] plus c becomes [b, c],
            // and without it c is dropped. The Count check keeps a limit of 0 from removing from
            // an empty list.
            if (mTargets.Count >= MaxTargets)
            {
                if (!CyclicTargetAllocation || mTargets.Count == 0)
                    return;

                mTargets.RemoveAt(0);
            }

            mTargets.Add(target);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFacing(bool faceTarget)
        {
            FaceTarget = faceTarget;
        }
    }
}
