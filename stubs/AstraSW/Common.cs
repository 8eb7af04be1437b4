// Stand-in for the absent vendor framework: change notification base, names, cultures, versions, validation and common helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.Qualities;
using AstraSW.Common.XML;

namespace AstraSW.Common
{
    public class ApplicationUriContainer
    {
        public ApplicationUriContainer(Uri uri)
        {
            var local = uri.IsAbsoluteUri ? null : System.IO.Path.Combine(AppContext.BaseDirectory, uri.OriginalString);
            Value = local != null && System.IO.File.Exists(local) ? new Uri(local) : uri;
        }

        public Uri Value { get; }
    }

    public interface ISuppressChangeNotifications
    {
        IDisposable SuppressChangeNotifications();
    }

    public interface IEnableable
    {
        bool IsEnabled { get; }
    }

    public interface IEnableableWritable : IEnableable
    {
        new bool IsEnabled { get; set; }
    }

    public interface IId<T> : XML.ISerializable
    {
        T Id { get; }
    }

    public interface INameDescription
    {
        string Name { get; }

        string Description { get; }
    }

    public class NotifyPropertyChange : INotifyPropertyChanged, ICloneable, ISuppressChangeNotifications
    {
        private int _suppressCount;
        private List<SubRegistration> _subRegistrations;
        private Events.PropertyChangedEventArgs _pendingArgs;
        private bool _inSubChange;

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool AreChangeNotificationsSuppressed => _suppressCount > 0;

        public IDisposable SuppressChangeNotifications()
        {
            _suppressCount++;
            return new Releaser(() => _suppressCount--);
        }

        public object Clone()
        {
            return DoClone();
        }

        protected virtual object DoClone()
        {
            var clone = (NotifyPropertyChange)MemberwiseClone();
            clone.PropertyChanged = null;
            clone._subRegistrations = null;
            clone._suppressCount = 0;
            clone._pendingArgs = null;
            clone._inSubChange = false;
            return clone;
        }

        protected bool SetValue(string propertyName, bool predicate, object newValue, object oldValue, Action setter, bool registerSubChange = false)
        {
            if (!predicate)
                return false;
            setter();
            if (registerSubChange)
            {
                RegisterSubChange(false, oldValue, propertyName);
                RegisterSubChange(true, newValue, propertyName);
            }
            OnPropertyChanged(propertyName, newValue, oldValue);
            return true;
        }

        protected bool SetValue(string propertyName, object newValue, object oldValue, Action setter, bool registerSubChange = false)
        {
            return SetValue(propertyName, !Equals(newValue, oldValue), newValue, oldValue, setter, registerSubChange);
        }

        protected void OnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            Raise(new Events.PropertyChangedEventArgs(propertyName, newValue, oldValue));
        }

        protected virtual void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            var args = _pendingArgs != null && _pendingArgs.PropertyName == propertyName
                ? _pendingArgs
                : new Events.PropertyChangedEventArgs(propertyName, newValue, oldValue);
            _pendingArgs = null;
            DoOnPropertyChanged(args);
        }

        protected virtual void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public void RegisterSubChange(bool register, object item, object data)
        {
            RegisterSub(register, item, data);
        }

        public void RegisterSubChanged(bool register, object item, object data)
        {
            RegisterSub(register, item, data);
        }

        protected virtual void OnSubChanged(object sender, EventArgs e, object data)
        {
            Raise(new Events.SubPropertyChangedEventArgs(data as string ?? data?.ToString(), sender, e));
        }

        private void Raise(Events.PropertyChangedEventArgs args)
        {
            if (_suppressCount > 0)
                return;
            var previous = _pendingArgs;
            _pendingArgs = args;
            try
            {
                DoOnPropertyChanged(args.PropertyName, args.NewValue, args.OldValue);
            }
            finally
            {
                _pendingArgs = previous;
            }
        }

        private void RegisterSub(bool register, object item, object data)
        {
            if (item == null || ReferenceEquals(item, this))
                return;
            _subRegistrations ??= new List<SubRegistration>();
            var existing = _subRegistrations.FirstOrDefault(r => ReferenceEquals(r.Item, item) && Equals(r.Data, data));
            if (register)
            {
                if (existing != null)
                    return;
                var registration = new SubRegistration(this, item, data);
                _subRegistrations.Add(registration);
                registration.Attach();
            }
            else if (existing != null)
            {
                existing.Detach();
                _subRegistrations.Remove(existing);
            }
        }

        private void HandleSubChange(object sender, EventArgs e, object data)
        {
            if (_inSubChange || _suppressCount > 0)
                return;
            _inSubChange = true;
            try
            {
                OnSubChanged(sender, e, data);
            }
            finally
            {
                _inSubChange = false;
            }
        }

        private sealed class SubRegistration
        {
            private readonly NotifyPropertyChange _owner;

            public SubRegistration(NotifyPropertyChange owner, object item, object data)
            {
                _owner = owner;
                Item = item;
                Data = data;
            }

            public object Item { get; }

            public object Data { get; }

            public void Attach()
            {
                if (Item is INotifyPropertyChanged npc)
                    npc.PropertyChanged += OnPropertyChanged;
                if (Item is INotifyCollectionChanged ncc)
                    ncc.CollectionChanged += OnCollectionChanged;
            }

            public void Detach()
            {
                if (Item is INotifyPropertyChanged npc)
                    npc.PropertyChanged -= OnPropertyChanged;
                if (Item is INotifyCollectionChanged ncc)
                    ncc.CollectionChanged -= OnCollectionChanged;
            }

            private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                _owner.HandleSubChange(sender, e, Data);
            }

            private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                _owner.HandleSubChange(sender, e, Data);
            }
        }
    }

    public sealed class Releaser : IDisposable
    {
        private Action _release;

        public Releaser(Action release)
        {
            _release = release;
        }

        public void Dispose()
        {
            _release?.Invoke();
            _release = null;
        }
    }

    public class NameDescription : NotifyPropertyChange, INameDescription, ISerializable, IHaveAvailableProperties
    {
        public static readonly IProperty NameProperty;
        public static readonly IProperty DescriptionProperty;

        private string _name;
        private string _description;

        static NameDescription()
        {
            NameProperty = PropertyDefinitions.Helper.PropertyOf<NameDescription>("Name");
            Metadata.Name[NameProperty.Metadata] = new ResourceValue<string>("Name");
            Metadata.Group[NameProperty.Metadata] = Properties.Resources.Group_General;
            DescriptionProperty = PropertyDefinitions.Helper.PropertyOf<NameDescription>("Description");
            Metadata.Name[DescriptionProperty.Metadata] = new ResourceValue<string>("Description");
            Metadata.Group[DescriptionProperty.Metadata] = Properties.Resources.Group_General;
        }

        public NameDescription()
        {
        }

        public NameDescription(string name, string description = null)
        {
            _name = name;
            _description = description;
        }

        public string Name
        {
            get { return _name; }
            set { SetValue("Name", value != _name, value, _name, () => _name = value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetValue("Description", value != _description, value, _description, () => _description = value); }
        }

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return NameProperty;
                yield return DescriptionProperty;
            }
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.AddReferenceType(_name, "Name");
            data.AddReferenceType(_description, "Description");
        }

        public override string ToString()
        {
            return _name ?? base.ToString();
        }

        public class Activator : IObjectActivator
        {
            public virtual bool CanFillProperties => true;

            public virtual object CreateObject(IDeserializationData data)
            {
                return new NameDescription();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var nameDescription = (NameDescription)item;
                nameDescription._name = data.GetPropertyValue<string>("Name", null);
                nameDescription._description = data.GetPropertyValue<string>("Description", null);
            }
        }
    }

    public interface IMultiCulture<T> : INotifyPropertyChanged
    {
        T this[CultureInfo culture] { get; set; }

        T Current { get; set; }

        T CurrentUI { get; set; }

        T Invariant { get; set; }

        IEnumerable<CultureInfo> Cultures { get; }
    }

    public class MultiCulture<T> : NotifyPropertyChange, IMultiCulture<T>, IEnumerable<KeyValuePair<CultureInfo, T>>, ISerializable
    {
        private Dictionary<CultureInfo, T> _values = new Dictionary<CultureInfo, T>();

        public MultiCulture()
        {
        }

        public MultiCulture(T invariant)
        {
            _values[CultureInfo.InvariantCulture] = invariant;
        }

        public static implicit operator MultiCulture<T>(T value)
        {
            return new MultiCulture<T>(value);
        }

        public T this[CultureInfo culture]
        {
            get { return _values.TryGetValue(culture ?? CultureInfo.InvariantCulture, out var value) ? value : default; }
            set { Set(culture ?? CultureInfo.InvariantCulture, value); }
        }

        // Text set in the selected culture is also the invariant text while that is empty or the text being replaced.
        public T Current
        {
            get { return Lookup(CultureSelector.Instance.Culture); }
            set
            {
                var invariant = Invariant;
                if (invariant == null || "".Equals(invariant) || Equals(invariant, Current))
                    Invariant = value;
                Set(CultureSelector.Instance.Culture, value);
            }
        }

        public T CurrentUI
        {
            get { return Lookup(CultureInfo.CurrentUICulture); }
            set { Set(CultureInfo.CurrentUICulture, value); }
        }

        public T Invariant
        {
            get { return this[CultureInfo.InvariantCulture]; }
            set { Set(CultureInfo.InvariantCulture, value); }
        }

        public IEnumerable<CultureInfo> Cultures => _values.Keys.ToArray();

        public IEnumerator<KeyValuePair<CultureInfo, T>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public void Serialize(ISerializationData data)
        {
            var pairs = _values.ToArray();
            data.AddArray(pairs.Select(p => p.Key.Name).ToArray(), "Cultures");
            data.AddArray(pairs.Select(p => p.Value).ToArray(), "Values");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => true;

            public object CreateObject(IDeserializationData data)
            {
                return new MultiCulture<T>();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                var target = (MultiCulture<T>)item;
                var cultures = (data.GetPropertyValue("Cultures") as IEnumerable)?.Cast<object>().ToArray() ?? new object[0];
                var values = (data.GetPropertyValue("Values") as IEnumerable)?.Cast<object>().ToArray() ?? new object[0];
                for (var i = 0; i < cultures.Length && i < values.Length; i++)
                    target._values[CultureInfo.GetCultureInfo(cultures[i] as string ?? string.Empty)] = values[i] is T value ? value : default;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            var value = this.CurrentOrDefault();
            return value == null ? string.Empty : value.ToString();
        }

        protected override object DoClone()
        {
            var clone = (MultiCulture<T>)base.DoClone();
            clone._values = new Dictionary<CultureInfo, T>(_values);
            return clone;
        }

        private T Lookup(CultureInfo culture)
        {
            for (var c = culture; c != null; c = c.Parent)
            {
                if (_values.TryGetValue(c, out var value))
                    return value;
                if (c.Equals(CultureInfo.InvariantCulture))
                    break;
            }
            return default;
        }

        private void Set(CultureInfo culture, T value)
        {
            _values.TryGetValue(culture, out var old);
            _values[culture] = value;
            OnPropertyChanged("Item[]", value, old);
            OnPropertyChanged("Current");
            OnPropertyChanged("CurrentUI");
            if (culture.Equals(CultureInfo.InvariantCulture))
                OnPropertyChanged("Invariant", value, old);
        }
    }

    public interface IValueContext<T>
    {
        T Value { get; }

        string Shortcut { get; }
    }

    public class MultiCultureValueContext<T> : IValueContext<T>
    {
        public MultiCultureValueContext(T value, string shortcut, MultiCulture<string> name = null)
        {
            Value = value;
            Shortcut = shortcut;
            Name = name ?? new MultiCulture<string>(shortcut);
        }

        public T Value { get; }

        public string Shortcut { get; }

        public IMultiCulture<string> Name { get; }

        public override string ToString()
        {
            return Shortcut;
        }
    }

    public class CultureSelector : NotifyPropertyChange
    {
        private CultureInfo _culture;
        private readonly List<CultureInfo> _usableCultures;

        public static CultureSelector Instance { get; } = new CultureSelector();

        public CultureSelector()
        {
            _culture = CultureInfo.CurrentUICulture;
            _usableCultures = new List<CultureInfo> { CultureInfo.GetCultureInfo("en") };
        }

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                SetValue("Culture", value != null && !value.Equals(_culture), value, _culture, () =>
                {
                    _culture = value;
                    CultureInfo.CurrentUICulture = value;
                    CultureInfo.DefaultThreadCurrentUICulture = value;
                });
            }
        }

        public IList<CultureInfo> UsableCultures => _usableCultures;
    }

    public class ApplicationVersion : ISerializable
    {
        public ApplicationVersion(Version version, IEnumerable<IMultiCulture<string>> changes, global::System.DateTime dateOfPublication)
        {
            Version = version;
            Changes = changes ?? Enumerable.Empty<IMultiCulture<string>>();
            DateTime = dateOfPublication;
        }

        public Version Version { get; }

        public IEnumerable<IMultiCulture<string>> Changes { get; }

        public global::System.DateTime DateTime { get; }

        public global::System.DateTime DateOfPublication => DateTime;

        public virtual void Serialize(ISerializationData data)
        {
            data.AddReferenceType(Version, "Version");
            data.AddArray(Changes.ToArray(), "Changes");
            data.AddValueType(DateTime, "DateTime");
        }

        public override string ToString()
        {
            return Version?.ToString() ?? string.Empty;
        }

        public class Activator : IObjectActivator
        {
            public virtual bool CanFillProperties => false;

            public virtual object CreateObject(IDeserializationData data)
            {
                return new ApplicationVersion(
                    (Version)data.GetPropertyValue("Version"),
                    data.GetPropertyValue("Changes") as IEnumerable<IMultiCulture<string>>,
                    (global::System.DateTime)data.GetPropertyValue("DateTime"));
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }

    public enum ComparisonOperators
    {
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        Gt = Greater,
        MateriallySuperior = Greater,
    }

    public static class ValidationHelper
    {
        public static void ValidateNonNullArgument(this object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void ValidateNonNullOrEmptyArgument(this object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
            if (value is string text ? text.Length == 0 : value is IEnumerable items && !items.GetEnumerator().MoveNext())
                throw new ArgumentException("The value must not be empty.", name);
        }

        public static void ValidateArgument<T>(T value, T bound, ComparisonOperators comparison, string name) where T : IComparable<T>
        {
            var c = value.CompareTo(bound);
            bool ok;
            switch (comparison)
            {
                case ComparisonOperators.Equal: ok = c == 0; break;
                case ComparisonOperators.NotEqual: ok = c != 0; break;
                case ComparisonOperators.Less: ok = c < 0; break;
                case ComparisonOperators.LessOrEqual: ok = c <= 0; break;
                case ComparisonOperators.Greater: ok = c > 0; break;
                default: ok = c >= 0; break;
            }
            if (!ok)
                throw new ArgumentOutOfRangeException(name, value, "The value must be " + comparison + " " + bound + ".");
        }
    }

    public static class TypeHelper
    {
        public static bool IsNull(this object value)
        {
            return value == null || value is DBNull;
        }
    }

    [Flags]
    public enum SizeModes3D
    {
        Point = 0,
        Size0 = 1,
        Size1 = 2,
        Size2 = 4,
        All = Size0 | Size1 | Size2,
    }

    public static class Helper
    {
        public static void AddXMLActivators(IReader reader)
        {
            reader.Activators[typeof(NameDescription).ToString()] = new NameDescription.Activator();
            reader.Activators[typeof(ApplicationVersion).ToString()] = new ApplicationVersion.Activator();
            reader.Activators[typeof(MultiCulture<string>).ToString()] = new MultiCulture<string>.Activator();
            reader.Activators[typeof(ResourceValue<string>).ToString()] = new ResourceValue<string>.Activator();
            reader.Activators[typeof(DynamicProperties).ToString()] = new DynamicProperties.Activator();
            reader.Activators[typeof(NotifyChangeList<string>).ToString()] = new NotifyChangeList<string>.Activator();
            reader.Activators[typeof(NotifyChangeList<IMultiCulture<string>>).ToString()] = new NotifyChangeList<IMultiCulture<string>>.Activator();
        }

        public static void AddVersion5Readers(this IReader reader)
        {
            AddXMLActivators(reader);
        }

        public static void AddXMLBasicTypeDeserializators(this IReader reader)
        {
        }

        public static void AddXMLSerializators(IWriter writer)
        {
        }

        public static void AddXMLBasicTypeSerializators(IWriter writer)
        {
        }

        public static T FindParent<T>(this IParent<T> item, Func<T, bool> predicate, bool alsoCheckSelf = true) where T : class
        {
            var node = alsoCheckSelf ? item as T : item?.Parent;
            while (node != null)
            {
                if (predicate(node))
                    return node;
                node = (node as IParent<T>)?.Parent;
            }
            return null;
        }

        public static T CloneOrDefault<T>(this T item, T defaultValue = default)
        {
            if (item == null)
                return defaultValue;
            return item is ICloneable cloneable ? (T)cloneable.Clone() : item;
        }

        public static string PropertyName(this EventArgs e)
        {
            return (e as System.ComponentModel.PropertyChangedEventArgs)?.PropertyName;
        }

        public static void IsReadOnly(this MetadataCollection metadata, bool value)
        {
            Metadata.IsReadOnly[metadata] = value;
        }

        public static T Convert<T>(this T value, IQuality from, IQuality to)
        {
            if (from == null || to == null || ReferenceEquals(from, to))
                return value;
            var number = global::System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var converted = to.FromBase(from.ToBase(number));
            return (T)global::System.Convert.ChangeType(converted, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
