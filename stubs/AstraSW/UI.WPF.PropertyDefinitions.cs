// Stand-in for the absent vendor framework: property lists and single-property editors, and the property order comparers (by group, then by name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AstraSW.Common;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.Qualities;

namespace AstraSW.UI.WPF.PropertyDefinitions
{
    public abstract class Metadata : AstraSW.Common.Metadata
    {
        public static readonly MetadataKey<bool> DirectViewerTemplateToDataGridColumn = new MetadataKey<bool>("DirectViewerTemplateToDataGridColumn", true);
        public static readonly MetadataKey<bool> ShowEditorDirectly = new MetadataKey<bool>("ShowEditorDirectly", false);
    }

    public class PropertiesNameComparer : IComparer<IProperty>, IComparer
    {
        private readonly Dictionary<string, int> _propertyMap = new Dictionary<string, int>();

        public IDictionary<string, int> PropertyMap { get { return _propertyMap; } }

        public virtual int Compare(IProperty x, IProperty y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            int result = Rank(_propertyMap, x.Name).CompareTo(Rank(_propertyMap, y.Name));
            if (result != 0) return result;
            return string.Compare(DisplayName(x), DisplayName(y), StringComparison.CurrentCulture);
        }

        int IComparer.Compare(object x, object y)
        {
            return Compare(x as IProperty, y as IProperty);
        }

        public static string DisplayName(IProperty property)
        {
            var name = Metadata.Name[property.Metadata];
            if (name is IMultiCulture<string> multiCulture) return multiCulture.Current ?? multiCulture.Invariant ?? property.Name;
            return name as string ?? name?.ToString() ?? property.Name;
        }

        protected static int Rank(IDictionary<string, int> map, string key)
        {
            int rank;
            return key != null && map.TryGetValue(key, out rank) ? rank : 0;
        }
    }

    public class PropertiesGroupNameComparer : PropertiesNameComparer
    {
        public static readonly PropertiesGroupNameComparer Instance = new PropertiesGroupNameComparer();

        private readonly Dictionary<string, int> _groupOrderMap = new Dictionary<string, int>();

        public IDictionary<string, int> GroupOrderMap { get { return _groupOrderMap; } }

        public override int Compare(IProperty x, IProperty y)
        {
            if (x != null && y != null)
            {
                string gx = Metadata.Group[x.Metadata] ?? string.Empty;
                string gy = Metadata.Group[y.Metadata] ?? string.Empty;
                int result = Rank(_groupOrderMap, gx).CompareTo(Rank(_groupOrderMap, gy));
                if (result != 0) return result;
                result = string.Compare(gx, gy, StringComparison.CurrentCulture);
                if (result != 0) return result;
            }
            return base.Compare(x, y);
        }
    }

    public class PropertyControl : Control
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(object), typeof(PropertyControl), new PropertyMetadata(null, (d, e) => ((PropertyControl)d).OnItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty PropertyProperty = DependencyProperty.Register("Property", typeof(IProperty), typeof(PropertyControl), new PropertyMetadata(null, (d, e) => ((PropertyControl)d).Refresh()));
        public static readonly DependencyProperty ValueTemplateProperty = DependencyProperty.Register("ValueTemplate", typeof(DataTemplate), typeof(PropertyControl), new PropertyMetadata(null));
        public static readonly DependencyProperty PropertyValueProperty = DependencyProperty.Register("PropertyValue", typeof(object), typeof(PropertyControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PropertyControl)d).OnPropertyValueChanged(e.NewValue)));
        private static readonly DependencyProperty ValueIsReadOnlyProperty = DependencyProperty.Register("ValueIsReadOnly", typeof(bool), typeof(PropertyControl), new PropertyMetadata(false));
        private static readonly DependencyProperty ValueContextProperty = DependencyProperty.Register("ValueContext", typeof(object), typeof(PropertyControl), new PropertyMetadata(null));
        private static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(Type), typeof(PropertyControl), new PropertyMetadata(null));
        private static readonly DependencyProperty ValueQualityProperty = DependencyProperty.Register("ValueQuality", typeof(IQuality), typeof(PropertyControl), new PropertyMetadata(null));

        private bool _refreshing;
        private INotifyPropertyChanged _createdValue;

        static PropertyControl()
        {
            var editor = new FrameworkElementFactory(typeof(ValueControl));
            editor.SetBinding(ValueControl.ValueProperty, new Binding("PropertyValue") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            editor.SetBinding(ValueControl.ValueTemplateProperty, new Binding("ValueTemplate") { RelativeSource = RelativeSource.TemplatedParent });
            editor.SetBinding(ValueControl.IsReadOnlyProperty, new Binding { Path = new PropertyPath(ValueIsReadOnlyProperty), RelativeSource = RelativeSource.TemplatedParent });
            editor.SetBinding(ValueControl.ContextProperty, new Binding { Path = new PropertyPath(ValueContextProperty), RelativeSource = RelativeSource.TemplatedParent });
            editor.SetBinding(ValueControl.ValueTypeProperty, new Binding { Path = new PropertyPath(ValueTypeProperty), RelativeSource = RelativeSource.TemplatedParent });
            editor.SetBinding(ValueControl.QualityProperty, new Binding { Path = new PropertyPath(ValueQualityProperty), RelativeSource = RelativeSource.TemplatedParent });
            TemplateProperty.OverrideMetadata(typeof(PropertyControl), new FrameworkPropertyMetadata(new ControlTemplate(typeof(PropertyControl)) { VisualTree = editor }));
        }

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        public IProperty Property
        {
            get { return (IProperty)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        public object PropertyValue
        {
            get { return GetValue(PropertyValueProperty); }
            set { SetValue(PropertyValueProperty, value); }
        }

        public static Binding CreateOtherItemPropertyBinding(string path, IValueConverter converter)
        {
            return new Binding(string.IsNullOrEmpty(path) ? "Item" : "Item." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(PropertyControl), 1),
                Mode = BindingMode.OneWay,
                Converter = converter,
            };
        }

        private void OnItemChanged(object oldItem, object newItem)
        {
            if (oldItem is INotifyPropertyChanged oldNotifying) oldNotifying.PropertyChanged -= OnItemPropertyChanged;
            if (newItem is INotifyPropertyChanged newNotifying) newNotifying.PropertyChanged += OnItemPropertyChanged;
            Refresh();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var property = Property;
            if (property != null && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == property.Name))
                Refresh();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == AstraSW.UI.WPF.UserSettings.Helper.ControlPath.Property)
                Refresh();
        }

        // A property that cannot be assigned is shown by a viewer, or, when only its setter is missing, by an editor of its value;
        // an assignable one by an assigning editor. A disabled property is shown but not editable. An empty value gets the editor of the declared type.
        // The metadata is that of the owner's type in the grid's control path.
        private void Refresh()
        {
            _refreshing = true;
            try
            {
                var item = Item;
                var property = Property;
                var owner = property == null ? null : property.OwnerOf(item);
                var ownerType = owner == null ? null : owner.GetType();
                var path = AstraSW.UI.WPF.UserSettings.Helper.GetControlPath(this);
                var value = item == null || property == null ? null : property.GetValue(item);
                var flaggedReadOnly = property == null || AstraSW.Common.Metadata.IsReadOnly.GetValue(property.Metadata, ownerType, path);
                var readOnly = property == null || property.IsReadOnlyOn(item, path);
                SetCreatedValue(null);
                if (value == null && !readOnly && item != null && property.PropertyType == typeof(IMultiCulture<string>))
                    value = SetCreatedValue(new MultiCulture<string>());
                SetValue(ValueIsReadOnlyProperty, readOnly);
                SetValue(ValueContextProperty, readOnly && !flaggedReadOnly ? ValueControl.EditorContext : null);
                SetValue(ValueTypeProperty, property == null ? null : property.PropertyType);
                SetValue(ValueQualityProperty, property == null ? null : AstraSW.Common.Metadata.Quality[property.Metadata]);
                IsEnabled = property == null || Metadata.IsEnabled.GetValue(property.Metadata, ownerType, path);
                SetValue(ValueControl.ValidationRuleProperty, property == null ? null : AstraSW.Common.WPF.Metadata.ValidationRule.GetValue(property.Metadata, ownerType, path));
                var templateKey = readOnly ? AstraSW.Common.WPF.Metadata.ViewerTemplate : AstraSW.Common.WPF.Metadata.AssigningEditorTemplate;
                SetValue(ValueTemplateProperty, property == null ? null : templateKey.GetValue(property.Metadata, ownerType, path));
                PropertyValue = value;
            }
            finally
            {
                _refreshing = false;
            }
        }

        // The multi-culture text editor edits the text of its value, so an empty property is shown a new value, assigned once its text is typed.
        private object SetCreatedValue(INotifyPropertyChanged value)
        {
            if (_createdValue != null) _createdValue.PropertyChanged -= OnCreatedValueChanged;
            _createdValue = value;
            if (value != null) value.PropertyChanged += OnCreatedValueChanged;
            return value;
        }

        private void OnCreatedValueChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = Item;
            var property = Property;
            SetCreatedValue(null);
            if (item != null && property != null && property.GetValue(item) == null)
                property.SetValue(item, sender);
        }

        private void OnPropertyValueChanged(object value)
        {
            if (_refreshing) return;
            var item = Item;
            var property = Property;
            if (item == null || property == null || property.IsReadOnlyOn(item, AstraSW.UI.WPF.UserSettings.Helper.GetControlPath(this)) || !IsEnabled) return;
            if (!Equals(property.GetValue(item), value))
                property.SetValue(item, value);
        }
    }

    public class PropertiesControl : ValueControl
    {
        public static readonly DependencyProperty ValuePropertiesProperty = DependencyProperty.Register("ValueProperties", typeof(IEnumerable<IProperty>), typeof(PropertiesControl), new PropertyMetadata(null, (d, e) => ((PropertiesControl)d).Sort()));
        public static readonly DependencyProperty ValuePropertiesComparerProperty = DependencyProperty.Register("ValuePropertiesComparer", typeof(IComparer<IProperty>), typeof(PropertiesControl), new PropertyMetadata(null, (d, e) => ((PropertiesControl)d).Sort()));
        public static readonly DependencyProperty ShowGroupsProperty = DependencyProperty.Register("ShowGroups", typeof(bool), typeof(PropertiesControl), new PropertyMetadata(true));
        public static readonly DependencyProperty PropertiesProviderProperty = DependencyProperty.Register("PropertiesProvider", typeof(PropertyProvider), typeof(PropertiesControl), new PropertyMetadata(null, (d, e) => ((PropertiesControl)d).Sort()));

        private static readonly DependencyPropertyKey SortedPropertiesKey = DependencyProperty.RegisterReadOnly("SortedProperties", typeof(IList<IProperty>), typeof(PropertiesControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SortedPropertiesProperty = SortedPropertiesKey.DependencyProperty;

        static PropertiesControl()
        {
            var row = new FrameworkElementFactory(typeof(DockPanel));
            var label = new FrameworkElementFactory(typeof(TextBlock));
            label.SetValue(DockPanel.DockProperty, Dock.Left);
            label.SetValue(FrameworkElement.MinWidthProperty, 120.0);
            label.SetBinding(TextBlock.TextProperty, new Binding { Converter = new DisplayNameConverter() });
            var editor = new FrameworkElementFactory(typeof(PropertyControl));
            editor.SetBinding(PropertyControl.PropertyProperty, new Binding());
            editor.SetBinding(PropertyControl.ItemProperty, new Binding("Value") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(PropertiesControl), 1) });
            row.AppendChild(label);
            row.AppendChild(editor);

            var list = new FrameworkElementFactory(typeof(ItemsControl));
            list.SetValue(ItemsControl.ItemsSourceProperty, new TemplateBindingExtension(SortedPropertiesProperty));
            list.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = row });
            TemplateProperty.OverrideMetadata(typeof(PropertiesControl), new FrameworkPropertyMetadata(new ControlTemplate(typeof(PropertiesControl)) { VisualTree = list }));
        }

        public IEnumerable<IProperty> ValueProperties
        {
            get { return (IEnumerable<IProperty>)GetValue(ValuePropertiesProperty); }
            set { SetValue(ValuePropertiesProperty, value); }
        }

        public IComparer<IProperty> ValuePropertiesComparer
        {
            get { return (IComparer<IProperty>)GetValue(ValuePropertiesComparerProperty); }
            set { SetValue(ValuePropertiesComparerProperty, value); }
        }

        public bool ShowGroups
        {
            get { return (bool)GetValue(ShowGroupsProperty); }
            set { SetValue(ShowGroupsProperty, value); }
        }

        public IList<IProperty> SortedProperties
        {
            get { return (IList<IProperty>)GetValue(SortedPropertiesProperty); }
        }

        // Lists the value's properties when no ValueProperties are given.
        public PropertyProvider PropertiesProvider
        {
            get { return (PropertyProvider)GetValue(PropertiesProviderProperty); }
            set { SetValue(PropertiesProviderProperty, value); }
        }

        // The edited value is not shown as content, so it stays out of this control's logical tree.
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (PropertiesProvider != null)
                Sort();
        }

        private void Sort()
        {
            var properties = (ValueProperties ?? PropertiesProvider?.PropertiesOf(Value) ?? Enumerable.Empty<IProperty>()).Where(p => p != null).ToList();
            var comparer = ValuePropertiesComparer;
            if (comparer != null) properties.Sort(comparer);
            SetValue(SortedPropertiesKey, properties);
        }

        private sealed class DisplayNameConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is IProperty property ? PropertiesNameComparer.DisplayName(property) : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
