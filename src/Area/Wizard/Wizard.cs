using AstraSW.Common.Events;
using AstraSW.UI.WPF.UserSettings;
using BuildingDesign.Project;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BuildingDesign.Area.Wizard
{
    /// <summary>
    /// Wizard for configuring adding a new area with different configurations.
    /// </summary>
    public class Wizard : AstraSW.UI.WPF.Wizard.Wizard
    {
        #region Properties

        private ProjectEditor _editor;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Wizard"/> class.
        /// </summary>
        /// <param name="editor">The project editor.</param>
        public Wizard(ProjectEditor editor)
        {
            this.MinWidth = 300;
            AstraSW.UI.WPF.UserSettings.Helper.SetControlPath(this, "NewAreaWizard");
            WizardControlTemplate = Application.Current.FindResource(Helper.DefaultWizardControlsTemplateKey) as ControlTemplate;
            _editor = editor;
        }

        /// <summary>
        /// Called when [next].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        protected override void OnNext(Object sender, ExecutedRoutedEventArgs e)
        {
            // The current page data is read before base.OnNext moves on, because afterwards
            // Data.Current points to the next page.
            Data.AreaTypePageData pageData = Data.Current as Data.AreaTypePageData;
            base.OnNext(sender, e);
            // For an interactive factory creating a new area, the wizard closes so the user can
            // draw in the scene; creation resumes when drawing ends.
            if (pageData != null && pageData.AreaFactory.IsInteractive && pageData.ParentData.Area == null)
                base.CloseWindow(true);
        }
    }
}
