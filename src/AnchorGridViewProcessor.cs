/*
 * Presentation processor whose constructor, SetUp and TearDown do no work; it overrides no handler
 * methods and keeps no state of its own.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public sealed class AnchorGridViewProcessor : PresentationProcessorBase
    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AnchorGridViewProcessor()
        {
        }

        #endregion

        #region Advanced Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
            // nothing
        }

        #endregion
    }
}
