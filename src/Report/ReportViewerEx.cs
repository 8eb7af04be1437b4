/*
 * Extends the report viewer with user settings and report refresh. On load it reads its settings
 * and calls RegisterCloseHandlers(false) on the main page's documents. On unload it stores its
 * settings and calls RegisterCloseHandlers(true) before the base unload runs. RefreshTemplate
 * invalidates the report template and lets every active plugin of the current project set up its
 * report items, with storage suppressed, before the base refresh.
 */
using AstraSW.Common.Documents;
using AstraSW.Common.IO;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Reports;
using AstraSW.UI.WPF.UserSettings;
using BuildingDesign.Project;
using System.Collections.Generic;
using System.Printing;
using System.Windows;

namespace BuildingDesign.Report
{
    public class ReportViewerEx : AstraSW.UI.WPF.Reports.ReportViewerEx, AstraSW.UI.WPF.UserSettings.IHaveUserSettings
    {
        public ReportViewerEx(AstraSW.UI.WPF.Reports.ReportViewer reportViewer)
            : base(reportViewer)
        {
        }

        /// <summary>
        /// This is the key under which this viewer's settings are looked up.
        /// </summary>
        public string Id
        {
            get { return "ReportViewerEx"; }
        }

        public IEnumerable<IUserSettings> UserSettings
        {
            get
            {
                // Only the printer name is offered. Nothing is yielded when there are no report
                // settings or no printer.
                var printer = ReportSettings?.Printer;
                if(printer!=null)
                {
                    yield return new ValueUserSettings<string>("LastUsedPrinterName", printer.FullName);
                }
            }
        }

        public void LoadUserSettings()
        {
            IEnumerable<IUserSettings> settings;
            AppInitialization.Instance.UserSettings.TryGetValue(Id, out settings);
        }

        public void StoreUserSettings()
        {
            AstraSW.UI.WPF.UserSettings.Helper.StoreSettings(this);
        }
        
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            LoadUserSettings();
            AstraSW.UI.WPF.AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.UIDocuments.RegisterCloseHandlers(false);
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            StoreUserSettings();
            AstraSW.UI.WPF.AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.UIDocuments.RegisterCloseHandlers(true);
            base.OnUnloaded(sender, e);
        }

        protected override void RefreshTemplate()
        {
            ReportViewer.Report?.InvalidateReportTemplate();

            Project.Project project;
            // The using block ends the suppression even if a plugin throws.
            using (StorageHelper.Instance.SuppressStorage())
            {
                // Takes the data of the currently open document as the project.
                project = AstraSW.UI.WPF.AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.UIDocuments.Documents.Current.Data as Project.Project;
                foreach (var plugin in project.ActivePlugins())
                {
                    plugin.SetupReportItems(project);
                }
            }

            // The base refresh runs last, so it sees the items the plugins have just set up.
            base.RefreshTemplate();
        }
    }
}
