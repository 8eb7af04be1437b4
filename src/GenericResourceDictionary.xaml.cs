/*
 * Code-behind for a WPF resource dictionary whose templates call these handlers. Each settings
 * toggle button creates its editor popup the first time it is used, then keeps it in its own Tag
 * for reuse. CreatePopup links the button and the popup to each other through their Tag
 * properties. When the popup closes, OnPopupClosed unchecks the button, so the button's state
 * stays in step even when the popup closes by itself. The other handlers pass clicks on to a
 * hyperlink, to the purchase email page data or to a routed command.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AstraSW.Math;
using AstraSW.UI.WPF;
using AstraSW.Modal;
using AstraSW.Modelling;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Data;
using AstraSW.Physics;
using BuildingDesign.CAD;
using BuildingDesign.Project;
using BuildingDesign.Project.ViewMode;
using BuildingDesign.Plugin.PurchaseWizard;
using static BuildingDesign.Plugin.PurchaseWizard.PurchaseWizardData;

namespace BuildingDesign
{
    public partial class GenericResourceDictionary : ResourceDictionary
    {
        #region Event Handlers

        void OnExpanderLoadedStretchItsHeader(object sender, RoutedEventArgs e)
        {
            // The header presenter is the first ContentPresenter below the expander,
            // skipping the expander itself; stretching it lets header content fill the full width.
            var header = AstraSW.UI.WPF.Helper.FindChild(sender as DependencyObject, child => child is ContentPresenter && (child as ContentPresenter).Name != null, alsoCheckSelf: false) as ContentPresenter;
            // If the template holds no named ContentPresenter, the header keeps its default
            // alignment.
            if (header != null)
                header.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        void OnHyperlinkImageClicked (object sender, RoutedEventArgs e)
        {
            // The image button carries the hyperlink it stands for in its Tag, so clicking the
            // image acts like clicking the link; any other Tag is ignored.
            var sourceHyperlink = (sender as Button).Tag as HyperlinkEx;

            if (sourceHyperlink != null)
                sourceHyperlink.DoClick ();
        }

        void OnLayerSettingsButtonChecked (object sender, RoutedEventArgs e)
        {
            var button = sender as ToggleButton;
            // A null Tag means the popup has not been built yet; after CreatePopup the Tag holds
            // the popup, so the editor is built only once per button.
            var layerEditorPopup = button.Tag as Popup;
            if (layerEditorPopup == null)
            {
                var projectEditor = button.FindParent<ProjectEditor>();

                // The layers editor has no control class of its own: it shows the project's scene
                // layers through a DataTemplate found in application resources under a
                // ComponentResourceKey tied to ProjectEditor.
                var layerEditor = new ContentPresenter
                {
                    Content = projectEditor.ProjectSceneLayers,
                    ContentTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(ProjectEditor), "LayersEditorTemplate")) as DataTemplate,
                };
                layerEditorPopup = CreatePopup(layerEditor, button);
            }

            // The button's current checked state decides the action, so this one handler can
            // either open or close the popup.
            if (button.IsChecked.Value)
                layerEditorPopup.OpenAndFocus();
            else
                layerEditorPopup.IsOpen = false;
        }

        void OnViewModeEditorButtonChecked(object sender, RoutedEventArgs e)
        {
            var button               = sender as ToggleButton;
            var viewModeEditorPopup  = button.Tag as Popup;
            if (viewModeEditorPopup == null)
            {
                var projectEditor = button.FindParent<ProjectEditor>();
                // The as-cast gives a null ViewMode when the scene's view mode is not a
                // ViewMode3D.
                var viewModeEditor = new ViewModeEditor { ViewMode = projectEditor.SceneEditor.SceneViewMode as ViewMode3D };
                viewModeEditorPopup = CreatePopup(viewModeEditor, button);
            }

            if (button.IsChecked.Value)
                viewModeEditorPopup.OpenAndFocus();
            else
                viewModeEditorPopup.IsOpen = false;
        }

        void OnSnapperSettingsButtonChecked(object sender, RoutedEventArgs e)
        {
            var button             = sender       as ToggleButton;
            var snapperEditorPopup = button.Tag   as Popup;
            if (snapperEditorPopup == null)
            {
                var projectEditor = button.FindParent<ProjectEditor>();
                snapperEditorPopup = CreatePopup(new SnapperSettingsEditor(projectEditor), button);
            }

            if (button.IsChecked.Value)
                snapperEditorPopup.OpenAndFocus();
            else
                snapperEditorPopup.IsOpen = false;
        }

        void OnUserViewsEditorButtonChecked(object sender, RoutedEventArgs e)
        {
            var button                = sender                      as ToggleButton;
            var userSceneViewsEditorPopup  = button.Tag                  as Popup;
            if (userSceneViewsEditorPopup == null)
            {
                var projectEditor = button.FindParent<ProjectEditor>();
                userSceneViewsEditorPopup = CreatePopup(new UserSceneViewsEditor(projectEditor), button);
            }

            if (button.IsChecked.Value)
                userSceneViewsEditorPopup.OpenAndFocus();
            else
                userSceneViewsEditorPopup.IsOpen = false;
        }

        #endregion

        #region Internal

        /// <summary>
        /// Wraps the editor in an auto-closing, focusable popup that opens above the button. A
        /// VerticalOffset of -10 raises it 10 more units so that it clears the button. The two-way
        /// Tag link is what lets the handlers above reuse the popup and lets OnPopupClosed find its
        /// button.
        /// </summary>
        Popup CreatePopup(FrameworkElement control, ButtonBase button)
        {
            var popup = control.ToPopup(
                                    allowTransparency: false, 
                                    autoClose: true,
                                    focusable: true);
                                    
            popup.Placement = PlacementMode.Top;
            popup.VerticalOffset = -10;
            popup.PlacementTarget = button;
            popup.Tag = button;
            button.Tag = popup;

            popup.Closed += OnPopupClosed;
            return popup;
        }

        void OnPopupClosed (object sender, EventArgs e)
        {
            // The popup's Tag holds the toggle button set in CreatePopup; unchecking it keeps the
            // button in step after an automatic close.
            var button = (sender as Popup).Tag as ToggleButton;
            button.IsChecked = false;
        }

        void ReSendPurchaseEmailButtonClicked(object sender, RoutedEventArgs e)
        {
            // The button's DataContext must be the email page data; this builds and sends the
            // purchase email again.
            var data = (sender as Button).DataContext as SendingEmailPageData;
            data.CreateAndSendEmail();
        }

        void CopyPurchaseEmailToClipboardButtonClicked(object sender, RoutedEventArgs e)
        {
            var data = (sender as Button).DataContext as SendingEmailPageData;
            data.CopyEmailToClipBoard();
        }

        /// <summary>
        /// A double-click runs the routed command held in CommandHelper.RedoCommand, with the
        /// clicked control as the command target.
        /// </summary>
        void OnRoomFactoryDoubleClicked(object sender, MouseEventArgs e)
        {
            (CommandHelper.RedoCommand as RoutedCommand).Execute(null, sender as System.Windows.Controls.Control);
        }

        #endregion
    }
}
