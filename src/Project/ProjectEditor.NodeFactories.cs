/*
 * Sets up the editor's object-creation tools and the project's node bookkeeping. Each geometry
 * node factory is given a callback that places new nodes in the project, a material supplier and a
 * property-change handler. Their commands are then registered with the grid, CAD and block
 * commands under "GeneralObjects". Nodes the factories create are named, tagged "Object", put in
 * the current room or area and on the general objects layer, and made the sole selection. The file
 * also collects scene layers, mirrors scene selection into SelectedItems, recentres the trackball
 * and builds a coloured axis marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Automation;
using System.Windows.Markup;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Collections; 
using System.Collections.Specialized;
using AstraSW;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Colors;
using Colors = AstraSW.Common.Colors.Colors;
using Cylinder = AstraSW.Modelling.Geometry.D3.Cylinder;
using Plane = AstraSW.Modelling.Geometry.D3.WorkingPlane.Plane;
using AstraSW.Common.IO;
using AstraSW.Data;
using AstraSW.Data.WPF;
using AstraSW.Electrical;
using AstraSW.Lighting;
using AstraSW.Lighting.WPF;
using AstraSW.Lighting.Materials;
using AstraSW.Lighting.Sharpdx;
using AstraSW.Lighting.WPF.Loaders;
using AstraSW.Lighting.TaskAssistance;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.WPF.Controls;
using AstraSW.Modelling;
using AstraSW.Modelling.Export;
using AstraSW.Modelling.Import;
using AstraSW.Modelling.Materials;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Serialisation;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.Physics.D3;
using AstraSW.UI.Colors;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Colors;
using AstraSW.UI.WPF.WaitIndicator;
using AstraSW.UI.WPF.UserSettings;
using AstraSW.UI.WPF.Windows;
using AstraSW.Variants;
using AstraSW.Common.Collections.Generic;
using AstraSW.Lighting.WPF.Controls;
using AstraSW.Physics;
using AstraSW.Lighting.WPF.Controls.Materials;
using AstraSW.Lighting.WPF.Controls.Materials.D2;
using AstraSW.Lighting.WPF.Controls.Materials.D3;
using AstraSW.Lighting.WPF.Controls.Colors;
using AstraSW.Lighting.WPF.Controls.Geometry.D3;
using AstraSW.Lighting.WPF.Controls.Geometry.D2;
using AstraSW.Lighting.WPF.Controls.Scene.D3;
using AstraSW.Lighting.WPF.Controls.Results;

using BuildingDesign.CAD;
using BuildingDesign.Room;
using BuildingDesign.Report;

namespace BuildingDesign.Project
{
	public partial class ProjectEditor : AstraSW.DesignCenter.Project.ProjectEditor, IWeakEventListener, IHaveUserSettings
	{
		private void AddNodeFactories()
		{
			// The capacity of 10 is only a starting size; each factory can add several commands,
			// and the list grows as needed.
			var factoriesCommandBindings = new List<CommandBinding>(10);

			// Bindings are appended in registration order, so this order sets the order of the
			// bindings passed to AddCommandBindings below.
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.CuboidNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultMaterial);
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.PrismNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultMaterial);
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.EllipsoidNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultMaterial);
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.CylinderNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultMaterial);
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.RectangleNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultMaterial);
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.TriangleNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultMaterial);
			// Polyline and line factories (here and at 90) get the wire material supplier; the
			// other factories get the surface default.
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.PolylineNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultWireMaterial);
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.PolygonNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultMaterial);
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.EllipseNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultMaterial);
			AddGeometryNodeFactory(new AstraSW.Modelling.WPF.Scene.D3.Factories.LineNodeFactory(CommandHelper.ApplyCommand, CommandHelper.UndoCommand), factoriesCommandBindings, CloneDefaultWireMaterial);

			factoriesCommandBindings.Add(new CommandBinding(CreateGridNodeObjectCommand, OnCreateGridNodeObject, OnCanCreateGridNodeObject));

			factoriesCommandBindings.Add(new CommandBinding(AddCADObjectCommand, OnAddCADObject, OnCanAddCADObject));
			
			AddCommandBindings("GeneralObjects", factoriesCommandBindings.ToArray());

			// The block binding is registered on its own, paired with Count - 1, the index of the
			// CAD-object binding (the last entry). For example, with 12 factory commands plus grid
			// and CAD bindings, Count is 14 and the paired value is 13.
			AddCommandBindings("GeneralObjects", Tuple.Create(new CommandBinding(CreateBlockCommand, OnCreateBlock, OnCanCreateBlock), factoriesCommandBindings.Count - 1).ToEnumerable());
		}

		/// <summary>
		/// Clones the shared default on every call, so each created node receives its own material
		/// object rather than Helper's instance.
		/// </summary>
		private static IMaterial<Vector3> CloneDefaultMaterial()
		{
			return Helper.DefaultMaterial.Clone();
		}

		/// <summary>
		/// null is passed as the default argument to CloneOrDefault, so this supplier can hand a
		/// factory null.
		/// </summary>
		private static IMaterial<Vector3> CloneDefaultWireMaterial()
		{
			return Helper.DefaultWireMaterial.CloneOrDefault<IMaterial<Vector3>>(null);
		}

		/// <summary>
		/// Adds the layer of the scene root and of every descendant to ProjectSceneLayers, skipping
		/// layers already there and nodes with no layer. It only adds and never removes, and does
		/// nothing when there is no project or scene.
		/// </summary>
		private void UpdateProjectSceneLayers()
		{
			var project = this.Project;

			if (project != null)
			{
				var scene = Helper.Scene(project);

				if (scene != null)
				{
					foreach (var sceneNode3D in scene.ThisAndAllChildren())
					{
						if (sceneNode3D.Layer != null)
						{
							ProjectSceneLayers.AddNotContained(sceneNode3D.Layer);
						}
					}
				}
			}
		}

        /// <summary>
        /// Connects one factory to the editor. Each of its commands is routed to the shared
        /// OnFactoryCommand and OnCanFactoryCommand handlers, which must tell the factories'
        /// commands apart.
        /// </summary>
        private void AddGeometryNodeFactory<T>(AstraSW.Modelling.WPF.Scene.D3.Factories.GeometryNodeFactory<T> factory, IList<CommandBinding> factoryCommandBindings, Func<IMaterial<Vector3>> createMaterial) where T : AstraSW.Modelling.Geometry.D3.IGeometry
        {
            // Nodes the factory creates are passed to AddNodeToProject, which needs a current room
            // or area.
            factory.AddNodeToEditor = AddNodeToProject;
            factory.CreateMaterial = createMaterial;
            factory.PropertyChanged += OnNodeFactoryPropertyChanged;

            // The factory is added to _observers along with its PropertyChanged subscription.
            _observers.Add(factory);

            foreach (var command in factory.Commands)
            {
                factoryCommandBindings.Add(new CommandBinding(command, OnFactoryCommand, OnCanFactoryCommand));
            }
        }

		/// <summary>
		/// Copies the scene manager's selection into SelectedItems, keeping only entries that cast
		/// to scene nodes, and then focuses the editor.
		/// </summary>
		private void OnSelectedNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_skipSelectedNodesChange)
			{
				return;
			}

			// Setting the flag before the copy makes any selection change raised during the copy
			// return early instead of re-entering this handler.
			_skipSelectedNodesChange = true;

			SelectedItems.SetFromWithCast<object, ISceneNode<Vector3>>(_sceneEditor.SceneManager.SelectedNodes);

			_skipSelectedNodesChange = false;
		    base.Focus();
		}

		/// <summary>
		/// The room cast lets ?? choose between the room and area types; the current room wins, and
		/// the current area is used only when there is no room. With neither, the centre of the
		/// whole scene's bounding sphere is used.
		/// </summary>
		private void ResetTrackball(ISceneViewer<Vector3> sceneViewer)
		{
			var currentNode = (ISceneNode<Vector3>)_currentRoom ?? _currentArea;

			Vector3 origin;

			if (currentNode == null)
			{
				var boundingSphere = sceneViewer.SceneBoundingSphere;

				if (boundingSphere == null)
				{
					// With no bounding sphere, the method returns before touching the trackball,
					// leaving its previous centre and plane.
					return;
				}

				origin = boundingSphere.Position;
			}
			else
			{
				sceneViewer.Zoom(sceneViewer.SceneBoundingBox, SizeModes3D.Point, sceneViewer.SceneViewerHost.AspectRatio);

				var boundingSphere = currentNode.GlobalBoundingSphere;

				if (boundingSphere == null)
				{
					return;
				}

				origin = boundingSphere.Position;
			}

			// Zooms to the scene bounding box before the origin is transformed, so the next line
			// uses the camera view after the zoom.
			sceneViewer.Zoom(sceneViewer.SceneBoundingBox, SizeModes3D.Point, sceneViewer.SceneViewerHost.AspectRatio);

			// The world-space origin becomes a view-space point; the working plane below passes
			// through it with normal E3 in that space.
			origin = sceneViewer.Camera.View.TransformPoint(origin);

			var plane = new Plane(origin, Vector3.E3);

			_trackball.Center = origin;
			_trackball.WorkingPlane = plane;
		}

        /// <summary>
        /// Puts a factory-created node into the project. A room takes priority over an area. If
        /// neither exists, InvalidOperationException is thrown before the layer, selection or
        /// OnNodeCreated steps run.
        /// </summary>
        private void AddNodeToProject(ISceneNode<Vector3> sceneNode, AstraSW.Modelling.WPF.Scene.SceneEditor<Vector3> sceneEditor)
        {
            sceneNode.Name = sceneNode.DefaultName;

            sceneNode.SetSemantic("Object");

            var room = CurrentRoom;

            if (room != null)
            {
                room.Children.Add(sceneNode);
            }
            else if (CurrentArea != null)
            {
                CurrentArea.Children.Add(sceneNode);
            }
            else
            {
                throw new InvalidOperationException();
            }

            sceneNode.Layer = Helper.GeneralObjectsLayer;

            // Clearing before adding makes the new node the only selected node.
            sceneEditor.SceneManager.SelectedNodes.Clear();
            sceneEditor.SceneManager.SelectedNodes.Add(sceneNode);

            // Runs last, after the node is parented, layered and selected.
            OnNodeCreated(sceneNode);
        }

        /// <summary>
        /// Builds a marker of three coloured cylinders: red, green and blue. All three share one
        /// cylinder geometry of length 1.00 and are parented under an empty node.
        /// </summary>
        private ISceneNode<Vector3> CreateAxisNode()
        {
            var axisNode = new SceneNode<Vector3>();

            var axisLength = 1.00;

            var axisCylinder = new Cylinder(0.05, axisLength);

            var xAxisMaterial = new SurfaceMaterial(SurfaceModes.No, new ColorBrush(Colors.Red), Helper.DefaultMeshParameters);
            var xAxisSceneNode = AstraSW.Modelling.Scene.Nodes.Helper.Node3D<Cylinder>(axisCylinder, xAxisMaterial);
            xAxisSceneNode.Transform(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIHalf)); // X-To-Y-Axis
            // Translation comes after rotation, so the 0.5 offset (axisLength / 2) moves the
            // already-turned cylinder along X; in the reverse order the offset would be rotated as
            // well.
            xAxisSceneNode.Transform(MatrixD3.Translation(axisLength / 2.0, 0.0, 0.0));
            axisNode.Children.Add(xAxisSceneNode);

            var yAxisMaterial = new SurfaceMaterial(SurfaceModes.No, new ColorBrush(Colors.Green), Helper.DefaultMeshParameters);
            var yAxisSceneNode = AstraSW.Modelling.Scene.Nodes.Helper.Node3D<Cylinder>(axisCylinder, yAxisMaterial);
            yAxisSceneNode.Transform(MatrixD3.Translation(0.0, axisLength / 2.0, 0.0)); // No Rotation Needed
            axisNode.Children.Add(yAxisSceneNode);

            var zAxisMaterial = new SurfaceMaterial(SurfaceModes.No, new ColorBrush(Colors.Blue), Helper.DefaultMeshParameters);
            var zAxisSceneNode = AstraSW.Modelling.Scene.Nodes.Helper.Node3D<Cylinder>(axisCylinder, zAxisMaterial);
            zAxisSceneNode.Transform(MatrixD3.Rotation(Vector3.E1, AngleHelper.PIHalf));  // X-To-Z-Axis
            zAxisSceneNode.Transform(MatrixD3.Translation(0.0, 0.0, axisLength / 2.0));
            axisNode.Children.Add(zAxisSceneNode);

            // The CAD rotation is applied to the parent last, so all three axes turn together and
            // keep their relative layout.
            axisNode.Transform(BuildingDesignInitialization.ToCadRotation);

            return axisNode;
        }
	}
}
