/*
 * Names the quickcast modes; None is zero and therefore the default.
 */
namespace Carbon.Presentation.Data
{
    public enum QuickcastOptions
    {
        None = 0,
        Selfcast = 1,
        Quickcast = 2
    }
}
