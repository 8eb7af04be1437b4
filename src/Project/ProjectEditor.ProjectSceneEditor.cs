/*
 * Hosts the project editor's 3D scene view and creates its render window lazily. The constructor
 * sets up input, the 2D view mode, load/unload handlers, and an axis node under the scene root.
 * Each Loaded event creates a render window only if none exists yet. Creating one first subscribes
 * all of the editor's observers to this view, then wraps a new SharpDX control around the editor's
 * 3D and 2D scene viewers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AstraSW.DesignCenter;
using AstraSW.DesignCenter.Project;
using AstraSW.DesignCenter.Commands;
using AstraSW.Common;
using AstraSW.Common.CAD;
using AstraSW.Common.CAD.Connections;
using AstraSW.Common.Colors;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling;
using AstraSW.Modelling.Topology;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.UI.WPF;
using static AstraSW.UI.WPF.Helper;
using AstraSW.UI.WPF.Dialogs;
using AstraSW.UI.WPF.UserSettings;
using AstraSW.UI.WPF.UserSettings.Parameters;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Common.WPF.Drawing;
using AstraSW.Modelling.Sharpdx;
using AstraSW.Common.Plotting.Axes;
using AstraSW.Common.Plotting.Labeling;
using AstraSW.Lighting;
using AstraSW.Data.WPF.ObjectAccess;
using AstraSW.UI.WPF.ProgressView;


namespace BuildingDesign.Project
{
    public partial class ProjectEditor : AstraSW.DesignCenter.Project.ProjectEditor, IWeakEventListener, IHaveUserSettings
    {

        partial class ProjectSceneEditor : AstraSW.Modelling.WPF.Scene.D3.SceneEditor
        {
            public ProjectSceneEditor(ProjectEditor projectEditor)
            {
                IsTabStop = false;
                _projectEditor = projectEditor;
                // Hides the system pointer over this view.
                Cursor = Cursors.None;
                Loaded += OnLoaded;
                Unloaded += OnUnLoaded;
                SceneViewMode2D = Helper.DefaultSceneViewMode2D.CloneOrDefault<SceneViewMode<Vector2>>();
                // The axis node goes into the scene at construction, so it is present before any
                // render window exists.
                SceneManager.Root.Children.Add(_projectEditor.CreateAxisNode());
            }

            #region RenderWindow

            /// <summary>
            /// Unloading disposes the whole view once its project editor has left the tree; any
            /// other unload, as on re-parenting, keeps it for the next Loaded.
            /// </summary>
            protected void OnUnLoaded(object sender, RoutedEventArgs e)
            {
                if (_projectEditor.VisualParent == null)
                    Dispose();
            }

            protected virtual void OnLoaded(object sender, RoutedEventArgs e)
            {
                if (this.CurrentRenderWindow == null)
                {
                    AddRenderWindow();
                }
            }

            protected void AddRenderWindow()
            {
                // This guard makes repeated calls no-ops, so observers are never subscribed twice
                // to the same window.
                if (CurrentRenderWindow != null)
                    return;
                // Observers are subscribed before the window is created and attached.
                _projectEditor._observers.ForEach(a => a.Subscribe(this));
                RenderWindow<Vector3> renderWindow = CreateRenderWindow();
                AddRenderWindow(renderWindow);
            }

            protected RenderWindow<Vector3> CreateRenderWindow()
            {
                SharpDXControl sharpDXControl = new SharpDXControl();
                // Sets a fixed sRGB background of (127, 181, 229) for the SharpDX surface.
                sharpDXControl.BackgroundColor = new ColorSRGB((byte)127, (byte)181, (byte)229);
                // The window renders through the editor's own scene viewers, so it shares their
                // state with the editor.
                return new RenderWindow<Vector3>(sharpDXControl, _projectEditor._sceneViewer, _projectEditor._sceneViewer2D) { SceneViewer = { Padding = new Vector3(0.05, 0.05, 10) } };
            }

            #endregion
        }

    }

}
