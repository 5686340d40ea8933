using Carbon.Core.Entities;

namespace Carbon.Presentation
{
    /// <summary>
    /// Links a presentation entity to the entity it is attached to, and the bone it hangs on.
    /// </summary>
    public sealed class ParentComponent
    {
        public Entity<Pres> Value;
        public int AttachBone;
    }
}
