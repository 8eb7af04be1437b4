// Stand-in for the absent vendor framework: notifying lists, translating collections, dynamic properties and resource values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;

namespace AstraSW.Common.Collections
{
    public interface IChildren<T>
    {
        IEnumerable<T> Children { get; }
    }

    public interface IChildrenWritable<T> : IChildren<T>
    {
        new IList<T> Children { get; }
    }

    public interface IParent<T>
    {
        T Parent { get; }
    }

    public interface IParentWritable<T> : IParent<T>
    {
        new T Parent { get; set; }
    }

    public interface INotifyChangedList<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }

    public interface INotifyChangeList<T> : INotifyChangedList<T>, ISuppressChangeNotifications, ICloneable
    {
    }

    public class NotifyChangeList<T> : NotifyPropertyChange, INotifyChangeList<T>, IList, ISerializable
    {
        private List<T> _items = new List<T>();
        private readonly bool _watchItems;

        public NotifyChangeList()
            : this(true)
        {
        }

        public NotifyChangeList(bool watchItems)
        {
            _watchItems = watchItems;
        }

        public NotifyChangeList(IEnumerable<T> items, bool watchItems = true)
            : this(watchItems)
        {
            foreach (var item in items)
            {
                _items.Add(item);
                Watch(item, true);
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                var old = _items[index];
                Watch(old, false);
                _items[index] = value;
                Watch(value, true);
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public void Add(T item)
        {
            Insert(_items.Count, item);
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            Watch(item, true);
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            var index = _items.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            Watch(item, false);
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            foreach (var item in _items)
                Watch(item, false);
            _items.Clear();
            OnItemsReset();
        }

        public bool Contains(T item) => _items.Contains(item);

        public int IndexOf(T item) => _items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        public void OnItemsReset()
        {
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual void Serialize(ISerializationData data)
        {
            var serializatorType = typeof(Serializator);
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var nested = type.GetNestedType("Serializator", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly);
                if (nested != null && typeof(ISerializator).IsAssignableFrom(nested))
                {
                    serializatorType = nested.ContainsGenericParameters ? nested.MakeGenericType(type.GetGenericArguments()) : nested;
                    break;
                }
            }
            ((ISerializator)global::System.Activator.CreateInstance(serializatorType)).Serialize(this, data);
        }

        protected override object DoClone()
        {
            var clone = (NotifyChangeList<T>)base.DoClone();
            clone.CollectionChanged = null;
            clone._items = new List<T>();
            foreach (var item in _items)
            {
                var copy = AstraSW.Common.Helper.CloneOrDefault(item);
                clone._items.Add(copy);
                clone.Watch(copy, true);
            }
            return clone;
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (AreChangeNotificationsSuppressed)
                return;
            OnCollectionChanged(e);
        }

        private void Watch(T item, bool register)
        {
            if (_watchItems && item is INotifyPropertyChanged)
                RegisterSubChange(register, item, "Item[]");
        }

        bool IList.IsFixedSize => false;

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => this;

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        int IList.Add(object value)
        {
            Add((T)value);
            return _items.Count - 1;
        }

        bool IList.Contains(object value) => value is T t ? Contains(t) : value == null && Contains(default);

        int IList.IndexOf(object value) => value is T t ? IndexOf(t) : -1;

        void IList.Insert(int index, object value) => Insert(index, (T)value);

        void IList.Remove(object value)
        {
            if (value is T t)
                Remove(t);
        }

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

        public class Activator : IObjectActivator
        {
            private readonly Func<int, IDeserializationData, object> _createList;
            private readonly Func<int, IDeserializationData, T[]> _createArray;

            public Activator()
                : this((count, data) => new NotifyChangeList<T>(), (count, data) => new T[count])
            {
            }

            public Activator(Func<int, IDeserializationData, object> createList, Func<int, IDeserializationData, T[]> createArray)
            {
                _createList = createList;
                _createArray = createArray;
            }

            public virtual bool CanFillProperties => true;

            public virtual object CreateObject(IDeserializationData data)
            {
                var items = ReadItems(data);
                return _createList(data.GetPropertyValue<int>("Count", items.Length), data);
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var list = (IList<T>)item;
                var items = ReadItems(data);
                for (var i = 0; i < items.Length; i++)
                {
                    if (i < list.Count)
                        list[i] = items[i];
                    else
                        list.Add(items[i]);
                }
            }

            private T[] ReadItems(IDeserializationData data)
            {
                var raw = data.GetPropertyValue("Items") as IEnumerable;
                var source = raw == null ? new List<object>() : raw.Cast<object>().ToList();
                var result = _createArray(source.Count, data);
                for (var i = 0; i < source.Count; i++)
                    result[i] = (T)source[i];
                return result;
            }
        }

        public class Serializator : ISerializator
        {
            public virtual void Serialize(object item, ISerializationData data)
            {
                var items = ((IEnumerable<T>)item).ToArray();
                data.AddValueType(items.Length, "Count");
                data.AddArray(items, "Items");
            }
        }
    }

    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private bool _suppress;

        public ObservableCollectionEx()
        {
        }

        public void SetFrom(IEnumerable<T> items)
        {
            var list = items.ToList();
            _suppress = true;
            try
            {
                Items.Clear();
                foreach (var item in list)
                    Items.Add(item);
            }
            finally
            {
                _suppress = false;
            }
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppress)
                base.OnCollectionChanged(e);
        }
    }

    public class ParentChildrenList<T> : ObservableCollection<T> where T : class, IParentWritable<T>
    {
        private readonly T _parent;

        public ParentChildrenList(T parent)
        {
            _parent = parent;
        }

        protected override void InsertItem(int index, T item)
        {
            if (item != null)
                item.Parent = _parent;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            if (old != null && ReferenceEquals(old.Parent, _parent))
                old.Parent = null;
            if (item != null)
                item.Parent = _parent;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            if (old != null && ReferenceEquals(old.Parent, _parent))
                old.Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var old in this)
            {
                if (old != null && ReferenceEquals(old.Parent, _parent))
                    old.Parent = null;
            }
            base.ClearItems();
        }
    }

    public class TranslatingObservableCollection<TSource, T> : ObservableCollection<T>
    {
        private IEnumerable _items;

        // A derived collection passes null and sets Items once it is set up itself, as OnItemsChanged may rely on it.
        public TranslatingObservableCollection(IEnumerable items)
        {
            if (items != null)
                Items = items;
        }

        public new IEnumerable Items
        {
            get { return _items; }
            set
            {
                if (_items is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= OnSourceCollectionChanged;
                _items = value;
                if (_items is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += OnSourceCollectionChanged;
                OnItemsChanged(_items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public virtual T TranslateItem(TSource item)
        {
            return (T)(object)item;
        }

        protected virtual void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (var i = 0; i < e.NewItems.Count; i++)
                        Insert(e.NewStartingIndex + i, TranslateItem((TSource)e.NewItems[i]));
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    for (var i = 0; i < e.OldItems.Count; i++)
                        RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
                    for (var i = 0; i < e.NewItems.Count; i++)
                        this[e.NewStartingIndex + i] = TranslateItem((TSource)e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0:
                    Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    Clear();
                    if (_items != null)
                    {
                        foreach (var item in _items)
                            Add(TranslateItem((TSource)item));
                    }
                    break;
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsChanged(sender, e);
        }
    }

    public class DelegateTranslatingObservableCollection<TSource, T> : TranslatingObservableCollection<TSource, T>
    {
        private readonly Func<TSource, T> _translate;

        public DelegateTranslatingObservableCollection(IEnumerable items, Func<TSource, T> translate)
            : base(null)
        {
            _translate = translate;
            Items = items;
        }

        public override T TranslateItem(TSource item)
        {
            return _translate(item);
        }
    }

    // Text names a registered dynamic property by its name, so a binding path can index a value by it.
    [TypeConverter(typeof(DynamicPropertyNameConverter))]
    public class DynamicProperty
    {
        private static readonly List<DynamicProperty> _registered = new List<DynamicProperty>();
        private IProperty _asProperty;

        private DynamicProperty(string name, Type propertyType, Type ownerType, object defaultValue, bool isUnset, bool inherits, bool isSerializable,
            Func<DynamicProperties, object, object> coerceValue, Action<DynamicProperties, object, object> valueChanged)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            DefaultValue = defaultValue;
            IsUnset = isUnset;
            Inherits = inherits;
            IsSerializable = isSerializable;
            CoerceValue = coerceValue;
            ValueChanged = valueChanged;
            Metadata = new MetadataCollection();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public Type PropertyType { get; }

        public Type OwnerType { get; }

        public object DefaultValue { get; }

        public bool IsUnset { get; }

        public bool Inherits { get; }

        public bool IsSerializable { get; }

        public Func<DynamicProperties, object, object> CoerceValue { get; }

        public Action<DynamicProperties, object, object> ValueChanged { get; }

        public MetadataCollection Metadata { get; }

        public static DynamicProperty Register<T>(string name, Type ownerType, T defaultValue = default, bool inherits = false, bool isSerializable = true,
            Func<DynamicProperties, object, object> coerceValue = null, Action<DynamicProperties, object, object> valueChanged = null)
        {
            return Add(new DynamicProperty(name, typeof(T), ownerType, defaultValue, false, inherits, isSerializable, coerceValue, valueChanged));
        }

        public static DynamicProperty RegisterUnset<T>(string name, Type ownerType, bool inherits = false, bool isSerializable = true)
        {
            return Add(new DynamicProperty(name, typeof(T), ownerType, default(T), true, inherits, isSerializable, null, null));
        }

        public static DynamicProperty Find(string name)
        {
            lock (_registered)
                return _registered.FirstOrDefault(p => p.Name == name);
        }

        public IProperty AsProperty()
        {
            return _asProperty ??= new DynamicPropertyAdapter(this);
        }

        internal void RaisePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        public override string ToString()
        {
            return Name;
        }

        private static DynamicProperty Add(DynamicProperty property)
        {
            lock (_registered)
                _registered.Add(property);
            return property;
        }

        private sealed class DynamicPropertyAdapter : IProperty
        {
            private readonly DynamicProperty _property;

            public DynamicPropertyAdapter(DynamicProperty property)
            {
                _property = property;
            }

            public string Name => _property.Name;

            public Type PropertyType => _property.PropertyType;

            public bool IsReadOnly => AstraSW.Common.Metadata.IsReadOnly[_property.Metadata];

            public MetadataCollection Metadata => _property.Metadata;

            public object GetValue(object item)
            {
                return Resolve(item)?[_property];
            }

            public void SetValue(object item, object value)
            {
                Resolve(item)?.SetValue(_property, value);
            }

            public IProperty CloneWithForcedMetadata()
            {
                return PropertyDefinitions.Helper.WithForcedMetadata(this);
            }

            private static DynamicProperties Resolve(object item)
            {
                if (item is DynamicProperties properties)
                    return properties;
                return item?.GetType().GetProperty("DP")?.GetValue(item) as DynamicProperties;
            }
        }
    }

    public interface IHaveDynamicProperties
    {
        DynamicProperties DP { get; }
        T Value<T>(DynamicProperty property);
        void SetValue(DynamicProperty property, object value, bool registerSubChange = true);
        void ClearValue(DynamicProperty property, bool notify = true);
    }

    internal sealed class DynamicPropertyNameConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string name)
                return DynamicProperty.Find(name) ?? throw new ArgumentException("No dynamic property is registered as " + name + ".");
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class DynamicProperties : NotifyPropertyChange, ISerializable, IHaveAvailableProperties, IHaveDynamicProperties
    {
        private const string SerializationPrefix = "DP.";
        private Dictionary<DynamicProperty, object> _values = new Dictionary<DynamicProperty, object>();

        public DynamicProperties DP => this;

        public object this[DynamicProperty property]
        {
            get { return GetValue(property); }
            set { SetValue(property, value); }
        }

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get { return _values.Keys.Select(p => p.AsProperty()).ToArray(); }
        }

        public object GetValue(DynamicProperty property)
        {
            return _values.TryGetValue(property, out var value) ? value : property.DefaultValue;
        }

        public dynamic Value(DynamicProperty property)
        {
            return GetValue(property);
        }

        public T Value<T>(DynamicProperty property)
        {
            var value = GetValue(property);
            return value is T typed ? typed : default;
        }

        public bool Contains(DynamicProperty property)
        {
            return _values.ContainsKey(property);
        }

        // Changes of a value set with registerSubChange reach this object's listeners as
        // sub-changes named after the property.
        public void SetValue(DynamicProperty property, object value, bool registerSubChange = true)
        {
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);
            var old = GetValue(property);
            var had = _values.ContainsKey(property);
            _values[property] = value;
            RegisterSubChange(false, old, property.Name);
            if (registerSubChange)
                RegisterSubChange(true, value, property.Name);
            if (!had)
                OnPropertyChanged("AvailableProperties");
            if (!Equals(old, value))
                RaiseDynamicChanged(property, value, old);
        }

        public void ClearValue(DynamicProperty property, bool notify = true)
        {
            if (!_values.TryGetValue(property, out var old))
                return;
            _values.Remove(property);
            RegisterSubChange(false, old, property.Name);
            OnPropertyChanged("AvailableProperties");
            var value = property.DefaultValue;
            if (notify && !Equals(old, value))
                RaiseDynamicChanged(property, value, old);
        }

        public void CopyTo(DynamicProperties target)
        {
            foreach (var pair in _values.ToArray())
                target.SetValue(pair.Key, pair.Value);
        }

        public void NotifyAvailablePropertiesChanged()
        {
            OnPropertyChanged("AvailableProperties");
        }

        public virtual void Serialize(ISerializationData data)
        {
            foreach (var pair in _values.Where(p => p.Key.IsSerializable))
                data.Add(pair.Value, SerializationPrefix + pair.Key.Name);
        }

        protected virtual void DoOnPropertyChanged(DynamicProperty property, object newValue, object oldValue)
        {
            var args = new PropertyChangedEventArgs(property, newValue, oldValue);
            DoOnPropertyChanged(args);
            property.ValueChanged?.Invoke(this, newValue, oldValue);
            property.RaisePropertyChanged(this, args);
        }

        protected override object DoClone()
        {
            var clone = (DynamicProperties)base.DoClone();
            clone._values = new Dictionary<DynamicProperty, object>(_values);
            return clone;
        }

        private void RaiseDynamicChanged(DynamicProperty property, object newValue, object oldValue)
        {
            if (!AreChangeNotificationsSuppressed)
                DoOnPropertyChanged(property, newValue, oldValue);
        }

        public class PropertyChangedEventArgs : Events.PropertyChangedEventArgs
        {
            public PropertyChangedEventArgs(DynamicProperty property, object newValue, object oldValue)
                : base(property.Name, newValue, oldValue)
            {
                Property = property;
            }

            public DynamicProperty Property { get; }
        }

        public class Activator : IObjectActivator
        {
            public virtual bool CanFillProperties => true;

            public virtual object CreateObject(IDeserializationData data)
            {
                return new DynamicProperties();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var target = (DynamicProperties)item;
                foreach (var name in data.PropertyNames.Where(n => n.StartsWith(SerializationPrefix, StringComparison.Ordinal)).ToArray())
                {
                    var property = DynamicProperty.Find(name.Substring(SerializationPrefix.Length));
                    if (property != null)
                    {
                        target._values[property] = data.GetPropertyValue(name);
                        target.RegisterSubChange(true, target._values[property], property.Name);
                    }
                }
            }
        }
    }

    public abstract class ResourceValueBase<T> : ISerializable
    {
        protected ResourceValueBase(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public T Value => GetValue(CultureInfo.CurrentUICulture);

        protected virtual ResourceManager ResourceManager => AstraSW.Common.Properties.Resources.ResourceManager;

        public T GetValue(CultureInfo culture)
        {
            var value = ResourceManager?.GetObject(Name, culture);
            if (value is T typed)
                return typed;
            return Name is T name ? name : default;
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.AddReferenceType(Name, "Name");
        }

        public override string ToString()
        {
            var value = Value;
            return value == null ? Name : value.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceValueBase<T> other && other.GetType() == GetType() && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode();
        }

        public abstract class Activator : IObjectActivator
        {
            public virtual bool CanFillProperties => false;

            public virtual object CreateObject(IDeserializationData data)
            {
                return DoCreateObject(data.GetPropertyValue<string>("Name", null));
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
            }

            protected abstract ResourceValueBase<T> DoCreateObject(string name);
        }
    }

    public class ResourceValue<T> : ResourceValueBase<T>
    {
        public ResourceValue(string name)
            : base(name)
        {
        }

        protected override ResourceManager ResourceManager => AstraSW.Common.Properties.Resources.ResourceManager;

        public new class Activator : ResourceValueBase<T>.Activator
        {
            protected override ResourceValueBase<T> DoCreateObject(string name)
            {
                return new ResourceValue<T>(name);
            }
        }
    }

    public static class Helper
    {
        public static void Swap<T>(this IList<T> list, int first, int second)
        {
            var item = list[first];
            list[first] = list[second];
            list[second] = item;
        }

        public static IEnumerable<TResult> Select<TResult>(this IEnumerable source, Func<object, TResult> selector)
        {
            foreach (var item in source)
                yield return selector(item);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static bool AddNotContained<T>(this ICollection<T> collection, T item)
        {
            if (collection.Contains(item))
                return false;
            collection.Add(item);
            return true;
        }

        public static void AddNotContained<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToArray())
                AddNotContained(collection, item);
        }

        public static void Add<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToArray())
                collection.Add(item);
        }

        public static void Remove<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToArray())
                collection.Remove(item);
        }

        public static bool Remove<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            var matches = collection.Where(predicate).ToArray();
            foreach (var item in matches)
                collection.Remove(item);
            return matches.Length > 0;
        }

        public static void SetFrom<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            var list = items.ToList();
            foreach (var item in collection.Where(i => !list.Contains(i)).ToArray())
                collection.Remove(item);
            foreach (var item in list)
            {
                if (!collection.Contains(item))
                    collection.Add(item);
            }
        }

        public static IEnumerable<T> Except<T>(this IEnumerable<T> items, params T[] excluded)
        {
            return Enumerable.Except(items, excluded);
        }

        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> items) where T : class
        {
            return items.Where(i => i != null);
        }

        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        public static TValue Value<TKey, TValue>(this IDictionary<TKey, object> dictionary, TKey key, TValue defaultValue = default)
        {
            return dictionary != null && dictionary.TryGetValue(key, out var value) && value is TValue typed ? typed : defaultValue;
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> items, params T[] more)
        {
            return Enumerable.Concat(items, more);
        }

        public static string Concat(this IEnumerable<string> items, string separator = ", ")
        {
            return string.Join(separator, items.Where(s => !string.IsNullOrEmpty(s)));
        }

        public static object Clone(object item)
        {
            return item is ICloneable cloneable ? cloneable.Clone() : item;
        }

        public static void SetFromWithCast<T, TSource>(this ObservableCollectionEx<T> collection, IEnumerable<TSource> items)
        {
            collection.SetFrom(items.Cast<T>());
        }

        public static T CurrentOrDefault<T>(this IMultiCulture<T> value)
        {
            if (value == null)
                return default;
            var comparer = EqualityComparer<T>.Default;
            foreach (var candidate in new[] { value.Current, value.CurrentUI, value.Invariant })
            {
                if (!comparer.Equals(candidate, default))
                    return candidate;
            }
            foreach (var culture in value.Cultures)
            {
                var candidate = value[culture];
                if (!comparer.Equals(candidate, default))
                    return candidate;
            }
            return default;
        }

        public static MultiCulture<string> Invariant(this string value)
        {
            return new MultiCulture<string>(value);
        }
    }
}
