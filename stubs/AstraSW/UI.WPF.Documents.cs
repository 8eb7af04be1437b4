// Stand-in for the absent vendor framework: UI documents, the open-documents list with current and recent documents, the document commands and the document tabs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AstraSW.Common.Collections;
using AstraSW.Common.Documents;
using AstraSW.Common.Events;
using AstraSW.Common.IO;
using AstraSW.Common.XML;
using AstraSW.UI.WPF.Reports;
using AstraSW.UI.WPF.UserSettings;
using UIDocumentCommands = AstraSW.UI.WPF.Documents.UIDocuments.Commands;

namespace AstraSW.UI.WPF.Documents
{
    public interface IUIDocument : IDocument, INotifyPropertyChanged
    {
        bool IsModified { get; set; }
    }

    public interface IUIDocumentFactory
    {
        Report CreateReport(IUIDocument document);
    }

    public class UIDocument<T> : Document<T>, IUIDocument
    {
        private bool _isModified;
        private T _watched;

        public UIDocument(T data)
            : base(data)
        {
            Watch(data);
        }

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified == value) return;
                _isModified = value;
                OnPropertyChanged("IsModified");
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "Data") Watch(Data);
            if (propertyName == "FilePath") IsModified = false;
            base.OnPropertyChanged(propertyName);
        }

        private void Watch(T data)
        {
            if (_watched is INotifyPropertyChanged oldData) oldData.PropertyChanged -= OnDataPropertyChanged;
            _watched = data;
            if (data is INotifyPropertyChanged newData) newData.PropertyChanged += OnDataPropertyChanged;
        }

        private void OnDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (StorageHelper.Instance.GetStorableItems(sender, e).Any())
                IsModified = true;
        }

        public new class Activator : Document<T>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new UIDocument<T>(default(T));
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                ((UIDocument<T>)item).IsModified = false;
            }
        }
    }

    public class UIDocumentCollection : NotifyChangeList<IUIDocument>
    {
        private readonly List<DocumentFactory> _factories = new List<DocumentFactory>();
        private readonly ObservableCollection<string> _recent = new ObservableCollection<string>();
        private IUIDocument _current;
        private int _recentMaxCount = 10;

        public UIDocumentCollection()
            : base(false)
        {
        }

        public IList<DocumentFactory> Factories { get { return _factories; } }

        public ObservableCollection<string> Recent { get { return _recent; } }

        public IUIDocument Current
        {
            get { return _current; }
            set { SetValue("Current", !ReferenceEquals(_current, value), value, _current, () => _current = value); }
        }

        public int RecentMaxCount
        {
            get { return _recentMaxCount; }
            set
            {
                SetValue("RecentMaxCount", _recentMaxCount != value, value, _recentMaxCount, () => _recentMaxCount = value);
                TrimRecent();
            }
        }

        public void AddRecent(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return;
            var existing = _recent.FirstOrDefault(p => string.Equals(p, filePath, StringComparison.OrdinalIgnoreCase));
            if (existing != null) _recent.Remove(existing);
            _recent.Insert(0, filePath);
            TrimRecent();
        }

        private void TrimRecent()
        {
            while (_recent.Count > System.Math.Max(0, _recentMaxCount))
                _recent.RemoveAt(_recent.Count - 1);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (e.OldItems != null)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                    DoOnPropertyChanged(new IndexedItemsChangedEventArgs<int>("Item[]", e.OldStartingIndex + i, null, e.OldItems[i]));
            }
            if (e.NewItems != null)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                    DoOnPropertyChanged(new IndexedItemsChangedEventArgs<int>("Item[]", e.NewStartingIndex + i, e.NewItems[i], null));
            }
            if (_current != null && !Contains(_current))
                Current = Count > 0 ? this[Count - 1] : null;
        }
    }

    public class UIDocumentsManager
    {
        public static readonly RoutedUICommand NewCommand = ApplicationCommands.New;
        public static readonly RoutedUICommand OpenCommand = ApplicationCommands.Open;
        public static readonly RoutedUICommand SaveCommand = ApplicationCommands.Save;
        public static readonly RoutedUICommand SaveAsCommand = ApplicationCommands.SaveAs;
        public static readonly RoutedUICommand CloseCommand = ApplicationCommands.Close;
        public static readonly RoutedUICommand CloseAllCommand = new RoutedUICommand("Close all", "CloseAll", typeof(UIDocumentsManager));

        private const string RecentSettingsId = "UIDocuments";

        private readonly UIDocumentCollection _documents = new UIDocumentCollection();
        private bool _closeEnabled = true;
        private bool _recentLoaded;

        public UIDocumentsManager()
        {
            _documents.Recent.CollectionChanged += (s, e) => StoreRecent();
        }

        public UIDocumentCollection Documents { get { return _documents; } }

        public ObservableCollection<string> Recent
        {
            get
            {
                LoadRecent();
                return _documents.Recent;
            }
        }

        public void RegisterCommandBindings(UIDocumentCommands commands, bool register, CommandBindingCollection bindings)
        {
            var wanted = new List<CommandBinding>();
            if ((commands & UIDocumentCommands.New) != 0) wanted.Add(new CommandBinding(NewCommand, (s, e) => New(), (s, e) => e.CanExecute = _documents.Factories.Count > 0));
            if ((commands & UIDocumentCommands.Open) != 0) wanted.Add(new CommandBinding(OpenCommand, (s, e) => { if (e.Parameter is string path) Open(path); else Open(); }, (s, e) => e.CanExecute = _documents.Factories.Count > 0));
            if ((commands & UIDocumentCommands.Save) != 0) wanted.Add(new CommandBinding(SaveCommand, (s, e) => Save(_documents.Current), (s, e) => e.CanExecute = _documents.Current != null));
            if ((commands & UIDocumentCommands.SaveAs) != 0) wanted.Add(new CommandBinding(SaveAsCommand, (s, e) => SaveAs(_documents.Current), (s, e) => e.CanExecute = _documents.Current != null));
            if ((commands & UIDocumentCommands.Close) != 0) wanted.Add(new CommandBinding(CloseCommand, (s, e) => Close(e.Parameter as IUIDocument ?? _documents.Current), (s, e) => e.CanExecute = _closeEnabled && _documents.Current != null));
            if ((commands & UIDocumentCommands.CloseAll) != 0) wanted.Add(new CommandBinding(CloseAllCommand, (s, e) => CloseAll(), (s, e) => e.CanExecute = _closeEnabled && _documents.Count > 0));

            var commandsToReplace = wanted.Select(b => b.Command).ToList();
            foreach (var old in bindings.OfType<CommandBinding>().Where(b => commandsToReplace.Contains(b.Command)).ToList())
                bindings.Remove(old);
            if (register)
            {
                foreach (var binding in wanted)
                    bindings.Add(binding);
            }
        }

        public void RegisterCloseHandlers(bool register)
        {
            _closeEnabled = register;
            CommandManager.InvalidateRequerySuggested();
        }

        public IUIDocument New()
        {
            var factory = _documents.Factories.FirstOrDefault();
            if (factory == null) return null;
            var document = factory.Create() as IUIDocument;
            if (document == null || document.Data == null) return null;
            Add(document);
            return document;
        }

        public IUIDocument Open()
        {
            var types = _documents.Factories.SelectMany(f => f.OpenableTypes).Where(t => t != null).ToList();
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = string.Join("|", types.Select(t => t.Name + " (*" + t.Extension + ")|*" + t.Extension)),
            };
            if (dialog.ShowDialog() != true) return null;
            return Open(dialog.FileName);
        }

        public IUIDocument Open(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return null;
            var existing = _documents.FirstOrDefault(d => string.Equals(d.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                _documents.Current = existing;
                return existing;
            }
            var factory = _documents.Factories.FirstOrDefault(f => f.CanOpen(filePath));
            if (factory == null || !File.Exists(filePath))
            {
                _documents.Recent.Remove(filePath);
                MessageBox.Show(AstraSW.Common.Properties.Resources.Documents_OpenFailed);
                return null;
            }
            var document = factory.Open(filePath) as IUIDocument;
            if (document == null) return null;
            document.IsModified = false;
            Add(document);
            _documents.AddRecent(filePath);
            return document;
        }

        public void Add(IUIDocument document)
        {
            _documents.Add(document);
            _documents.Current = document;
        }

        public bool Save(IUIDocument document)
        {
            if (document == null) return false;
            if (string.IsNullOrEmpty(document.FilePath)) return SaveAs(document);
            var factory = FactoryFor(document.FilePath);
            if (factory == null) return SaveAs(document);
            factory.Save(document, document.FilePath);
            document.IsModified = false;
            _documents.AddRecent(document.FilePath);
            return true;
        }

        public bool SaveAs(IUIDocument document)
        {
            if (document == null) return false;
            var types = _documents.Factories.Select(f => f.DocumentType).Where(t => t != null).ToList();
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = string.Join("|", types.Select(t => t.Name + " (*" + t.Extension + ")|*" + t.Extension)),
                FileName = document.FilePath == null ? string.Empty : Path.GetFileName(document.FilePath),
            };
            if (dialog.ShowDialog() != true) return false;
            var factory = FactoryFor(dialog.FileName) ?? _documents.Factories.FirstOrDefault();
            if (factory == null) return false;
            factory.Save(document, dialog.FileName);
            document.IsModified = false;
            _documents.AddRecent(dialog.FileName);
            return true;
        }

        public bool Close(IUIDocument document)
        {
            if (document == null) return true;
            if (document.IsModified)
            {
                var answer = MessageBox.Show(AstraSW.UI.WPF.Properties.Resources.UIDocuments_SaveChanges, ApplicationInfo.Instance.Name, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Cancel) return false;
                if (answer == MessageBoxResult.Yes && !Save(document)) return false;
            }
            _documents.Remove(document);
            return true;
        }

        public bool CloseAll()
        {
            foreach (var document in _documents.ToList())
            {
                if (!Close(document)) return false;
            }
            return true;
        }

        public void ProcessCommandLine()
        {
            foreach (var argument in Environment.GetCommandLineArgs().Skip(1))
            {
                if (File.Exists(argument) && _documents.Factories.Any(f => f.CanOpen(argument)))
                    Open(argument);
            }
        }

        public DocumentFactory FactoryFor(string filePath)
        {
            return _documents.Factories.FirstOrDefault(f => f.DocumentType != null && string.Equals(f.DocumentType.Extension, Path.GetExtension(filePath), StringComparison.OrdinalIgnoreCase));
        }

        private void LoadRecent()
        {
            if (_recentLoaded || AppInitialization.Instance == null) return;
            _recentLoaded = true;
            IEnumerable<IUserSettings> settings;
            if (!AppInitialization.Instance.UserSettings.TryGetValue(RecentSettingsId, out settings)) return;
            var recent = settings.GetSettings<ValueUserSettings<string[]>>("Recent");
            if (recent == null || recent.Value == null) return;
            foreach (var path in recent.Value.Reverse())
                _documents.AddRecent(path);
        }

        private void StoreRecent()
        {
            if (!_recentLoaded || AppInitialization.Instance == null) return;
            AppInitialization.Instance.UserSettings[RecentSettingsId] = new IUserSettings[] { new ValueUserSettings<string[]>("Recent", _documents.Recent.ToArray()) };
        }
    }

    // With a panel named PART_DocumentsHost in its template, each open document gets its own content made from
    // ContentTemplate (a project editor), kept in that panel and shown while the document is the selected one, hidden but
    // still laid out otherwise; when the document closes, its content is taken out of the panel, so it leaves the visual
    // tree, and lets go of the document.
    public class UIDocumentsTabs : TabControl
    {
        private readonly Dictionary<object, FrameworkElement> _contents = new Dictionary<object, FrameworkElement>();
        private Panel _documentsHost;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _documentsHost = GetTemplateChild("PART_DocumentsHost") as Panel;
            UpdateContents();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdateContents();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateContents();
        }

        private void UpdateContents()
        {
            if (_documentsHost == null || ContentTemplate == null)
                return;
            foreach (var closed in _contents.Where(c => !Items.Contains(c.Key)).ToList())
            {
                _contents.Remove(closed.Key);
                _documentsHost.Children.Remove(closed.Value);
                closed.Value.DataContext = null;
            }
            foreach (var item in Items)
            {
                FrameworkElement content;
                if (!_contents.TryGetValue(item, out content))
                {
                    // The content's template is in place before it gets its document, as a project editor sets up
                    // its scene once it has both.
                    content = (FrameworkElement)ContentTemplate.LoadContent();
                    _contents[item] = content;
                    _documentsHost.Children.Add(content);
                    content.ApplyTemplate();
                    content.DataContext = item;
                }
                content.Visibility = ReferenceEquals(item, SelectedItem) ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
