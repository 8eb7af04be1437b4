/*
 * Creates, opens and saves Project documents on top of an XML/OPC document factory. New documents
 * come from a modal one-page wizard, and the Project it leaves in its data is wrapped in a
 * UIDocument. On open, a plugin importer whose extension matches the file name takes precedence
 * over the base XML reader. Open, save and create all stop manipulators on the current project
 * editor first. The constructor registers serializers and activators on Writer and Reader so the
 * base class can round-trip the project types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AstraSW.Common.Documents;
using AstraSW.Common.WPF;
using AstraSW.UI.WPF.Documents;
using AstraSW.UI.WPF.Reports;
using AstraSW.UI.WPF.Wizard;
using BuildingDesign.Project;
using BuildingDesign.Properties;
using System.IO;
using AstraSW.Common.IO;
using BuildingDesign.Plugin;

namespace BuildingDesign
{
	/// <summary>
	/// The <see cref="IDocumentFactory"/> for the <see cref="Project.Project"/>.
	/// </summary>
	public class DocumentFactory : XMLOpcDocumentFactory, IUIDocumentFactory
	{
        /// <summary>
        /// The singleton instance of the <see cref="DocumentFactory"/>.
        /// </summary>
        public static readonly DocumentFactory Instance = new DocumentFactory();

        /// <summary>
        /// The lambda passed to base is the creation callback. If the wizard's Result is not a
        /// Project, the cast yields null and that null is what gets wrapped.
        /// </summary>
        private DocumentFactory()
            : base(() =>
                {
                    Window window = Helper.CreateWindow(null, Resources.CreateNew, String.Empty, true, true);

                    OnePageWizard wizard = new OnePageWizard();
                    wizard.Data = new Project.Wizard.Data();
                    window.ResizeMode = ResizeMode.NoResize;

                    wizard.WizardControlTemplate = Application.Current.FindResource(Helper.OkWizardControlsTemplateKey) as System.Windows.Controls.ControlTemplate;
                    window.Content = wizard;
                    wizard.Tag = window;
                    // ShowDialog blocks until the window closes, so Result is read only after the
                    // wizard has finished.
                    window.ShowDialog();
                    BuildingDesign.Project.Project project = wizard.Data.Result as BuildingDesign.Project.Project;
                    wizard.Data = null;
                    wizard = null;

                    return new UIDocument<Project.Project>(project);
                }, new DocumentType(Resources.Projects_DocumentTypeName, Settings.Default.ProjectDocumentsExtension), new List<DocumentType>(), new List<DocumentType>())
        {
            // Reader and writer are filled here so that any open or save after construction can
            // handle the registered types.
            InitReader();
            InitWriter();
        }

        #region IUIDocumentFactory

        public AstraSW.UI.WPF.Reports.Report CreateReport(IUIDocument document)
        {
            // The template load sits in a lambda, so the Report can defer it; the URI is resolved
            // relative to the application.
            AstraSW.UI.WPF.Reports.Report result = new AstraSW.UI.WPF.Reports.Report(() => ReportTemplate.Load(new AstraSW.Common.ApplicationUriContainer(new Uri("Report/ProjectTemplate.xaml", UriKind.Relative)).Value)); 

            // document.Data must be a Project; otherwise the cast gives null and reading
            // ReportSettings throws.
            result.ReportSettings = ((document.Data as BuildingDesign.Project.Project).ReportSettings);

            return result;
        }

        #endregion

		protected override AstraSW.Common.Documents.IDocument DoOpen(Stream stream, ref Boolean readOnly)
		{
            StopManipulators();
            String extension = null;
            // Only file streams have a name, so any other stream keeps a null extension and can
            // match no importer. A file named "a.XYZ" becomes ".xyz", which makes the comparison
            // case-insensitive.
            if(stream is FileStream)
            {
                extension = Path.GetExtension((stream as FileStream).Name).ToLower();
            }
            // Storage stays suppressed for the whole open, whether a plugin imports the file or
            // the base reader does.
            using (StorageHelper.Instance.SuppressStorage())
			{
                // When nothing matches, FirstOrDefault returns a default pair whose Key is null,
                // which is what the next check detects.
                var import = PluginHost.Instance.ImportDocumentTypes.FirstOrDefault(t => t.Key.Extension.ToLower() == extension);


                if (import.Key != null)
                {
                    // The importer gets the raw stream, and readOnly is left as passed in.
                    return import.Value(stream);
                }
                else
                {
                    return base.DoOpen(stream, ref readOnly);
                }
            }
        }

        protected override void DoSave(AstraSW.Common.Documents.IDocument document, string filePath)
        {
            StopManipulators();
            base.DoSave(document, filePath);
        }

        protected override IDocument DoCreate()
        {
            StopManipulators();
            return base.DoCreate();
        }

        #region IO

        /// <summary>
        /// Adds serializers from each library and then the application's own, so every type in a
        /// project can be written.
        /// </summary>
        private void InitWriter()
        {
            AstraSW.Common.Helper.AddXMLSerializators(Writer);
            AstraSW.Common.Helper.AddXMLBasicTypeSerializators(Writer);
            AstraSW.Common.WPF.Helper.AddXMLSerializators(Writer);
            AstraSW.Math.Helper.AddXMLSerializators(Writer);
            AstraSW.Modelling.Helper.AddXMLSerializators(Writer);
            AstraSW.Products.Electrical.Helper.AddXMLSerializators(Writer);
            Helper.AddXMLSerializators(Writer);
        }

        private void InitReader()
        {
            AstraSW.Common.Helper.AddXMLBasicTypeDeserializators(Reader);
            AstraSW.Common.Helper.AddXMLActivators(Reader);
            AstraSW.Common.WPF.Helper.AddXMLActivators(Reader);
            AstraSW.Data.Helper.AddXMLActivators(Reader);
            AstraSW.Math.Helper.AddXMLActivators(Reader);
            AstraSW.Modelling.Helper.AddXMLActivators(Reader);
            AstraSW.Modelling.WPF.Helper.AddXMLActivators(Reader);
			AstraSW.Products.Helper.AddXMLActivators(Reader);
			AstraSW.Products.Electrical.Helper.AddXMLActivators(Reader);
            AstraSW.Lighting.Helper.AddXMLActivators(Reader);
            Helper.AddXMLActivators(Reader);
            // The indexer assignment replaces any activator already registered under the same type
            // name. These two entries let the reader rebuild the document wrapper and the project
            // itself.
            Reader.Activators[typeof(UIDocument<Project.Project>).ToString()] = new UIDocument<Project.Project>.Activator();
            Reader.Activators[typeof(Project.Project).ToString()] = new Project.Project.Activator();
        }

        #endregion

        /// <summary>
        /// Stops all active manipulators.
        /// </summary>
        /// <remarks>
        /// Manipulators might "beep" and keep a document from closing.
        /// </remarks>
        private void StopManipulators()
        {
            // If the current editor is not a ProjectEditor, no manipulators are stopped.
            var projectsEditor = AstraSW.UI.WPF.AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor;
            // Kill all manipulators
            if (projectsEditor.GetCurrentProjectEditor() as ProjectEditor != null)
            {
                (projectsEditor.GetCurrentProjectEditor() as ProjectEditor).StopManipulators();
            }
        }
	}
}
