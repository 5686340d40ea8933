/*
 * Chooses whether a per-player stat change adds to the slot value or replaces it.
 */
namespace Carbon.Presentation
{
    public enum StatModificationOperation
    {
        Add,
        Set
    }
}
