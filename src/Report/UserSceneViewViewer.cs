/*
 * Shows a saved user scene view as a report control, on top of the default scene viewer with a
 * white background. When the page connects, it builds a new 3D view mode from the current
 * project's view mode items and illumination limits, sets the default 2D view mode and adds a
 * render window. CreateRenderWindow then takes the enabled mode items, the camera and the hidden
 * nodes from UserSceneView. Disconnecting the page disposes the viewer.
 */
using System.Linq;
using System.Windows;
using AstraSW.Common.Collections;
using AstraSW.DesignCenter;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Sharpdx;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Reports;
using BuildingDesign.Project;
using BuildingDesign.Project.ViewMode;
using AstraSW.Common;
using AstraSW.Common.Events;

namespace BuildingDesign.Report
{
	public class UserSceneViewViewer : DefaultSceneViewer, IReportControl
	{
		public static readonly DependencyProperty UserSceneViewProperty = DependencyProperty.Register("UserSceneView", typeof(UserSceneView), typeof(UserSceneViewViewer));

		public UserSceneView UserSceneView
		{
			get
			{
				return (UserSceneView)GetValue(UserSceneViewProperty);
			}
			set
			{
				SetValue(UserSceneViewProperty, value);
			}
		}

		public UserSceneViewViewer()
			: base(true)
		{
		}

		public void OnPageConnected()
		{
			Project.Project project = BuildingDesignInitialization.Instance.Page.ProjectsEditor.GetCurrentProjectEditor().Project as Project.Project;
			ViewMode3D viewMode = Project.Helper.ViewMode3D(project);
			NotifyChangeList<ViewModeItem<Vector3>> viewModeItems = AstraSW.Common.Helper.CloneOrDefault(viewMode.ViewModeItems, Project.Helper.DefaultViewModeItems);

			// A new ViewMode3D is built here, so SetEnableModeItems in CreateRenderWindow acts on
			// it and not on the project's viewMode object.
			SceneViewMode = new ViewMode3D(viewModeItems) { MinIllumination = viewMode.MinIllumination, MaxIllumination = viewMode.MaxIllumination };
			SceneViewMode2D = Project.Helper.DefaultSceneViewMode2D;
			// Both view modes are set first because CreateRenderWindow reads SceneViewMode and
			// SceneViewMode2D.
			AddRenderWindow();
		}

		public void OnPageDisconnected()
		{
			// The viewer is disposed when its page disconnects; only OnPageConnected builds its
			// render window.
			Dispose();
		}

		public void OnFlowDocumentReady()
		{
		}

		protected override RenderWindow<Vector3> CreateRenderWindow()
		{
			// UserSceneView must be assigned before this runs, since the enabled items, the camera
			// and the invisible-node set all come from it.
			UserSceneView userSceneView = UserSceneView;
			(SceneViewMode as ViewMode3D).SetEnableModeItems(userSceneView.EnabledViewModeItems.ToArray());

			SharpDXControl host3D = new SharpDXControl
			{
				BackgroundColor = (AstraSW.Common.Colors.ColorSRGB)AstraSW.Common.Colors.Colors.White,
				DPI = 150d,
			};
			// The predicate captures the local userSceneView, so assigning a new UserSceneView
			// later does not change which nodes this viewer hides.
			SceneViewer sceneViewer3D = new SceneViewer(SceneViewMode)
			{
				Camera = userSceneView.Camera,
				VisibleNodePredicate = (ISceneNode<Vector3> node) => {
					return !userSceneView.InvisibleNodes.Contains(node);
				}
			};

			// The 2D viewer gets a new camera and does not use one from the saved view.
			AstraSW.Modelling.Sharpdx.Scene.D2.Viewers.SceneViewer sceneViewer2D = new AstraSW.Modelling.Sharpdx.Scene.D2.Viewers.SceneViewer(SceneViewMode2D)
			{
				Camera = new AstraSW.Modelling.Scene.Nodes.D2.CameraNode(0.5),
			};

			return new RenderWindow<Vector3>(host3D, sceneViewer3D, sceneViewer2D);
		}

		/// <summary>
		/// Returns null, so this viewer supplies no default cursor node.
		/// </summary>
		protected override ISceneNode<Vector2> CreateDefaultCursorNode()
		{
			return null;
		}
	}
}
