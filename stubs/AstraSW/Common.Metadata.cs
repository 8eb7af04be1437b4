// Stand-in for the absent vendor framework: metadata collections and the Metadata keys (Metadata.Name[meta] = v, Metadata.Name.Set casts).
using System;
using System.Collections.Generic;
using AstraSW.Common.Qualities;

namespace AstraSW.Common
{
    public class MetadataCollection : Dictionary<object, object>
    {
        public MetadataCollection()
        {
        }

        public MetadataCollection(bool isForced)
        {
            IsForced = isForced;
        }

        public MetadataCollection(MetadataCollection inherited, bool isForced = true)
        {
            Inherited = inherited;
            IsForced = isForced;
        }

        public bool IsForced { get; }

        public MetadataCollection Inherited { get; }

        /// <summary>
        /// A missing key gives the inherited collection's value or null, whereas the base
        /// Dictionary indexer throws KeyNotFoundException. This indexer hides the base one rather
        /// than overriding it, so code that holds the collection as a Dictionary or IDictionary
        /// gets the throwing base lookup and never sees inherited entries.
        /// </summary>
        public new object this[object key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                    return value;
                return Inherited?[key];
            }
            set { base[key] = value; }
        }

        /// <summary>
        /// This also hides the base method rather than overriding it, so a call through a
        /// Dictionary reference checks only this collection's own entries.
        /// </summary>
        public new bool ContainsKey(object key)
        {
            return base.ContainsKey(key) || (Inherited != null && Inherited.ContainsKey(key));
        }

        public bool TryGetInherited(object key, out object value)
        {
            if (TryGetValue(key, out value))
                return true;
            if (Inherited != null)
                return Inherited.TryGetInherited(key, out value);
            value = null;
            return false;
        }
    }

    public interface IMetadataKey<TValue, TContext>
    {
        TValue this[MetadataCollection metadata] { get; set; }
    }

    public interface IMetadataSetter
    {
        void Apply(MetadataCollection metadata);
    }

    public class MetadataKey<T> : IMetadataKey<T, object>
    {
        public MetadataKey(string name, T defaultValue = default)
        {
            KeyName = name;
            DefaultValue = defaultValue;
        }

        public string KeyName { get; }

        public T DefaultValue { get; }

        public object Key => this;

        public T this[MetadataCollection metadata]
        {
            get { return GetValue(metadata); }
            set { SetValue(metadata, value); }
        }

        public void SetValue(MetadataCollection metadata, T value, Type type = null, object context = null)
        {
            metadata[KeyFor(type, context)] = value;
        }

        public T GetValue(MetadataCollection metadata, Type type = null, object context = null)
        {
            if (metadata == null)
                return DefaultValue;
            for (var t = type; t != null; t = t.BaseType)
            {
                if (context != null && metadata.TryGetInherited(KeyFor(t, context), out var v1))
                    return (T)v1;
                if (metadata.TryGetInherited(KeyFor(t, null), out var v2))
                    return (T)v2;
            }
            if (context != null && metadata.TryGetInherited(KeyFor(null, context), out var v3))
                return (T)v3;
            if (metadata.TryGetInherited(this, out var v4))
                return (T)v4;
            return DefaultValue;
        }

        private object KeyFor(Type type, object context)
        {
            return type == null && context == null ? this : (object)new ContextKey(this, type, context);
        }

        public override string ToString()
        {
            return KeyName;
        }

        private sealed class ContextKey
        {
            private readonly object _key;
            private readonly Type _type;
            private readonly object _context;

            public ContextKey(object key, Type type, object context)
            {
                _key = key;
                _type = type;
                _context = context;
            }

            public override bool Equals(object obj)
            {
                return obj is ContextKey other && ReferenceEquals(_key, other._key) && _type == other._type && Equals(_context, other._context);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(_key, _type, _context);
            }
        }
    }

    public abstract class MetadataKeys
    {
        public sealed class Name : MetadataKey<object>
        {
            public Name() : base("Name") { }

            public struct Set : IMetadataSetter
            {
                private readonly object _value;

                public Set(object value) { _value = value; }

                public static implicit operator Set(string value) => new Set(value);

                public void Apply(MetadataCollection metadata) => Metadata.Name[metadata] = _value;
            }
        }

        public sealed class Group : MetadataKey<string>
        {
            public Group() : base("Group") { }

            public struct Set : IMetadataSetter
            {
                private readonly string _value;

                public Set(string value) { _value = value; }

                public static implicit operator Set(string value) => new Set(value);

                public void Apply(MetadataCollection metadata) => Metadata.Group[metadata] = _value;
            }
        }

        public sealed class Quality : MetadataKey<IQuality>
        {
            public Quality() : base("Quality") { }

            public struct Set : IMetadataSetter
            {
                private readonly IQuality _value;

                public Set(IQuality value) { _value = value; }

                public static implicit operator Set(Quality<double> value) => new Set(value);

                public void Apply(MetadataCollection metadata) => Metadata.Quality[metadata] = _value;
            }
        }

        public sealed class IsEnabled : MetadataKey<bool>
        {
            public IsEnabled() : base("IsEnabled", true) { }
        }

        public sealed class IsReadOnly : MetadataKey<bool>
        {
            public IsReadOnly() : base("IsReadOnly") { }
        }

        public sealed class IsReadOnlyValue : MetadataKey<bool>
        {
            public IsReadOnlyValue() : base("IsReadOnlyValue") { }
        }

        public sealed class IsReadOnlyValueAccess : MetadataKey<bool>
        {
            public IsReadOnlyValueAccess() : base("IsReadOnlyValueAccess") { }
        }

        public sealed class UseCustomControl : MetadataKey<bool>
        {
            public UseCustomControl() : base("UseCustomControl", true) { }
        }

        public sealed class NumberFormat : MetadataKey<string>
        {
            public NumberFormat() : base("NumberFormat") { }
        }
    }

    public abstract class Metadata : MetadataKeys
    {
        public static new readonly Name Name = new Name();
        public static new readonly Group Group = new Group();
        public static new readonly Quality Quality = new Quality();
        public static new readonly IsEnabled IsEnabled = new IsEnabled();
        public static new readonly IsReadOnly IsReadOnly = new IsReadOnly();
        public static new readonly IsReadOnlyValue IsReadOnlyValue = new IsReadOnlyValue();
        public static new readonly IsReadOnlyValueAccess IsReadOnlyValueAccess = new IsReadOnlyValueAccess();
        public static new readonly UseCustomControl UseCustomControl = new UseCustomControl();
        public static new readonly NumberFormat NumberFormat = new NumberFormat();
    }
}
