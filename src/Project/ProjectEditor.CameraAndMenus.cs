/*
 * Switches the current render window's camera between perspective and orthographic projection,
 * zooms it to the whole scene or to the selection, starts interactive factories from commands, and
 * wraps a selected object into a grid factory. It also builds toolbars, the main menu and the tree
 * view context menu from command bindings, and it exposes the manipulators' enabled flags.
 * Toolbars and top-level menu items are kept in _toolbars and _menuItems, so AddToolbar and
 * AddMenu may run before the tray or menu exists. InitToolbarTray and InitMainMenu then attach
 * everything collected so far. Groups created after that are attached at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Data.Entities;
using AstraSW.DesignCenter.Project;
using AstraSW.Math.DoubleNumbers;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.D3;
using AstraSW.Modelling.Scene.Factories;
using AstraSW.Modelling.Scene.InfoCalculators;
using AstraSW.Modelling.Scene.InfoCalculators.D3;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.Nodes.Factories;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.Modelling.WPF.Scene.Objects.D3;
using AstraSW.Modelling.WPF.Scene.Factories;
using AstraSW.Modelling.WPF.Scene.InfoCalculators;
using AstraSW.Modelling.WPF.Scene.InfoCalculators.D3;
using AstraSW.Modelling.WPF.Scene.InfoWindows;
using AstraSW.Modelling.WPF.Scene.Objects;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.UserSettings;
using AstraSW.UI.WPF.DropHandlers;
using BuildingDesign.Plugin;
using BuildingDesign.Room;
using BuildingDesign.Room.Wizard;
using AstraSW.Modelling.WPF.Scene.Factories.InteractiveFactories.object3D;
using AstraSW.Modelling.Scene.Factories.InteractiveFactories.Object3D;
using AstraSW.Modelling.Scene.Nodes.MultiViews;
using AstraSW.Modelling.Scene.InfoCalculators.D2;
using AstraSW.Math.LinearAlgebra.TypeBased;
using AstraSW.UI.Scene;
using AstraSW.Plotting.Scene.Nodes;
using AstraSW.Plotting.Scene.InfoCalculators;

namespace BuildingDesign.Project
{
  using ProjectEditorAbstr = AstraSW.DesignCenter.Project.ProjectEditor;

  public partial class ProjectEditor : ProjectEditorAbstr, IWeakEventListener, IHaveUserSettings
  {
    # region Setting camera view
    /// <summary>
    /// Does nothing unless the current camera is a ProjectionCameraNode that is not already
    /// perspective. The replacement is stored in the project through Helper.SetCamera, gains the
    /// Roll trackball mode, is re-framed by the auto-zoom command and gets a trackball reset.
    /// </summary>
    private void SetPerspectiveCamera(object sender, ExecutedRoutedEventArgs e)
    {
      RenderWindow<Vector3> renderWindow = _sceneEditor.CurrentRenderWindow;
      var camera = renderWindow.SceneViewer.Camera as ProjectionCameraNode;
      if (null == camera || camera is PerspectiveCameraNode)
      {
        return;
      }

      var perspectiveCamera = new PerspectiveCameraNode(Vector3.Zero, Vector3.E3, Vector3.E2, 45, 0.25, 1000);
      // Copying the old transformation keeps the viewpoint where it was, so only the projection
      // changes.
      perspectiveCamera.Transformation = camera.Transformation;
      renderWindow.SceneViewer.Camera = perspectiveCamera;
      Helper.SetCamera(this.Project, perspectiveCamera);

      // AddNotContained keeps Roll from being listed twice after repeated switches.
      _trackball.AllowedModes.AddNotContained(TrackballModes.Roll);
      AutoZoomCameraCommand.Execute(null, this);

      ResetTrackball(renderWindow.SceneViewer);
    }

    /// <summary>
    /// Mirrors SetPerspectiveCamera, with three differences: the view snaps to the XY camera view,
    /// Roll is removed from the trackball, and no auto-zoom runs.
    /// </summary>
    private void SetOrthoCamera(object sender, ExecutedRoutedEventArgs e)
    {
      RenderWindow<Vector3> renderWindow = _sceneEditor.CurrentRenderWindow;
      var camera = renderWindow.SceneViewer.Camera as ProjectionCameraNode;
      if (null == camera || camera is OrthographicCameraNode)
      {
        return;
      }

      var orthoCamera = new OrthographicCameraNode(Vector3.Zero, Vector3.E3, Vector3.E2, 0.5, 0.125, 1000);
      orthoCamera.Transformation = camera.Transformation;
      renderWindow.SceneViewer.Camera = orthoCamera;
      Helper.SetCamera(this.Project, orthoCamera);

      SetCameraView(CameraView.XY);

      _trackball.AllowedModes.Remove(TrackballModes.Roll);
    }

    /// <summary>
    /// Frames the render window on the bounding box of the whole scene.
    /// </summary>
    private void OnAutoZoomCamera(object sender, ExecutedRoutedEventArgs e)
    {

      RenderWindow<Vector3> renderWindow = SceneEditor.CurrentRenderWindow;

      IBoundingBox<Vector3> sceneBoundingBox = renderWindow.SceneViewer.SceneBoundingBox.CloneOrDefault();
      ZoomCamera(sceneBoundingBox, renderWindow);
    }

    private void OnCanZoomSelectedNodesCamera(object sender, CanExecuteRoutedEventArgs e)
    {
      // Zooming to the selection is offered only when at least one node is selected.
      e.CanExecute = SceneEditor.SceneManager.SelectedNodes.Count > 0;
    }

    private void OnZoomSelectedNodesCamera(object sender, ExecutedRoutedEventArgs e)
    {
      RenderWindow<Vector3> renderWindow = _sceneEditor.CurrentRenderWindow;
      // Merges the global bounding boxes of all selected nodes and skips nodes that report none.
      IBoundingBox<Vector3> sceneBoundingBox =
        SceneEditor.SceneManager.SelectedNodes.Select(n => n.GlobalBoundingBox)
        .NonNull().Merge();
      ZoomCamera(sceneBoundingBox, renderWindow);
    }

    #endregion Setting camera view

    #region 3D object creating

    private void OnCanFactoryCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      // Needs a current room or area and an enabled tree view. Because every factory must be idle,
      // only one interactive factory can be started at a time.
      e.CanExecute = (CurrentRoom != null || CurrentArea != null)
        && _treeView.IsEnabled
        && _sceneEditor.Factories.All(f => !f.IsEnabled)
        ;
    }

    /// <summary>
    /// Stops running manipulators first. The first factory whose Commands contain the routed
    /// command is enabled, with the mode whose Name equals the command's Text and whose Description
    /// matches. First throws if no mode matches.
    /// </summary>
    private void OnFactoryCommand(object sender, ExecutedRoutedEventArgs e)
    {
      StopManipulators();

      var command = e.Command as RoutedUICommandEx;
      foreach (var factory in _sceneEditor.Factories)
      {
        if (factory.Commands.Contains(command))
        {
          factory.CurrentFactoryMode = factory.FactoryModes.First(
            mode => string.Equals(mode.Name, command.Text) && mode.Description == command.Description);
          factory.IsEnabled = true;
          break;
        }
      }
    }

    #endregion 3D object creating

    #region Grid node

    /// <summary>
    /// Offered only for a selected, non-generated scene node with semantic "Object" that is not
    /// itself a factory, so a grid is never nested in a grid.
    /// </summary>
    private void OnCanCreateGridNodeObject(object sender, CanExecuteRoutedEventArgs e)
    {
      var node = SelectedItem as ISceneNode<Vector3>;
      e.CanExecute = _treeView.IsEnabled && node != null
        && !(node is AstraSW.Modelling.Scene.Nodes.Factories.SceneNodeFactory<Vector3>)
        && !node.IsGenerated()
        && node.Semantic() == "Object"
        ;
    }

    /// <summary>
    /// Replaces the selected node in its parent with a 2 by 2 GridNodeFactory that uses a clone of
    /// the node as its template. The factory takes over the node's transformation and semantic, so
    /// the grid sits where the node was.
    /// </summary>
    private void OnCreateGridNodeObject(object sender, ExecutedRoutedEventArgs e)
    {
      var node = SelectedItem as ISceneNode<Vector3>;
      var bb = node.BoundingBox;

      var factory = new GridNodeFactory();
      factory.WidthCount = 2;
      factory.DepthCount = 2;
      factory.Name = Properties.Resources.GridObjectGroup;

      // transfering parent's cordinate system to the factory:
      factory.Transformation = node.Transformation;

      // set object parameters:
      factory.SetSemantic(node.Semantic());
      if (bb != null)
      {
        // A step of three half-sizes is one and a half full extents. For example, a half-size X1
        // of 2 gives a WidthStep of 6, which leaves a gap of 2 between copies that are 4 wide.
        factory.WidthStep = bb.HalfSize.X1 * 3;
        factory.DepthStep = bb.HalfSize.X3 * 3;
      }

      // object template should be placed upon xy plane:
      var template = node.Clone() as ISceneNode<Vector3>;
      // Clearing the clone's transformation puts the template at the factory origin, because the
      // placement now comes from the factory.
      template.Transformation = null;
      factory.Template = template;

      // move object into the factory:
      var parent = node.Parent;
      // The factory is appended to the end of Children, so the node's former position among its
      // siblings is not kept.
      parent.Children.Remove(node);
      parent.Children.Add(factory);

      // update selection:
      SelectedItem = factory;
      // Runs after the selection has moved to the factory.
      this.OnNodeCreated(factory);
    }

    #endregion Grid node

    #region Menu

    /// <summary>
    /// Throws if the control template lacks a child named "_toolBarTray"; otherwise attaches every
    /// toolbar collected so far.
    /// </summary>
    private void InitToolbarTray()
    {
      _toolBarTray = this.FindChild("_toolBarTray") as ToolBarTray;
      if (null == _toolBarTray)
      {
        throw new InvalidOperationException("Control template has to contain ContentPresenter named \"_toolBarTray\"");
      }

      foreach (var toolbar in _toolbars)
      {
        _toolBarTray.ToolBars.Add(toolbar);
      }
    }

    private void AddToolbar(MenuGroup group, IEnumerable<CommandBinding> bindings)
    {
      // An index of int.MaxValue means "append", because AddToolbar clamps each index to the
      // current item count.
      AddToolbar(group, bindings.Select(b => Tuple.Create(b, int.MaxValue)));
    }

    /// <summary>
    /// A toolbar is found by matching its Name against the group Id. A new one gets continuous tab
    /// navigation, icon size 22 and the group name as tooltip, and it goes straight into the tray
    /// if the tray is already initialized.
    /// </summary>
    private void AddToolbar(MenuGroup group, IEnumerable<Tuple<CommandBinding, int>> bindings)
    {
      ToolBar toolbar = _toolbars.FirstOrDefault(t => group.Id.Equals(t.Name));
      if (null == toolbar)
      {
        toolbar = new ToolBar();
        KeyboardNavigation.SetTabNavigation(toolbar, KeyboardNavigationMode.Continue);
        toolbar.Name = group.Id;
        toolbar.ToolTip = group.Name;
        IconProviderImage.SetIconSize(toolbar, 22);
        _toolbars.Add(toolbar);

        if (null != _toolBarTray)
        {
          _toolBarTray.ToolBars.Add(toolbar);
        }
      }

      foreach (var commandItem in bindings)
      {
        // Clamping makes large indices append. For example, a requested index of 1 with 3 items
        // inserts at 1, while int.MaxValue inserts at 3.
        var index = Math.Min(commandItem.Item2, toolbar.Items.Count);
        // A binding without a command stands for a separator at that position.
        if (null == commandItem.Item1?.Command)
        {
          var separator = new Separator();
          toolbar.Items.Insert(index, separator);
          continue;
        }

        Button button = new Button();
        button.Command = commandItem.Item1.Command;
        // Targeting the editor routes the command through the editor's bindings, whichever element
        // has focus.
        button.CommandTarget = this;
        button.Style = RoutedUICommandEx.ButtonIconStyle;
        toolbar.Items.Insert(index, button);
      }
    }

    /// <summary>
    /// Removes, for each binding, the first button bound to its command. Separators are never
    /// removed, so a toolbar still holding separators is kept. A toolbar left with no items at all
    /// is dropped from both _toolbars and the tray.
    /// </summary>
    private void RemoveToolbar(string group, IEnumerable<CommandBinding> bindings)
    {
      ToolBar toolbar = _toolbars.FirstOrDefault(t => group.Equals(t.Name));
      if (null == toolbar)
      {
        return;
      }

      Button button;
      foreach (var binding in bindings)
      {
        button = toolbar.Items.OfType<Button>()
          .FirstOrDefault(b => binding.Command.Equals(b.Command));
        if (null != button)
        {
          toolbar.Items.Remove(button);
        }
      }

      if (toolbar.Items.IsEmpty)
      {
        _toolbars.Remove(toolbar);
        _toolBarTray.ToolBars.Remove(toolbar);
      }
    }

    /// <summary>
    /// Same contract as InitToolbarTray, for the "_mainMenu" template child and the collected
    /// top-level menu items.
    /// </summary>
    private void InitMainMenu()
    {
      _mainMenu = this.FindChild("_mainMenu") as Menu;
      if (null == _mainMenu)
      {
        throw new InvalidOperationException("Control template has to contain ContentPresenter named \"_mainMenu\"");
      }

      foreach (var menuItem in _menuItems)
      {
        _mainMenu.Items.Add(menuItem);
      }
    }

    private void AddMenu(MenuGroup group, IEnumerable<CommandBinding> bindings)
    {
      AddMenu(group, bindings.Select(b => Tuple.Create(b, int.MaxValue)));
    }

    private void AddMenu(MenuGroup group, IEnumerable<Tuple<CommandBinding, int>> bindings)
    {
      // An existing top-level item is matched by its Header against the group name. The group Id
      // goes to Tag, which is what RemoveMenu matches on.
      MenuItem item = _menuItems.FirstOrDefault(m => group.Name.Equals(m.Header));
      if (null == item)
      {
        item = new MenuItem();
        item.Header = group.Name;
        item.Tag = group.Id;
        _menuItems.Add(item);

        if (null != _mainMenu)
        {
          _mainMenu.Items.Add(item);
        }
      }

      foreach (var commandItem in bindings)
      {
        // Indices are clamped exactly as in AddToolbar, so int.MaxValue appends.
        var index = Math.Min(commandItem.Item2, item.Items.Count);
        if (null == commandItem.Item1?.Command)
        {
          var separator = new Separator();
          item.Items.Insert(index, separator);
          continue;
        }

        MenuItem menu = new MenuItem();
        menu.Command = commandItem.Item1.Command;
        menu.CommandTarget = this;
        menu.Style = RoutedUICommandEx.MenuItemStyle;
        item.Items.Insert(index, menu);
      }
    }

    /// <summary>
    /// Same removal rules as RemoveToolbar, matching the group Id against each top-level item's
    /// Tag.
    /// </summary>
    private void RemoveMenu(string group, IEnumerable<CommandBinding> bindings)
    {
      MenuItem item = _menuItems.FirstOrDefault(m => group.Equals(m.Tag));
      if (null == item)
      {
        return;
      }

      MenuItem menu;
      foreach (var binding in bindings)
      {
        menu = item.Items.OfType<MenuItem>()
          .FirstOrDefault(b => binding.Command.Equals(b.Command));
        if (null != menu)
        {
          item.Items.Remove(menu);
        }
      }

      if (item.Items.IsEmpty)
      {
        _menuItems.Remove(item);
        _mainMenu.Items.Remove(item);
      }
    }
    #endregion Menu

    /// <summary>
    /// Rebuilds the tree view context menu for the item under the mouse and first selects that
    /// item's Tag. Commands are offered only if their ItemPredicate accepts the item and they can
    /// execute for the selection.
    /// </summary>
    private void OnTreeViewContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      var treeView = e.Source as TreeView;
      if (null == treeView)
      {
        return;
      }

      var treeViewItem = (e.OriginalSource as UIElement).FindParent<TreeViewItem>();
      if (null == treeViewItem)
      {
        return;
      }

      TreeView.Item item = treeViewItem.DataContext as TreeView.Item;
      SelectedItem = item.Tag;

      IList<ContextMenuCommandItemData> selectedCommands = new List<ContextMenuCommandItemData>();

      // The editor's own commands go first. A plugin command is added only if no already chosen
      // entry has an equal command, so the first occurrence wins.
      selectedCommands.Add(ContextMenuCommands.Where(cmc => cmc.ItemPredicate(item) && cmc.Command.CanExecute(SelectedItem, this)));
      foreach (IPlugin plugin in PluginHost.Instance.LoadedPlugins)
      {
        if (!plugin.ContextMenuCommands.IsNullOrEmpty())
        {
          foreach (ContextMenuCommandItemData commandItem in plugin.ContextMenuCommands)
          {
            if (!selectedCommands.Any(c => c.Command.Equals(commandItem.Command))
                && commandItem.ItemPredicate(item)
                && commandItem.Command.CanExecute(SelectedItem, this))
            {
              selectedCommands.Add(commandItem);
            }
          }
        }
      }

      // With no matching commands, an existing menu is emptied and left in place.
      if (selectedCommands.Count == 0 && treeView.ContextMenu != null)
      {
        treeView.ContextMenu.Items.Clear();
        return;
      }

      if (treeView.ContextMenu == null)
      {
        treeView.ContextMenu = new ContextMenu();
      }
      else
      {
        treeView.ContextMenu.Items.Clear();
      }

      var cm = treeView.ContextMenu;

      // Entries are sorted by Group, and a separator is inserted whenever the group changes. For
      // example, groups A, A, B give A, A, separator, B. The empty start value of group keeps a
      // separator from leading the menu.
      var orderedCommands = selectedCommands.OrderBy(cmc => cmc.Group);
      var group = string.Empty;
      foreach(var cInfo in orderedCommands)
      { 
        MenuItem menu = new MenuItem();
        menu.Style = RoutedUICommandEx.MenuItemStyle;
        menu.Command = cInfo.Command;
        menu.CommandTarget = this;
        // The command receives the tree view item, not its Tag.
        menu.CommandParameter = item;
        if (cInfo.Group != group && group != string.Empty)
        {
          cm.Items.Add(new Separator());
        }
        group = cInfo.Group;
        cm.Items.Add(menu);
      }
    }


    #region Field accessors

    private bool IsTranslatingOn
    {
      get
      {
        return _translator.IsEnabled;
      }
      set
      {
        _translator.IsEnabled = value;
      }
    }

    private bool IsRotatingOn
    {
      get
      {
        return _rotator.IsEnabled;
      }
      set
      {
        _rotator.IsEnabled = value;
      }
    }

    private bool IsGridNodesRotatingOn
    {
      get
      {
        return _gridNodeItemsRotator.IsEnabled;
      }
      set
      {
        _gridNodeItemsRotator.IsEnabled = value;
      }
    }

    private bool IsDirectionPointRotatingOn
    {
      get
      {
        return _directionPointRotator.IsEnabled;
      }
      set
      {
        _directionPointRotator.IsEnabled = value;
      }
    }

    /// <summary>
    /// Derived from the tree view: it is disabled while manipulation is in progress, as
    /// OnCanFactoryCommand and OnCanCreateGridNodeObject also rely on.
    /// </summary>
    private bool IsManipulatingOn
    {
      get
      {
        return !_treeView.IsEnabled;
      }
    }

    #endregion Field accessors

    #region Event handling

    /// <summary>
    /// Takes focus so keyboard input reaches the editor, then refreshes the tree view for an
    /// already built area or room.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Focus handling for getting keyboard events in all project editor's widgets:
      this.Focus();

      // Actualize treeview for a built room and area
      if (_currentArea != null || _currentRoom != null)
      {
        // When both exist, the area is passed in preference to the room.
        _treeView.UpdateCurrentRoom(_currentArea ?? (ISceneNode<Vector3>)_currentRoom);
      }
    }
    #endregion Event handling
  }
}
