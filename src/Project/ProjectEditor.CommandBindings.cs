/*
 * Part of a WPF project editor control that looks up its template parts, runs modal wizards for
 * point groups, rooms and areas, saves and restores layout settings, follows project changes, and
 * builds its command bindings. OnApplyTemplate caches the named grids, toolbar tray, status bar,
 * message area and tree view in fields that SetMessage, the user-settings members and the toolbar
 * and menu setup then use. Command bindings are kept twice: once per menu group in
 * _commandBindingsCollectionGroups and once in the control's own CommandBindings, and every
 * grouped binding is also passed to AddToolbar and AddMenu. InitCommandBindings must create the
 * group map before any AddCommandBindings or RemoveCommandBindings call. The plugin list of the
 * current project is watched through a weak collection-changed listener that ReceiveWeakEvent
 * routes to OnProjectActivePluginsChanged.
 */
using AstraSW.UI.WPF;
using AstraSW.Common.Collections;
using System.Linq;
using System.Windows;

namespace BuildingDesign.Project
{
  public partial class ProjectEditor : AstraSW.DesignCenter.Project.ProjectEditor, System.Windows.IWeakEventListener, AstraSW.UI.WPF.UserSettings.IHaveUserSettings
  {
    #region Overrides

    /// <summary>
    /// Runs after the base template is applied and finds each named part with Helper.FindChild,
    /// storing most of them in fields; InitToolbarTray, InitMainMenu and InitSceneEditor run last,
    /// after every part has been looked up and the scene editor has been put into _grid.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      
      var grid = AstraSW.UI.WPF.Helper.FindChild(this, "_grid") as System.Windows.Controls.Grid;
      grid.Children.Add(_sceneEditor);

      _projectGrid = AstraSW.UI.WPF.Helper.FindChild(this, "_projectGrid") as System.Windows.Controls.Grid;
      _projectTreeGrid = AstraSW.UI.WPF.Helper.FindChild(this, "_projectTreeGrid") as System.Windows.Controls.Grid;
      _toolBarTray = AstraSW.UI.WPF.Helper.FindChild(this, "_toolBarTray") as System.Windows.Controls.ToolBarTray;
      _statusBar = AstraSW.UI.WPF.Helper.FindChild(this, "_statusBar") as System.Windows.Controls.Primitives.StatusBar;
      var cursorPosition = new System.Windows.Controls.Primitives.StatusBarItem();
      var cursorPositionValue = new AstraSW.UI.WPF.ValueControl { IsReadOnly = true };
      // The read-only status bar value shows the scene editor's CursorPositionInWorld through the
      // CAD position converter; the binding's source is the scene editor itself, not the
      // DataContext.
      cursorPositionValue.SetBinding(AstraSW.UI.WPF.ValueControl.ValueProperty, new System.Windows.Data.Binding("CursorPositionInWorld")
      {
        Mode = System.Windows.Data.BindingMode.TwoWay,
        Source = _sceneEditor,
        Converter = BuildingDesignInitialization.CadPositionConverter
      });
      cursorPosition.Content = cursorPositionValue;
      _statusBar.Items.Add(cursorPosition);
      _messageBlock = AstraSW.UI.WPF.Helper.FindChild(this, "_messageBlock") as System.Windows.Controls.TextBlock;
      _messageBorder = AstraSW.UI.WPF.Helper.FindChild(this, "_messageBorder") as System.Windows.Controls.Border;
      _treeView = AstraSW.UI.WPF.Helper.FindChild(this, "_treeView") as TreeView;
      _treeView.ContextMenuOpening += OnTreeViewContextMenuOpening;
      // An empty context menu is assigned so the tree view has a menu object when
      // ContextMenuOpening is raised.
      _treeView.ContextMenu = new System.Windows.Controls.ContextMenu();
      var splitter = AstraSW.UI.WPF.Helper.FindChild(this, "_verticalSplitter") as System.Windows.Controls.GridSplitter;
      splitter.MouseDoubleClick += OnVerticalSplitterMouseDoubleClick;

      InitToolbarTray();
      InitMainMenu();
      InitSceneEditor();
    }

    #endregion Overrides
    
    #region Public methods

    /// <summary>
    /// Does nothing until the template has been applied, because _messageBlock is only set in
    /// OnApplyTemplate. A null or empty message hides the border; Hidden keeps its layout space, so
    /// the surrounding layout does not shift.
    /// </summary>
    public void SetMessage(string message)
    {
      if (_messageBlock == null) { return; }
      _messageBlock.Text = message;

      if (string.IsNullOrEmpty(message))
        _messageBorder.Visibility = System.Windows.Visibility.Hidden;
      else
        _messageBorder.Visibility = System.Windows.Visibility.Visible;
    }

    /// <summary>
    /// Shows the evaluated-points wizard as a modal dialog; manipulators are stopped first so no
    /// scene manipulation stays active while the dialog is open. The third Data argument is 0.75
    /// when no surface node is given and 0 otherwise.
    /// </summary>
    public void AddPointGroup(AstraSW.Modelling.Scene.Nodes.ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> parentNode, AstraSW.Modelling.Scene.Nodes.IGeometryNode<AstraSW.Math.LinearAlgebra.Vector3> surfaceNode)
    {
      StopManipulators();

      System.Windows.Window window = BuildingDesign.Helper.CreateWindow(this,
        BuildingDesign.Properties.Resources.NewEvaluatedPointsGroup, string.Empty, true, false);

      var wizard = new AstraSW.UI.WPF.Wizard.Wizard();
      wizard.WizardControlTemplate = System.Windows.Application.Current.FindResource(BuildingDesign.Helper.DefaultWizardControlsTemplateKey) as System.Windows.Controls.ControlTemplate;
      var wizardData = new EvaluatedPoints.Wizard.Data(parentNode, surfaceNode, surfaceNode == null ? 0.75 : 0);
      wizard.Data = wizardData;
      window.ResizeMode = ResizeMode.NoResize;
      window.Content = wizard;
      wizard.Tag = window;

      // ShowDialog returns a nullable bool, so both false and null count as a cancel; on cancel, a
      // points group the wizard has already created is taken out of its parent again.
      if (window.ShowDialog() != true)
      {
        if (wizardData.ParentNode != null && wizardData.PointsGroup != null)
          wizardData.ParentNode.Children.Remove(wizardData.PointsGroup);
        OnWizardFinished(wizard, false);
      }
      else
      {
        // On success the new group is selected, its AutoUpdate is switched on and OnNodeCreated is
        // told about it, in that order, before OnWizardFinished.
        SelectedItem = wizardData.PointsGroup;
        wizardData.PointsGroup.AutoUpdate = true;
        OnNodeCreated(wizardData.PointsGroup);
        OnWizardFinished(wizard, true);
      }

      // The wizard data is cleared and detached from the wizard after either outcome.
      wizardData.Clear();
      wizard.Data = null;
      wizard = null;
    }

    /// <summary>
    /// Runs the room wizard from CreateRoomWizard modally, then reads the wizard and its data back
    /// from the window's Content once the dialog has closed.
    /// </summary>
    public void StartRoomFactory(Room.Wizard.Factories.RoomFactory roomFactory, int startingPageIndex = 0)
    {
      StopManipulators();

      System.Windows.Window window = CreateRoomWizard(roomFactory, startingPageIndex);
      var windowResult = window.ShowDialog();
      var wizard = window.Content as Room.Wizard.Wizard;
      var wizardData = wizard.Data as Room.Wizard.Data;

      // On cancel any room the wizard created is removed from its parent, and selection falls back
      // to the current room, then the current level, then the current building, whichever is first
      // non-null.
      if (windowResult != true)
      {
        if (wizardData.Room != null)
          wizardData.RoomParent.Children.Remove(wizardData.Room);
        OnWizardFinished(wizard, false);
        SelectedItem = _currentRoom ?? _currentLevel ?? _currentBuilding;
      }
      else
      {
        var geometryPageData = wizardData.Current as Room.Wizard.Data.RoomGeometryPageData;
        // If the wizard ended on the geometry page with an interactive factory and no room exists
        // yet, the factory is activated on this editor so the room is made in the scene after the
        // dialog; otherwise the created room is selected.
        if (geometryPageData != null && geometryPageData.RoomFactory.IsInteractive && wizardData.Room == null)
          (geometryPageData.RoomFactory as Room.Wizard.Factories.InteractiveFactory).ActivateSceneNodeFactory(this);
        else
          SelectedItem = wizardData.Room;
        OnWizardFinished(wizard, true);
      }
      wizardData.Clear();
      wizardData = null;
      wizard = null;
    }

    /// <summary>
    /// Works like StartRoomFactory for areas; the one difference is that a cancel selects the
    /// project instead of a room, level or building.
    /// </summary>
    public void StartAreaFactory(Area.Wizard.Factories.AreaFactory areaFactory, int startingPageIndex = 0)
    {
      StopManipulators();

      System.Windows.Window window = CreateAreaWizard(areaFactory, startingPageIndex);
      var windowResult = window.ShowDialog();
      var wizard = window.Content as Area.Wizard.Wizard;
      var wizardData = wizard.Data as Area.Wizard.Data;

      if (windowResult != true)
      {
        if (wizardData.Area != null)
          wizardData.AreaParent.Children.Remove(wizardData.Area);
        OnWizardFinished(wizard, false);
        SelectedItem = this.Project;
      }
      else
      {
        var geometryPageData = wizardData.Current as Area.Wizard.Data.AreaGeometryPageData;
        if (geometryPageData != null && geometryPageData.AreaFactory.IsInteractive && wizardData.Area == null)
          (geometryPageData.AreaFactory as Area.Wizard.Factories.InteractiveFactory).ActivateSceneNodeFactory(this);
        else
          SelectedItem = wizardData.Area;
        OnWizardFinished(wizard, true);
      }
      wizardData.Clear();
      wizardData = null;
      wizard = null;
    }

    #endregion Public methods

    #region Properties

    /// <summary>
    /// Key under which this editor's settings are looked up in
    /// AppInitialization.Instance.UserSettings by LoadUserSettings.
    /// </summary>
    public string Id
    {
      get { return "ProjectEditor"; }
    }

    /// <summary>
    /// Iterator, so each enumeration builds new snapshots of the current grid and toolbar tray
    /// layout through the private settings properties; their names match the ones LoadUserSettings
    /// searches for.
    /// </summary>
    public System.Collections.Generic.IEnumerable<AstraSW.UI.WPF.UserSettings.IUserSettings>
    UserSettings
    {
      get
      {
        yield return ProjectGridSettings;
        yield return ProjectTreeGridSettings;
        yield return ToolBarTraySettings;
      }
    }

    #endregion Properties
    #region Methods

    #region IHaveUserSettings implementation

    /// <summary>
    /// When nothing is stored under Id, only a default toolbar tray layout is applied, naming six
    /// toolbars each with two integers, and the grids keep their template layout. Otherwise each
    /// stored entry is applied only if it is found, so a missing entry leaves that control
    /// unchanged.
    /// </summary>
    public void LoadUserSettings()
    {
      System.Collections.Generic.IEnumerable<AstraSW.UI.WPF.UserSettings.IUserSettings> settings;
      if (!AppInitialization.Instance.UserSettings.TryGetValue(Id, out settings))
      {
        var defaultToolBarTraySettings = new AstraSW.UI.WPF.UserSettings.ToolBarTraySettings
        (
          "ToolBarTraySettings",
          new System.Tuple<string, int, int>[]
          {
            System.Tuple.Create("File", 0, 0),
            System.Tuple.Create("Edit", 0, 0),
            System.Tuple.Create("Building", 0, 0),
            System.Tuple.Create("Camera", 1, 0),
            System.Tuple.Create("Manipulation", 1, 1),
            System.Tuple.Create("GeneralObjects", 1, 2)
          }
        );
        defaultToolBarTraySettings.SetupToolBarTray(_toolBarTray);
        return;
      }

      var projectGridSettings = AstraSW.UI.WPF.UserSettings.Helper.GetSettings<AstraSW.UI.WPF.UserSettings.GridSettings>(settings, "ProjectGridSettings");
      var projectTreeGridSettings = AstraSW.UI.WPF.UserSettings.Helper.GetSettings<AstraSW.UI.WPF.UserSettings.GridSettings>(settings, "ProjectTreeGridSettings");
      var toolBarTraySettings = AstraSW.UI.WPF.UserSettings.Helper.GetSettings<AstraSW.UI.WPF.UserSettings.ToolBarTraySettings>(settings, "ToolBarTraySettings");

      if (projectGridSettings != null)
        projectGridSettings.SetupGrid(_projectGrid);
      if (projectTreeGridSettings != null)
        projectTreeGridSettings.SetupGrid(_projectTreeGrid);
      if (toolBarTraySettings != null)
        toolBarTraySettings.SetupToolBarTray(_toolBarTray);
    }

    /// <summary>
    /// Hands the whole editor to the settings helper; OnVisualParentChanged calls this when the
    /// editor leaves the visual tree.
    /// </summary>
    public void StoreUserSettings()
    {
      AstraSW.UI.WPF.UserSettings.Helper.StoreSettings(this);
    }

    #endregion IHaveUserSettings implementation

    #endregion Methods

    #region Private members

    #region UserSettings

    /// <summary>
    /// Each read creates new settings from the grid's current state rather than returning a cached
    /// object.
    /// </summary>
    private AstraSW.UI.WPF.UserSettings.GridSettings ProjectTreeGridSettings
    {
      get
      {
        return AstraSW.UI.WPF.UserSettings.GridSettings.Create(_projectTreeGrid, "ProjectTreeGridSettings");
      }
    }

    private AstraSW.UI.WPF.UserSettings.GridSettings ProjectGridSettings
    {
      get
      {
        return AstraSW.UI.WPF.UserSettings.GridSettings.Create(_projectGrid, "ProjectGridSettings");
      }
    }

    private AstraSW.UI.WPF.UserSettings.ToolBarTraySettings ToolBarTraySettings
    {
      get
      {
        return AstraSW.UI.WPF.UserSettings.ToolBarTraySettings.Create(_toolBarTray, "ToolBarTraySettings");
      }
    }
    #endregion UserSettings

    #region Initialization

    /// <summary>
    /// Called before every wizard. Each manipulation flag that is set is switched off, but only
    /// while IsManipulatingOn is true; the working-plane axis nodes are then switched off and the
    /// working plane's transformation is cleared whenever the scene editor exists.
    /// </summary>
    public void StopManipulators()
    {
      if (IsManipulatingOn)
      {
        if (IsRotatingOn) { IsRotatingOn = false; }
        if (IsTranslatingOn) { IsTranslatingOn = false; }
        if (IsGridNodesRotatingOn) { IsGridNodesRotatingOn = false; }
        if (IsDirectionPointRotatingOn) { IsDirectionPointRotatingOn = false; }
      }

      if (_sceneEditor != null)
      {
        Helper.SwitchSemanticNodes(_sceneEditor.WorkingPlane, "WorkingPlaneAxis", false);
        _sceneEditor.WorkingPlane.Transformation = null;
      }
    }

    #endregion Initialization

    #region Observers' notifications

    /// <summary>
    /// Only collection-change events from a list of plugins are forwarded; the arguments are cast
    /// with as, so other argument types arrive as null. The method returns true for every event,
    /// handled or not.
    /// </summary>
    public bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
    {
      if (managerType == typeof(System.Collections.Specialized.CollectionChangedEventManager) &&
          sender is System.Collections.Generic.IList<BuildingDesign.Plugin.IPlugin>)
        OnProjectActivePluginsChanged(e as System.Collections.Specialized.NotifyCollectionChangedEventArgs);

      return true;
    }

    #endregion Observers' notifications

    #region Camera calculations

    /// <summary>
    /// A null render window is replaced by the scene editor's current one before the box is
    /// checked. A null box or one whose half-size is zero, such as a single point, leaves the
    /// camera as it is; otherwise the viewer zooms on all three dimensions at the host's aspect
    /// ratio, and the trackball is reset afterwards.
    /// </summary>
    public void ZoomCamera(AstraSW.Math.LinearAlgebra.Geometry.IBoundingBox<AstraSW.Math.LinearAlgebra.Vector3> boundingBox,
                           AstraSW.Modelling.WPF.Scene.RenderWindow<AstraSW.Math.LinearAlgebra.Vector3> renderWindow = null)
    {
      if (renderWindow == null)
        renderWindow = SceneEditor.CurrentRenderWindow;

      if (boundingBox == null) { return; }

      if (boundingBox.HalfSize.IsZero)
        return;

      renderWindow.SceneViewer.Zoom(boundingBox,
        AstraSW.Common.SizeModes3D.Size0 | AstraSW.Common.SizeModes3D.Size1 | AstraSW.Common.SizeModes3D.Size2,
        renderWindow.SceneViewerHost.AspectRatio);
      ResetTrackball(renderWindow.SceneViewer);
    }

    #endregion Camera calculations

    #region Protected members

    /// <summary>
    /// Teardown runs only when the editor loses its visual parent: settings are stored, the
    /// handlers added to property-changing observers and to the snapper are removed, and the scene
    /// editor is disposed.
    /// </summary>
    protected override void OnVisualParentChanged(System.Windows.DependencyObject oldParent)
    {
      base.OnVisualParentChanged(oldParent);

      if (VisualParent == null)
      {
        StoreUserSettings();
        foreach (var m in _sceneEditor.Observers)
        {
          if (m is System.ComponentModel.INotifyPropertyChanged)
            (m as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= OnManipulatorPropertyChanged;
        }

        _snapper.PropertyChanged -= OnSnapperPropertyChanged;

        if (_sceneEditor != null)
          _sceneEditor.Dispose();
      }
    }

    #endregion Protected members

    #region ProjectContentNotifier.observers's notifications

    protected override void OnProjectChanged(System.Windows.DependencyPropertyChangedEventArgs e)
    {
      base.OnProjectChanged(e);

      // For the old project, the weak listener is removed and a synthesized Remove event listing
      // the whole plugin list at index 0 is raised, so its plugins are handled like a live
      // removal; bindings are cleared only when no new project replaces it.
      var project = e.OldValue as Project;
      if (project != null)
      {
        var plugins = project.Value<AstraSW.Common.Collections.INotifyChangeList<BuildingDesign.Plugin.IPlugin>>(Helper.ActivePluginsProperty);
        System.Collections.Specialized.CollectionChangedEventManager.RemoveListener(plugins, this);
        OnProjectActivePluginsChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, plugins as System.Collections.IList, 0));

        if (!(e.NewValue is Project))
          CommandBindings.Clear();
      }

      // The new project gets the same treatment in reverse: a listener is added and an Add event
      // with all of its current plugins is raised.
      project = e.NewValue as Project;
      if (project != null)
      {
        var plugins = project.Value<AstraSW.Common.Collections.INotifyChangeList<BuildingDesign.Plugin.IPlugin>>(Helper.ActivePluginsProperty);
        System.Collections.Specialized.CollectionChangedEventManager.AddListener(plugins, this);
        OnProjectActivePluginsChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, plugins as System.Collections.IList, 0));
      }

      // The scene editor is initialised again for any non-null new value, and scene layers are
      // updated on every change, including a change to null.
      if (e.NewValue != null)
        InitSceneEditor();

      UpdateProjectSceneLayers();
    }

    #endregion ProjectContentNotifier.observers's notifications

    #region CommandBindings

    private void InitCommandBindings()
    {
      // Replaces the group map, so grouping starts empty; the control's own CommandBindings is not
      // cleared here.
      _commandBindingsCollectionGroups = new System.Collections.Generic.Dictionary<MenuGroup, System.Windows.Input.CommandBindingCollection>();
      AddFileCommandBindings();
      AddEditCommandBindings();
      AddBuildingCommandBindings();
      AddCameraCommandBindings();
      AddWorkPlanesCommandBindings();
      AddTreeViewContextMenuCommandBindings();
    }

    private void AddCommandBindings(string menuGroupId, params System.Windows.Input.CommandBinding[] bindings)
    {
      // Each binding is paired with int.MaxValue as its second item, which the other overload
      // passes on to AddToolbar and AddMenu. The Select is lazy, so each enumeration makes new
      // tuples around the same binding objects.
      AddCommandBindings(menuGroupId, bindings.Select(b => System.Tuple.Create(b, int.MaxValue)));
    }

    private void AddCommandBindings(string menuGroupId, System.Collections.Generic.IEnumerable<System.Tuple<System.Windows.Input.CommandBinding, int>> bindings)
    {
      // First throws if no menu group has this id, so every id used here must exist in
      // MenuGroup.AllMenuGroups.
      var group = MenuGroup.AllMenuGroups.First(g => g.Id == menuGroupId);
      System.Windows.Input.CommandBindingCollection bindingsForGroup = null;
      // A group's collection is created on first use; later calls for the same group append to it.
      if (!_commandBindingsCollectionGroups.TryGetValue(group, out bindingsForGroup))
      {
        bindingsForGroup = new System.Windows.Input.CommandBindingCollection();
        _commandBindingsCollectionGroups[group] = bindingsForGroup;
      }
      foreach (var b in bindings)
      {
        bindingsForGroup.Add(b.Item1);
        // The same binding instance goes into both collections, which lets RemoveCommandBindings
        // take it out of both by reference.
        CommandBindings.Add(b.Item1);
      }
      AddToolbar(group, bindings);
      AddMenu(group, bindings);
    }

    private void RemoveCommandBindings(string menuGroupId, params System.Windows.Input.CommandBinding[] bindings)
    {
      var group = MenuGroup.AllMenuGroups.First(g => g.Id == menuGroupId);
      System.Windows.Input.CommandBindingCollection bindingsForGroup = null;
      // For a group that never received bindings, nothing is removed and the toolbars and menus
      // are left untouched.
      if (!_commandBindingsCollectionGroups.TryGetValue(group, out bindingsForGroup))
        return;
      foreach (var b in bindings)
      {
        bindingsForGroup.Remove(b);
        CommandBindings.Remove(b);
      }
      RemoveToolbar(menuGroupId, bindings);
      RemoveMenu(menuGroupId, bindings);
    }

    private void AddFileCommandBindings()
    {
      // Bindings for the chosen document commands and the report-print commands are collected into
      // one temporary collection first, then grouped under File.
      var bindings = new System.Windows.Input.CommandBindingCollection();
      var filter = AstraSW.UI.WPF.Documents.UIDocuments.Commands.Open |
        AstraSW.UI.WPF.Documents.UIDocuments.Commands.Close |
        AstraSW.UI.WPF.Documents.UIDocuments.Commands.Save |
        AstraSW.UI.WPF.Documents.UIDocuments.Commands.SaveAs |
        AstraSW.UI.WPF.Documents.UIDocuments.Commands.New;
      AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.UIDocuments.RegisterCommandBindings(
                                                            filter, true, bindings);
      AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.ReportPrint.RegisterCommandBindings(true, bindings);
      var bindingArr = bindings.Select(b => b as System.Windows.Input.CommandBinding).ToArray();
      // Exchanges the fifth and sixth collected bindings before they are added, so the array needs
      // at least six entries; their order in the group, and the order passed to AddToolbar and
      // AddMenu, changes with it.
      bindingArr.Swap(4, 5);
      AddCommandBindings("File", bindingArr);
      // Once the File toolbar exists, its Close button is removed; the Close binding itself stays
      // in CommandBindings and in the File group.
      var fileToolbar = _toolbars.FirstOrDefault(t => "File".Equals(t.Name));
      var closeButton = fileToolbar.Items.OfType<System.Windows.Controls.Button>().FirstOrDefault(
        b => b.Command == AstraSW.UI.WPF.Documents.UIDocuments.CloseCommand);
      if (closeButton != null)
        fileToolbar.Items.Remove(closeButton);
      var fileMenu = _menuItems.FirstOrDefault(m => "File".Equals(m.Tag));
      if (fileMenu != null)
      {
        var recentMenu = new System.Windows.Controls.MenuItem();
        recentMenu.Style = AstraSW.UI.WPF.RoutedUICommandEx.MenuItemStyle;
        recentMenu.Icon = new System.Windows.Controls.Image() { Source = AstraSW.UI.WPF.IconProvider.Instance.GetIcon("Open"), Width = 16, Height = 16 };
        recentMenu.Header = AstraSW.UI.WPF.Properties.Resources.UIDocumentsRecentMenuItem_Header;
        recentMenu.ItemsSource = AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.UIDocuments.Recent;
        recentMenu.ItemContainerStyle = System.Windows.Application.Current.FindResource(BuildingDesign.Helper.RecentProjectsMenuItemContainerStyleKey) as System.Windows.Style;

        // The Recent submenu goes in at index 2, and a separator goes before the last item. For
        // example, menu items A, B, C, D become A, B, Recent, C, D, and the separator is then
        // inserted at index 4, before D.
        fileMenu.Items.Insert(2, recentMenu);
        fileMenu.Items.Insert(fileMenu.Items.Count - 1, new System.Windows.Controls.Separator());
      }
    }

    private void AddEditCommandBindings()
    {
      AddCommandBindings("Edit",
        new System.Windows.Input.CommandBinding(AstraSW.UI.WPF.CommandHelper.ClipboardCopyCommand, OnClipboardCopy, OnCanClipboardCopy),
        new System.Windows.Input.CommandBinding(AstraSW.UI.WPF.CommandHelper.ClipboardPasteCommand, OnClipboardPaste, OnCanClipboardPaste),
        new System.Windows.Input.CommandBinding(AstraSW.UI.WPF.CommandHelper.RemoveCommand, OnRemove, OnCanRemove)
      );
    }

    private void AddBuildingCommandBindings()
    {
      AddCommandBindings("Building",
        new System.Windows.Input.CommandBinding(AddBuldingCommand, OnAddBuilding),
        new System.Windows.Input.CommandBinding(AddLevelCommand, OnAddLevel),
        new System.Windows.Input.CommandBinding(AddRoomCommand, OnAddRoom),
        new System.Windows.Input.CommandBinding(AddAreaCommand, OnAddArea),
        new System.Windows.Input.CommandBinding(AddEvaluatedPointCommand, OnAddEvaluatedPoint, OnCanAddEvaluatedPoint),
        new System.Windows.Input.CommandBinding(AddWindowCommand, OnAddWindow, OnCanAddWindow),
        new System.Windows.Input.CommandBinding(DxfImportCommand, OnDxfImport)
      );
    }

    private void AddCameraCommandBindings()
    {
      // The two bindings created without a command sit between the projection, zoom and view
      // bindings; they are passed on to the toolbar and menu and added to CommandBindings like the
      // rest.
      AddCommandBindings("Camera",
        new System.Windows.Input.CommandBinding(SetPerspectiveCammeraCommand, SetPerspectiveCamera),
        new System.Windows.Input.CommandBinding(SetOrthoCammeraCommand, SetOrthoCamera),
        new System.Windows.Input.CommandBinding(),
        new System.Windows.Input.CommandBinding(AutoZoomCameraCommand, OnAutoZoomCamera),
        new System.Windows.Input.CommandBinding(ZoomSelectedNodesCommand, OnZoomSelectedNodesCamera, OnCanZoomSelectedNodesCamera),
        new System.Windows.Input.CommandBinding(),
        new System.Windows.Input.CommandBinding(SetCameraViewFrontCommand, (o, e) => SetCameraView(AstraSW.Modelling.Scene.CameraView.Front)),
        new System.Windows.Input.CommandBinding(SetCameraViewBackCommand, (o, e) => SetCameraView(AstraSW.Modelling.Scene.CameraView.Back)),
        new System.Windows.Input.CommandBinding(SetCameraViewLeftCommand, (o, e) => SetCameraView(AstraSW.Modelling.Scene.CameraView.Left)),
        new System.Windows.Input.CommandBinding(SetCameraViewRightCommand, (o, e) => SetCameraView(AstraSW.Modelling.Scene.CameraView.Right)),
        new System.Windows.Input.CommandBinding(SetCameraViewTopCommand, (o, e) => SetCameraView(AstraSW.Modelling.Scene.CameraView.Top)),
        new System.Windows.Input.CommandBinding(SetCameraViewBottomCommand, (o, e) => SetCameraView(AstraSW.Modelling.Scene.CameraView.Bottom))
      );
    }

    private void AddWorkPlanesCommandBindings()
    {
      AddCommandBindings("WorkPlanes",
        new System.Windows.Input.CommandBinding(DisableHiddenPoints, OnDisableHiddenPoints, OnCanDisableHiddenPoints)
      );
    }

    private void AddTreeViewContextMenuCommandBindings()
    {
      // The tree-view context menu commands go straight into CommandBindings with no menu group,
      // so they get no toolbar or menu entries and RemoveCommandBindings cannot reach them.
      CommandBindings.Add(new System.Windows.Input.CommandBinding(HideAllButThisCommand, OnHideAllButThisCommand));
      CommandBindings.Add(new System.Windows.Input.CommandBinding(PackAllChildrenCommand, OnPackAllChildrenCommand));
      CommandBindings.Add(new System.Windows.Input.CommandBinding(UnpackAllChildrenCommand, OnUnpackAllChildrenCommand));
    }

    #endregion CommandBindings

    #endregion Private members
  }
}
