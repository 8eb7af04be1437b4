/*
 * New-room wizard for one project editor. Its constructor sets the minimum width, the
 * user-settings path and the controls template from application resources. When the user moves
 * past a room-type page whose factory is interactive and whose parent data has no room yet, the
 * wizard closes itself with a true result.
 */
#region using directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.UserSettings;
using AstraSW.UI.WPF.Wizard;
using BuildingDesign.Project;
using static BuildingDesign.Room.Wizard.Data;
using Application = System.Windows.Application;

#endregion

namespace BuildingDesign.Room.Wizard
{
    public class Wizard : AstraSW.UI.WPF.Wizard.Wizard
    {
        #region Constructors

        public Wizard(ProjectEditor editor )
        {
            base.MinWidth = 300;
            // Key under which this window's user settings are stored.
            AstraSW.UI.WPF.UserSettings.Helper.SetControlPath( this, "NewRoomWizard" );
            _editor = editor;
            WizardControlTemplate = Application.Current.FindResource( BuildingDesign.Helper.DefaultWizardControlsTemplateKey ) as ControlTemplate;
        }

        #endregion

        #region Instance fields

        ProjectEditor _editor;

        #endregion

        #region Instance methods

        protected override void OnNext( object sender, ExecutedRoutedEventArgs e )
        {
            // Read before base.OnNext, which can move to another page, so the check applies to the
            // page being left.
            var current = Data.Current as RoomTypePageData;

            base.OnNext( sender, e );
            if (current != null &&
                current.RoomFactory.IsInteractive &&
                current.ParentData.Room == null)
            {
                // Closes right after the step, so later wizard pages are not shown for this case.
                base.CloseWindow( true );
            }
        }
        #endregion
    }
}
