/*
 * Builds the 3D scene editor for the current project and runs its interactive manipulators and
 * node factories so that only one of them is active at a time. InitSceneEditor sets up the
 * snapper, working plane, view mode, viewer, camera and scene from the document, and then
 * AddManipulators creates the observers and their command bindings. When a manipulator or factory
 * is switched on, the other observers are disabled and snapper flags and the working-plane
 * transformation are pushed onto the ModellingHelper value store under string keys. Switching it
 * off pops those keys back, so every key pushed on enable needs a matching pop on disable.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BuildingDesign.CAD;
using BuildingDesign.Project.ViewMode;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.IO;
using AstraSW.Data;
using AstraSW.Data.Serialization;
using AstraSW.DesignCenter.Project;
using AstraSW.Geometry.Spatial.Intersection;
using AstraSW.Geometry.Spatial.Solid;
using AstraSW.Lighting.Collections;
using AstraSW.Lighting.Geometry.D3;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling;
using AstraSW.Modelling.Geometry.D2;
using AstraSW.Modelling.Geometry.D2.Trajectory;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Geometry.D3.WorkingPlane;
using AstraSW.Modelling.Primitives.D2.Lines.Polylines;
using AstraSW.Modelling.Resources;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.Nodes.D3.Layers;
using AstraSW.Modelling.Serialization.Sideface;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using AstraSW.Modelling.WPF.Resources;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.UserSettings;
using IColor = AstraSW.Lighting.IColor;

namespace BuildingDesign.Project
{
	public partial class ProjectEditor : AstraSW.DesignCenter.Project.ProjectEditor, IWeakEventListener, IHaveUserSettings
	{
		private void InitSceneEditor()
		{
			// Nothing is built until the control is initialized and a project document is loaded.
			if (!IsInitialized)
				return;

			Project document = Project;
			if (document == null)
				return;

			_snapper.Settings = Helper.SnapperSettings(document);

			_sceneEditor.WorkingPlane = Helper.WorkingPlane(document);
			// The axis node added here is what the manipulator handlers later show and hide
			// through SwitchSemanticNodes("WorkingPlaneAxis", ...).
			AddWorkingPlaneAxisNode(_sceneEditor.WorkingPlane);

			ViewMode3D viewMode = Helper.ViewMode3D(document);

			// If the stored view mode has every item disabled, it falls back to
			// SetViewIllumination rather than using a mode with nothing switched on.
			if (viewMode.ViewModeItems.All(i => !i.IsEnabled))
				viewMode.SetViewIllumination();

			_sceneEditor.SceneViewMode = viewMode;
			_sceneViewer = new SceneViewer(viewMode);
			_sceneViewer.Padding = 1;
			_sceneViewer.Camera = Helper.Camera(document);
			_sceneEditor.Scene = Helper.Scene(document);

			// AddManipulators is what assigns _trackball, so the orthographic-camera check below
			// has to come after this call.
			AddManipulators(_sceneViewer);

			// With an orthographic camera the trackball loses its Roll mode and keeps its other
			// allowed modes.
			if (_sceneViewer.Camera is AstraSW.Modelling.Scene.Nodes.D3.OrthographicCameraNode)
			{
				_trackball.AllowedModes.Remove(TrackballModes.Roll);
			}

			AddNodeFactories();

			LoadUserSettings();
		}

		private void AddManipulators(AstraSW.Modelling.Sharpdx.Scene.Viewers.SceneViewer<Vector3> sceneViewer)
		{
			List<CommandBinding> manipulatorCommandBindings = new List<CommandBinding>();

			// The trackball goes straight into _observers and not through AddManipulator, so it
			// gets no IsEnabled handler and no command bindings. It stays enabled, and its
			// transformations are routed to ProcessTrackballTransformation.
			_trackball = new Trackball { UseStepSize = false, IsEnabled = true, ProcessTransform = ProcessTrackballTransformation };
			_observers.Add(_trackball);

			// The translator and the rotators start disabled. Their commands enable them later,
			// and OnManipulatorPropertyChanged reacts to that.
			AddManipulator(_translator = new Translator { IsEnabled = false }, manipulatorCommandBindings);
			AddManipulator(_rotator = new Rotator { IsEnabled = false }, manipulatorCommandBindings);
			// These two rotators use their own can-execute handlers instead of the default
			// OnCanManipulatorCommand.
			AddManipulator(_directionPointRotator = new DirectionPointRotator { IsEnabled = false }, manipulatorCommandBindings, OnCanDirectionPointRotatorCommand);
			AddManipulator(_gridNodeItemsRotator = new GridNodeItemsRotator { IsEnabled = false }, manipulatorCommandBindings, OnCanGridNodeItemsRotation);
			// Besides the trackball, the selector is the only observer enabled from the start. Box
			// selection is on.
			_selector = new Selector {HitTestOnlyIncomingNormal = true, EnableBoxSelection = true, IsEnabled = true};

			_selector.HitTestTolerance = 0.010;

			AddManipulator(_selector, manipulatorCommandBindings);

			// Stop-manipulating shares the "Manipulation" group with every manipulator command,
			// and that whole group is registered in one call.
			manipulatorCommandBindings.Add(new CommandBinding(StopManipulatingCommand, OnStopManipulating, OnCanStopManipulating));

			AddCommandBindings("Manipulation", manipulatorCommandBindings.ToArray());
		}

		/// <summary>
		/// The trackball result is inverted and then prepended to the camera's existing
		/// transformation. If the camera has none yet, the inverse becomes its transformation. The
		/// trackball is reset afterwards.
		/// </summary>
		private void ProcessTrackballTransformation(ITransformation<Vector3, double> transformation)
		{
            // revert to world transformation, as we need right-view emulation transformation
			transformation = transformation.Inverse;

			if (_sceneViewer.Camera.Transformation != null)
				_sceneViewer.Camera.Transformation = _sceneViewer.Camera.Transformation.Prepend(transformation);
			else
				_sceneViewer.Camera.Transformation = transformation;

			ResetTrackball(_sceneViewer);
		}

		private void OnSnapperPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Snapping and selection exclude each other: enabling the snapper disables the
			// selector, and disabling it enables the selector again.
			if (e.PropertyName == "IsEnabled")
				_selector.IsEnabled = !_snapper.IsEnabled;
		}

		/// <summary>
		/// Registers the observer, listens for its IsEnabled changes, and binds each of its
		/// commands to OnManipulatorCommand. If no can-execute handler is given,
		/// OnCanManipulatorCommand is used.
		/// </summary>
		private void AddManipulator(ObserverBase<Vector3> observer, IList<CommandBinding> manipulatorCommandBindings, CanExecuteRoutedEventHandler canExecute = null)
		{
			_observers.Add(observer);

			observer.PropertyChanged += OnManipulatorPropertyChanged;

			if (canExecute == null)
				canExecute = OnCanManipulatorCommand;

			foreach (RoutedUICommandEx command in observer.Commands)
				manipulatorCommandBindings.Add(new CommandBinding(command, OnManipulatorCommand, canExecute));
		}

		private void OnManipulatorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsEnabled")
			{
				ObserverBase<Vector3> observer = sender as ObserverBase<Vector3>;
				AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3> sceneNode = SelectedItem as AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>;

				// The tree view is locked while any manipulator other than the selector is
				// enabled.
				if (!(observer is Selector))
					_treeView.IsEnabled = !observer.IsEnabled;

				if (observer.IsEnabled)
				{
					// The other observers are disabled first, and their previous state is saved so
					// that PopIsEnabledOnObservers can restore it.
					DisableOtherObservers(observer);

					if (observer is Translator)
					{
						// The three snapper flags are saved before they change. Scene-node
						// hit-testing and snapping are then turned off, the working plane moves to
						// the selected node's origin, and the plane axes are shown.
						SceneEditor.ModellingHelper.PushValue("HitTestSceneNodes", Snapper.Settings.HitTestSceneNodes);
						SceneEditor.ModellingHelper.PushValue("SnapToSceneNodes", Snapper.Settings.SnapToSceneNodes);
						SceneEditor.ModellingHelper.PushValue("SnapToWorkingPlane", Snapper.Settings.SnapToWorkingPlane);
						
						_snapper.Settings.HitTestSceneNodes = false;
						_snapper.Settings.SnapToSceneNodes = false;
						SetWorkingPlaneTransformationFromNode(sceneNode);

						_sceneEditor.WorkingPlane.SwitchSemanticNodes("WorkingPlaneAxis", true);
						_sceneEditor.Focus();
					}
					else if (observer is DirectionPointRotator)
					{
						// For the direction-point rotator the same three flags are saved, but
						// snapping and hit-testing on scene nodes are turned on instead, and the
						// working plane is not moved.
						SceneEditor.ModellingHelper.PushValue("HitTestSceneNodes", Snapper.Settings.HitTestSceneNodes);
						SceneEditor.ModellingHelper.PushValue("SnapToSceneNodes", Snapper.Settings.SnapToSceneNodes);
						SceneEditor.ModellingHelper.PushValue("SnapToWorkingPlane", Snapper.Settings.SnapToWorkingPlane);

						_snapper.Settings.SnapToSceneNodes = true;
						_snapper.Settings.HitTestSceneNodes = true;
					}
					else if (observer is GridNodeItemsRotator)
					{
						// Because this test comes before the Rotator<Vector3> branch, a
						// GridNodeItemsRotator takes this path and not the generic rotator one.
						if (_sceneEditor.WorkingPlane.Geometry is Plane)
							(_sceneEditor.WorkingPlane.Geometry as Plane).UsePolarSnapPoints = true;

						// centerOfRotation only rotates the first child
						AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3> firstChild = (SelectedItem as AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>).Children.FirstOrDefault();

						SceneEditor.ModellingHelper.PushValue("HitTestSceneNodes", Snapper.Settings.HitTestSceneNodes);
						SceneEditor.ModellingHelper.PushValue("SnapToSceneNodes", Snapper.Settings.SnapToSceneNodes);
						SceneEditor.ModellingHelper.PushValue("SnapToWorkingPlane", Snapper.Settings.SnapToWorkingPlane);
						// The values are saved even without a child, as switching the rotator off restores them.
						if (firstChild == null)
							return;

						_snapper.Settings.SnapToSceneNodes = false;
						_snapper.Settings.HitTestSceneNodes = false;
						SetWorkingPlaneTransformationFromNode(firstChild);

						_sceneEditor.WorkingPlane.SwitchSemanticNodes("WorkingPlaneAxis", true);
						// The center of rotation is the child's local origin mapped into world
						// space. For example, a global transformation that translates by (2,0,5)
						// gives a center of (2,0,5).
						Vector3 centerOfRotation = Vector3.Zero;
						if (firstChild != null && firstChild.GlobalTransformation != null)
							firstChild.GlobalTransformation.TransformPoint(ref centerOfRotation);
						(observer as GridNodeItemsRotator).CenterOfRotation = centerOfRotation;
					}
					else if (observer is Rotator<Vector3>)
					{
						// For a plain rotator the center is the selected node's origin in world
						// space. It stays at the world origin when no node or no global
						// transformation exists.
						if (_sceneEditor.WorkingPlane.Geometry is Plane)
							(_sceneEditor.WorkingPlane.Geometry as Plane).UsePolarSnapPoints = true;
						SceneEditor.ModellingHelper.PushValue("HitTestSceneNodes", Snapper.Settings.HitTestSceneNodes);
						SceneEditor.ModellingHelper.PushValue("SnapToSceneNodes", Snapper.Settings.SnapToSceneNodes);
						SceneEditor.ModellingHelper.PushValue("SnapToWorkingPlane", Snapper.Settings.SnapToWorkingPlane);

						_snapper.Settings.HitTestSceneNodes = false;
						_snapper.Settings.SnapToSceneNodes = false;
						SetWorkingPlaneTransformationFromNode(sceneNode);

						_sceneEditor.WorkingPlane.SwitchSemanticNodes("WorkingPlaneAxis", true);
						Vector3 centerOfRotation = Vector3.Zero;
						if (sceneNode != null && sceneNode.GlobalTransformation != null)
							sceneNode.GlobalTransformation.TransformPoint(ref centerOfRotation);
						(observer as Rotator<Vector3>).CenterOfRotation = centerOfRotation;
					}
				}
				else
				{
					// The other observers are re-enabled first, then the saved snapper flags and
					// working-plane transformation are restored and the plane axes are hidden.
					PopIsEnabledOnObservers(observer);

					if (observer is Translator)
					{
						Snapper.Settings.HitTestSceneNodes = SceneEditor.ModellingHelper.PopValue<bool>("HitTestSceneNodes");
						Snapper.Settings.SnapToSceneNodes = SceneEditor.ModellingHelper.PopValue<bool>("SnapToSceneNodes");
						Snapper.Settings.SnapToWorkingPlane = SceneEditor.ModellingHelper.PopValue<bool>("SnapToWorkingPlane");

						PopWorkingPlaneTransformation();
						_sceneEditor.WorkingPlane.SwitchSemanticNodes("WorkingPlaneAxis", false);
					}
					else if (observer is Rotator<Vector3>)
					{
						Snapper.Settings.HitTestSceneNodes = SceneEditor.ModellingHelper.PopValue<bool>("HitTestSceneNodes");
						Snapper.Settings.SnapToSceneNodes = SceneEditor.ModellingHelper.PopValue<bool>("SnapToSceneNodes");
						Snapper.Settings.SnapToWorkingPlane = SceneEditor.ModellingHelper.PopValue<bool>("SnapToWorkingPlane");

						if (_sceneEditor.WorkingPlane.Geometry is Plane)
							(_sceneEditor.WorkingPlane.Geometry as Plane).UsePolarSnapPoints = false;

						PopWorkingPlaneTransformation();
						_sceneEditor.WorkingPlane.SwitchSemanticNodes("WorkingPlaneAxis", false);

                        // After the grid-node rotator is switched off, a selected
                        // GridNodeOnSurfaceFactory is forced to regenerate its nodes.
                        if (observer is GridNodeItemsRotator)
						{
                            var gridNodeFactory = sceneNode as GridNodeOnSurfaceFactory;
							if (gridNodeFactory != null)
								gridNodeFactory.ForceRegenerate();
						}
					}
				}
			}
		}

		/// <summary>
		/// Each other enabled observer, except the trackball and the snapper, has a value saved
		/// under its ToString() plus ".IsEnabled" and is then disabled. The saved value is the
		/// initiating observer's flag, which is true in both callers, so these observers are turned
		/// back on later.
		/// </summary>
		private void DisableOtherObservers(ObserverBase<Vector3> observer)
		{
			foreach (ObserverBase<Vector3> o in observer.Observable.Observers.Except(observer))
				if (!(o is Trackball) && !(o is Snapper) && o.IsEnabled )
				{
					_sceneEditor.ModellingHelper.PushValue(o.ToString() + ".IsEnabled", observer.IsEnabled);
					o.IsEnabled = false;
				}
		}

		/// <summary>
		/// TryPopValue leaves alone any observer for which nothing was saved, such as one that was
		/// already disabled.
		/// </summary>
		private void PopIsEnabledOnObservers(ObserverBase<Vector3> observer)
		{
			foreach (ObserverBase<Vector3> o in observer.Observable.Observers.Except(observer))
			{
				if (!(o is Trackball) && !(o is Snapper))
				{
					bool enabled;
					if (_sceneEditor.ModellingHelper.TryPopValue(o.ToString() + ".IsEnabled", out enabled))
						o.IsEnabled = enabled;
				}
			}
		}

		/// <summary>
		/// Node factories are handled like manipulators. While a factory is enabled it locks the
		/// tree view, shows its message, disables the other observers and adds its command bindings
		/// to this editor. Disabling it reverses each of these steps.
		/// </summary>
		private void OnNodeFactoryPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var nodeFactory = sender as AstraSW.Modelling.WPF.Scene.Factories.SceneNodeFactory<Vector3>;

			if (e.PropertyName == "IsEnabled")
			{
				_treeView.IsEnabled = !nodeFactory.IsEnabled;

				if (nodeFactory.IsEnabled)
				{
					SetMessage(nodeFactory.Message);
					DisableOtherObservers(nodeFactory);
					nodeFactory.AddCommandBindings(this);
				}
				else
				{
					SetMessage(null);
					PopIsEnabledOnObservers(nodeFactory);
					nodeFactory.RemoveCommandBindings(this);
				}
			}
			else if (e.PropertyName == "Message")
				SetMessage(nodeFactory.Message);
		}

		/// <summary>
		/// Only the translation part is used: the node's transformation of the origin becomes the
		/// plane's pure translation, and rotation and scale are dropped. If a node maps the origin
		/// to (1,2,3), the plane becomes a translation to (1,2,3). The old transformation is saved
		/// only when a new one is applied.
		/// </summary>
		private void SetWorkingPlaneTransformationFromNode(AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3> sceneNode)
		{
			ITransformation<Vector3, double> transformation = GetWorkingPlaneTransformationFromNode(sceneNode);
			if (transformation != null)
			{
				Vector3 translation = transformation.TransformPoint(Vector3.Zero);
				MatrixD3 workingPlaneTransformation = MatrixD3.Translation(translation);

				_sceneEditor.ModellingHelper.PushValue("_sceneEditor.WorkingPlane.Transformation", _sceneEditor.WorkingPlane.Transformation);
				_sceneEditor.WorkingPlane.Transformation = workingPlaneTransformation;
			}
		}

		/// <summary>
		/// Chooses the same node the enable handlers use: the first child while grid-node rotation
		/// is on, otherwise the selected item. Each call saves one more working-plane
		/// transformation.
		/// </summary>
		private void TranslateWorkingPlaneBySelectedNode()
		{
			if (IsGridNodesRotatingOn)
			{
				AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3> sceneNode = (SelectedItem as AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>).Children.FirstOrDefault();
				if (sceneNode == null)
					return;

				SetWorkingPlaneTransformationFromNode(sceneNode);
			}
			else
			{
				SetWorkingPlaneTransformationFromNode(SelectedItem as AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>);
			}
		}

		private void PopWorkingPlaneTransformation()
		{
			ITransformation<Vector3, double> transformation;
			// If nothing was saved, the working plane keeps its current transformation.
			if (_sceneEditor.ModellingHelper.TryPopValue("_sceneEditor.WorkingPlane.Transformation", out transformation))
				_sceneEditor.WorkingPlane.Transformation = transformation;
		}
	}
}
