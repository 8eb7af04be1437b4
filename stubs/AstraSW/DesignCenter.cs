// Stand-in for the absent vendor framework: the main page with its welcome page and the projects editor that hosts one project editor per open document.
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using AstraSW.Common.Documents;
using AstraSW.UI.WPF.Documents;
using AstraSW.UI.WPF.Reports;
using ProjectEditorBase = AstraSW.DesignCenter.Project.ProjectEditor;

namespace AstraSW.DesignCenter
{
    public class MainPage : Page
    {
        private readonly WelcomePage _welcomePage = new WelcomePage();
        private readonly ProjectsEditor _projectsEditor = new ProjectsEditor();

        public MainPage()
        {
            var root = new Grid();
            root.Children.Add(_welcomePage);
            root.Children.Add(_projectsEditor);
            Content = root;
            _projectsEditor.UIDocuments.Documents.CollectionChanged += (s, e) => UpdateVisibility();
            UpdateVisibility();
        }

        public WelcomePage WelcomePage { get { return _welcomePage; } }

        public ProjectsEditor ProjectsEditor { get { return _projectsEditor; } }

        private void UpdateVisibility()
        {
            bool hasDocuments = _projectsEditor.UIDocuments.Documents.Count > 0;
            _welcomePage.Visibility = hasDocuments ? Visibility.Collapsed : Visibility.Visible;
            _projectsEditor.Visibility = hasDocuments ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class WelcomePage : Control
    {
        public static readonly DependencyProperty RecentProjectsProperty = DependencyProperty.Register("RecentProjects", typeof(IEnumerable), typeof(WelcomePage));

        public IEnumerable RecentProjects
        {
            get { return (IEnumerable)GetValue(RecentProjectsProperty); }
            set { SetValue(RecentProjectsProperty, value); }
        }
    }

    public class ProjectsEditor : Control
    {
        public static readonly DependencyProperty ProjectTemplateProperty = DependencyProperty.Register("ProjectTemplate", typeof(DataTemplate), typeof(ProjectsEditor));
        public static readonly DependencyProperty ReportPrintProperty = DependencyProperty.Register("ReportPrint", typeof(ReportPrint), typeof(ProjectsEditor), new PropertyMetadata(null, (d, e) => ((ProjectsEditor)d).UpdateReport()));

        private readonly UIDocumentsManager _uiDocuments = new UIDocumentsManager();

        static ProjectsEditor()
        {
            var tabs = new FrameworkElementFactory(typeof(UIDocumentsTabs));
            tabs.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("UIDocuments.Documents") { RelativeSource = RelativeSource.TemplatedParent });
            tabs.SetBinding(Selector.SelectedItemProperty, new Binding("UIDocuments.Documents.Current") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            tabs.SetValue(TabControl.ContentTemplateProperty, new TemplateBindingExtension(ProjectTemplateProperty));
            TemplateProperty.OverrideMetadata(typeof(ProjectsEditor), new FrameworkPropertyMetadata(new ControlTemplate(typeof(ProjectsEditor)) { VisualTree = tabs }));
        }

        public ProjectsEditor()
        {
            ((INotifyPropertyChanged)_uiDocuments.Documents).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Current") UpdateReport();
            };
        }

        public UIDocumentsManager UIDocuments { get { return _uiDocuments; } }

        public DataTemplate ProjectTemplate
        {
            get { return (DataTemplate)GetValue(ProjectTemplateProperty); }
            set { SetValue(ProjectTemplateProperty, value); }
        }

        public ReportPrint ReportPrint
        {
            get { return (ReportPrint)GetValue(ReportPrintProperty); }
            set { SetValue(ReportPrintProperty, value); }
        }

        public ProjectEditorBase GetCurrentProjectEditor()
        {
            var current = _uiDocuments.Documents.Current;
            return current == null ? null : GetProjectEditor(current.Data);
        }

        public ProjectEditorBase GetProjectEditor(object project)
        {
            return ProjectEditorBase.FindEditor(project);
        }

        public static string GetFileName(IDocument document)
        {
            if (document == null) return string.Empty;
            if (!string.IsNullOrEmpty(document.FilePath)) return Path.GetFileName(document.FilePath);
            var project = document.Data as AstraSW.DesignCenter.Project.Project;
            return project != null && project.Name != null ? project.Name.Current ?? project.Name.Invariant ?? string.Empty : string.Empty;
        }

        private void UpdateReport()
        {
            var reportPrint = ReportPrint;
            if (reportPrint == null) return;
            var current = _uiDocuments.Documents.Current;
            if (current == null)
            {
                reportPrint.Report = null;
                return;
            }
            var factory = (current.FilePath == null ? null : _uiDocuments.FactoryFor(current.FilePath)) as IUIDocumentFactory
                ?? _uiDocuments.Documents.Factories.OfType<IUIDocumentFactory>().FirstOrDefault();
            reportPrint.Report = factory == null ? null : factory.CreateReport(current);
        }
    }
}
