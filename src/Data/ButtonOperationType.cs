/*
 * Chooses whether a button runs its ability or opens a sub menu.
 */
namespace Carbon.Presentation.Data
{
    public enum ButtonOperationType
    {
        Ability,
        Submenu
    }
}
