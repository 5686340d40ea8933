namespace Carbon.Presentation
{
    /// <summary>
    /// The presentation world. Its ID is the one entity id of both worlds: a presentation twin
    /// carries the id of its simulation entity.
    /// </summary>
    public sealed class Pres
    {
        public readonly record struct ID(int Value)
        {
            public override string ToString() => Value.ToString();
        }
    }
}
