/*
 * Holds the project editor's command definitions, its events, its constructor wiring and the state
 * that records the current building, level, room and area. The constructor creates a
 * ProjectSceneEditor that is handed this editor, and subscribes to that scene editor's
 * selected-node collection. It then builds a 2D viewer on the scene editor's 2D view mode and
 * prepares a Snapper, which goes into the local observer list. Selection is tracked in two places,
 * and each has its own change handler: the SelectedItem dependency property and the SelectedItems
 * collection. Most public properties return private fields that the constructor leaves unset, and
 * further setup waits for the Loaded event.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Selector = AstraSW.Modelling.WPF.Scene.D3.Selector;
using System.Windows.Input;
using BuildingDesign.Room;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Events;
using AstraSW.Common.Exceptions;
using AstraSW.Data.WPF.Adorners;
using AstraSW.Install;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Converting;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.Point;
using AstraSW.Math.WPF;
using AstraSW.Modelling.Geometry;
using AstraSW.Modelling.Scene.CoordinatesSystem;
using AstraSW.Modelling.Messages;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Renderers;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Serialization;
using AstraSW.Modelling.Sharpdx.Colors;
using AstraSW.Modelling.Sharpdx.Renderers;
using AstraSW.Modelling.Sharpdx.Renderers.D2;
using AstraSW.Modelling.Sharpdx.Renderers.D3;
using AstraSW.Modelling.Sharpdx.Scene.D2.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using AstraSW.Modelling.Sharpdx.Shading;
using AstraSW.Modelling.WPF.Renderers.D3;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.Modelling.WPF.Scene.D3.GridItems;
using AstraSW.Modelling.WPF.Scene.Factories;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Wizard;
using AstraSW.Modelling.Rooms;
using AstraSW.UI.WPF.UserSettings;
using AstraSW.Modelling.Sharpdx.Geometry.Nodes.D3.Renderers.Unclassified;
using AstraSW.Math.LinearAlgebra.Geometry.D3;

#endregion

namespace BuildingDesign.Project
{
    public partial class ProjectEditor : AstraSW.DesignCenter.Project.ProjectEditor, IWeakEventListener, IHaveUserSettings
    {
        #region Routed Commands

        /// <summary>
        /// Command for adding a new building to a project
        /// </summary>
        public static readonly RoutedUICommandEx AddBuldingCommand =
           new RoutedUICommandEx(Properties.Resources.AddBuilding, null, "AddBuilding", typeof(ProjectEditor));

        /// <summary>
        /// Command for adding a new level to a building
        /// </summary>
        public static readonly RoutedUICommandEx AddLevelCommand =
            new RoutedUICommandEx(Properties.Resources.AddLevel, null, "AddLevel", typeof(ProjectEditor));

        /// <summary>
        /// Command for adding a new room to a building
        /// </summary>
        public static readonly RoutedUICommandEx AddRoomCommand =
            new RoutedUICommandEx(Properties.Resources.AddRoom, null, "AddRoom", typeof(ProjectEditor));

        /// <summary>
        /// Command for adding a new area for a room
        /// </summary>
        public static readonly RoutedUICommandEx AddAreaCommand =
            new RoutedUICommandEx(Properties.Resources.AddArea, null, "AddArea", typeof(ProjectEditor));

        /// <summary>
        /// Command for adding a new evaluated point to a project root
        /// </summary>
        public static readonly RoutedUICommandEx AddEvaluatedPointCommand =
            new RoutedUICommandEx(Properties.Resources.AddEvaluatePoint, null, "AddEvaluatedPoint", typeof(ProjectEditor));

        /// <summary>
        /// Command for adding Cad objects to project model.
        /// </summary>
        public static readonly RoutedUICommandEx AddCADObjectCommand =
            new RoutedUICommandEx(Properties.Resources.AddCADObject, null, "AddCADObject", typeof(ProjectEditor));

        /// <summary>
        /// Command used when converting CAD objects to group node
        /// </summary>
        public static readonly RoutedUICommandEx CreateBlockCommand =
            new RoutedUICommandEx(Properties.Resources.CreateBlock, null, "CreateBlock", typeof(ProjectEditor));

        /// <summary>
        /// Create GridNodeObject
        /// </summary>
        public static readonly RoutedUICommandEx CreateGridNodeObjectCommand =
            new RoutedUICommandEx(Properties.Resources.CreateGridNodeObject, null, "CreateGridNodeObject", typeof(ProjectEditor));

        /// <summary>
        /// Add Window Command
        /// </summary>
        public static readonly RoutedUICommandEx AddWindowCommand =
            new RoutedUICommandEx(Properties.Resources.AddOpening, null, "AddWindow", typeof(ProjectEditor));

        /// <summary>
        /// DXF import command.
        /// </summary>
        public static readonly RoutedUICommandEx DxfImportCommand =
            new RoutedUICommandEx(Properties.Resources.DxfImport, null, "DxfImport", typeof(ProjectEditor));

        /// <summary>
        /// Disable hidden points command.
        /// </summary>
        public static readonly RoutedUICommandEx DisableHiddenPoints =
            new RoutedUICommandEx(Properties.Resources.DisableHiddenPoints, null, "DisableHiddenPoints", typeof(ProjectEditor));

        /// <summary>
        /// Hide All Nodes But This
        /// </summary>
        public static readonly RoutedUICommandEx HideAllButThisCommand =
            new RoutedUICommandEx(Properties.Resources.HideAllButThis, null, "HideAllButThis", typeof(ProjectEditor));

        //xref
        /// <summary>
        /// PackAllChildrenCommand
        /// </summary>
        public static readonly RoutedUICommandEx PackAllChildrenCommand =
            new RoutedUICommandEx(Properties.Resources.PackAllChildren, null, "PackAllChildren", typeof(ProjectEditor));

        /// <summary>
        /// UnpackAllChildrenCommand
        /// </summary>
        public static readonly RoutedUICommandEx UnpackAllChildrenCommand =
            new RoutedUICommandEx(Properties.Resources.UnpackAllChildren, null, "UnpackAllChildren", typeof(ProjectEditor));

        /// <summary>
        /// StopManipulating
        /// </summary>
        public static readonly RoutedUICommandEx StopManipulatingCommand =
            new RoutedUICommandEx(Properties.Resources.Manipulating_Stop, null, "StopManipulating", typeof(ProjectEditor), new InputGesture[] { new KeyGesture(Key.Escape) });

        /// <summary>
        /// GridNodeItemsRotation
        /// </summary>
        public static readonly RoutedUICommandEx GridNodeItemsRotationCommand =
            new RoutedUICommandEx(Properties.Resources.GridNodeItemsRotation, null, "GridNodeItemsRotation", typeof(GridNodeItemsRotator));

        #endregion

        #region Camera Routed Commands

        /// <summary>
        /// SetPerspectiveCammeraCommand
        /// </summary>
        public static RoutedUICommandEx SetPerspectiveCammeraCommand =
            new RoutedUICommandEx(Properties.Resources.SetPerspectiveCammera, null, "SetPerspectiveCamera", typeof(ProjectEditor));

        /// <summary>
        /// SetOrthoCammeraCommand
        /// </summary>
        public static RoutedUICommandEx SetOrthoCammeraCommand =
            new RoutedUICommandEx(Properties.Resources.SetOrthoCammera, null, "SetOrthoCamera", typeof(ProjectEditor));

        /// <summary>
        /// AutoZoomCameraCommand
        /// </summary>
        public static RoutedUICommandEx AutoZoomCameraCommand =
            new RoutedUICommandEx(Properties.Resources.AutoZoomCamera, null, "AutoZoomCamera", typeof(ProjectEditor));

        /// <summary>
        /// ZoomSelectedNodesCommand
        /// </summary>
        public static RoutedUICommandEx ZoomSelectedNodesCommand =
            new RoutedUICommandEx(Properties.Resources.ZoomSelectedNodes, null, "ZoomSelectedNodes", typeof(ProjectEditor));

        /// <summary>
        /// SetCameraViewFrontCommand
        /// </summary>
        public static RoutedUICommandEx SetCameraViewFrontCommand =
            new RoutedUICommandEx(AstraSW.Modelling.Properties.Resources.CameraView_Front, null, "SetCameraViewFront", typeof(ProjectEditor));

        /// <summary>
        /// SetCameraViewBackCommand
        /// </summary>
        public static RoutedUICommandEx SetCameraViewBackCommand =
            new RoutedUICommandEx(AstraSW.Modelling.Properties.Resources.CameraView_Back, null, "SetCameraViewBack", typeof(ProjectEditor));

        /// <summary>
        /// SetCameraViewLeftCommand
        /// </summary>
        public static RoutedUICommandEx SetCameraViewLeftCommand =
            new RoutedUICommandEx(AstraSW.Modelling.Properties.Resources.CameraView_Left, null, "SetCameraViewLeft", typeof(ProjectEditor));

        /// <summary>
        /// SetCameraViewRightCommand
        /// </summary>
        public static RoutedUICommandEx SetCameraViewRightCommand =
            new RoutedUICommandEx(AstraSW.Modelling.Properties.Resources.CameraView_Right, null, "SetCameraViewRight", typeof(ProjectEditor));

        /// <summary>
        /// SetCameraViewTopCommand
        /// </summary>
        public static RoutedUICommandEx SetCameraViewTopCommand =
            new RoutedUICommandEx(AstraSW.Modelling.Properties.Resources.CameraView_Top, null, "SetCameraViewTop", typeof(ProjectEditor));

        /// <summary>
        /// SetCameraViewBottomCommand
        /// </summary>
        public static RoutedUICommandEx SetCameraViewBottomCommand =
            new RoutedUICommandEx(AstraSW.Modelling.Properties.Resources.CameraView_Bottom, null, "SetCameraViewBottom", typeof(ProjectEditor));
        #endregion

        #region Events

        /// <summary>
        /// Raised by OnNodeCreated, which wraps the new node in SceneNodeEventArgs and passes this
        /// editor as the sender.
        /// </summary>
        public event Action<object, SceneNodeEventArgs> NodeCreated;

        /// <summary>
        /// Raised only through the private OnNodePasted, so only code inside this class can raise
        /// it.
        /// </summary>
        public event Action<object, SceneNodeEventArgs> NodePasted;

        /// <summary>
        /// Uses a plain Action delegate taking the sender and the arguments instead of an
        /// EventHandler type, so subscribers receive this editor typed as object.
        /// </summary>
        public event Action<object, EventArgs> ClipboardCopy;

        /// <summary>
        /// Carries both the wizard and the boolean result reported for it, wrapped in
        /// WizardEventArgs.
        /// </summary>
        public event Action<object, WizardEventArgs> WizardFinished;

        /// <summary>
        /// Notifies subscribers first and then refreshes the project scene layers. The refresh runs
        /// even when nobody is subscribed, so the layers are updated on every node creation
        /// reported here.
        /// </summary>
        public void OnNodeCreated(ISceneNode<Vector3> newNode)
        {
            // A field-like event with no subscribers is null, and invoking it would throw a
            // NullReferenceException, so the call is guarded.
            if (NodeCreated != null)
            {
                NodeCreated(this, new SceneNodeEventArgs(newNode));
            }

            // Runs after the subscribers have been called, so anything they change on the new node
            // is already in place when the layers are refreshed.
            UpdateProjectSceneLayers();
        }

        /// <summary>
        /// Unlike OnNodeCreated, this does not refresh the scene layers; it only notifies
        /// subscribers.
        /// </summary>
        private void OnNodePasted(ISceneNode<Vector3> pastedNode)
        {
            if (NodePasted != null)
            {
                NodePasted(this, new SceneNodeEventArgs(pastedNode));
            }
        }

        /// <summary>
        /// Public so that wizard code outside this class can report completion. The boolean result
        /// is forwarded unchanged inside WizardEventArgs.
        /// </summary>
        public void OnWizardFinished(AstraSW.UI.WPF.Wizard.Wizard wizard, bool result)
        {
            if (WizardFinished != null)
            {
                WizardFinished(this, new WizardEventArgs(wizard, result));
            }
        }
        #endregion

        #region Class Initialisation
        /// <summary>
        /// Overrides the default style key so that WPF looks up a theme style keyed by this derived
        /// type. Without it, the control would keep the key inherited from its base editor class
        /// and use that class's style.
        /// </summary>
        static ProjectEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectEditor),
                                                     new FrameworkPropertyMetadata(typeof(ProjectEditor)));
        }

        /// <summary>
        /// The order matters for some steps. The scene editor must exist before the 2D viewer is
        /// built from its SceneViewMode2D. Each collection and handler is wired here once, so later
        /// code mutates these objects rather than replacing them.
        /// </summary>
        public ProjectEditor()
        {
            // The menu and toolbar lists start empty and are created before InitCommandBindings
            // and every later step of the constructor.
            _menuItems = new List<MenuItem>();
            _toolbars = new List<ToolBar>();

            InitCommandBindings();

            // The scene editor receives this editor. Subscribing to its SelectedNodes collection
            // routes selection changes made in the scene to OnSelectedNodesChanged.
            _sceneEditor = new ProjectSceneEditor(this);
            _sceneEditor.SceneManager.SelectedNodes.CollectionChanged += OnSelectedNodesChanged;
            // Depends on _sceneEditor having been assigned on the line above, because the viewer
            // is built on its 2D view mode.
            _sceneViewer2D = new AstraSW.Modelling.Sharpdx.Scene.D2.Viewers.SceneViewer(_sceneEditor.SceneViewMode2D);

            // The 2D viewer gets its camera immediately. The 3D viewer field is not set in this
            // constructor.
            _sceneViewer2D.Camera = new AstraSW.Modelling.Scene.Nodes.D2.CameraNode(0.5);

            // This collection has its own handler, separate from the scene editor's SelectedNodes
            // handler.
            _selectedItems = new ObservableCollectionEx<object>();
            _selectedItems.CollectionChanged += OnSelectedItemsChanged;

            // Starts as an empty NotifyChangeList and is assigned through the private setter, so
            // only this class can replace the list.
            ProjectSceneLayers = new NotifyChangeList<ISceneNodeLayer>(false);

            // The snapper is the one observer added here. The list is separate from the scene
            // editor's own Observers collection, which EnabledSceneNodeFactory searches.
            _observers = new List<ObserverBase<Vector3>>();
            // Enabled with snapping switched on, and hit testing restricted to incoming normals.
            _snapper = new Snapper()
            {
                HitTestOnlyIncomingNormal = true,
                IsSnapingEnabled = true,
                IsEnabled = true
            };
            // Two different tolerances are set: the hit-test tolerance is 0.01 and the snap
            // tolerance is 20.
            _snapper.SnapParameters.HitTestTolerance = 0.01D;
            _snapper.SnapParameters.Tolerance = 20d;
            // Property changes on the snapper are routed to OnSnapperPropertyChanged for the
            // lifetime of this editor.
            _snapper.PropertyChanged += OnSnapperPropertyChanged;

            _observers.Add(_snapper);

            // The remaining setup is deferred to OnLoaded, which runs when the control raises
            // Loaded after joining the element tree.
            Loaded += OnLoaded;
        }
        #endregion

        #region SelectedItemProperty

        /// <summary>
        /// Backed by SelectedItemProperty, so every value change invokes the static
        /// OnSelectedItemChanged callback. Bindings and styles can also set it.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Read-only. The same instance created in the constructor is always returned, so the
        /// CollectionChanged subscription made there stays attached; callers change its contents
        /// instead of replacing it.
        /// </summary>
        public ObservableCollectionEx<object> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
        }

        /// <summary>
        /// Registered with no explicit default, so the value is null until set, and
        /// OnSelectedItemChanged runs whenever it changes.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(ProjectEditor), new PropertyMetadata(OnSelectedItemChanged));
        #endregion

        #region SceneEditor
        /// <summary>
        /// expose also scene manipulations
        /// </summary>
        public SceneEditor SceneEditor
        {
            // Returns the ProjectSceneEditor created in the constructor, typed as its SceneEditor
            // base.
            get
            {
                return _sceneEditor;
            }
        }

        #endregion

        #region ProjectSceneLayers
        /// <summary>
        /// Gets the list of layers applied on the project node.
        /// </summary>
        public INotifyChangedList<ISceneNodeLayer> ProjectSceneLayers
        {
            // The property is registered with the wider IEnumerable type, but this getter casts to
            // INotifyChangedList. Any value stored here must therefore implement that interface,
            // or the cast throws.
            get
            {
                return (INotifyChangedList<ISceneNodeLayer>)GetValue(ProjectSceneLayersProperty);
            }
            private set
            {
                SetValue(ProjectSceneLayersProperty, value);
            }
        }

        /// <summary>
        /// Defines <see cref="ProjectSceneLayers">ProjectSceneLayers</see> dependency property.
        /// </summary>
        public static readonly DependencyProperty ProjectSceneLayersProperty =
            DependencyProperty.Register("ProjectSceneLayers", typeof(IEnumerable<ISceneNodeLayer>), typeof(ProjectEditor));
        #endregion

        #region StatusBar

        /// <summary>
        /// Returns _statusBar, which the constructor does not assign, so this is null until other
        /// code sets the field.
        /// </summary>
        public StatusBar StatusBar
        {
            get
            {
                return _statusBar;
            }
        }

        #endregion

        #region EnabledSceneNodeFactory
        /// <summary>
        /// Searches the scene editor's observers for SceneNodeFactory instances and returns the
        /// first one whose IsEnabled is true. If none is enabled the result is null, and if several
        /// are enabled the observer order decides which one is returned.
        /// </summary>
        public SceneNodeFactory<Vector3> EnabledSceneNodeFactory
        {
            get
            {
                return _sceneEditor.Observers.OfType<SceneNodeFactory<Vector3>>().FirstOrDefault(f => f.IsEnabled);
            }
        }
        #endregion

        #region Snapper

        /// <summary>
        /// The same instance that the constructor configured and placed in _observers.
        /// </summary>
        public Snapper Snapper
        {
            get
            {
                return _snapper;
            }
        }

        #endregion

        #region Clipboard

        /// <summary>
        /// Static, so one clipboard node is shared by every ProjectEditor instance; only this class
        /// can set it.
        /// </summary>
        public static ISceneNode<Vector3> Clipboard
        {
            get;
            private set;
        }

        #endregion

        #region CurrentArea

        /// <summary>
        /// Returns _currentArea, which is null until it is assigned.
        /// </summary>
        public ISceneNode<Vector3> CurrentArea
        {
            get
            {
                return _currentArea;
            }
        }

        #endregion

        #region CurrentRoom

        /// <summary>
        /// Returns _currentRoom, which is null until it is assigned.
        /// </summary>
        public Room.Room CurrentRoom
        {
            get
            {
                return _currentRoom;
            }
        }

        #endregion

        #region CurrentBuilding

        /// <summary>
        /// Returns _currentBuilding, which is null until it is assigned.
        /// </summary>
        public ISceneNode<Vector3> CurrentBuilding
        {
            get
            {
                return _currentBuilding;
            }
        }

        #endregion

        #region CurrentLevel

        /// <summary>
        /// Returns _currentLevel, which is null until it is assigned.
        /// </summary>
        public ISceneNode<Vector3> CurrentLevel
        {
            get
            {
                return _currentLevel;
            }
        }

        #endregion

        #region Project
        /// <summary>
        /// Hides the base Project property. The "as" cast yields null when the base project is not
        /// this namespace's Project type, instead of throwing.
        /// </summary>
        public Project Project
        {
            get
            {
                return base.Project as Project;
            }
        }
        #endregion

        #region WindowOrigin

        /// <summary>
        /// PointToScreen maps this control's (0,0) point to screen coordinates, giving its top-left
        /// corner on screen. WPF throws InvalidOperationException if the control is not connected
        /// to a presentation source, for example before it is shown.
        /// </summary>
        public Point WindowOrigin
        {
            get
            {
                return PointToScreen(new Point());
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The current building, level, area and room are kept as separate fields and exposed
        /// read-only through the properties above.
        /// </summary>
        private ISceneNode<Vector3> _currentBuilding;
        private ISceneNode<Vector3> _currentLevel;
        private ISceneNode<Vector3> _currentArea;

        private Room.Room _currentRoom;

        private Trackball _trackball;

        private List<ToolBar> _toolbars;

        private ToolBarTray _toolBarTray;

        private List<MenuItem> _menuItems;

        private Menu _mainMenu;

        /// <summary>
        /// Keeps a separate CommandBindingCollection for each MenuGroup.
        /// </summary>
        private Dictionary<MenuGroup, CommandBindingCollection> _commandBindingsCollectionGroups;

        private ProjectSceneEditor _sceneEditor;

        private bool _skipSelectedNodesChange;

        private bool _canRemoveSelectedItem;
        private bool _canExecuteManipulator;

        /// <summary>
        /// The manipulators are held in separate fields. GridNodeItemsRotator is also the owner
        /// type registered for GridNodeItemsRotationCommand.
        /// </summary>
        private Translator _translator;
        private Rotator _rotator;
        private GridNodeItemsRotator _gridNodeItemsRotator;
        private DirectionPointRotator _directionPointRotator;

        private Snapper _snapper;
        private Selector _selector;

        private Grid _projectTreeGrid;
        private Grid _projectGrid;
        private StatusBar _statusBar;

        private IList<ContextMenuCommandItemData> _contextMenuCommands;

        private TreeView _treeView;

        private TextBlock _messageBlock;
        private Border _messageBorder;

        /// <summary>
        /// Created once in the constructor and exposed through SelectedItems.
        /// </summary>
        private ObservableCollectionEx<object> _selectedItems;

        private List<ObserverBase<Vector3>> _observers;

        /// <summary>
        /// The 3D viewer is not created in the constructor, unlike the 2D viewer below, which is
        /// created there.
        /// </summary>
        private AstraSW.Modelling.Sharpdx.Scene.D3.Viewers.SceneViewer _sceneViewer;

        private AstraSW.Modelling.Sharpdx.Scene.D2.Viewers.SceneViewer _sceneViewer2D;

        #endregion
    }
}
