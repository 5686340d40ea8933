using Carbon.Attributes;

namespace Carbon.Presentation
{
    /// <summary>
    /// Provides a value, the value of which is resolved based on some data in <typeparamref name="TFromObject"/>.
    /// </summary>
    public abstract class ValueProviderBase<TValue, TFromObject> : ObjectBase
    {
        /// <summary>
        /// Implementations decide how a value is taken from the source object; the base adds no
        /// caching or null handling.
        /// </summary>
        public abstract TValue ProvideValue(TFromObject o);
    }
}
