/*
 * Builds the working-plane axis gizmo, keeps plugin command bindings in step with the active
 * plugins, opens the room and area wizards, and tracks what is selected in the project editor.
 * Selection runs both ways: setting SelectedItem to an item outside SelectedItems replaces that
 * collection, and changing SelectedItems sets SelectedItem to its last entry and mirrors the
 * change into the scene manager's selected nodes. Each SelectedItem change then recomputes the
 * current building, area, level and room and the remove and manipulator flags. Context menu
 * commands are built once and offered per tree item by predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using Microsoft.Win32;

using AstraSW.Common.Collections;
using AstraSW.Common.Colors;
using AstraSW.Data.XML;
using AstraSW.DesignCenter.Project;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling;
using AstraSW.Modelling.Geometry;
using AstraSW.Modelling.Geometry.D3;
using Cylinder = AstraSW.Modelling.Geometry.D3.Cylinder;
using Ellipse = AstraSW.Modelling.Geometry.D3.Ellipse;
using AstraSW.Modelling.Materials;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Materials.D3;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.Physics.Acoustics;
using AstraSW.Products.Door;
using AstraSW.Products.Window;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Extensions;
using AstraSW.UI.WPF.UserSettings;
using AstraSW.UI.WPF.Wizard;
using AstraSW.UI.WPF.WindowHelpers;

using BuildingDesign.Room;
using BuildingDesign.Room.Wizard.Factories;
using BuildingDesign.Area;
using BuildingDesign.Area.Wizard;
using BuildingDesign.Area.Wizard.Factories;
using BuildingDesign.Plugin;

using Colors = AstraSW.Common.Colors.Colors;

namespace BuildingDesign.Project
{
	public partial class ProjectEditor : AstraSW.DesignCenter.Project.ProjectEditor, IWeakEventListener, IHaveUserSettings
	{
		#region SceneEditor

		partial class ProjectSceneEditor : SceneEditor
		{
			/// <summary>
			/// Defines the current project editor
			/// </summary>
			ProjectEditor _projectEditor;
		}

		/// <summary>
		/// Adds working plane axis node with semantic "WorkingPlaneAxis"
		/// </summary>
		private void AddWorkingPlaneAxisNode(ISceneNode<Vector3> workingPlane)
		{
			// An existing child tagged WorkingPlaneAxis ends the call, so a plane gets at most one
			// gizmo however often this runs.
			if (workingPlane.Children.Any(n => Helper.Semantic(n) == "WorkingPlaneAxis"))
				return;

			// Creating working plane axis nodes
			GroupNode node = new GroupNode();
			// The discs below take half of this length, 1.0, as their size, so axis length and
			// plane size stay tied to this one value.
			double cylinderLength = 2.0;
			Cylinder cylinder = new Cylinder(0.05, cylinderLength);
			SurfaceMaterial red = new SurfaceMaterial(SurfaceModes.Both, new ColorBrush(Colors.Red), Helper.DefaultMeshParameters);
			SurfaceMaterial gray = new SurfaceMaterial(SurfaceModes.Both, new ColorBrush(Colors.LightGray), Helper.DefaultMeshParameters);
			SurfaceMaterial yellow = new SurfaceMaterial(SurfaceModes.Both, new ColorBrush(Colors.Yellow), Helper.DefaultMeshParameters);

			// One cylinder geometry backs all three axis nodes, and each node gets its own
			// transform: yellow turned a quarter turn about E3, gray left as built, red turned a
			// quarter turn about E1.
			GeometryNode<Cylinder> xNode = cylinder.Node3D<Cylinder>(yellow);
			xNode.Transform(MatrixD3.Rotation(Vector3.E3, AngleHelper.PIHalf));
			node.Children.Add(xNode);

			GeometryNode<Cylinder> yNode = cylinder.Node3D<Cylinder>(gray);
			node.Children.Add(yNode);

			GeometryNode<Cylinder> zNode = cylinder.Node3D<Cylinder>(red);
			zNode.Transform(MatrixD3.Rotation(Vector3.E1, AngleHelper.PIHalf));
			node.Children.Add(zNode);

			// Two copies of the same disc, turned plus and minus a quarter turn about E1, are both
			// tagged WorkingPlanePlane.
			Ellipse ellipse = new Ellipse(new Size2(cylinderLength / 2));
			GeometryNode<Ellipse> xyPlane1 = ellipse.Node3D<Ellipse>(gray);
			xyPlane1.Transform(MatrixD3.Rotation(Vector3.E1, AngleHelper.PIHalf));
			Helper.SetSemantic(xyPlane1, "WorkingPlanePlane");
			node.Children.Add(xyPlane1);

			GeometryNode<Ellipse> xyPlane2 = ellipse.Node3D<Ellipse>(gray);
			xyPlane2.Transform(MatrixD3.Rotation(Vector3.E1, -AngleHelper.PIHalf));
			Helper.SetSemantic(xyPlane2, "WorkingPlanePlane");
			node.Children.Add(xyPlane2);

			// This tag is what the check at the top looks for, so it must match that string
			// exactly.
			Helper.SetSemantic(node, "WorkingPlaneAxis");
			node.IsEnabled = false;
			workingPlane.Children.Add(node);
		}

		/// <summary>
		/// Handles collection change event of active plugins 
		/// </summary>
		/// <param name="e">Parameter for collection change: add or remove</param>
		private void OnProjectActivePluginsChanged(NotifyCollectionChangedEventArgs e)
		{
			// A Reset carries no OldItems, so the bindings of the plugins that went away could not
			// be found; it throws instead of being handled. Move changes no membership, so nothing
			// is rebound.
			if (e.Action == NotifyCollectionChangedAction.Reset)
				throw new NotSupportedException();
			else if (e.Action == NotifyCollectionChangedAction.Move)
				return;

			// For a Replace both lists are set, so the old plugin's bindings are removed before
			// the new plugin's are added.
			if (e.OldItems != null)
			{
				foreach (BuildingDesign.Plugin.IPlugin plugin in e.OldItems) // remove
				{                
				    foreach (var grp in plugin.CommandBindingGroups)
				    {
				        // Removal passes only the first element of each binding tuple, while
				        // adding below passes the whole tuples.
				        RemoveCommandBindings(grp.Key, grp.Value.Select(v => v.Item1).ToArray());
				    }
				}
			}
			if (e.NewItems != null)
			{
				foreach (BuildingDesign.Plugin.IPlugin plugin in e.NewItems) // add
				{                    
					foreach (var grp in plugin.CommandBindingGroups)
				    {
				        AddCommandBindings(grp.Key, grp.Value);
				    }
				}
			}
		}
		#endregion

		#region Wizards

		/// <summary>
		/// Creates new room wizard
		/// </summary>
		/// <param name="startingPageIndex">Index of active page in the wizard</param>
		/// <returns>Generated WPF window (instance of Windows class) which will represent the wizard in CAD Software</returns>
		Window CreateRoomWizard(RoomFactory roomFactory, int startingPageIndex = 0)
		{
			// With no current level, a level is added first, and the room's parent is whatever
			// SelectedItem is afterwards, or null if that is not a scene node.
			ISceneNode<Vector3> parent = CurrentLevel;
			if (parent == null)
			{
				AddLevelCommand.Execute(null, this);
				parent = SelectedItem as ISceneNode<Vector3>;
			}

			Window window = BuildingDesign.Helper.CreateWindow(this, Properties.Resources.NewRoomName, String.Empty, true, false);
			Room.Wizard.Wizard wizard = new Room.Wizard.Wizard(this);
			Room.Wizard.Data wizardData = new Room.Wizard.Data(parent, roomFactory, startingPageIndex);
			wizard.Data = wizardData;
			window.ResizeMode = ResizeMode.NoResize;
			window.Content = wizard;
			wizard.Tag = window;

			return window;
		}

		/// <summary>
		/// Creates new area wizard
		/// </summary>
		/// <param name="startingPageIndex">Index of active page in the wizard</param>
		/// <returns>Generated WPF window (instance of Windows class) which will represent the wizard in CAD Software</returns>
		Window CreateAreaWizard(AreaFactory areaFactory, int startingPageIndex = 0)
		{
			// Areas are parented to the project's scene root, not to a level, so unlike rooms no
			// level is needed or created.
			ISceneNode<Vector3> parent = Helper.Scene(Project);

			Window window = BuildingDesign.Helper.CreateWindow(this, Properties.Resources.NewArea, String.Empty, true, false);
			Area.Wizard.Wizard wizard = new Area.Wizard.Wizard(this);
			Area.Wizard.Data wizardData = new Area.Wizard.Data(parent, areaFactory, startingPageIndex);
			wizard.Data = wizardData;
			window.ResizeMode = ResizeMode.NoResize;
			window.Content = wizard;
			wizard.Tag = window;

			return window;
		}

		#endregion

		/// <summary>
		/// Gets working plane transformation on node
		/// </summary>
		ITransformation<Vector3, double> GetWorkingPlaneTransformationFromNode(ISceneNode<Vector3> node)
		{
			if (node != null)
			{
				// A null node gives null, and a non-planar node gives its global transformation
				// unchanged, which may itself be null.
				ITransformation<Vector3, double> t = node.GlobalTransformation;
				if (node is IGeometryNode<Vector3> && (node as IGeometryNode<Vector3>).Geometry is IPlanarGeometry)
				{
					// The normal comes from the geometry untransformed, while the pivot is the
					// local origin mapped through t. For a node with no global transformation, the
					// origin stays at zero and the rotation alone is returned.
					Vector3 normal = ((node as IGeometryNode<Vector3>).Geometry as IPlanarGeometry).Plane.Normal;
					Vector3 origin = Vector3.Zero;
					if (t != null)
						t.TransformPoint(ref origin);
					// This rotation turns the working plane's normal onto the geometry's normal
					// about that origin, and it is appended after the node's own transformation.
					MatrixD3 r = MatrixD3.Rotation(_sceneEditor.WorkingPlane.Geometry.Normal, normal, origin);
					if (t == null)
						t = r;
					else
						t = t.Append(r);
				}
				return t;
			}
			return null;
		}

		//! Sets camera view on the current scene (from camera to the scene) and zooms the camera automatically.
		void SetCameraView(CameraView view)
		{
			// The camera is pointed first, then auto-zoom fits the scene to the new view.
			Helper.SetCameraView(_sceneEditor.CurrentRenderWindow.SceneViewer.Camera, view);
			AutoZoomCameraCommand.Execute(null, this);
		}

		private bool CanRemoveItem(object selectedItem)
		{
			// The project itself is never removable. A node is not removable if it or any ancestor
			// is generated. Null gives false, and any other object gives true.
			if (selectedItem is Project)
				return false;

			if (selectedItem is AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>)
			{
				for (AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3> node = selectedItem as AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>
					; node != null
					; node = node.Parent)
				{
					if (node.IsGenerated())
						return false;
				}
			}

			return selectedItem != null;
		}

		/// <summary>
		/// Updates currently selected nodes
		/// </summary>
		private void UpdateCurrentNodes()
		{
			ISceneNode<Vector3> node = SelectedItem as ISceneNode<Vector3>;

			// A selected node with no parent leaves the current building, level, area and room as
			// they were.
			if (node != null && node.Parent == null)
				return;

			_currentArea = _currentBuilding = _currentLevel = _currentRoom = null;

			// Find area
			ISceneNode<Vector3> scene = Helper.Scene(Project);
			// Each kind is picked the same way: if exactly one exists under its container it is
			// taken, otherwise the nearest ancestor of that kind above the selection. With two
			// buildings and a room in the second selected, the building comes from walking up from
			// that room.
			ISceneNode<Vector3>[] buildings = Helper.FindSemanticChildren(scene, "Building").ToArray();
			if (buildings.Length == 1)
				_currentBuilding = buildings[0];
			else if (node != null)
				_currentBuilding = Helper.FindSemanticParent(node, "Building");

			ISceneNode<Vector3>[] areas = Helper.FindSemanticChildren(scene, "Area").ToArray();
			if (areas.Length == 1)
				_currentArea = areas[0];
			else if (node != null)
				_currentArea = Helper.FindSemanticParent(node, "Area");

			if (_currentArea != null)
				_treeView.UpdateCurrentRoom(_currentArea);

			// With no building, or later with no level, the lower levels stay null after the reset
			// above.
			if (_currentBuilding == null)
				return;

			ISceneNode<Vector3>[] levels = Helper.FindSemanticChildren(_currentBuilding, "Level").ToArray();
			if (levels.Length == 1)
				_currentLevel = levels[0];
			else if (node != null)
				_currentLevel = Helper.FindSemanticParent(node, "Level");

			if (_currentLevel == null)
				return;

			ISceneNode<Vector3>[] rooms = Helper.FindSemanticChildren(_currentLevel, "Room").ToArray();
			// A lone room is picked without a selection only when the scene has no areas.
			if (rooms.Length == 1 && areas.Length == 0)
				_currentRoom = rooms[0] as Room.Room;
			else if (node != null)
				_currentRoom = Helper.FindSemanticParent(node, "Room") as Room.Room;

			if (_currentRoom != null)
				_treeView.UpdateCurrentRoom(_currentRoom);
		}

		/// <summary>
		/// Update Executability Manipulator property if selected node is not generated
		/// </summary>
		private void UpdateCanExecuteManipulator()
		{
			ISceneNode<Vector3> node = SelectedItem as ISceneNode<Vector3>;

			// The manipulator is off with no selected node, and off when the node or any ancestor
			// is generated or is a GridNodeOnSurfaceFactory.
			if (node == null)
			{
				_canExecuteManipulator = false;
				return;
			}

			for (ISceneNode<Vector3> n = node; n != null; n = n.Parent)
			{
				if (n.IsGenerated() || n is GridNodeOnSurfaceFactory)
				{
					_canExecuteManipulator = false;
					return;
				}
			}
			_canExecuteManipulator = true;
		}

		#region Events

		private void OnVerticalSplitterMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var scv = AstraSW.UI.WPF.Helper.FindChild(this, "_selectedItemScrollViewer", null) as ScrollViewer;
			// Double-clicking the splitter sizes the first column to the scroll viewer's content
			// width plus 25.
			_projectGrid.ColumnDefinitions[0].Width = new GridLength(scv.ExtentWidth + 25);
		}

		private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Dependency-property callback: with no project, every current node and flag is
			// cleared.
			ProjectEditor editor = d as ProjectEditor;
			if (editor.Project == null)
			{
				editor._currentArea = editor._currentBuilding = editor._currentLevel = editor._currentRoom = null;
				editor._canExecuteManipulator = false;
				editor._canRemoveSelectedItem = false;
				return;
			}
			// An item set from code that is not among the selected items becomes the whole selection,
			// which carries it on to the tree and the scene.
			if (!editor.SelectedItems.Contains(e.NewValue) && (e.NewValue != null || editor.SelectedItems.Count > 0))
				editor.SelectedItems.SetFrom(e.NewValue == null ? new object[0] : new[] { e.NewValue });
			// Removal needs every selected item to pass CanRemoveItem; with an empty selection All
			// yields true.
			editor._canRemoveSelectedItem = editor.SelectedItems.All(i => editor.CanRemoveItem(i));
			editor.UpdateCurrentNodes();
			editor.UpdateCanExecuteManipulator();
		}

		private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// After a Reset or any addition SelectedItem becomes the last item, and it is also
			// moved when the current item has been removed. Adding B to [A] gives B. Its change
			// callback then finds B already in SelectedItems and leaves the collection alone.
			if (e.Action == NotifyCollectionChangedAction.Reset)
				SelectedItem = SelectedItems.LastOrDefault();
			else if (e.NewItems != null)
				SelectedItem = SelectedItems.LastOrDefault();
			else if (!SelectedItems.Contains(SelectedItem))
				SelectedItem = SelectedItems.LastOrDefault();

			// The flag is set while the scene selection is being rewritten, so a nested call
			// during that work returns here instead of rewriting it again.
			if (_sceneEditor == null || _skipSelectedNodesChange)
				return;

			_skipSelectedNodesChange = true;
			// A Reset rebuilds the scene selection from all selected scene nodes. Other changes
			// apply only the removed and added nodes, and AddNotContained skips nodes already
			// selected.
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				_sceneEditor.SceneManager.SelectedNodes.Clear();
				_sceneEditor.SceneManager.SelectedNodes.Add(
					SelectedItems.OfType<AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>>());
			}
			else
			{
				if (e.OldItems != null)
					_sceneEditor.SceneManager.SelectedNodes.Remove(
						e.OldItems.OfType<AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>>());
				if (e.NewItems != null)
					_sceneEditor.SceneManager.SelectedNodes.AddNotContained(
						e.NewItems.OfType<AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>>());
			}
			_skipSelectedNodesChange = false;
		}

		#endregion		

		private IList<ContextMenuCommandItemData> ContextMenuCommands
		{
			get
			{
				// The list is built on first access and then reused. Each entry's predicate is
				// tested against a tree item, which offers copy, paste, remove and zoom for scene
				// nodes, building commands by semantic or for the project, and tree commands by
				// hide ability or having children.
				if (_contextMenuCommands == null)
				{
					string buildingGroup = "Building";
					string generalGroup = "General";
					string treeGroup = "Tree";

					_contextMenuCommands = new List<ContextMenuCommandItemData>();

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => (i.Tag is AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>), CommandHelper.ClipboardCopyCommand, generalGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => (i.Tag is AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>), CommandHelper.ClipboardPasteCommand, generalGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => (i.Tag is AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>), CommandHelper.RemoveCommand, generalGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => (i.Tag is AstraSW.Modelling.Scene.Nodes.ISceneNode<Vector3>), ZoomSelectedNodesCommand, generalGroup));

					// Adding a room is offered on a level, on a building, or on the project
					// itself.
					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => (i.Semantic == "Level" || i.Semantic == "Building" || i.Tag is Project), AddRoomCommand, buildingGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => i.Semantic == "Building", AddLevelCommand, buildingGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => i.Tag is Project, AddAreaCommand, buildingGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => i.Tag is Project, AddBuldingCommand, buildingGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => i.Semantic == "Room" || i.Semantic == "Area", AddEvaluatedPointCommand, buildingGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => i.Semantic == "Wall", AddWindowCommand, buildingGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => i.CanBeHidden, HideAllButThisCommand, treeGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => i.Children != null && i.Children.Count > 0, PackAllChildrenCommand, treeGroup));

					_contextMenuCommands.Add(new ContextMenuCommandItemData(
						i => i.Children != null && i.Children.Count > 0, UnpackAllChildrenCommand, treeGroup));
				}

				return _contextMenuCommands;
			}
		}
	}
}
