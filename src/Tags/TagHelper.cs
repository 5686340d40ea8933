using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation.Tags
{
    public static class TagHelper
    {
        /// <summary>
        /// Adds the added tags, then removes the removed ones, so a tag in both lists ends up
        /// removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyTagModifications(ref PresenceTagsComponent tags, TagConfigAttributes config, string[] addTags, string[] removeTags)
        {
            tags.Tags ??= new HashSet<string>();
            tags.Tags.UnionWith(addTags ?? System.Array.Empty<string>());
            tags.Tags.ExceptWith(removeTags ?? System.Array.Empty<string>());
        }
    }
}
