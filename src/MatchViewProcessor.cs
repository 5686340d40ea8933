/*
 * Presentation processor whose constructor, SetUp and TearDown do no work; it declares no fields
 * and overrides no handler methods.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public sealed class MatchViewProcessor : PresentationProcessorBase
    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatchViewProcessor()
        {
            // nothing
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {
            // nothing
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
            // nothing
        }

        #endregion
    }
}
