using System.Collections.Generic;

namespace Carbon.Presentation.Tags
{
    /// <summary>
    /// The tags a presentation entity has.
    /// </summary>
    public struct PresenceTagsComponent
    {
        public HashSet<string> Tags;
    }
}
