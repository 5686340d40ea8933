using Carbon.Attributes;
using Carbon.Simulation;

namespace Carbon.Presentation.Tags
{
    /// <summary>
    /// The blueprint's tag block; an entity whose signal carries none keeps its tags as they are.
    /// </summary>
    [AttributeType]
    public sealed class TagConfigAttributes : EntityBlueprintElement
    {
    }
}
