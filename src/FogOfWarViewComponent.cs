/*
 * Presentation-side fog-of-war state for one entity: the current spotted substate plus memorable
 * and stealth flags, which the base class reads through its two overrides.
 */
using System.Runtime.CompilerServices;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public sealed class FogOfWarViewComponent : FogOfWarComponentBase<Pres, FogOfWarViewComponent>
    {
        public SpottedSubState CurrentSubState;

        private bool mMemorable;
        private bool mInStealthMode;

        public override bool EntityIsMemorable => mMemorable;
        public override bool EntityIsInStealthMode => mInStealthMode;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMemorable(bool memorable)
        {
            mMemorable = memorable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetInStealthMode(bool inStealthMode)
        {
            mInStealthMode = inStealthMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();
            // Release returns every field this class adds to None or false, so a reused component
            // starts hidden and unflagged.
            CurrentSubState = SpottedSubState.None;
            mMemorable = false;
            mInStealthMode = false;
        }
    }
}
