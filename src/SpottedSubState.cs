using System;

namespace Carbon.Presentation
{
    /// <summary>
    /// How a spotted entity is drawn: whether its view shows, and whether its buffs show or are
    /// hidden, as with a stealthed or revealed entity.
    /// </summary>
    [Flags]
    public enum SpottedSubState
    {
        None = 0,
        ShowView = 1,
        ShowBuffs = 2,
        HideBuffs = 4
    }
}
