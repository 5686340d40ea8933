// Stand-in for the game engine (not part of this project): attribute annotations, data objects and references, the
// attribute database, validation, and the keyed collections of the data classes. Also the one LitJson attribute the
// files use, which the LitJson package does not have. Only the members the presentation code, the example and the
// tests call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Carbon.Attributes
{
    public abstract class ObjectBase { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class AttributeTypeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyMetadataAttribute : Attribute
    {
        public PropertyMetadataAttribute(bool visible, string name = null, string category = null, string description = null) { }
    }

    public sealed class RequiredReferenceAttribute : Attribute { }
    public sealed class RequiredStringAttribute : Attribute { }
    public sealed class ExternalSourceAttribute : Attribute { }
    public sealed class DirectCopyOnMigrationAttribute : Attribute { }

    public sealed class ValueRangeAttribute : Attribute
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }

    public sealed class StreamableAssetTypePropertyAttribute : Attribute
    {
        public string AssetBundleSubPath { get; set; }
    }

    public sealed class RestrictedEnumViewAttribute : Attribute
    {
        public enum RestrictionType { ExactMatch }
        public RestrictedEnumViewAttribute(RestrictionType restriction, Type enumType, params object[] hiddenValues) { }
    }
}

namespace LitJson
{
    public sealed class JsonIgnore : Attribute
    {
        public const int Both = 3;
        public JsonIgnore(int direction) { }
    }
}

namespace Carbon.Core.Utility
{
    public interface IPostProcessed
    {
        void OnLoad(IAttributeDatabase attributeDB);
    }
}

namespace Carbon.Core
{
    public class Reference<T> where T : class
    {
        public T Value { get; set; }
        public bool IsInvalid => Value == null;
    }

    public interface IAttributeDatabase { }

    /// <summary>Loads data objects: runs each one's post-load step as it is added.</summary>
    public sealed class AttributeDatabase : IAttributeDatabase
    {
        public void Add(Attributes.ObjectBase obj) => (obj as Utility.IPostProcessed)?.OnLoad(this);
    }

    public sealed class ValidationLogEntry
    {
        public ValidationLogEntry(string message) { Message = message; }
        public string Message { get; }
        public override string ToString() => Message;
    }

    public sealed class ValidationResult
    {
        public ValidationResult(ValidationLogEntry[] logEntries) { LogEntries = logEntries ?? Array.Empty<ValidationLogEntry>(); }

        public ValidationLogEntry[] LogEntries { get; }
        public bool IsValid => LogEntries.Length == 0;

        public static ValidationResult CreateValid(object validator, object obj) => new ValidationResult(null);
        public static ValidationResult CreateInvalid(object validator, object obj, string message) => new ValidationResult(new[] { new ValidationLogEntry(message) });
    }

    public interface IAttributeValidator
    {
        Type ValidatedType { get; }
        ValidationResult Validate(IAttributeDatabase attributeDb, object obj);
    }

    public abstract class AttributeValidatorBase<T> : IAttributeValidator
    {
        public Type ValidatedType => typeof(T);
        public abstract ValidationResult Validate(IAttributeDatabase attributeDb, T obj);
        ValidationResult IAttributeValidator.Validate(IAttributeDatabase attributeDb, object obj) => Validate(attributeDb, (T)obj);
    }

    /// <summary>Runs the registered validators whose type the object is.</summary>
    public sealed class ValidationService
    {
        private readonly List<IAttributeValidator> mValidators = new List<IAttributeValidator>();
        private readonly IAttributeDatabase mAttributeDb;

        public ValidationService(IAttributeDatabase attributeDb) { mAttributeDb = attributeDb; }

        public void Register(IAttributeValidator validator) => mValidators.Add(validator);

        public List<ValidationResult> Validate(object obj) =>
            mValidators.FindAll(v => v.ValidatedType.IsInstanceOfType(obj)).ConvertAll(v => v.Validate(mAttributeDb, obj));
    }

    public struct StreamableAssetDescriptor
    {
        public string Path;
    }

    public struct Colour { }

    [Flags]
    public enum DiplomacyState { None = 0, Self = 1, Ally = 2, Neutral = 4, Enemy = 8 }

    public enum EntityCapability { None, Detector }

    public struct HotkeyConfigData
    {
        public string Key;
    }

    public static class Constants
    {
        public static class StandardAttribute
        {
            public const string TagConfig = "tag_config";
        }
    }
}

namespace Carbon.Core.Collections
{
    public class Collection<T> : List<T>
    {
        public Collection() { }
        public Collection(int capacity) : base(capacity) { }
        public static Collection<T> Create() => new Collection<T>();
    }

    /// <summary>Items in insertion order, each found by its key; a second item with a key already held throws.</summary>
    public abstract class KeyedCollection<TKey, TItem> : IEnumerable<TItem>
    {
        public const int kDefaultCapacity = 8;

        private readonly List<TItem> mItems = new List<TItem>();
        private readonly Dictionary<TKey, TItem> mByKey = new Dictionary<TKey, TItem>();

        protected abstract TKey GetKeyForItem(TItem item);

        public TItem this[TKey key] => mByKey[key];

        public void Add(TItem item)
        {
            mByKey.Add(GetKeyForItem(item), item);
            mItems.Add(item);
        }

        public bool TryGetValue(TKey key, out TItem item) => mByKey.TryGetValue(key, out item);

        public IEnumerator<TItem> GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
