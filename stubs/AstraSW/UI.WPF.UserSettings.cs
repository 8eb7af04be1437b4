// Stand-in for the absent vendor framework: user settings (named values, grid and toolbar layouts) kept in memory and stored in a plain XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AstraSW.Common.XML;

namespace AstraSW.UI.WPF.UserSettings
{
    public interface IUserSettings : ISerializable
    {
        string Name { get; }
    }

    public interface IHaveUserSettings
    {
        string Id { get; }
        IEnumerable<IUserSettings> UserSettings { get; }
    }

    public abstract class UserSettings : IUserSettings
    {
        protected UserSettings(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public virtual void Serialize(ISerializationData data)
        {
            data.Add(Name, "Name");
        }
    }

    public class ValueUserSettings<T> : UserSettings
    {
        public ValueUserSettings(string name, T value)
            : base(name)
        {
            Value = value;
        }

        public T Value { get; set; }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(Value, "Value");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                return new ValueUserSettings<T>(data.GetPropertyValue<string>("Name", null), data.GetPropertyValue<T>("Value", default(T)));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }

    public class GridSettings : UserSettings
    {
        private readonly double[] _columns;
        private readonly int[] _columnUnits;
        private readonly double[] _rows;
        private readonly int[] _rowUnits;

        public GridSettings(string name, double[] columns, int[] columnUnits, double[] rows, int[] rowUnits)
            : base(name)
        {
            _columns = columns ?? new double[0];
            _columnUnits = columnUnits ?? new int[0];
            _rows = rows ?? new double[0];
            _rowUnits = rowUnits ?? new int[0];
        }

        public static GridSettings Create(Grid grid, string name)
        {
            if (grid == null) return new GridSettings(name, null, null, null, null);
            return new GridSettings(name,
                grid.ColumnDefinitions.Select(c => c.Width.Value).ToArray(),
                grid.ColumnDefinitions.Select(c => (int)c.Width.GridUnitType).ToArray(),
                grid.RowDefinitions.Select(r => r.Height.Value).ToArray(),
                grid.RowDefinitions.Select(r => (int)r.Height.GridUnitType).ToArray());
        }

        public void SetupGrid(Grid grid)
        {
            if (grid == null) return;
            if (grid.ColumnDefinitions.Count == _columns.Length && _columnUnits.Length == _columns.Length)
            {
                for (int i = 0; i < _columns.Length; i++)
                    grid.ColumnDefinitions[i].Width = new GridLength(_columns[i], (GridUnitType)_columnUnits[i]);
            }
            if (grid.RowDefinitions.Count == _rows.Length && _rowUnits.Length == _rows.Length)
            {
                for (int i = 0; i < _rows.Length; i++)
                    grid.RowDefinitions[i].Height = new GridLength(_rows[i], (GridUnitType)_rowUnits[i]);
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_columns, "Columns");
            data.Add(_columnUnits, "ColumnUnits");
            data.Add(_rows, "Rows");
            data.Add(_rowUnits, "RowUnits");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                return new GridSettings(data.GetPropertyValue<string>("Name", null),
                    data.GetPropertyValue<double[]>("Columns", null), data.GetPropertyValue<int[]>("ColumnUnits", null),
                    data.GetPropertyValue<double[]>("Rows", null), data.GetPropertyValue<int[]>("RowUnits", null));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }

    public class ToolBarTraySettings : UserSettings
    {
        private readonly Tuple<string, int, int>[] _toolBars;

        public ToolBarTraySettings(string name, Tuple<string, int, int>[] toolBars)
            : base(name)
        {
            _toolBars = toolBars ?? new Tuple<string, int, int>[0];
        }

        public static ToolBarTraySettings Create(ToolBarTray tray, string name)
        {
            if (tray == null) return new ToolBarTraySettings(name, null);
            return new ToolBarTraySettings(name, tray.ToolBars.Select(t => Tuple.Create(t.Name, t.Band, t.BandIndex)).ToArray());
        }

        public void SetupToolBarTray(ToolBarTray tray)
        {
            if (tray == null) return;
            foreach (var toolBar in tray.ToolBars)
            {
                var position = _toolBars.FirstOrDefault(t => t.Item1 == toolBar.Name);
                if (position == null) continue;
                toolBar.Band = position.Item2;
                toolBar.BandIndex = position.Item3;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_toolBars.Select(t => t.Item1).ToArray(), "Names");
            data.Add(_toolBars.Select(t => t.Item2).ToArray(), "Bands");
            data.Add(_toolBars.Select(t => t.Item3).ToArray(), "BandIndexes");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                var names = data.GetPropertyValue<string[]>("Names", null) ?? new string[0];
                var bands = data.GetPropertyValue<int[]>("Bands", null) ?? new int[0];
                var indexes = data.GetPropertyValue<int[]>("BandIndexes", null) ?? new int[0];
                int count = System.Math.Min(names.Length, System.Math.Min(bands.Length, indexes.Length));
                var toolBars = Enumerable.Range(0, count).Select(i => Tuple.Create(names[i], bands[i], indexes[i])).ToArray();
                return new ToolBarTraySettings(data.GetPropertyValue<string>("Name", null), toolBars);
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }

    public class UserSettingsReader : XmlDataReader
    {
        public UserSettingsReader()
        {
            Activators[typeof(GridSettings).ToString()] = new GridSettings.Activator();
            Activators[typeof(ToolBarTraySettings).ToString()] = new ToolBarTraySettings.Activator();
            Activators[typeof(ValueUserSettings<string>).ToString()] = new ValueUserSettings<string>.Activator();
            Activators[typeof(ValueUserSettings<double>).ToString()] = new ValueUserSettings<double>.Activator();
        }

        public static string DefaultFilePath
        {
            get
            {
                var assembly = System.Reflection.Assembly.GetEntryAssembly();
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), assembly == null ? "AstraSW" : assembly.GetName().Name);
                return Path.Combine(folder, "UserSettings.xml");
            }
        }

        public void Load(IDictionary<string, IEnumerable<IUserSettings>> target, string filePath = null)
        {
            filePath = filePath ?? DefaultFilePath;
            if (!File.Exists(filePath)) return;
            using (var stream = File.OpenRead(filePath))
                Load(target, stream);
        }

        public void Load(IDictionary<string, IEnumerable<IUserSettings>> target, Stream stream)
        {
            foreach (var dictionary in Read(stream).OfType<System.Collections.IDictionary>())
            {
                foreach (System.Collections.DictionaryEntry entry in dictionary)
                {
                    if (entry.Key is string key && entry.Value is System.Collections.IEnumerable values)
                        target[key] = values.OfType<IUserSettings>().ToArray();
                }
            }
        }
    }

    public class UserSettingsWriter : XmlDataWriter
    {
        public void Save(IDictionary<string, IEnumerable<IUserSettings>> settings, string filePath = null)
        {
            filePath = filePath ?? UserSettingsReader.DefaultFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var stream = File.Create(filePath))
                Save(settings, stream);
        }

        public void Save(IDictionary<string, IEnumerable<IUserSettings>> settings, Stream stream)
        {
            var data = new Dictionary<string, IUserSettings[]>();
            foreach (var pair in settings)
                data[pair.Key] = (pair.Value ?? Enumerable.Empty<IUserSettings>()).Where(s => s != null).ToArray();
            Write(stream, new object[] { data });
        }
    }

    public static class Helper
    {
        public static T GetSettings<T>(this IEnumerable<IUserSettings> settings, string name, T defaultValue = null) where T : class, IUserSettings
        {
            if (settings == null) return defaultValue;
            return settings.OfType<T>().FirstOrDefault(s => s.Name == name) ?? defaultValue;
        }

        public static ValueUserSettings<T> ToValueUserSettings<T>(T value, string name, Func<T, T> clone, string description)
        {
            return new ValueUserSettings<T>(name, clone != null ? clone(value) : value);
        }

        public static void StoreSettings(IHaveUserSettings owner)
        {
            AppInitialization.Instance.UserSettings[owner.Id] = (owner.UserSettings ?? Enumerable.Empty<IUserSettings>()).Where(s => s != null).ToArray();
        }

        public static void SetControlPath(DependencyObject element, string path)
        {
            ControlPath.Set(element, path);
        }

        public static string GetControlPath(DependencyObject element)
        {
            return ControlPath.Get(element);
        }

        // The named place of an element and of all within it; the window whose content it names keeps its size there.
        internal static class ControlPath
        {
            public static readonly DependencyProperty Property = DependencyProperty.RegisterAttached("ControlPath", typeof(string), typeof(ControlPath), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnChanged));

            public static void Set(DependencyObject element, string path)
            {
                element.SetValue(Property, path);
            }

            public static string Get(DependencyObject element)
            {
                return (string)element.GetValue(Property);
            }

            private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                if (d is FrameworkElement element)
                {
                    element.Loaded -= OnLoaded;
                    if (e.NewValue != null && element.ReadLocalValue(Property) != DependencyProperty.UnsetValue) element.Loaded += OnLoaded;
                }
            }

            private static void OnLoaded(object sender, RoutedEventArgs e)
            {
                var element = (FrameworkElement)sender;
                var path = Get(element);
                var window = Window.GetWindow(element);
                if (path == null || window == null || window.Content != element || AppInitialization.Instance == null) return;
                bool resizable = window.ResizeMode != ResizeMode.NoResize;
                IEnumerable<IUserSettings> stored;
                if (resizable && AppInitialization.Instance.UserSettings.TryGetValue(path, out stored))
                {
                    var width = stored.GetSettings<ValueUserSettings<double>>("Width");
                    var height = stored.GetSettings<ValueUserSettings<double>>("Height");
                    if (width != null && width.Value > 0) window.Width = width.Value;
                    if (height != null && height.Value > 0) window.Height = height.Value;
                }
                window.Closed += (s, a) =>
                {
                    AppInitialization.Instance.UserSettings[path] = new IUserSettings[]
                    {
                        new ValueUserSettings<double>("Width", window.ActualWidth),
                        new ValueUserSettings<double>("Height", window.ActualHeight),
                    };
                };
            }
        }
    }
}
