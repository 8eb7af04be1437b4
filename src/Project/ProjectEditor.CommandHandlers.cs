/*
 * Runs the editor's routed commands that build and edit the scene tree. It creates buildings,
 * levels, rooms, areas, openings and CAD objects; removes, copies and pastes nodes; groups objects
 * into a block; disables evaluated points hidden inside solids; changes tree visibility and
 * expansion; imports DXF files; and turns on manipulators. Most commands pair a CanExecute
 * handler, which checks the selection and the current room or area, with an Executed handler that
 * changes the tree. Creation handlers stop manipulators, add the new node to its parent, select it
 * and then call OnNodeCreated. Wizard handlers show a modal window, keep or undo the result
 * depending on how the dialog closed, call OnWizardFinished and then detach the wizard's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Window = System.Windows.Window;
using MouseCursor = AstraSW.UI.WPF.MouseCursor;

using Microsoft.Win32;

using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Factories;
using A = AstraSW.Lighting;
using M = AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Converters;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Math.TwoStep;
using AstraSW.Math.WPF;
using AstraSW.Math.WPF.Converters;
using AstraSW.Modelling;
using AstraSW.Modelling.Optimization;
using AstraSW.Modelling.Resources;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Controls;
using AstraSW.Modelling.Scene.Controls.Manipulators.D3;
using AstraSW.Modelling.Scene.Controls.PointRotators.D3;
using AstraSW.Modelling.Scene.Cursors.D3;
using AstraSW.Modelling.Scene.Manipulators.D3;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.Nodes.Factories.D3;
using AstraSW.Modelling.Scene.Nodes.Object3;
using AstraSW.Modelling.Scene.Observers.D3;
using AstraSW.Modelling.Scenery;
using AstraSW.Modelling.Settings;
using AstraSW.Modelling.Sizings;
using AstraSW.Modelling.WPF.Controls.Scene.Cursors.D3;
using AstraSW.Modelling.WPF.Controls.Scene.RectangleSelection.D3;
using AstraSW.Modelling.WPF.GraphicDevices;
using AstraSW.Modelling.WPF.Scene.Materials;
using AstraSW.Modelling.WPF.Scene.Observers.D3;
using AstraSW.Physics.Units;
using AstraSW.Physics.Units.Converters;
using AstraSW.Physics.Units.WPF.Converters;
using AstraSW.Products;
using AstraSW.Products.Electrical;
using AstraSW.Products.WPF;
using AstraSW.Products.WPF.UserSettings.WirePDialog;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.MessageBoxHints;
using AstraSW.UI.WPF.PropertyPages;
using AstraSW.UI.WPF.PropertyPages.Collections;
using AstraSW.UI.WPF.UserSettings;
using AstraSW.UI.WPF.Wizard;
using AstraSW.UI.WPF.Wizard.FormParams;
using AstraSW.UI.WPF.Wizard.ResultPages;
using BuildingDesignHelper = BuildingDesign.Helper;
using BuildingDesign.EvaluatedPoints;

namespace BuildingDesign.Project
{
    public partial class ProjectEditor : AstraSW.DesignCenter.Project.ProjectEditor, System.Windows.IWeakEventListener, IHaveUserSettings
    {
        #region Creation commands - AddBuilding, AddLevel, AddRoom, AddArea, AddCADObject

        /// <summary>
        /// Adds a new building directly under the project's scene root. Its default name is built
        /// by Helper.GetDefaultName from the scene node, the key "Building" and the localized word.
        /// </summary>
        void OnAddBuilding(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            StopManipulators();
            ISceneNode<Vector3> scene = Helper.Scene(Project);

            ISceneNode<Vector3> node = Helper.CreateBuildingNode();
            node.Name = Helper.GetDefaultName(scene, "Building", BuildingDesign.Properties.Resources.Building);
            scene.Children.Add(node);

            // The node is selected before OnNodeCreated runs, so anything reacting to the creation
            // already sees it as SelectedItem.
            SelectedItem = node;
            OnNodeCreated(node);
        }

        /// <summary>
        /// Adds a level to the current building. If no building is current, it first runs the
        /// AddBuilding command and reads the new building back from SelectedItem, which
        /// OnAddBuilding sets to the node it just created.
        /// </summary>
        void OnAddLevel(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            StopManipulators();
            ISceneNode<Vector3> building = CurrentBuilding;
            if(building == null)
            {
                AddBuldingCommand.Execute(null, this);
                building = SelectedItem as ISceneNode<Vector3>;
            }

            ISceneNode<Vector3> node = Helper.CreateLevelNode();
            // The default name is looked up against the building rather than the whole scene.
            node.Name = Helper.GetDefaultName(building, "Level", BuildingDesign.Properties.Resources.Level);
            building.Children.Add(node);

            SelectedItem = node;
            OnNodeCreated(node);
        }

        void OnAddRoom(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Takes the first RoomFactory registered with the FactoryProvider. FirstOrDefault
            // passes null to StartRoomFactory when none is registered.
            StartRoomFactory(FactoryProvider.Instance.Factories.OfType<Room.Wizard.Factories.RoomFactory>().FirstOrDefault(), 0);
        }

        void OnAddArea(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Same pattern as OnAddRoom, using the first registered AreaFactory.
            StartAreaFactory(FactoryProvider.Instance.Factories.OfType<Area.Wizard.Factories.AreaFactory>().FirstOrDefault(), 0);
        }

        void OnCanAddEvaluatedPoint(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The points group goes into the current room or area; its points take their value from a
            // point-value factory, so one must be available.
            e.CanExecute = (CurrentRoom != null || CurrentArea != null) && EvaluatedPoints.Helper.AvailablePointsValueFactories.Any();
        }

        void OnAddEvaluatedPoint(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // On the selected surface, if any.
            AddPointGroup(CurrentRoom ?? CurrentArea, SelectedItem as IGeometryNode<Vector3>);
        }

        void OnCanAddWindow(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // An opening is cut into a wall segment of a room, so such a segment must be selected.
            ISceneNode<Vector3> wall = SelectedItem as ISceneNode<Vector3>;
            // Areas have no such segments: the selected node must sit directly under a Room and
            // carry the semantic "Wall".
            e.CanExecute = wall != null && wall.Parent is Room.Room && wall.Semantic() == "Wall";
        }

        /// <summary>
        /// Relies on OnCanAddWindow's checks, so the selected item is a wall segment whose parent
        /// is a Room.
        /// </summary>
        void OnAddWindow(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            StopManipulators();

            ISceneNode<Vector3> wall = SelectedItem as ISceneNode<Vector3>;
            Room.Room room = wall.Parent as Room.Room;

            // The dialog is owned by this editor. The CAD object dialog, by contrast, is created
            // without an owner.
            System.Windows.Window window = BuildingDesign.Helper.CreateWindow(this, BuildingDesign.Properties.Resources.NewOpening, String.Empty, true, false);
            AstraSW.UI.WPF.Wizard.Wizard wizard = new AstraSW.UI.WPF.Wizard.Wizard();

            // The opening factory takes its wall segments from the border of a solid, so the wizard
            // gets the room's solid as the wall, with the selected segment chosen.
            Opening.Wizard.Data data = new Opening.Wizard.Data(room.Geometry.Node3D());
            (data.Current as Opening.Wizard.Data.PageOneData).OpeningFactory.WallSegmentIndex = wall.ExplodedNodeIndex();
            wizard.Data = data;

            window.ResizeMode = System.Windows.ResizeMode.NoResize;
            window.Content = wizard;
            wizard.Tag = window;

            // The opening is built only when the wizard finishes, so a cancel leaves the room as it
            // was.
            if (window.ShowDialog().GetValueOrDefault() == false)
            {
                // A cancelled or closed dialog tells OnWizardFinished that the wizard did not
                // complete.
                OnWizardFinished(wizard, false);
            }
            else
            {
                ISceneNode<Vector3> opening = data.Result as ISceneNode<Vector3>;
                // The finished opening is added as a child of the room, not of the wall segment
                // node.
                room.Children.Add(opening);
                SelectedItem = opening;
                OnNodeCreated(opening);
                OnWizardFinished(wizard, true);
            }

            // Clears the wizard's Data after the dialog has closed, in both branches, so the
            // wizard no longer refers to the opening data.
            wizard.Data = null;
            wizard = null;
        }

        void OnCanAddCADObject(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // CAD objects are placed only inside the current room or area.
            e.CanExecute = (CurrentRoom != null) || (CurrentArea != null);
        }

        /// <summary>
        /// Inserts a CAD object into the current room, or into the current area if no room is
        /// current. If CADProvider cannot attach, the handler returns before any window opens.
        /// </summary>
        void OnAddCADObject(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            StopManipulators();

            CAD.CADProvider adapter = CAD.CADProvider.Instance;
            if (!adapter.TryAttach(true))
            {
                return;
            }

            ISceneNode<Vector3> parent = null;
            if (CurrentRoom != null)
            {
                parent = CurrentRoom;
            }
            else
            {
                parent = CurrentArea;
            }

            System.Windows.Window window = BuildingDesign.Helper.CreateWindow(null, BuildingDesign.Properties.Resources.NewCADObject, String.Empty, true, false);
            AstraSW.UI.WPF.Wizard.Wizard wizard = new AstraSW.UI.WPF.Wizard.Wizard();
            wizard.MinWidth = 300;

            CAD.CADObjectWizardData data = new CAD.CADObjectWizardData(parent);
            wizard.Data = data;

            window.ResizeMode = System.Windows.ResizeMode.NoResize;
            window.Content = wizard;
            wizard.Tag = window;

            // The success branch adds nothing to the tree, so the wizard data is expected to have
            // placed data.Object under data.Parent itself. On cancel that object is therefore
            // taken back out of its parent before OnWizardFinished runs.
            if (window.ShowDialog().GetValueOrDefault() == false)
            {
                if (data.Object != null)
                {
                    if (data.Parent != null)
                    {
                        data.Parent.Children.Remove(data.Object);
                    }
                }
                OnWizardFinished(wizard, false);
            }
            else
            {
                SelectedItem = data.Object;
                OnNodeCreated(data.Object);
                OnWizardFinished(wizard, true);
            }

            // data.Clear runs after selection and OnNodeCreated in the success branch, and after
            // the removal on cancel.
            data.Clear();
            wizard.Data = null;
            wizard = null;
        }

        #endregion
        #region Remove, clipboard

        void OnCanRemove(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // _canRemoveSelectedItem is kept elsewhere. Setting Handled stops the CanExecute query
            // from routing further up the element tree.
            e.CanExecute = _canRemoveSelectedItem;
            e.Handled = true;
        }

        /// <summary>
        /// Asks for a Yes/No confirmation, and No returns without any change. Each selected scene
        /// node is removed from its parent, while a Product is removed through its 3D model node.
        /// Items of other types, and nodes without a parent, are left alone.
        /// </summary>
        void OnRemove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show(BuildingDesign.Properties.Resources.RemoveItemQuestion, ApplicationInfo.Instance.Name, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            StopManipulators();

            ISceneNode<Vector3> parent = null, modelNode = null;
            foreach(var n in SelectedItems)
            {
                if(n is ISceneNode<Vector3>)
                {
                    parent = (n as ISceneNode<Vector3>).Parent;
                    if(parent != null)
                    {
                        parent.Children.Remove(n as ISceneNode<Vector3>);
                    }
                }
                else if(n is Product)
                {
                    modelNode = (n as Product).Model3DNode();
                    if(modelNode != null)
                    {
                        parent = modelNode.Parent;
                        if(parent != null)
                        {
                            parent.Children.Remove(modelNode);
                        }
                    }
                }
            }
            
            // The selection is emptied only after the loop has visited every item. The scene
            // layers are then refreshed to match the reduced tree.
            SelectedItems.Clear();
            SelectedItem = null;
            UpdateProjectSceneLayers();
        }

        void OnCanClipboardCopy(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Copying is allowed under the same condition as removing.
            e.CanExecute = _canRemoveSelectedItem;
        }

        void OnClipboardCopy(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Records the selected node, or null if the selection is not a scene node, then raises
            // ClipboardCopy. The clone itself is made only when pasting.
            Clipboard = SelectedItem as ISceneNode<Vector3>;

            if (ClipboardCopy != null)
            {
                ClipboardCopy(this, EventArgs.Empty);
            }
        }

        void OnCanClipboardPaste(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Paste stays enabled as long as Clipboard holds a node, even if that node has since
            // been removed from the tree.
            e.CanExecute = !AstraSW.Common.TypeHelper.IsNull(Clipboard);
        }

        /// <summary>
        /// Clones the clipboard node and chooses its new parent from the semantic of the original's
        /// parent. With no parent it goes to the scene root, "Building" maps to the current
        /// building, "Level" to the current level, and "Room" or "Area" to the current room or else
        /// the current area. Any other semantic makes it a sibling of the original. For example,
        /// copying a room from one level while another level is current puts the clone into the
        /// current level.
        /// </summary>
        void OnClipboardPaste(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // A null clone ends the paste with no change to the tree or the selection.
            ISceneNode<Vector3> node = Clipboard.CloneOrDefault(null);

            if(node == null)
            {
                return;
            }

            // For example, "Room 1" becomes "Room 1 - " followed by the localized clone word.
            node.Name += " - " + AstraSW.Common.Properties.Resources.Clone;

            ISceneNode<Vector3> scene = Helper.Scene(Project);

            string parentSemantic = Clipboard.Parent == null ? null : Clipboard.Parent.Semantic();

            if(parentSemantic == null)
            {
                // At the root, the clone is placed relative to the nodes with semantic "Building"
                // or "Dxf", passing the initial wall thickness. The camera then zooms to the
                // clone's bounding box; only the root, building and level branches zoom.
                node.AddAndMoveByOthers(scene, scene, BuildingDesign.Helper.InitialWallThickness, new string[] { "Building", "Dxf" });
                ZoomCamera(node.BoundingBox, null);
            }
            else if (parentSemantic == "Building")
            {
                // If no building, level, room or area is current, nothing is added, and the clone
                // is neither selected nor reported as pasted.
                if(_currentBuilding != null)
                {
                    node.AddAndMoveByOthers(scene, _currentBuilding, BuildingDesign.Helper.InitialWallThickness, new string[1] { "Level" });
                    ZoomCamera(node.BoundingBox, null);
                }
            }
            else if (parentSemantic == "Level")
            {
                if (_currentLevel != null)
                {
                    node.AddAndMoveByOthers(scene, _currentLevel, BuildingDesign.Helper.InitialWallThickness, new string[1] { "Room" });
                    ZoomCamera(node.BoundingBox, null);
                }
            }
            else if ((parentSemantic == "Room") || (parentSemantic == "Area"))
            {
                if(_currentRoom != null)
                {
                    // Only clones with semantic "Object" are positioned against the other objects
                    // in the room. Any other kind of clone is added unmoved.
                    if (node.Semantic() == "Object")
                    {
                        node.AddAndMoveByOthers(_currentRoom, _currentRoom, BuildingDesign.Helper.InitialWallThickness, new string[1] { "Object" });
                    }
                    else
                    {
                        _currentRoom.Children.Add(node);
                    }
                }
                else if (_currentArea != null)
                {
                    if (node.Semantic() == "Object")
                    {
                        node.AddAndMoveByOthers(_currentArea, _currentArea, BuildingDesign.Helper.InitialWallThickness, new string[1] { "Object" });
                    }
                    else
                    {
                        _currentArea.Children.Add(node);
                    }
                }
            }
            else
            {
                // The clone becomes a sibling of the original, which needs the original to still
                // have a parent.
                if(Clipboard.Parent != null)
                {
                    Clipboard.Parent.Children.Add(node);
                }
            }

            // A null parent means no branch placed the clone, for example a level's child pasted
            // while no level is current. In that case layers, selection and OnNodePasted are all
            // skipped.
            if (node.Parent == null)
            {
                return;
            }

            UpdateProjectSceneLayers();

            SelectedItem = node;
            OnNodePasted(node);
        }

        #endregion
        #region Block commands - CreateBlock

        void OnCanCreateBlock(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Needs a non-empty selection made up only of scene nodes with semantic "Object". A
            // mixed selection disables the command.
            e.CanExecute = (SelectedItems.Count > 0) && SelectedItems.All(n =>
                (n is ISceneNode<Vector3>) &&
                (n as ISceneNode<Vector3>).Semantic() == "Object"
            );
        }

        /// <summary>
        /// Groups the selected objects into a block. The block takes the transformation of the
        /// first selected node that has one, and the inverse of that transformation is then applied
        /// to every child. For example, if the first object is translated by (5,0,0), the group
        /// gets that translation and each child is shifted by the inverse, so that the group's
        /// transformation combined with the child's gives back the child's former placement.
        /// </summary>
        void OnCreateBlock(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

            GroupNode group = new GroupNode();
            group.Name = BuildingDesign.Properties.Resources.Block;

            ISceneNode<Vector3> first = SelectedItems.OfType<ISceneNode<Vector3>>().FirstOrDefault(n => n.Transformation != null);

            if (first != null)
            {
                group.Transformation = first.Transformation;
            }

            // Items in SelectedItems that are not scene nodes are filtered out by OfType before
            // being added to the group.
            group.Children.Add(SelectedItems.OfType<ISceneNode<Vector3>>());

            if (group.Transformation != null)
            {
                ITransformation<Vector3, double> inverse = group.InverseTransformation;
                foreach (ISceneNode<Vector3> child in group.Children)
                {
                    child.Transform(inverse);
                }
            }

            // Marking the block as "Object" lets it pass OnCanCreateBlock's check, so blocks can
            // be grouped again, and lets it be pasted like any object.
            Helper.SetSemantic(group, "Object");

            // The block goes into the current room, or into the current area when no room is
            // current.
            if (_currentRoom != null)
            {
                _currentRoom.Children.Add(group);
            }
            else
            {
                _currentArea.Children.Add(group);
            }

            // Afterwards the selection holds only the new block.
            SelectedItems.Clear();
            SelectedItems.Add(group);
        }

        #endregion
        #region HiddenPoints commands

        void OnCanDisableHiddenPoints(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            ProjectEditor projectEditor = sender as ProjectEditor;

            // Enabled only when the editor's selected item is an evaluated points group.
            e.CanExecute = (projectEditor.SelectedItem is BuildingDesign.EvaluatedPoints.IEvaluatedPointsGroup);
        }

        /// <summary>
        /// Disables the points of the selected group that lie inside a solid. Each point's global
        /// position, the image of the origin under its global transformation, is tested against
        /// every enabled solid below the current room or area. The test runs in the solid's local
        /// frame, with a tolerance of 1e-06. For example, a point at global (2,1,0.8) checked
        /// against a solid node translated by (2,1,0) is tested at (0,0,0.8).
        /// </summary>
        void OnDisableHiddenPoints(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ProjectEditor projectEditor = sender as ProjectEditor;

            BuildingDesign.EvaluatedPoints.IEvaluatedPointsGroup group = projectEditor.SelectedItem as BuildingDesign.EvaluatedPoints.IEvaluatedPointsGroup;

            if (group == null)
            {
                return;
            }

            // Points without a global transformation are taken to be at the origin. All positions
            // are computed once, before any point changes.
            Tuple<Vector3, BuildingDesign.EvaluatedPoints.EvaluatedPoint>[] evalPoints = group.EvaluatedPoints.Select(p =>
                p.GlobalTransformation == null ? Tuple.Create(Vector3.Zero, p) : Tuple.Create(p.GlobalTransformation.TransformPoint(Vector3.Zero), p)
            ).ToArray();

            // The room takes precedence over the area. With neither current, the handler returns
            // before any point is touched.
            ISceneNode<Vector3> parent = CurrentRoom;
            if(parent == null)
            {
                parent = CurrentArea;
            }
            if(parent == null)
            {
                return;
            }

            // AllChildren searches at any depth below the parent. Disabled nodes and nodes whose
            // geometry is not a solid never hide a point.
            IGeometryNode<Vector3>[] solidNodes = parent.AllChildren().OfType<IGeometryNode<Vector3>>().Where(n => n.IsEnabled && (n.Geometry is ISolid<Vector3>)).ToArray();

            foreach (Tuple<Vector3, BuildingDesign.EvaluatedPoints.EvaluatedPoint> p in evalPoints)
            {
                // Each point is re-enabled first, so a point hidden by an earlier run comes back
                // once it is no longer inside any solid.
                p.Item2.IsEnabled = true;
                foreach (IGeometryNode<Vector3> node in solidNodes)
                {
                    // TransformPoint changes pnt in place through ref, so the global position is
                    // copied afresh for each solid.
                    Vector3 pnt = p.Item1;
                    if (node.GlobalTransformation != null)
                    {
                        node.InverseGlobalTransformation.TransformPoint(ref pnt);
                    }

                    if ((node.Geometry as ISolid<Vector3>).Contains(pnt, 1e-06))
                    {
                        p.Item2.IsEnabled = false;
                        // One containing solid is enough to hide the point, so the remaining
                        // solids are not tested.
                        break;
                    }
                }
            }

            // The group's values are refreshed only when the group has at least one point.
            if (evalPoints.Length > 0)
            {
                group.AutoUpdateValues(false);
            }
        }

        #endregion
        #region Hide / pack / unpack commands

        /// <summary>
        /// Keeps the given tree item and its chain of ancestors visible, and hides every other item
        /// under the root. Only that chain is excluded, so the item's own descendants are hidden as
        /// well.
        /// </summary>
        void OnHideAllButThisCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            TreeView.Item ti = e.Parameter as TreeView.Item;
            if(ti == null)
            {
                return;
            }

            TreeView.Item root = ti.Root() as TreeView.Item;
            if(root == null)
            {
                return;
            }

            List<TreeView.Item> noHide = new List<TreeView.Item>();
            TreeView.Item current = ti;

            // Walks up the parent chain, collecting each item and making every ancestor visible on
            // the way.
            while(current != null)
            {
                noHide.Add(current);
                current = current.Parent;
                if(current != null)
                {
                    current.IsVisible = true;
                }
            }

            foreach(var n in root.ThisAndAllChildren().Except(noHide))
            {
                n.IsVisible = false;
            }

            // The loop only sets ancestors visible, so the item itself is set visible here.
            ti.IsVisible = true;
        }

        /// <summary>
        /// Collapses only the direct children of the item. The item itself and deeper levels keep
        /// their state.
        /// </summary>
        void OnPackAllChildrenCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            TreeView.Item ti = e.Parameter as TreeView.Item;
            if(ti == null)
            {
                return;
            }

            if(ti.Children == null)
            {
                return;
            }

            foreach(var c in ti.Children)
            {
                c.IsExpanded = false;
            }
        }

        /// <summary>
        /// Expands the item and all of its descendants, but only if it has a children collection.
        /// </summary>
        void OnUnpackAllChildrenCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            TreeView.Item ti = e.Parameter as TreeView.Item;
            if(ti == null)
            {
                return;
            }

            if(ti.Children == null)
            {
                return;
            }

            foreach(var t in ti.ThisAndAllChildren())
            {
                t.IsExpanded = true;
            }
        }

        #endregion
        #region Import / Export commands

        /// <summary>
        /// Lets the user pick a DXF file and reads it under a wait cursor. Any exception while
        /// reading shows an error box and ends the import. A node that was read is transformed by
        /// Dxf.ImportMatrix, named from the file's contents, given the semantic "Dxf" and added to
        /// the scene root, and the camera then zooms to the whole scene.
        /// </summary>
        void OnDxfImport(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            StopManipulators();

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Dxf (*.dxf)|*.dxf";

            if (ofd.ShowDialog() != true)
            {
                return;
            }

            // The wait cursor lasts for the whole using block, including the error box.
            using (MouseCursor mouseCursor = new MouseCursor(System.Windows.Input.Cursors.Wait))
            {
                ISceneNode<Vector3> node = null;
                string name;

                try
                {
                    node = AstraSW.Modelling.IO.Dxf.Read(ofd.FileName, Helper.DefaultMaterial.MeshParameters, out name);
                }
                catch(Exception)
                {
                    MessageBox.Show(BuildingDesign.Properties.Resources.DxfImportFailed, ApplicationInfo.Instance.Name, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (node != null)
                {
                    Helper.SetSemantic(node, "Object");

                    node.Transform(AstraSW.Modelling.IO.Dxf.ImportMatrix);

                    node.Name = name;
                    // This later SetSemantic call decides the node's final semantic. "Dxf" is one
                    // of the semantics that root-level pasting positions new nodes against.
                    Helper.SetSemantic(node, "Dxf");
                    Helper.Scene(Project).Children.Add(node);
                    AutoZoomCameraCommand.Execute(null, this);
                    OnNodeCreated(node);
                }
            }
        }

        #endregion

        #region Manipulator commands

        void OnCanSetManipulatingInXY(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Both this check and OnCanStopManipulating require a selected scene node while a
            // manipulator is active.
            e.CanExecute = (SelectedItem is ISceneNode<Vector3> && IsManipulatingOn);
        }

        void OnCanStopManipulating(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (SelectedItem is ISceneNode<Vector3> && IsManipulatingOn);
        }

        void OnStopManipulating(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // After the manipulators stop, the Undo command runs with the same parameter.
            StopManipulators();
            AstraSW.UI.WPF.CommandHelper.UndoCommand.Execute(e.Parameter, this);
        }

        /// <summary>
        /// Manipulator commands are disabled while one is active; otherwise _canExecuteManipulator
        /// decides. Handled stops further routing of the query.
        /// </summary>
        void OnCanManipulatorCommand(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (IsManipulatingOn)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = _canExecuteManipulator;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Like OnCanManipulatorCommand, but also rejects a selection whose semantic contains
        /// "Group". A node with no semantic is accepted.
        /// </summary>
        void OnCanDirectionPointRotatorCommand(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;

            if (IsManipulatingOn)
            {
                e.CanExecute = false;
                return;
            }

            if (_canExecuteManipulator)
            {
                // This cast assumes _canExecuteManipulator is only true while a scene node is
                // selected.
                string semantic = (SelectedItem as ISceneNode<Vector3>).Semantic();
                if (semantic == null || !semantic.Contains("Group"))
                {
                    e.CanExecute = true;
                    return;
                }
            }
            e.CanExecute = false;
        }

        void OnCanGridNodeItemsRotation(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Grid item rotation needs a GridNodeFactory selected and no active manipulation.
            e.CanExecute = (SelectedItem is GridNodeFactory) && (!IsManipulatingOn);
        }

        /// <summary>
        /// The command's OwnerType chooses the manipulator. The first scene editor observer whose
        /// type is OwnerType or derives from it is enabled, and the break leaves every later
        /// observer unchanged.
        /// </summary>
        void OnManipulatorCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AstraSW.UI.WPF.RoutedUICommandEx command = e.Command as AstraSW.UI.WPF.RoutedUICommandEx;
            foreach (var o in _sceneEditor.Observers.OfType<AstraSW.Modelling.WPF.Scene.ObserverBase<Vector3>>())
            {
                if (command.OwnerType.IsAssignableFrom(o.GetType()))
                {
                    o.IsEnabled = true;
                    break;
                }
            }
        }
        #endregion
    }
}
