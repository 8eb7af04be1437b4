// Stand-in for the absent vendor framework: WPF application toolkit (initialization, application, windows, commands, editors, icons, view models).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AstraSW.Common;
using AstraSW.Common.Contexts;
using AstraSW.Common.Factories;
using AstraSW.Common.Qualities;
using AstraSW.Common.WPF.Converters;
using AstraSW.Modelling.Sharpdx;
using AstraSW.UI.WPF.UserSettings;

namespace AstraSW.UI.WPF
{
    public abstract class AppInitialization
    {
        private readonly IDictionary<string, IEnumerable<IUserSettings>> _userSettings = new Dictionary<string, IEnumerable<IUserSettings>>();
        private System.Windows.Controls.Page _hostPage;
        private bool _userSettingsLoaded;

        protected AppInitialization()
        {
            Instance = this;
            UserSettingsReader = new UserSettingsReader();
            UserSettingsWriter = new UserSettingsWriter();
            var notifying = UserSettingsReader as INotifyPropertyChanged;
            if (notifying != null)
                notifying.PropertyChanged += OnUserSettingsReaderPropertyChanged;
        }

        public static AppInitialization Instance { get; private set; }

        public IDictionary<string, IEnumerable<IUserSettings>> UserSettings
        {
            get
            {
                if (_hostPage != null && !_userSettingsLoaded)
                {
                    _userSettingsLoaded = true;
                    try
                    {
                        UserSettingsReader.Load(_userSettings);
                    }
                    catch (Exception e)
                    {
                        ApplicationLog.Instance.AddException(e);
                    }
                }
                return _userSettings;
            }
        }

        public UserSettingsReader UserSettingsReader { get; private set; }

        public UserSettingsWriter UserSettingsWriter { get; private set; }

        public double DpiRatio
        {
            get { return _hostPage != null ? VisualTreeHelper.GetDpi(_hostPage).DpiScaleX : 1.0; }
        }

        public virtual void Init(System.Windows.Controls.Page page)
        {
            _hostPage = page;
        }

        public virtual void Clear()
        {
            if (_userSettingsLoaded)
            {
                try
                {
                    UserSettingsWriter.Save(_userSettings);
                }
                catch (Exception e)
                {
                    ApplicationLog.Instance.AddException(e);
                }
            }
            _hostPage = null;
        }

        protected virtual void OnUserSettingsReaderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class AppInitialization<TPage, TSelf> : AppInitialization
        where TPage : System.Windows.Controls.Page
        where TSelf : AppInitialization<TPage, TSelf>, new()
    {
        private static TSelf _instance;

        protected AppInitialization()
        {
            _instance = (TSelf)this;
        }

        public static new TSelf Instance
        {
            get { return _instance ?? new TSelf(); }
        }

        public TPage Page { get; private set; }

        public override void Init(System.Windows.Controls.Page page)
        {
            base.Init(page);
            Page = (TPage)page;
        }
    }

    public class ApplicationBase : Application
    {
        public ApplicationBase()
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher));
            MainThreadTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        public static TaskScheduler MainThreadTaskScheduler { get; private set; }

        public CultureSelector CultureSelector
        {
            get { return CultureSelector.Instance; }
        }
    }

    public class ApplicationInfo
    {
        public static readonly ApplicationInfo Instance = new ApplicationInfo();

        private ApplicationInfo()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var product = assembly.GetCustomAttribute<AssemblyProductAttribute>();
            Name = product != null && !string.IsNullOrEmpty(product.Product) ? product.Product : assembly.GetName().Name;
            Folder = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public string Name { get; private set; }

        public string Folder { get; private set; }
    }

    public class ApplicationLog
    {
        public static readonly ApplicationLog Instance = new ApplicationLog();
        private readonly List<string> _entries = new List<string>();

        public IEnumerable<string> Entries
        {
            get { lock (_entries) return _entries.ToArray(); }
        }

        public void AddException(Exception exception)
        {
            var entry = string.Format(CultureInfo.InvariantCulture, "{0:u} {1}", DateTime.Now, exception);
            lock (_entries)
                _entries.Add(entry);
            Trace.WriteLine(entry);
        }
    }

    public class AutoCenterWindow : Window
    {
        private bool _movedByUser;
        private bool _centering;

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (!_movedByUser && WindowStartupLocation != WindowStartupLocation.Manual)
                Center();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (!_centering && IsLoaded)
                _movedByUser = true;
        }

        private void Center()
        {
            Rect area = SystemParameters.WorkArea;
            if (Owner != null && Owner.WindowState == WindowState.Normal && WindowStartupLocation == WindowStartupLocation.CenterOwner)
                area = new Rect(Owner.Left, Owner.Top, Owner.ActualWidth, Owner.ActualHeight);
            _centering = true;
            Left = area.Left + (area.Width - ActualWidth) / 2;
            Top = area.Top + (area.Height - ActualHeight) / 2;
            _centering = false;
        }
    }

    public static class CommandHelper
    {
        public static readonly RoutedUICommandEx UpCommand = new RoutedUICommandEx("Up", null, "Up", typeof(CommandHelper));
        public static readonly RoutedUICommandEx DownCommand = new RoutedUICommandEx("Down", null, "Down", typeof(CommandHelper));
        public static readonly RoutedUICommandEx LoginCommand = new RoutedUICommandEx("Log in", null, "Login", typeof(CommandHelper));
        public static readonly RoutedUICommandEx RegisterCommand = new RoutedUICommandEx("Register", null, "Register", typeof(CommandHelper));
        public static readonly RoutedUICommandEx HelpCommand = new RoutedUICommandEx("Help", null, "Help", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.F1) });
        public static readonly RoutedUICommandEx AddCommand = new RoutedUICommandEx("Add", null, "Add", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.Insert) });
        public static readonly RoutedUICommandEx ViewCommand = new RoutedUICommandEx("View", null, "View", typeof(CommandHelper));
        public static readonly RoutedUICommandEx RefreshCommand = new RoutedUICommandEx("Refresh", null, "Refresh", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.F5) });
        public static readonly RoutedUICommandEx RemoveCommand = new RoutedUICommandEx("Remove", null, "Remove", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.Delete) });
        public static readonly RoutedUICommandEx ClipboardCopyCommand = new RoutedUICommandEx("Copy", null, "ClipboardCopy", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.C, ModifierKeys.Control) });
        public static readonly RoutedUICommandEx ClipboardPasteCommand = new RoutedUICommandEx("Paste", null, "ClipboardPaste", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.V, ModifierKeys.Control) });
        public static readonly RoutedUICommandEx ApplyCommand = new RoutedUICommandEx("Apply", null, "Apply", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.Enter) });
        public static readonly RoutedUICommandEx UndoCommand = new RoutedUICommandEx("Undo", null, "Undo", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.Z, ModifierKeys.Control) });
        public static readonly RoutedUICommandEx RedoCommand = new RoutedUICommandEx("Redo", null, "Redo", typeof(CommandHelper), new InputGesture[] { new KeyGesture(Key.Y, ModifierKeys.Control) });

        public static RoutedUICommandEx CloneWithoutInputGestures(RoutedUICommandEx command)
        {
            return new RoutedUICommandEx(command.Text, command.Description, command.Name, command.OwnerType);
        }
    }

    public class DownloadProgressWindow : Window
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(DownloadProgressWindow), new PropertyMetadata(null, (d, e) => ((Window)d).Title = e.NewValue == null ? string.Empty : e.NewValue.ToString()));
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(DownloadProgressWindow), new PropertyMetadata(0.0));

        private WebClient _webClient;

        public DownloadProgressWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public WebClient WebClient
        {
            get { return _webClient; }
            set
            {
                if (_webClient != null)
                {
                    _webClient.DownloadProgressChanged -= OnDownloadProgressChanged;
                    _webClient.DownloadFileCompleted -= OnDownloadCompleted;
                }
                _webClient = value;
                if (_webClient != null)
                {
                    _webClient.DownloadProgressChanged += OnDownloadProgressChanged;
                    _webClient.DownloadFileCompleted += OnDownloadCompleted;
                }
            }
        }

        protected virtual void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
            if (e.UserState != null)
                Content = e.UserState;
        }

        protected virtual void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WebClient = null;
            if (IsVisible)
                Close();
        }
    }

    public class EnumEditor : ComboBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(EnumEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((EnumEditor)d).Refill()));
        public static readonly DependencyProperty ValueToItemProperty = DependencyProperty.Register("ValueToItem", typeof(IDictionary<Enum, object>), typeof(EnumEditor), new PropertyMetadata(null, (d, e) => ((EnumEditor)d).Refill()));
        public static readonly DependencyProperty ItemPredicateProperty = DependencyProperty.Register("ItemPredicate", typeof(Predicate<Enum>), typeof(EnumEditor), new PropertyMetadata(null, (d, e) => ((EnumEditor)d).Refill()));

        private bool _updating;

        public EnumEditor()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding { Converter = new DelegateConverter(DisplayOf) });
            ItemTemplate = new DataTemplate { VisualTree = text };
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public IDictionary<Enum, object> ValueToItem
        {
            get { return (IDictionary<Enum, object>)GetValue(ValueToItemProperty); }
            set { SetValue(ValueToItemProperty, value); }
        }

        public Predicate<Enum> ItemPredicate
        {
            get { return (Predicate<Enum>)GetValue(ItemPredicateProperty); }
            set { SetValue(ItemPredicateProperty, value); }
        }

        private object DisplayOf(object value)
        {
            var map = ValueToItem;
            object item;
            if (value is Enum && map != null && map.TryGetValue((Enum)value, out item))
                return item;
            return value;
        }

        private void Refill()
        {
            var value = Value as Enum;
            _updating = true;
            if (value != null)
            {
                var predicate = ItemPredicate;
                ItemsSource = Enum.GetValues(value.GetType()).Cast<Enum>().Where(v => predicate == null || predicate(v)).ToArray();
            }
            SelectedItem = value;
            _updating = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_updating && SelectedItem != null)
                SetCurrentValue(ValueProperty, SelectedItem);
        }

        public class Unitialized : EnumEditor
        {
        }
    }

    public class EnumViewer : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(EnumViewer), new PropertyMetadata(null, (d, e) => ((EnumViewer)d).Update()));
        public static readonly DependencyProperty ValueToDisplayValueProperty = DependencyProperty.Register("ValueToDisplayValue", typeof(IDictionary<Enum, object>), typeof(EnumViewer), new PropertyMetadata(null, (d, e) => ((EnumViewer)d).Update()));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public IDictionary<Enum, object> ValueToDisplayValue
        {
            get { return (IDictionary<Enum, object>)GetValue(ValueToDisplayValueProperty); }
            set { SetValue(ValueToDisplayValueProperty, value); }
        }

        private void Update()
        {
            var value = Value;
            var map = ValueToDisplayValue;
            object display;
            if (value is Enum && map != null && map.TryGetValue((Enum)value, out display))
                Content = display;
            else
                Content = value;
        }
    }

    public class FontProvider : IDisposable
    {
        public FontProvider(SharpDXControl control)
        {
            Control = control;
        }

        public SharpDXControl Control { get; private set; }

        public void Dispose()
        {
            Control = null;
        }
    }

    public class HyperlinkEx : Hyperlink
    {
        public HyperlinkEx()
        {
            RequestNavigate += OnRequestNavigate;
        }

        public void DoClick()
        {
            OnClick();
        }

        private static void OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (e.Uri == null)
                return;
            Process.Start(new ProcessStartInfo(e.Uri.IsFile ? e.Uri.LocalPath : e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }

    public class IconProvider
    {
        public static readonly IconProvider Instance = new IconProvider();

        private readonly Dictionary<string, Uri> _icons = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ImageSource> _cache = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        public void InitBitmapIcons(Assembly assembly, string folder)
        {
            var assemblyName = assembly.GetName().Name;
            var prefix = folder.Replace('\\', '/').TrimStart('/').ToLowerInvariant();
            using (var stream = assembly.GetManifestResourceStream(assemblyName + ".g.resources"))
            {
                if (stream == null)
                    return;
                using (var reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        var path = (string)entry.Key;
                        if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                            continue;
                        var extension = Path.GetExtension(path).ToLowerInvariant();
                        if (extension != ".png" && extension != ".ico" && extension != ".bmp" && extension != ".jpg" && extension != ".gif")
                            continue;
                        var name = Path.GetFileNameWithoutExtension(path);
                        _icons[name] = new Uri("pack://application:,,,/" + assemblyName + ";component/" + path, UriKind.Absolute);
                    }
                }
            }
            _cache.Clear();
        }

        public void AddAliases(string name, params string[] aliases)
        {
            foreach (var alias in aliases)
                _aliases[alias] = name;
            _cache.Clear();
        }

        public ImageSource GetIcon(string name)
        {
            return GetIcon(name, 0);
        }

        public ImageSource GetIcon(string name, int size)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string target;
            if (_aliases.TryGetValue(name, out target))
                name = target;
            var key = name + "|" + size.ToString(CultureInfo.InvariantCulture);
            ImageSource result;
            if (_cache.TryGetValue(key, out result))
                return result;
            Uri uri;
            if (!(size > 0 && (_icons.TryGetValue(name + "_" + size.ToString(CultureInfo.InvariantCulture), out uri) || _icons.TryGetValue(name + size.ToString(CultureInfo.InvariantCulture), out uri))) && !_icons.TryGetValue(name, out uri))
                return _cache[key] = null;
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                if (size > 0)
                    image.DecodePixelWidth = size;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                result = image;
            }
            catch (IOException)
            {
                result = null;
            }
            return _cache[key] = result;
        }
    }

    public class IconProviderImage : Image
    {
        public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(IconProviderImage), new PropertyMetadata(null, (d, e) => ((IconProviderImage)d).Update()));
        public static readonly DependencyProperty IconSizeProperty = DependencyProperty.RegisterAttached("IconSize", typeof(double), typeof(IconProviderImage), new FrameworkPropertyMetadata(16.0, FrameworkPropertyMetadataOptions.Inherits, (d, e) => { var image = d as IconProviderImage; if (image != null) image.Update(); }));

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

        public static double GetIconSize(DependencyObject element)
        {
            return (double)element.GetValue(IconSizeProperty);
        }

        public static void SetIconSize(DependencyObject element, double value)
        {
            element.SetValue(IconSizeProperty, value);
        }

        private void Update()
        {
            var size = GetIconSize(this);
            Width = size;
            Height = size;
            Source = IconProvider.Instance.GetIcon(IconName, (int)size);
        }
    }

    public class ListEditorViewModel : INotifyPropertyChanged
    {
        private IList _model;
        private ICollectionView _itemsView;
        private readonly ItemList _items;

        public ListEditorViewModel()
        {
            _items = new ItemList(this);
            AddCommand = new DelegateCommand(p => OnAdd(p), p => OnCanAdd(p));
            RemoveCommand = new DelegateCommand(p => OnRemove(p), p => OnCanRemove(p));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList Model
        {
            get { return _model; }
            set
            {
                if (ReferenceEquals(_model, value))
                    return;
                var old = _model as INotifyCollectionChanged;
                if (old != null)
                    old.CollectionChanged -= OnModelCollectionChanged;
                _model = value;
                var notifying = _model as INotifyCollectionChanged;
                if (notifying != null)
                    notifying.CollectionChanged += OnModelCollectionChanged;
                _items.Reset();
                OnPropertyChanged("Model");
                OnPropertyChanged("ItemsNotifyChange");
            }
        }

        public IFactory ItemFactory { get; set; }

        public bool ItemsNotifyChange
        {
            get { return _model is INotifyCollectionChanged; }
        }

        public ICollectionView ItemsView
        {
            get { return _itemsView ?? (_itemsView = new ListCollectionView(_items)); }
        }

        public ICommand AddCommand { get; private set; }

        public ICommand RemoveCommand { get; private set; }

        protected virtual bool OnCanAdd(object parameter)
        {
            return Model != null && !Model.IsFixedSize && !Model.IsReadOnly;
        }

        protected virtual bool OnCanRemove(object parameter)
        {
            return Model != null && !Model.IsFixedSize && !Model.IsReadOnly && Model.Count > 0;
        }

        protected virtual void OnAdd(object parameter)
        {
            if (Model == null)
                return;
            Model.Add(CreateItem());
            if (!ItemsNotifyChange)
                ItemsView.Refresh();
        }

        protected virtual void OnRemove(object parameter)
        {
            if (Model == null)
                return;
            var item = parameter as Item ?? ItemsView.CurrentItem as Item;
            if (item != null)
                Model.RemoveAt(item.Index);
            else if (parameter != null)
                Model.Remove(parameter);
            else
                return;
            if (!ItemsNotifyChange)
                ItemsView.Refresh();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private object CreateItem()
        {
            if (ItemFactory != null)
                return ItemFactory.CreateObject();
            var elementType = Model.GetType().GetInterfaces().Concat(new[] { Model.GetType() })
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>))
                .Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
            return elementType != null && (elementType.IsValueType || elementType.GetConstructor(Type.EmptyTypes) != null) ? Activator.CreateInstance(elementType) : null;
        }

        private void OnModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _items.Reset();
        }

        public class Item : INotifyPropertyChanged
        {
            private readonly ListEditorViewModel _owner;

            internal Item(ListEditorViewModel owner, int index)
            {
                _owner = owner;
                Index = index;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public int Index { get; private set; }

            public object Value
            {
                get { return _owner.Model != null && Index < _owner.Model.Count ? _owner.Model[Index] : null; }
                set
                {
                    _owner.Model[Index] = value;
                    var handler = PropertyChanged;
                    if (handler != null)
                        handler(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        private sealed class ItemList : IList, INotifyCollectionChanged
        {
            private readonly ListEditorViewModel _owner;
            private readonly List<Item> _items = new List<Item>();

            public ItemList(ListEditorViewModel owner)
            {
                _owner = owner;
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public void Reset()
            {
                _items.Clear();
                var handler = CollectionChanged;
                if (handler != null)
                    handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            public object this[int index]
            {
                get
                {
                    while (_items.Count <= index)
                        _items.Add(new Item(_owner, _items.Count));
                    return _items[index];
                }
                set { throw new NotSupportedException(); }
            }

            public int Count { get { return _owner.Model == null ? 0 : _owner.Model.Count; } }
            public bool IsFixedSize { get { return true; } }
            public bool IsReadOnly { get { return true; } }
            public bool IsSynchronized { get { return false; } }
            public object SyncRoot { get { return this; } }
            public int Add(object value) { throw new NotSupportedException(); }
            public void Clear() { throw new NotSupportedException(); }
            public bool Contains(object value) { return IndexOf(value) >= 0; }
            public int IndexOf(object value) { var item = value as Item; return item != null && item.Index < Count && ReferenceEquals(this[item.Index], item) ? item.Index : -1; }
            public void Insert(int index, object value) { throw new NotSupportedException(); }
            public void Remove(object value) { throw new NotSupportedException(); }
            public void RemoveAt(int index) { throw new NotSupportedException(); }
            public void CopyTo(Array array, int index) { for (int i = 0; i < Count; i++) array.SetValue(this[i], index + i); }
            public IEnumerator GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
        }

        private sealed class DelegateCommand : ICommand
        {
            private readonly Action<object> _execute;
            private readonly Predicate<object> _canExecute;

            public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter) { return _canExecute(parameter); }
            public void Execute(object parameter) { _execute(parameter); }
        }
    }

    public class ListViewer : ItemsControl
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(IEnumerable), typeof(ListViewer), new PropertyMetadata(null, (d, e) => ((ListViewer)d).ItemsSource = (IEnumerable)e.NewValue));

        public new IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
    }

    public sealed class MouseCursor : IDisposable
    {
        private readonly Cursor _previous;
        private bool _disposed;

        public MouseCursor(Cursor cursor)
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            Mouse.OverrideCursor = _previous;
        }
    }

    public class NotifyPropertyChangeControl : Control, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetValue(string propertyName, bool changed, object newValue, object oldValue, Action setter)
        {
            if (!changed)
                return;
            setter();
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class PopupHelper
    {
        public static void OpenAndFocus(this Popup popup)
        {
            popup.IsOpen = true;
            popup.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                var child = popup.Child;
                if (child == null)
                    return;
                if (!child.Focus())
                    child.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }));
        }
    }

    public static class ProcessHelper
    {
        public static void CloseCurrentProcess()
        {
            Application.Current.Shutdown();
        }

        public static void RestartCurrentProcess()
        {
            var path = Environment.ProcessPath;
            var arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => "\"" + a + "\""));
            Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false });
            Application.Current.Shutdown();
        }
    }

    public class QualifiedValueEditor : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(QualifiedValueEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty PlainValueQualityProperty = DependencyProperty.Register("PlainValueQuality", typeof(IQuality), typeof(QualifiedValueEditor), new PropertyMetadata(null));
        public static readonly DependencyProperty ContextToQualitiesProperty = DependencyProperty.RegisterAttached("ContextToQualities", typeof(IDictionary<IContext<Guid>, IEnumerable<IQuality>>), typeof(QualifiedValueEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static readonly DependencyProperty ContextToDisplayQualityProperty = DependencyProperty.RegisterAttached("ContextToDisplayQuality", typeof(IDictionary<IContext<Guid>, IQuality>), typeof(QualifiedValueEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public IQuality PlainValueQuality
        {
            get { return (IQuality)GetValue(PlainValueQualityProperty); }
            set { SetValue(PlainValueQualityProperty, value); }
        }

        public static IDictionary<IContext<Guid>, IEnumerable<IQuality>> GetContextToQualities(DependencyObject element)
        {
            return (IDictionary<IContext<Guid>, IEnumerable<IQuality>>)element.GetValue(ContextToQualitiesProperty);
        }

        public static void SetContextToQualities(DependencyObject element, IDictionary<IContext<Guid>, IEnumerable<IQuality>> value)
        {
            element.SetValue(ContextToQualitiesProperty, value);
        }

        public static IDictionary<IContext<Guid>, IQuality> GetContextToDisplayQuality(DependencyObject element)
        {
            return (IDictionary<IContext<Guid>, IQuality>)element.GetValue(ContextToDisplayQualityProperty);
        }

        public static void SetContextToDisplayQuality(DependencyObject element, IDictionary<IContext<Guid>, IQuality> value)
        {
            element.SetValue(ContextToDisplayQualityProperty, value);
        }
    }

    // Shows a number kept in its plain quality in a quality of its quantity: the display quality at first, or another one it may be entered in.
    public class QualifiedDoubleEditor : QualifiedValueEditor
    {
        internal static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(QualifiedDoubleEditor), new PropertyMetadata(false));
        private static readonly DependencyProperty QualitiesProperty = DependencyProperty.Register("Qualities", typeof(IList<IQuality>), typeof(QualifiedDoubleEditor), new PropertyMetadata(null));
        private static readonly DependencyProperty QualityProperty = DependencyProperty.Register("Quality", typeof(IQuality), typeof(QualifiedDoubleEditor), new PropertyMetadata(null));
        private static readonly DependencyProperty ShownValueProperty = DependencyProperty.Register("ShownValue", typeof(object), typeof(QualifiedDoubleEditor), new PropertyMetadata(null));

        private bool _updating;

        static QualifiedDoubleEditor()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var unit = new FrameworkElementFactory(typeof(ComboBox));
            unit.SetValue(DockPanel.DockProperty, Dock.Right);
            unit.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Path = new PropertyPath(QualitiesProperty), RelativeSource = RelativeSource.TemplatedParent });
            unit.SetBinding(Selector.SelectedItemProperty, new Binding { Path = new PropertyPath(QualityProperty), RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            var editor = new FrameworkElementFactory(typeof(ValueControl));
            editor.SetValue(ValueControl.QualityProperty, null);
            editor.SetBinding(ValueControl.ValueProperty, new Binding { Path = new PropertyPath(ShownValueProperty), RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            editor.SetBinding(ValueControl.IsReadOnlyProperty, new Binding { Path = new PropertyPath(IsReadOnlyProperty), RelativeSource = RelativeSource.TemplatedParent });
            panel.AppendChild(unit);
            panel.AppendChild(editor);
            TemplateProperty.OverrideMetadata(typeof(QualifiedDoubleEditor), new FrameworkPropertyMetadata(new ControlTemplate(typeof(QualifiedDoubleEditor)) { VisualTree = panel }));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == PlainValueQualityProperty || e.Property == ContextToDisplayQualityProperty || e.Property == ContextToQualitiesProperty)
            {
                var display = QualityHelper.DisplayQuality(PlainValueQuality, GetContextToDisplayQuality(this));
                SetValue(QualitiesProperty, QualityHelper.InputQualities(display, GetContextToQualities(this)));
                SetValue(QualityProperty, display);
            }
            if (_updating)
                return;
            _updating = true;
            try
            {
                if (e.Property == ValueProperty || e.Property == QualityProperty || e.Property == PlainValueQualityProperty)
                    SetValue(ShownValueProperty, Value is double ? ((double)Value).Convert(PlainValueQuality, (IQuality)GetValue(QualityProperty)) : Value);
                else if (e.Property == ShownValueProperty && !(bool)GetValue(IsReadOnlyProperty) && e.NewValue is double)
                    SetCurrentValue(ValueProperty, ((double)e.NewValue).Convert((IQuality)GetValue(QualityProperty), PlainValueQuality));
            }
            finally
            {
                _updating = false;
            }
        }
    }

    public class RoutedUICommandEx : RoutedUICommand
    {
        public static readonly Style MenuItemStyle;
        public static readonly Style ButtonIconStyle;

        static RoutedUICommandEx()
        {
            var iconConverter = new DelegateConverter(c => { var command = c as RoutedCommand; return command == null ? null : new IconProviderImage { IconName = command.Name }; });
            var buttonContentConverter = new DelegateConverter(c =>
            {
                var command = c as RoutedUICommand;
                if (command == null)
                    return null;
                if (IconProvider.Instance.GetIcon(command.Name) == null)
                    return command.Text;
                return new IconProviderImage { IconName = command.Name };
            });
            var self = new RelativeSource(RelativeSourceMode.Self);

            MenuItemStyle = new Style(typeof(MenuItem));
            MenuItemStyle.Setters.Add(new Setter(MenuItem.IconProperty, new Binding("Command") { RelativeSource = self, Converter = iconConverter }));

            ButtonIconStyle = new Style(typeof(ButtonBase));
            ButtonIconStyle.Setters.Add(new Setter(ContentControl.ContentProperty, new Binding("Command") { RelativeSource = self, Converter = buttonContentConverter }));
            ButtonIconStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new Binding("Command.Text") { RelativeSource = self }));
            MenuItemStyle.Seal();
            ButtonIconStyle.Seal();
        }

        public RoutedUICommandEx(string text, string description, string name, Type ownerType, InputGesture[] inputGestures = null)
            : base(text, name, ownerType, inputGestures == null ? null : new InputGestureCollection(inputGestures))
        {
            Description = description;
        }

        public string Description { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    public static class SelectedItemsSynchronizer
    {
        public static readonly DependencyProperty SelectedItemsSynchronizedProperty = DependencyProperty.RegisterAttached("SelectedItemsSynchronized", typeof(IList), typeof(SelectedItemsSynchronizer), new PropertyMetadata(null, OnSelectedItemsSynchronizedChanged));
        private static readonly DependencyProperty SynchronizationProperty = DependencyProperty.RegisterAttached("Synchronization", typeof(Synchronization), typeof(SelectedItemsSynchronizer), new PropertyMetadata(null));

        private static void OnSelectedItemsSynchronizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = d as Selector;
            if (selector == null)
                return;
            var old = (Synchronization)d.GetValue(SynchronizationProperty);
            if (old != null)
                old.Detach();
            var list = e.NewValue as IList;
            d.SetValue(SynchronizationProperty, list == null ? null : new Synchronization(selector, list));
        }

        private sealed class Synchronization
        {
            private readonly Selector _selector;
            private readonly IList _list;
            private bool _updating;

            public Synchronization(Selector selector, IList list)
            {
                _selector = selector;
                _list = list;
                _selector.SelectionChanged += OnSelectionChanged;
                _selector.Loaded += OnLoaded;
                var notifying = _list as INotifyCollectionChanged;
                if (notifying != null)
                    notifying.CollectionChanged += OnListChanged;
                SelectFromList();
            }

            private IList SelectorItems
            {
                get { return _selector is ListBox ? ((ListBox)_selector).SelectedItems : _selector is MultiSelector ? ((MultiSelector)_selector).SelectedItems : null; }
            }

            public void Detach()
            {
                _selector.SelectionChanged -= OnSelectionChanged;
                _selector.Loaded -= OnLoaded;
                var notifying = _list as INotifyCollectionChanged;
                if (notifying != null)
                    notifying.CollectionChanged -= OnListChanged;
            }

            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                SelectFromList();
            }

            private void SelectFromList()
            {
                var selected = SelectorItems;
                if (selected == null || _updating)
                    return;
                _updating = true;
                selected.Clear();
                foreach (var item in _list.Cast<object>().ToArray())
                    if (_selector.Items.Contains(item))
                        selected.Add(item);
                _updating = false;
            }

            private void OnListChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                SelectFromList();
            }

            private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                if (_updating || _list.IsReadOnly)
                    return;
                _updating = true;
                foreach (var item in e.RemovedItems)
                    _list.Remove(item);
                foreach (var item in e.AddedItems)
                    if (!_list.Contains(item))
                        _list.Add(item);
                _updating = false;
            }
        }
    }

    public class StringValidationRule : ValidationRule
    {
        public static readonly StringValidationRule NonEmptyStringValidation = new StringValidationRule();

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value == null ? null : value.ToString();
            return string.IsNullOrWhiteSpace(text) ? new ValidationResult(false, "The value must not be empty.") : ValidationResult.ValidResult;
        }
    }

    public static class StyleHelper
    {
        public static readonly Style ValidationErrorStyle;

        static StyleHelper()
        {
            ValidationErrorStyle = new Style(typeof(FrameworkElement));
            var trigger = new Trigger { Property = Validation.HasErrorProperty, Value = true };
            trigger.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new Binding { Path = new PropertyPath("(0)[0].ErrorContent", Validation.ErrorsProperty), RelativeSource = new RelativeSource(RelativeSourceMode.Self) }));
            ValidationErrorStyle.Triggers.Add(trigger);
            ValidationErrorStyle.Seal();
        }
    }

    public class TextBoxWithDefaultValue : TextBox
    {
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText", typeof(string), typeof(TextBoxWithDefaultValue), new PropertyMetadata(null));
        public static readonly DependencyProperty TextValueProperty = DependencyProperty.Register("TextValue", typeof(string), typeof(TextBoxWithDefaultValue), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextBoxWithDefaultValue)d).OnTextValueChanged((string)e.NewValue), null, false, UpdateSourceTrigger.PropertyChanged));

        private bool _synchronizing;

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public string TextValue
        {
            get { return (string)GetValue(TextValueProperty); }
            set { SetValue(TextValueProperty, value); }
        }

        private void OnTextValueChanged(string value)
        {
            if (_synchronizing)
                return;
            _synchronizing = true;
            Text = value ?? string.Empty;
            _synchronizing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_synchronizing)
                return;
            _synchronizing = true;
            SetCurrentValue(TextValueProperty, Text);
            _synchronizing = false;
        }
    }

    public sealed class TextMeasurement<T> : IDisposable
    {
        public TextMeasurement(FontProvider fontProvider)
        {
            FontProvider = fontProvider;
        }

        public FontProvider FontProvider { get; private set; }

        public void Dispose()
        {
            FontProvider = null;
        }
    }

    public class TreeViewEx : TreeView
    {
        // Whether an item's data (the first value) is in SelectedItems (the second); the third value, the count, only
        // makes the binding follow the selection. The items' style shows with it which items are selected.
        public static readonly IMultiValueConverter IsSelectedConverter = new SelectedItemsContainConverter();

        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();

        public ObservableCollection<object> SelectedItems
        {
            get { return _selectedItems; }
        }

        // A click on an item selects just that item, Ctrl+click adds or removes it; a click on the expander or a
        // check box of an item selects nothing. Items leave the selection one by one, so its handlers learn which.
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is TreeViewItem))
            {
                if (element is ButtonBase)
                    return;
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            if (element == null)
                return;
            var item = ((TreeViewItem)element).DataContext;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (!_selectedItems.Remove(item))
                    _selectedItems.Add(item);
            }
            else if (!(_selectedItems.Count == 1 && Equals(_selectedItems[0], item)))
            {
                foreach (var selected in _selectedItems.ToArray())
                    _selectedItems.Remove(selected);
                _selectedItems.Add(item);
            }
        }

        private class SelectedItemsContainConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                return values.Length > 1 && values[1] is IList selectedItems && selectedItems.Contains(values[0]);
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        public TreeViewItem FindTreeViewItem(object item)
        {
            return Find(this, item);
        }

        private static TreeViewItem Find(ItemsControl parent, object item)
        {
            var container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
                return container;
            foreach (var child in parent.Items)
            {
                var childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (childContainer == null)
                    continue;
                var found = Find(childContainer, item);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class ValueControl : ContentControl
    {
        public static readonly object ViewerContext = "Viewer";
        public static readonly object EditorContext = "Editor";
        public static readonly object AssigningEditorContext = "AssigningEditor";
        public static readonly object DetailAssigningEditorContext = "DetailAssigningEditor";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ValueControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ValueControl)d).UpdateContent()));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ValueControl), new PropertyMetadata(false, (d, e) => ((ValueControl)d).UpdateContent()));
        public static readonly DependencyProperty ContextProperty = DependencyProperty.Register("Context", typeof(object), typeof(ValueControl), new PropertyMetadata(null, (d, e) => ((ValueControl)d).UpdateContent()));
        public static readonly DependencyProperty ValueTemplateProperty = DependencyProperty.Register("ValueTemplate", typeof(DataTemplate), typeof(ValueControl), new PropertyMetadata(null, (d, e) => ((ValueControl)d).UpdateContent()));
        // The declared type of the value, whose template is used while the value is empty.
        internal static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(Type), typeof(ValueControl), new PropertyMetadata(null, (d, e) => ((ValueControl)d).UpdateContent()));
        // The quality a number is kept in; editors of numbers within take it over.
        internal static readonly DependencyProperty QualityProperty = DependencyProperty.RegisterAttached("Quality", typeof(IQuality), typeof(ValueControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, (d, e) => (d as ValueControl)?.UpdateContent()));
        // The rule a property row's metadata gives its value; the editors within check a typed value by it.
        internal static readonly DependencyProperty ValidationRuleProperty = DependencyProperty.RegisterAttached("ValidationRule", typeof(ValidationRule), typeof(ValueControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        private static DataTemplate _qualifiedDoubleTemplate;

        public static readonly Binding ViewerBinding = new Binding { Mode = BindingMode.OneWay };
        public static readonly Binding EditorBinding = new Binding { Mode = BindingMode.OneWay };
        public static readonly Binding AssigningEditorBinding = CreateAssigningEditorBinding(null, null);

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public object Context
        {
            get { return GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
        }

        public static Binding CreateAssigningEditorBinding(string path, IValueConverter converter)
        {
            return new Binding(string.IsNullOrEmpty(path) ? "Value" : "Value." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ValueControl), 1),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = converter,
                ValidationRules = { new RowValidationRule() },
            };
        }

        internal static object TemplateKey(object context, Type type)
        {
            return new ValueTemplateKey(context, type);
        }

        public static void AddCheckBoxBoolTemplate(ResourceDictionary resources)
        {
            var editor = Helper.CreateTemplate<CheckBox>(ToggleButton.IsCheckedProperty, AssigningEditorBinding);
            Helper.Add(resources, editor, AssigningEditorContext, typeof(bool));
            var viewer = Helper.CreateTemplate<CheckBox>(ToggleButton.IsCheckedProperty, ViewerBinding);
            viewer.VisualTree.SetValue(UIElement.IsEnabledProperty, false);
            Helper.Add(resources, viewer, ViewerContext, typeof(bool));
        }

        public static void AddDefaultIUriTemplate(ResourceDictionary resources)
        {
            var converter = new DelegateConverter(v => v == null ? string.Empty : v.ToString(), v => { Uri uri; return Uri.TryCreate(v as string, UriKind.RelativeOrAbsolute, out uri) ? uri : null; });
            Helper.Add(resources, Helper.CreateTemplate<TextBox>(TextBox.TextProperty, CreateAssigningEditorBinding(null, converter)), AssigningEditorContext, typeof(Uri));
            Helper.Add(resources, Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding { Mode = BindingMode.OneWay, Converter = converter }), ViewerContext, typeof(Uri));
        }

        public static void AddDefaultMultiCultureStringTemplate(ResourceDictionary resources, bool acceptsReturn, bool wrap, bool stretch, Style textBoxStyle, Style textBlockStyle)
        {
            var editor = Helper.CreateTemplate<TextBox>(TextBox.TextProperty, new Binding("Current") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, ValidationRules = { new RowValidationRule() } });
            editor.VisualTree.SetValue(TextBoxBase.AcceptsReturnProperty, acceptsReturn);
            editor.VisualTree.SetValue(TextBox.TextWrappingProperty, wrap ? TextWrapping.Wrap : TextWrapping.NoWrap);
            if (stretch)
                editor.VisualTree.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            if (textBoxStyle != null)
                editor.VisualTree.SetValue(FrameworkElement.StyleProperty, textBoxStyle);
            Helper.Add(resources, editor, EditorContext, typeof(IMultiCulture<string>));
            Helper.Add(resources, editor, AssigningEditorContext, typeof(IMultiCulture<string>));
            var viewer = Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding("Current") { Mode = BindingMode.OneWay });
            viewer.VisualTree.SetValue(TextBlock.TextWrappingProperty, wrap ? TextWrapping.Wrap : TextWrapping.NoWrap);
            if (textBlockStyle != null)
                viewer.VisualTree.SetValue(FrameworkElement.StyleProperty, textBlockStyle);
            Helper.Add(resources, viewer, ViewerContext, typeof(IMultiCulture<string>));
        }

        public static void AddDefaultNumbersTemplate(ResourceDictionary resources, bool alignRight)
        {
            var types = new[] { typeof(double), typeof(float), typeof(decimal), typeof(int), typeof(long), typeof(short), typeof(byte), typeof(uint), typeof(ulong), typeof(ushort), typeof(sbyte) };
            var editor = Helper.CreateTemplate<TextBox>(TextBox.TextProperty, CreateAssigningEditorBinding(null, null));
            var viewer = Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding { Mode = BindingMode.OneWay });
            if (alignRight)
            {
                editor.VisualTree.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Right);
                viewer.VisualTree.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
            }
            Helper.Add(resources, editor, AssigningEditorContext, types);
            Helper.Add(resources, viewer, ViewerContext, types);
        }

        public static void AddDefaultStringTemplate(ResourceDictionary resources)
        {
            Helper.Add(resources, Helper.CreateTemplate<TextBox>(TextBox.TextProperty, CreateAssigningEditorBinding(null, null)), AssigningEditorContext, typeof(string));
            Helper.Add(resources, Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding { Mode = BindingMode.OneWay }), ViewerContext, typeof(string));
        }

        public static void AddAssigningEditorTemplate<T>(ResourceDictionary resources, IEnumerable<T> availableValues, bool allowNull, bool editValue)
        {
            var combo = new FrameworkElementFactory(typeof(ComboBox));
            combo.SetBinding(Selector.SelectedItemProperty, AssigningEditorBinding);
            var values = availableValues == null ? new List<object>() : availableValues.Cast<object>().ToList();
            if (allowNull)
                values.Insert(0, null);
            combo.SetValue(ItemsControl.ItemsSourceProperty, values);
            FrameworkElementFactory root = combo;
            if (editValue)
            {
                root = new FrameworkElementFactory(typeof(StackPanel));
                var editor = new FrameworkElementFactory(typeof(ValueControl));
                editor.SetBinding(ValueProperty, AssigningEditorBinding);
                editor.SetValue(ContextProperty, EditorContext);
                root.AppendChild(combo);
                root.AppendChild(editor);
            }
            Helper.Add(resources, new DataTemplate { VisualTree = root }, AssigningEditorContext, typeof(T));
        }

        public static DataTemplate CreateOutputColorTemplate()
        {
            return Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, AssigningEditorBinding);
        }

        // Without a template of its own the value takes the template of its context, else an assigning editor falls back to an editor of the value
        // and an editor to a viewer. A number with a quality is shown in the quality of its quantity.
        private void UpdateContent()
        {
            var value = Value;
            Content = value;
            var template = (DataTemplate)GetValue(ValueTemplateProperty);
            var type = value != null ? value.GetType() : (Type)GetValue(ValueTypeProperty);
            var context = Context ?? (IsReadOnly ? ViewerContext : AssigningEditorContext);
            if (template == null && type == typeof(double) && GetValue(QualityProperty) != null)
                template = _qualifiedDoubleTemplate ??= CreateQualifiedDoubleTemplate();
            if (template == null && type != null)
                template = FindTemplate(context, type) ?? (context == AssigningEditorContext ? FindTemplate(EditorContext, type) : context == EditorContext ? FindTemplate(ViewerContext, type) : null);
            ContentTemplate = template;
        }

        private static DataTemplate CreateQualifiedDoubleTemplate()
        {
            var editor = new FrameworkElementFactory(typeof(QualifiedDoubleEditor));
            var self = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ValueControl), 1);
            editor.SetBinding(QualifiedValueEditor.ValueProperty, AssigningEditorBinding);
            editor.SetBinding(QualifiedValueEditor.PlainValueQualityProperty, new Binding { Path = new PropertyPath(QualityProperty), RelativeSource = self });
            editor.SetBinding(QualifiedDoubleEditor.IsReadOnlyProperty, new Binding { Path = new PropertyPath(IsReadOnlyProperty), RelativeSource = self });
            return new DataTemplate { VisualTree = editor };
        }

        private DataTemplate FindTemplate(object context, Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var template = TryFindResource(new ValueTemplateKey(context, t)) as DataTemplate;
                if (template != null)
                    return template;
            }
            foreach (var i in type.GetInterfaces())
            {
                var template = TryFindResource(new ValueTemplateKey(context, i)) as DataTemplate;
                if (template != null)
                    return template;
            }
            return null;
        }

        private sealed class RowValidationRule : ValidationRule
        {
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                return ValidationResult.ValidResult;
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner)
            {
                var rule = owner.Target == null ? null : (ValidationRule)owner.Target.GetValue(ValidationRuleProperty);
                return rule == null ? ValidationResult.ValidResult : rule.Validate(value, cultureInfo, owner);
            }
        }

        private sealed class ValueTemplateKey
        {
            private readonly object _context;
            private readonly Type _type;

            public ValueTemplateKey(object context, Type type)
            {
                _context = context;
                _type = type;
            }

            public override bool Equals(object obj)
            {
                var other = obj as ValueTemplateKey;
                return other != null && Equals(_context, other._context) && _type == other._type;
            }

            public override int GetHashCode()
            {
                return (_context == null ? 0 : _context.GetHashCode()) ^ (_type == null ? 0 : _type.GetHashCode());
            }
        }
    }
}
