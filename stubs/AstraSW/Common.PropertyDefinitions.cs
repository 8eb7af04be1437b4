// Stand-in for the absent vendor framework: property definitions (IProperty, reflected and sub properties) and property providers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace AstraSW.Common.PropertyDefinitions
{
    public interface IProperty
    {
        string Name { get; }

        Type PropertyType { get; }

        bool IsReadOnly { get; }

        MetadataCollection Metadata { get; }

        object GetValue(object item);

        void SetValue(object item, object value);

        IProperty CloneWithForcedMetadata();
    }

    public interface IHaveAvailableProperties
    {
        IEnumerable<IProperty> AvailableProperties { get; }
    }

    public class PropertyWithDescriptor : IProperty
    {
        private PropertyInfo _info;

        public PropertyWithDescriptor(Type ownerType, string name, bool isObservable = true, bool isReadOnly = false, MetadataCollection metadata = null)
        {
            OwnerType = ownerType;
            Name = name;
            IsObservable = isObservable;
            Metadata = metadata ?? new MetadataCollection();
            if (isReadOnly)
                AstraSW.Common.Metadata.IsReadOnly[Metadata] = true;
        }

        public string Name { get; }

        public Type OwnerType { get; }

        public bool IsObservable { get; }

        public MetadataCollection Metadata { get; }

        public PropertyInfo PropertyInfo => _info ??= Find(OwnerType, Name);

        public Type PropertyType => PropertyInfo?.PropertyType ?? typeof(object);

        public bool IsReadOnly => AstraSW.Common.Metadata.IsReadOnly[Metadata] || PropertyInfo == null || !PropertyInfo.CanWrite || PropertyInfo.SetMethod == null || !PropertyInfo.SetMethod.IsPublic;

        public object GetValue(object item)
        {
            if (item == null)
                return null;
            var info = PropertyInfo;
            if (info == null || !info.DeclaringType.IsInstanceOfType(item))
                info = Find(item.GetType(), Name);
            return info?.GetValue(item);
        }

        public void SetValue(object item, object value)
        {
            if (item == null)
                return;
            var info = PropertyInfo;
            if (info == null || !info.DeclaringType.IsInstanceOfType(item))
                info = Find(item.GetType(), Name);
            info?.SetValue(item, value);
        }

        public IProperty CloneWithForcedMetadata()
        {
            return new PropertyWithDescriptor(OwnerType, Name, IsObservable, false, new MetadataCollection(Metadata, true));
        }

        public PropertyWithDescriptor AgregateMetadata(params IMetadataSetter[] setters)
        {
            foreach (var setter in setters)
                setter.Apply(Metadata);
            return this;
        }

        public override bool Equals(object obj)
        {
            return obj is PropertyWithDescriptor other && other.OwnerType == OwnerType && other.Name == Name && ReferenceEquals(other.Metadata.Inherited, Metadata.Inherited);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(OwnerType, Name);
        }

        public override string ToString()
        {
            return Name;
        }

        private static PropertyInfo Find(Type type, string name)
        {
            if (type == null)
                return null;
            var info = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
            if (info != null || !type.IsInterface)
                return info;
            return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }
    }

    public class SubProperty : IProperty
    {
        public SubProperty(IProperty parent, IProperty child, MetadataCollection metadata = null)
        {
            Parent = parent;
            Child = child;
            Metadata = metadata ?? new MetadataCollection(child.Metadata, true);
        }

        public IProperty Parent { get; }

        public IProperty Child { get; }

        public string Name => Parent.Name + "." + Child.Name;

        public Type PropertyType => Child.PropertyType;

        public bool IsReadOnly => AstraSW.Common.Metadata.IsReadOnly[Metadata] || Child.IsReadOnly;

        public MetadataCollection Metadata { get; }

        public object GetValue(object item)
        {
            var parentValue = Parent.GetValue(item);
            return parentValue == null ? null : Child.GetValue(parentValue);
        }

        public void SetValue(object item, object value)
        {
            var parentValue = Parent.GetValue(item);
            if (parentValue == null)
                return;
            Child.SetValue(parentValue, value);
            if (parentValue.GetType().IsValueType)
                Parent.SetValue(item, parentValue);
        }

        public IProperty CloneWithForcedMetadata()
        {
            return new SubProperty(Parent, Child, new MetadataCollection(Metadata, true));
        }

        public override bool Equals(object obj)
        {
            return obj is SubProperty other && Equals(other.Parent, Parent) && Equals(other.Child, Child);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Parent, Child);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class PropertyProvider
    {
        public bool IsValid(object item)
        {
            return item != null && DoIsValid(item);
        }

        public IEnumerable<IProperty> PropertiesOf(object item)
        {
            return IsValid(item) ? DoPropertiesOf(item) ?? Enumerable.Empty<IProperty>() : Enumerable.Empty<IProperty>();
        }

        protected virtual bool DoIsValid(object item)
        {
            return true;
        }

        protected virtual IEnumerable<IProperty> DoPropertiesOf(object item)
        {
            return (item as IHaveAvailableProperties)?.AvailableProperties ?? Enumerable.Empty<IProperty>();
        }
    }

    public class RegisterWeakEventGroupPropertiesProvider : PropertyProvider
    {
        public IList<PropertyProvider> PropertyProviders { get; } = new List<PropertyProvider>();

        protected override bool DoIsValid(object item)
        {
            return PropertyProviders.Any(p => p.IsValid(item));
        }

        protected override IEnumerable<IProperty> DoPropertiesOf(object item)
        {
            return PropertyProviders.Where(p => p.IsValid(item)).SelectMany(p => p.PropertiesOf(item)).ToArray();
        }
    }

    public static class Helper
    {
        public static PropertyWithDescriptor PropertyOf<T>(string name, bool isObservable = true, bool isReadOnly = false, object displayName = null)
        {
            var property = new PropertyWithDescriptor(typeof(T), name, isObservable, isReadOnly);
            if (displayName != null)
                AstraSW.Common.Metadata.Name[property.Metadata] = displayName;
            return property;
        }

        public static PropertyWithDescriptor PropertyOf<T>(Expression<Func<T, object>> property, MetadataCollection Metadata = null)
        {
            return new PropertyWithDescriptor(typeof(T), MemberName(property.Body), true, false, Metadata);
        }

        public static PropertyWithDescriptor PropertyOfReadOnly<T>(string name, object displayName, MetadataCollection metadata = null)
        {
            var property = new PropertyWithDescriptor(typeof(T), name, true, true, metadata);
            if (displayName != null)
                AstraSW.Common.Metadata.Name[property.Metadata] = displayName;
            return property;
        }

        public static SubProperty SubProperty(this IProperty parent, IProperty child)
        {
            return new SubProperty(parent, child);
        }

        public static IProperty WithForcedMetadata(IProperty property)
        {
            return new ForcedMetadataProperty(property);
        }

        // The object that holds the property's value on the item: for a sub-property, its parents' value, down to the last child.
        public static object OwnerOf(this IProperty property, object item)
        {
            for (var sub = property as SubProperty; sub != null && item != null; sub = sub.Child as SubProperty)
                item = sub.Parent.GetValue(item);
            return item;
        }

        // Read-only on this item: by the property itself, or by the flag set for the type of the object that holds its value, in the given place.
        public static bool IsReadOnlyOn(this IProperty property, object item, object context = null)
        {
            var owner = property.OwnerOf(item);
            return property.IsReadOnly || AstraSW.Common.Metadata.IsReadOnly.GetValue(property.Metadata, owner == null ? null : owner.GetType(), context);
        }

        private static string MemberName(Expression body)
        {
            while (body is UnaryExpression unary)
                body = unary.Operand;
            return (body as MemberExpression)?.Member.Name ?? throw new ArgumentException("The expression must name a property.");
        }

        private sealed class ForcedMetadataProperty : IProperty
        {
            private readonly IProperty _inner;

            public ForcedMetadataProperty(IProperty inner)
            {
                _inner = inner;
                Metadata = new MetadataCollection(inner.Metadata, true);
            }

            public string Name => _inner.Name;

            public Type PropertyType => _inner.PropertyType;

            public bool IsReadOnly => AstraSW.Common.Metadata.IsReadOnly[Metadata] || _inner.IsReadOnly;

            public MetadataCollection Metadata { get; }

            public object GetValue(object item) => _inner.GetValue(item);

            public void SetValue(object item, object value) => _inner.SetValue(item, value);

            public IProperty CloneWithForcedMetadata() => new ForcedMetadataProperty(this);

            public override string ToString() => Name;
        }
    }
}
