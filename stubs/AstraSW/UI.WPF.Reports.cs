// Stand-in for the absent vendor framework: reports (settings data, templates, report, print, viewers, page size and margin editors).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using AstraSW.Common;
using AstraSW.Common.Contexts;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.Qualities;
using AstraSW.Common.XML;

namespace AstraSW.UI.WPF.Reports
{
    public abstract class Metadata : AstraSW.Common.Metadata
    {
        public static readonly MetadataKey<DataTemplate> ReportTemplate = new MetadataKey<DataTemplate>("ReportTemplate");
    }

    public interface IReportControl
    {
        void OnPageConnected();
        void OnPageDisconnected();
        void OnFlowDocumentReady();
    }

    public class PageSize : IEquatable<PageSize>
    {
        private readonly int _name;

        public PageSize(PageMediaSizeName name)
        {
            _name = (int)name;
        }

        internal PageSize(int name)
        {
            _name = name;
        }

        public PageMediaSizeName Name { get { return (PageMediaSizeName)_name; } }

        public int NameValue { get { return _name; } }

        public double WidthMillimeters { get { return IsoA(out double w, out double h) ? w : 0; } }

        public double HeightMillimeters { get { return IsoA(out double w, out double h) ? h : 0; } }

        public double Width { get { return WidthMillimeters / 25.4 * 96.0; } }

        public double Height { get { return HeightMillimeters / 25.4 * 96.0; } }

        private bool IsoA(out double width, out double height)
        {
            string name = Name.ToString();
            width = 841; height = 1189;
            if (!name.StartsWith("ISOA") || !int.TryParse(name.Substring(4), out int n)) return false;
            for (int i = 0; i < n; i++)
            {
                double w = System.Math.Floor(height / 2);
                height = width;
                width = w;
            }
            return true;
        }

        public bool Equals(PageSize other)
        {
            return other != null && other._name == _name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PageSize);
        }

        public override int GetHashCode()
        {
            return _name;
        }

        public override string ToString()
        {
            return Name.ToString();
        }
    }

    public class ReportSettingsData : NotifyPropertyChange, IHaveAvailableProperties, ISerializable
    {
        public static readonly IProperty PrinterProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("Printer");
        public static readonly IProperty PageSizeProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("PageSize");
        public static readonly IProperty PageMarginProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("PageMargin");
        public static readonly IProperty PageOrientationProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("PageOrientation");
        public static readonly IProperty OutputColorProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("OutputColor");
        public static readonly IProperty ReportCultureProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("ReportCulture");

        private object _printer;
        private PageSize _pageSize;
        private double[] _pageMargin = new double[4];
        private int _pageOrientation;
        private int _outputColor;
        private CultureInfo _reportCulture;

        public static IEnumerable<PrintQueue> AvailablePrinters
        {
            get { return new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }).ToList(); }
        }

        public PrintQueue Printer
        {
            get { return (PrintQueue)_printer; }
            set { SetValue("Printer", !ReferenceEquals(_printer, value), value, _printer, () => _printer = value); }
        }

        public string PrinterName { get; private set; }

        public PageSize PageSize
        {
            get { return _pageSize; }
            set { SetValue("PageSize", !Equals(_pageSize, value), value, _pageSize, () => _pageSize = value); }
        }

        public Thickness PageMargin
        {
            get { return new Thickness(_pageMargin[0], _pageMargin[1], _pageMargin[2], _pageMargin[3]); }
            set
            {
                var old = PageMargin;
                SetValue("PageMargin", old != value, value, old, () => _pageMargin = new[] { value.Left, value.Top, value.Right, value.Bottom });
            }
        }

        public PageOrientation PageOrientation
        {
            get { return (PageOrientation)_pageOrientation; }
            set { SetValue("PageOrientation", _pageOrientation != (int)value, value, (PageOrientation)_pageOrientation, () => _pageOrientation = (int)value); }
        }

        public OutputColor OutputColor
        {
            get { return (OutputColor)_outputColor; }
            set { SetValue("OutputColor", _outputColor != (int)value, value, (OutputColor)_outputColor, () => _outputColor = (int)value); }
        }

        public CultureInfo ReportCulture
        {
            get { return _reportCulture; }
            set { SetValue("ReportCulture", !Equals(_reportCulture, value), value, _reportCulture, () => _reportCulture = value); }
        }

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { PrinterProperty, PageSizeProperty, PageMarginProperty, PageOrientationProperty, OutputColorProperty, ReportCultureProperty }; }
        }

        // The print system is reached only when a printer is set.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string PrinterFullName(object printer)
        {
            return ((PrintQueue)printer).FullName;
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.Add(_printer != null ? PrinterFullName(_printer) : PrinterName, "Printer");
            if (_pageSize != null) data.AddValueType(_pageSize.NameValue, "PageSize");
            data.AddValueType(_pageMargin[0], "PageMarginLeft");
            data.AddValueType(_pageMargin[1], "PageMarginTop");
            data.AddValueType(_pageMargin[2], "PageMarginRight");
            data.AddValueType(_pageMargin[3], "PageMarginBottom");
            data.AddValueType(_pageOrientation, "PageOrientation");
            data.AddValueType(_outputColor, "OutputColor");
            if (_reportCulture != null) data.Add(_reportCulture.Name, "ReportCulture");
        }

        public class Activator : IObjectActivator
        {
            public virtual bool CanFillProperties { get { return true; } }

            public virtual object CreateObject(IDeserializationData data)
            {
                return new ReportSettingsData();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var settings = (ReportSettingsData)item;
                settings.PrinterName = data.GetPropertyValue<string>("Printer", null);
                int pageSize = data.GetPropertyValue<int>("PageSize", -1);
                if (pageSize >= 0) settings._pageSize = new PageSize(pageSize);
                settings._pageMargin = new[]
                {
                    data.GetPropertyValue<double>("PageMarginLeft", 0d),
                    data.GetPropertyValue<double>("PageMarginTop", 0d),
                    data.GetPropertyValue<double>("PageMarginRight", 0d),
                    data.GetPropertyValue<double>("PageMarginBottom", 0d),
                };
                settings._pageOrientation = data.GetPropertyValue<int>("PageOrientation", 0);
                settings._outputColor = data.GetPropertyValue<int>("OutputColor", 0);
                string culture = data.GetPropertyValue<string>("ReportCulture", null);
                if (culture != null) settings._reportCulture = CultureInfo.GetCultureInfo(culture);
            }
        }

        public class ReportPageSizeFilterConverter : IValueConverter
        {
            public static readonly ReportPageSizeFilterConverter Instance = new ReportPageSizeFilterConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var sizes = (parameter as IEnumerable<PageSize>) ?? Enumerable.Empty<PageSize>();
                var printer = value as PrintQueue;
                if (printer == null) return sizes.ToArray();
                var supported = printer.GetPrintCapabilities().PageMediaSizeCapability.Where(s => s.PageMediaSizeName.HasValue).Select(s => s.PageMediaSizeName.Value).ToList();
                return sizes.Where(s => supported.Contains(s.Name)).ToArray();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    public class ReportTemplate : FlowDocument
    {
        public static ReportTemplate Load(Uri uri)
        {
            if (uri.IsAbsoluteUri && uri.IsFile)
            {
                using (var stream = File.OpenRead(uri.LocalPath))
                    return (ReportTemplate)XamlReader.Load(stream);
            }
            return (ReportTemplate)Application.LoadComponent(uri);
        }
    }

    // A list with one item per entry of ItemsSource, each loaded from ItemTemplate with the entry as its DataContext.
    public class ItemsList : List
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(ItemsList), new PropertyMetadata(null, (d, e) => ((ItemsList)d).Regenerate()));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsList), new PropertyMetadata(null, (d, e) => ((ItemsList)d).Regenerate()));

        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        private void Regenerate()
        {
            ListItems.Clear();
            if (ItemsSource == null || ItemTemplate == null) return;
            foreach (var item in ItemsSource)
            {
                var listItem = ItemTemplate.LoadContent() as ListItem;
                if (listItem == null) continue;
                ListItems.Add(listItem);
                listItem.DataContext = item;
            }
        }
    }

    public class Report : INotifyPropertyChanged
    {
        private readonly Func<ReportTemplate> _templateFactory;
        private ReportTemplate _template;
        private ReportSettingsData _reportSettings;

        public Report(Func<ReportTemplate> templateFactory)
        {
            _templateFactory = templateFactory;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ReportSettingsData ReportSettings
        {
            get { return _reportSettings; }
            set
            {
                if (ReferenceEquals(_reportSettings, value)) return;
                _reportSettings = value;
                if (_template != null) _template.DataContext = value;
                OnPropertyChanged("ReportSettings");
            }
        }

        public ReportTemplate Template
        {
            get
            {
                if (_template == null)
                {
                    _template = _templateFactory();
                    _template.DataContext = _reportSettings;
                    // Lets the bindings that build the document's content settle before its report controls are sought.
                    _template.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => { }));
                    ApplySettings(_template);
                    foreach (var control in FindReportControls(_template))
                        control.OnFlowDocumentReady();
                }
                return _template;
            }
        }

        public void InvalidateReportTemplate()
        {
            if (_template == null) return;
            _template = null;
            OnPropertyChanged("Template");
        }

        internal IEnumerable<IReportControl> ReportControls
        {
            get { return _template == null ? Enumerable.Empty<IReportControl>() : FindReportControls(_template); }
        }

        private void ApplySettings(FlowDocument document)
        {
            if (_reportSettings == null) return;
            document.PagePadding = _reportSettings.PageMargin;
            if (_reportSettings.PageSize != null && _reportSettings.PageSize.Width > 0)
            {
                bool landscape = _reportSettings.PageOrientation == PageOrientation.Landscape;
                document.PageWidth = landscape ? _reportSettings.PageSize.Height : _reportSettings.PageSize.Width;
                document.PageHeight = landscape ? _reportSettings.PageSize.Width : _reportSettings.PageSize.Height;
                document.ColumnWidth = double.PositiveInfinity;
            }
        }

        private static IEnumerable<IReportControl> FindReportControls(DependencyObject root)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                if (child is IReportControl control) yield return control;
                foreach (var inner in FindReportControls(child)) yield return inner;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ReportPage : Page
    {
    }

    public class ReportViewer : ContentControl, IDisposable
    {
        public static readonly DependencyProperty ReportProperty = DependencyProperty.Register("Report", typeof(Report), typeof(ReportViewer), new PropertyMetadata(null, (d, e) => ((ReportViewer)d).OnReportChanged((Report)e.OldValue, (Report)e.NewValue)));

        private readonly ContentControl _reportCancelProgressPopup = new ContentControl();
        private readonly FlowDocumentPageViewer _documentViewer = new FlowDocumentPageViewer();

        public ReportViewer()
        {
            Content = _documentViewer;
        }

        public Report Report
        {
            get { return (Report)GetValue(ReportProperty); }
            set { SetValue(ReportProperty, value); }
        }

        public ContentControl ReportCancelProgressPopup { get { return _reportCancelProgressPopup; } }

        public void Refresh()
        {
            var report = Report;
            if (report == null)
            {
                _documentViewer.Document = null;
                return;
            }
            _documentViewer.Document = report.Template;
            foreach (var control in report.ReportControls)
                control.OnPageConnected();
        }

        public void Print(string jobDescription)
        {
            var document = _documentViewer.Document;
            if (document == null) return;
            var dialog = new PrintDialog();
            var settings = Report?.ReportSettings;
            if (settings?.Printer != null) dialog.PrintQueue = settings.Printer;
            if (dialog.ShowDialog() == true)
                dialog.PrintDocument(document.DocumentPaginator, jobDescription);
        }

        private void OnReportChanged(Report oldReport, Report newReport)
        {
            if (oldReport != null)
            {
                foreach (var control in oldReport.ReportControls)
                    control.OnPageDisconnected();
            }
            Refresh();
        }

        public void Dispose()
        {
            if (Report != null)
            {
                foreach (var control in Report.ReportControls)
                    control.OnPageDisconnected();
            }
            _documentViewer.Document = null;
        }
    }

    public class ReportViewerEx : ContentControl, IDisposable
    {
        public static readonly DependencyProperty ReportSettingsProperty = DependencyProperty.Register("ReportSettings", typeof(ReportSettingsData), typeof(ReportViewerEx), new PropertyMetadata(null, (d, e) => ((ReportViewerEx)d).OnReportSettingsChanged((ReportSettingsData)e.OldValue, (ReportSettingsData)e.NewValue)));
        public static readonly DependencyProperty ReportSettingsTemplateProperty = DependencyProperty.Register("ReportSettingsTemplate", typeof(DataTemplate), typeof(ReportViewerEx));
        public static readonly DependencyProperty JobDescriptionProperty = DependencyProperty.Register("JobDescription", typeof(string), typeof(ReportViewerEx));

        public static readonly RoutedUICommand PrintCommand = new RoutedUICommand("Print", "Print", typeof(ReportViewerEx));

        private readonly ReportViewer _reportViewer;

        public ReportViewerEx(ReportViewer reportViewer)
        {
            _reportViewer = reportViewer;
            var settings = new ContentControl();
            settings.SetBinding(ContentControl.ContentProperty, new Binding("ReportSettings") { Source = this });
            settings.SetBinding(ContentControl.ContentTemplateProperty, new Binding("ReportSettingsTemplate") { Source = this });
            DockPanel.SetDock(settings, Dock.Left);
            var panel = new DockPanel();
            panel.Children.Add(settings);
            panel.Children.Add(reportViewer);
            Content = panel;
            CommandBindings.Add(new CommandBinding(PrintCommand, (s, e) => _reportViewer.Print(JobDescription), (s, e) => e.CanExecute = _reportViewer.Report != null));
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public ReportViewer ReportViewer { get { return _reportViewer; } }

        public ReportSettingsData ReportSettings
        {
            get { return (ReportSettingsData)GetValue(ReportSettingsProperty); }
            set { SetValue(ReportSettingsProperty, value); }
        }

        public DataTemplate ReportSettingsTemplate
        {
            get { return (DataTemplate)GetValue(ReportSettingsTemplateProperty); }
            set { SetValue(ReportSettingsTemplateProperty, value); }
        }

        public string JobDescription
        {
            get { return (string)GetValue(JobDescriptionProperty); }
            set { SetValue(JobDescriptionProperty, value); }
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshTemplate();
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void RefreshTemplate()
        {
            var report = _reportViewer.Report;
            if (report == null) return;
            report.ReportSettings = ReportSettings;
            report.InvalidateReportTemplate();
            _reportViewer.Refresh();
        }

        private void OnReportSettingsChanged(ReportSettingsData oldValue, ReportSettingsData newValue)
        {
            if (oldValue != null) oldValue.PropertyChanged -= OnReportSettingsPropertyChanged;
            if (newValue != null) newValue.PropertyChanged += OnReportSettingsPropertyChanged;
            if (IsLoaded) RefreshTemplate();
        }

        private void OnReportSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsLoaded) RefreshTemplate();
        }

        public void Dispose()
        {
            ReportSettings = null;
            _reportViewer.Dispose();
        }
    }

    public class ReportPrint : INotifyPropertyChanged
    {
        public static readonly RoutedUICommand PrintPreviewCommand = new RoutedUICommand("Print preview", "PrintPreview", typeof(ReportPrint));

        private Report _report;

        public event PropertyChangedEventHandler PropertyChanged;

        public Func<ReportViewer, bool> ShowPrintPreviewMethod { get; set; }

        public Report Report
        {
            get { return _report; }
            set
            {
                if (ReferenceEquals(_report, value)) return;
                _report = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Report"));
            }
        }

        public void RegisterCommandBindings(bool register, CommandBindingCollection bindings)
        {
            var existing = bindings.OfType<CommandBinding>().Where(b => b.Command == PrintPreviewCommand).ToList();
            foreach (var b in existing) bindings.Remove(b);
            if (register)
                bindings.Add(new CommandBinding(PrintPreviewCommand, OnPrintPreview, OnCanPrintPreview));
        }

        private void OnCanPrintPreview(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _report != null && ShowPrintPreviewMethod != null;
        }

        private void OnPrintPreview(object sender, ExecutedRoutedEventArgs e)
        {
            var viewer = new ReportViewer { Report = _report };
            ShowPrintPreviewMethod(viewer);
        }
    }

    public class PageSizeSelector : ComboBox
    {
        public static readonly DependencyProperty SelectedSizeProperty = DependencyProperty.Register("SelectedSize", typeof(PageSize), typeof(PageSizeSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty AvailableSizesProperty = DependencyProperty.Register("AvailableSizes", typeof(IEnumerable<PageSize>), typeof(PageSizeSelector), new PropertyMetadata(null, (d, e) => ((PageSizeSelector)d).ItemsSource = (IEnumerable<PageSize>)e.NewValue));

        public PageSizeSelector()
        {
            SetBinding(SelectedItemProperty, new Binding("SelectedSize") { Source = this, Mode = BindingMode.TwoWay });
        }

        public PageSize SelectedSize
        {
            get { return (PageSize)GetValue(SelectedSizeProperty); }
            set { SetValue(SelectedSizeProperty, value); }
        }

        public IEnumerable<PageSize> AvailableSizes
        {
            get { return (IEnumerable<PageSize>)GetValue(AvailableSizesProperty); }
            set { SetValue(AvailableSizesProperty, value); }
        }
    }

    // Each option is offered as an item with the option's text as its Name, so an item template
    // binding Name shows it; DisplayMemberPath stays unset, as WPF takes no ItemTemplate beside it.
    public class PageMarginEditor : ComboBox
    {
        public static readonly DependencyProperty SelectedPageMarginProperty = DependencyProperty.Register("SelectedPageMargin", typeof(Thickness), typeof(PageMarginEditor), new FrameworkPropertyMetadata(default(Thickness), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty PageMarginOptionsProperty = DependencyProperty.Register("PageMarginOptions", typeof(Tuple<Thickness, string>[]), typeof(PageMarginEditor), new PropertyMetadata(null, (d, e) => ((PageMarginEditor)d).ItemsSource = ((Tuple<Thickness, string>[])e.NewValue)?.Select(o => new Option(o.Item1, o.Item2)).ToArray()));

        public PageMarginEditor()
        {
            SelectedValuePath = "Margin";
            SetBinding(SelectedValueProperty, new Binding("SelectedPageMargin") { Source = this, Mode = BindingMode.TwoWay });
        }

        public Thickness SelectedPageMargin
        {
            get { return (Thickness)GetValue(SelectedPageMarginProperty); }
            set { SetValue(SelectedPageMarginProperty, value); }
        }

        public Tuple<Thickness, string>[] PageMarginOptions
        {
            get { return (Tuple<Thickness, string>[])GetValue(PageMarginOptionsProperty); }
            set { SetValue(PageMarginOptionsProperty, value); }
        }

        private sealed class Option
        {
            public Option(Thickness margin, string name)
            {
                Margin = margin;
                Name = name;
            }

            public Thickness Margin { get; }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }

    // One row per property of Item that the "Report" context shows: its name, and its value through
    // the property's report template or, without one, its "Report" value converter.
    public class PropertiesTable : Table
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(object), typeof(PropertiesTable), new PropertyMetadata(null, (d, e) => ((PropertiesTable)d).Regenerate()));

        private const string ReportContext = "Report";

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        private void Regenerate()
        {
            RowGroups.Clear();
            Columns.Clear();
            var item = Item;
            if (item == null) return;
            Columns.Add(new TableColumn());
            Columns.Add(new TableColumn());
            var group = new TableRowGroup();
            foreach (var property in ReportProperties(item))
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run(PropertyDefinitions.PropertiesNameComparer.DisplayName(property)))));
                row.Cells.Add(new TableCell(ValueBlock(property, item)));
                group.Rows.Add(row);
            }
            RowGroups.Add(group);
        }

        internal static IEnumerable<IProperty> ReportProperties(object item)
        {
            return new PropertyProvider().PropertiesOf(item).Where(p => p != null && Metadata.IsEnabled.GetValue(p.Metadata, item.GetType(), ReportContext));
        }

        internal static Block ValueBlock(IProperty property, object item)
        {
            var value = property.GetValue(item);
            var template = Metadata.ReportTemplate.GetValue(property.Metadata, item.GetType(), ReportContext);
            if (template != null)
            {
                var content = AstraSW.UI.WPF.Helper.LoadTemplatedContentWithBindings(template, value, true);
                if (content is Block block) return block;
                if (content is UIElement element) return new BlockUIContainer(element);
            }
            var converter = AstraSW.Common.WPF.Metadata.ValueConverter.GetValue(property.Metadata, item.GetType(), ReportContext);
            if (converter != null)
                value = converter.Convert(value, typeof(object), null, CultureInfo.CurrentCulture);
            var text = value as IMultiCulture<string>;
            return new Paragraph(new Run(text != null ? AstraSW.Common.Collections.Helper.CurrentOrDefault(text) : Convert.ToString(value, CultureInfo.CurrentCulture)));
        }

        public static IQuality DisplayQuality(IProperty property, IQuality baseQuality, IDictionary<IContext<Guid>, IQuality> contextToDisplayQuality)
        {
            var quality = (property == null ? null : AstraSW.Common.Metadata.Quality[property.Metadata]) ?? baseQuality;
            IQuality display;
            if (quality == null || quality.Context == null || contextToDisplayQuality == null || !contextToDisplayQuality.TryGetValue(quality.Context, out display))
                return null;
            return display;
        }
    }

    // A header row with a column per property that the "Report" context shows of any item, then one
    // row per item with its values shown as in PropertiesTable.
    public class ItemsPropertiesTable : Table
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(System.Collections.IEnumerable), typeof(ItemsPropertiesTable), new PropertyMetadata(null, (d, e) => ((ItemsPropertiesTable)d).Regenerate()));

        public System.Collections.IEnumerable Items
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        private void Regenerate()
        {
            RowGroups.Clear();
            Columns.Clear();
            var items = Items == null ? new List<object>() : Items.Cast<object>().Where(i => i != null).ToList();
            var properties = new List<IProperty>();
            foreach (var item in items)
            {
                foreach (var property in PropertiesTable.ReportProperties(item))
                    if (!properties.Contains(property)) properties.Add(property);
            }
            if (properties.Count == 0) return;
            var header = new TableRow();
            foreach (var property in properties)
            {
                Columns.Add(new TableColumn());
                header.Cells.Add(new TableCell(new Paragraph(new Run(PropertyDefinitions.PropertiesNameComparer.DisplayName(property)))));
            }
            var group = new TableRowGroup();
            group.Rows.Add(header);
            foreach (var item in items)
            {
                var shown = PropertiesTable.ReportProperties(item).ToList();
                var row = new TableRow();
                foreach (var property in properties)
                    row.Cells.Add(shown.Contains(property) ? new TableCell(PropertiesTable.ValueBlock(property, item)) : new TableCell());
                group.Rows.Add(row);
            }
            RowGroups.Add(group);
        }
    }
}
