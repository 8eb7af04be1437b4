/*
 * A WPF control that manages the project's saved user scene views through four routed commands.
 * Add captures the current render window's camera as a clone, together with the scene's currently
 * hidden nodes and the ids of the enabled 3D view modes. It stores them in a new view appended to
 * the list. Refresh recaptures the same three things into an existing view. View applies a stored
 * view back to the scene, and Remove drops it from the list. Refresh, View and Remove take the
 * target view as the command parameter and do nothing for any other parameter.
 */
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RibbonResources = AstraSW.UI.WPF.Resources.RibbonResources;

namespace BuildingDesign
{
    public class UserSceneViewsEditor : System.Windows.Controls.Control
    {
        public static readonly RoutedUICommandEx AddCommand;
        public static readonly RoutedUICommandEx ViewCommand;
        public static readonly RoutedUICommandEx RefreshCommand;
        public static readonly RoutedUICommandEx RemoveCommand;

        private IList<UserSceneView> _userSceneViews;
        private Project.ProjectEditor _projectEditor;

        static UserSceneViewsEditor()
        {
            // Separate command instances are created from the shared ones and bound to this
            // control's handlers in the constructor.
            AddCommand = CommandHelper.CloneWithoutInputGestures(CommandHelper.AddCommand);
            ViewCommand = CommandHelper.CloneWithoutInputGestures(CommandHelper.ViewCommand);
            RefreshCommand = CommandHelper.CloneWithoutInputGestures(CommandHelper.RefreshCommand);
            RemoveCommand = CommandHelper.CloneWithoutInputGestures(CommandHelper.RemoveCommand);

            // Makes WPF look up the default style keyed by this control type instead of the base
            // Control style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UserSceneViewsEditor), new FrameworkPropertyMetadata(typeof(UserSceneViewsEditor)));
        }

        public UserSceneViewsEditor(Project.ProjectEditor projectEditor)
        {
            _projectEditor = projectEditor;
            _userSceneViews = Project.Helper.UserSceneViews(_projectEditor.Project);

            CommandBindings.Add(new CommandBinding(AddCommand, OnAdd));
            CommandBindings.Add(new CommandBinding(ViewCommand, OnView));
            CommandBindings.Add(new CommandBinding(RefreshCommand, OnRefresh));
            CommandBindings.Add(new CommandBinding(RemoveCommand, OnRemove));
        }

        public IList<UserSceneView> UserSceneViews
        {
            get
            {
                return _userSceneViews;
            }
        }

        private void OnAdd(object sender, ExecutedRoutedEventArgs e)
        {
            // A clone is stored, not the viewer's live camera object.
            CameraNode<Vector3> camClone = (((SceneViewer<Vector3>)_projectEditor.SceneEditor).CurrentRenderWindow.SceneViewer.Camera as ICloneable).Clone() as CameraNode<Vector3>;
            // Names count from the current size: with two views in the list, the new one gets the
            // number 3.
            var name = Properties.Resources.UserSceneView + " " + (_userSceneViews.Count + 1).ToString();
            var usv = new UserSceneView {
                Name = name,
                Camera = camClone,
                Print = true
            };

            ISceneNode<Vector3> scene = Project.Helper.Scene(_projectEditor.Project);
            // Walks the whole scene tree, root included, collecting nodes whose IsVisible is
            // false; a node that is not IVisibleWritable makes the cast throw.
            usv.SetInvisibleNodes(scene.ThisAndAllChildren<ISceneNode<Vector3>>().Where(n => !((IVisibleWritable)n).IsVisible));
            Project.ViewMode.ViewMode3D viewmode3D = Project.Helper.ViewMode3D(_projectEditor.Project);
            // Only ids of enabled view-mode items are stored.
            usv.SetEnabledViewModeItems(viewmode3D.ViewModeItems.Where(i => i.IsEnabled).Select(i => i.Id));
            _userSceneViews.Add(usv);
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            var usv = e.Parameter as UserSceneView;
            if (usv != null) {
                ISceneNode<Vector3> scene = Project.Helper.Scene(_projectEditor.Project);
                usv.SetInvisibleNodes(scene.ThisAndAllChildren<ISceneNode<Vector3>>().Where(n => !((IVisibleWritable)n).IsVisible));
                Project.ViewMode.ViewMode3D viewmode3D = Project.Helper.ViewMode3D(_projectEditor.Project);
                usv.SetEnabledViewModeItems(viewmode3D.ViewModeItems.Where(i => i.IsEnabled).Select(i => i.Id));
                // Same captures as OnAdd; the view's name and Print flag are left as they are.
                usv.Camera = (((SceneViewer<Vector3>)_projectEditor.SceneEditor).CurrentRenderWindow.SceneViewer.Camera as ICloneable).Clone() as CameraNode<Vector3>;
            }
        }

        private void OnView(object sender, ExecutedRoutedEventArgs e)
        {
            var usv = e.Parameter as UserSceneView;
            if (usv != null)
            {
                // Only the stored nodes are hidden; nodes not in the list keep their current
                // visibility.
                foreach (ISceneNode<Vector3> n in usv.InvisibleNodes)
                {
                    ((IVisibleWritable)n).IsVisible = false;
                }
                // Applies the stored ids as the enabled view modes, then gives the viewer a clone
                // so the stored camera object itself is not handed out.
                Project.Helper.ViewMode3D(_projectEditor.Project).SetEnableModeItems(usv.EnabledViewModeItems.ToArray());
                ((SceneViewer<Vector3>)_projectEditor.SceneEditor).CurrentRenderWindow.SceneViewer.Camera = usv.Camera.Clone() as CameraNode<Vector3>;
            }
        }

        private void OnRemove(object sender, ExecutedRoutedEventArgs e)
        {
            var usv = e.Parameter as UserSceneView;
            if (usv != null)
            { 
                _userSceneViews.Remove(usv);
            }
        }
    }
}
