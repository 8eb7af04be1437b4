/*
 * Shows a project's scene as a tree of wrapper items and keeps the tree's selection in step with a
 * selection list owned by an enclosing ProjectEditor. Each source object is wrapped by the first
 * registered convert function that returns a non-null Item. Items hold their object weakly, mirror
 * its name, enabled and visible flags through weak property-change listeners, and push their own
 * flag changes back to the scene node and its children. Room and area nodes get an extra level
 * that groups their children by semantic. OnApplyTemplate must run before the tree can be filled,
 * and a Project change rebuilds the root and selects it; dragging a node item reorders it among
 * its scene siblings.
 */
namespace BuildingDesign.Project
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using AstraSW.Common;
  using AstraSW.Common.Collections;
  using AstraSW.Common.Collections.Generic;
  using AstraSW.Common.Events;
  using AstraSW.Common.Notifications;
  using AstraSW.Common.Presentation;
  using AstraSW.Common.WPF.Collections;
  using AstraSW.Math.LinearAlgebra;
  using AstraSW.Modelling.Geometry.D3;
  using AstraSW.Modelling.Scene.Nodes;
  using AstraSW.UI.WPF;
  using Microsoft.Win32;
  using LinearAlgebra = AstraSW.Math.LinearAlgebra;

  public class TreeView : Control
  {
    public static readonly DependencyProperty ProjectProperty =
      DependencyProperty.Register("Project", typeof(Project), typeof(TreeView),
        new PropertyMetadata(OnProjectChanged));

    /// <summary>
    /// The inner tree found in the template. It is null until OnApplyTemplate runs, and
    /// FindTreeViewItem and FillRootItems return null while it is.
    /// </summary>
    private AstraSW.UI.WPF.TreeViewEx _treeView;
    /// <summary>
    /// Pointer position at the last left-button press, relative to the inner tree. StartDrag uses
    /// it both as the origin of the drag threshold and as its hit-test point.
    /// </summary>
    private Point _startPoint;
    /// <summary>
    /// Set when a drag starts so that further mouse moves don't start another. It is cleared on the
    /// next left-button press and after a drop.
    /// </summary>
    private bool _isDragging;
    /// <summary>
    /// Guard shared by the two selection handlers. Each sets it while copying a change into the
    /// other collection, so the echoed CollectionChanged event is ignored instead of being copied
    /// back again.
    /// </summary>
    private bool _skipSelectedItemsChanged;

    /// <summary>
    /// Ordered chain of factories that wrap a source object as an Item. Convert takes the first
    /// non-null result, so a function added later only sees objects that every earlier one
    /// declines.
    /// </summary>
    private static List<Func<object, TreeView, Item, Item>> _convertFunctions;
    /// <summary>
    /// Maps a semantic string to the display name of its grouping item. GetSemanticName falls back
    /// to the semantic itself when a key is absent.
    /// </summary>
    private static Dictionary<string, string> _semanticNames;

    static TreeView()
    {
      // Makes the control use the default style keyed on its own type; that style must supply the
      // TreeViewEx that OnApplyTemplate looks for.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeView), new FrameworkPropertyMetadata(typeof(TreeView)));
      _semanticNames = new Dictionary<string, string>();

      _convertFunctions = new List<Func<object, TreeView, Item, Item>>();

      // Scene-node factory: the semantic picks the wrapper. For example, "Level" gives an expanded
      // NodeItem that can be disabled and hidden, while "Wall" or an empty semantic gives one that
      // can be neither. Any other semantic yields null, so later factories get a chance.
      _convertFunctions.Add(
        (o, t, p) =>
        {
          var node = o as ISceneNode<Vector3>;
          if (node == null)
            return null;
          var semantic = Helper.Semantic(node);
          if (semantic == "EvaluatedPointsGroup" ||
              semantic == "Wall" ||
              semantic == "Surfaces" ||
              semantic == "Opening" ||
              semantic == "Floor" ||
              semantic == "Ceiling" ||
              semantic.IsNullOrEmpty())
          {
            return new NodeItem(t, node, GetIconName(node), true, false, false);
          }
          if (semantic == "Object" ||
              semantic == "Building" ||
              semantic == "Level")
          {
            return new NodeItem(t, node, GetIconName(node), true, true, true);
          }
          // Dxf and EvaluatedPoint nodes start collapsed, build no child list, and can be disabled
          // and hidden.
          if (semantic == "Dxf")
          {
            return new NodeItemWithoutChildren(t, node, GetIconName(node), true, true);
          }
          if (semantic == "EvaluatedPoint")
            return new NodeItemWithoutChildren(t, node, GetIconName(node), true, true);
          // Rooms and areas get a RoomNodeItem, which puts semantic grouping items between the
          // room and its child nodes.
          if (semantic == "Room" ||
              semantic == "Area")
          {
            return new RoomNodeItem(t, node, GetIconName(node));
          }
          return null;
        });

      // Wraps the Project object that FillRootItems passes in as the root.
      _convertFunctions.Add(
        (o, t, p) =>
        {
          if (!(o is Project))
            return null;
          return new ProjectItem(t, o as Project);
        });
    }

    public Project Project
    {
      get { return GetValue(ProjectProperty) as Project; }
      set { SetValue(ProjectProperty, value); }
    }

    /// <summary>
    /// The ProjectEditor's selection. It holds source objects (tags), not Items, and is null until
    /// OnApplyTemplate runs.
    /// </summary>
    public ObservableCollectionEx<object> SelectedItems { get; private set; }

    /// <summary>
    /// The chain is static, so functions added here apply to every TreeView instance.
    /// </summary>
    public static IList<Func<object, TreeView, Item, Item>> ConvertFunctions
    {
      get { return _convertFunctions; }
    }
    public static Dictionary<string, string> SemanticNames
    {
      get { return _semanticNames; }
    }

    /// <summary>
    /// Returns null when no function accepts the object. The parent is passed through to the
    /// functions, but the built-in ones ignore it.
    /// </summary>
    public Item Convert(Item parent, object item)
    {
      foreach (var function in ConvertFunctions)
      {
        var result = function(item, this, parent);
        if (result != null)
          return result;
      }
      return null;
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // The template must contain a TreeViewEx and the control must sit inside a ProjectEditor,
      // because both results are used directly.
      _treeView = this.FindChild<TreeViewEx>();
      _treeView.SelectedItems.CollectionChanged += OnTreeViewSelectedItemsChanged;

      var projectEditor = this.FindParent<ProjectEditor>(false);
      SelectedItems = projectEditor.SelectedItems;
      SelectedItems.CollectionChanged += OnSelectedItemsChanged;

      // With virtualization off, containers exist for every item rather than only the visible
      // ones. The drop handler looks up containers and offsets for all siblings.
      VirtualizingStackPanel.SetIsVirtualizing(_treeView, false);
      VirtualizingStackPanel.SetVirtualizationMode(_treeView, VirtualizationMode.Standard);

      _treeView.PreviewMouseMove += OnTreeViewPreviewMouseMove;
      _treeView.Drop += OnTreeViewDrop;
      _treeView.AllowDrop = true;

      // The tree is filled here as well as in OnProjectChanged: a Project set before the template
      // is applied finds _treeView null and leaves the tree empty.
      FillRootItems();
    }

    /// <summary>
    /// Copies editor-side selection changes into the tree's selection, translating each source
    /// object to its Item through FindTreeViewItem. A Reset event carries no item lists, so the
    /// whole tree selection is rebuilt from SelectedItems instead.
    /// </summary>
    private void OnSelectedItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      if (_skipSelectedItemsChanged)
        return;
      _skipSelectedItemsChanged = true;
      if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
      {
        if (e.OldItems != null)
        {
          foreach (var item in e.OldItems)
          {
            _treeView.SelectedItems.Remove(FindTreeViewItem(item));
          }
        }
        if (e.NewItems != null)
        {
          foreach (var item in e.NewItems)
          {
            _treeView.SelectedItems.Add(FindTreeViewItem(item));
          }
        }
      }
      else
      {
        _treeView.SelectedItems.SetFrom(SelectedItems.Select(i => FindTreeViewItem(i)).ToArray());
      }
      _skipSelectedItemsChanged = false;
    }

    /// <summary>
    /// Maps tree selection changes back to their tags. AddNotContained keeps an object from
    /// appearing twice in the editor list. A Reset from the tree carries no item lists and so
    /// changes nothing here.
    /// </summary>
    private void OnTreeViewSelectedItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      if (_skipSelectedItemsChanged)
        return;
      _skipSelectedItemsChanged = true;
      if (e.OldItems != null)
      {
        foreach (var item in e.OldItems.OfType<Item>().Select(i => i.Tag))
        {
          SelectedItems.Remove(item);
        }
      }
      if (e.NewItems != null)
      {
        SelectedItems.AddNotContained(e.NewItems.OfType<Item>().Select(i => i.Tag));
      }
      _skipSelectedItemsChanged = false;
    }

    /// <summary>
    /// Sets IsCurrent only on the RoomNodeItem whose tag is currentRoom, compared by reference, and
    /// clears it on every other room item. Passing null clears them all.
    /// </summary>
    public void UpdateCurrentRoom(ISceneNode<Vector3> currentRoom)
    {
      var roots = _treeView.ItemsSource as IEnumerable<Item>;
      if (roots.IsNullOrEmpty())
        return;
      var roomItems = roots
        .SelectMany(i => i.ThisAndAllChildren())
        .OfType<RoomNodeItem>();
      foreach (var room in roomItems)
      {
        room.IsCurrent = room.Tag == currentRoom;
      }
    }

    /// <summary>
    /// For nodes with no semantic or the semantic "Object", the icon comes from the geometry type.
    /// For example, a geometry node holding a Cylinder gives "Cylinder" and an
    /// ExtrudedGeometryVector gives "Prism". Non-geometry grid factories and group nodes get fixed
    /// names. Every other case returns the semantic itself, which may be null.
    /// </summary>
    public static string GetIconName(ISceneNode<Vector3> sceneNode)
    {
      var semantic = Helper.Semantic(sceneNode);
      if (semantic == null ||
          semantic == "Object")
      {
        var node = sceneNode as IGeometryNode<Vector3>;
        // Because of the preceding "as" cast, this test only checks for null.
        if (node is IGeometryNode<Vector3>)
        {
          var geometry = node.Geometry;
          // The type tests run in order, and the first match decides the name.
          if (geometry is Cuboid)
            return "Cuboid";
          if (geometry is Rectangle)
            return "Rectangle";
          if (geometry is Ellipsoid)
            return "Ellipsoid";
          if (geometry is Ellipse)
            return "Ellipse";
          if (geometry is Triangle)
            return "Triangle";
          if (geometry is Line)
            return "Line";
          if (geometry is Polygon)
            return "Polygon";
          if (geometry is Polyline)
            return "Polyline";
          if (geometry is Cylinder)
            return "Cylinder";
          if (geometry is ExtrudedGeometryVector)
            return "Prism";
        }
        else
        {
          if (sceneNode is GridNodeFactory)
            return "CreateGridNodeObject";
          if (sceneNode is GroupNode<Vector3>)
            return "Block";
        }
      }
      return semantic;
    }

    public static string GetSemanticName(string semantic)
    {
      // A null semantic looks up the empty-string key instead.
      if (semantic == null)
        semantic = string.Empty;
      var result = string.Empty;
      // TryGetValue sets result to null on a miss, so the fallback assignment is needed.
      if (!SemanticNames.TryGetValue(semantic, out result))
      {
        result = semantic;
      }
      return result;
    }
    /// <summary>
    /// Walks every item under each root and matches the tag by reference. The cost grows with the
    /// tree's size, and the selection handler calls it once per changed object.
    /// </summary>
    public Item FindTreeViewItem(object item)
    {
      if (_treeView == null)
        return null;
      var rootItems = _treeView.ItemsSource as IEnumerable<Item>;
      if (rootItems == null)
        return null;
      foreach (var rootItem in rootItems)
      {
        var result = rootItem.ThisAndAllChildren().FirstOrDefault(i => i.Tag == item);
        if (result != null)
          return result;
      }
      return null;
    }

    private Item FillRootItems()
    {
      if (_treeView == null)
        return null;
      // Cleared first, so with no project the tree shows nothing rather than the previous
      // project's items.
      _treeView.ItemsSource = null;

      var project = this.Project;
      if (project == null)
        return null;

      var rootItems = new List<Item>();

      var rootItem = Convert(null, project);
      rootItems.Add(rootItem);

      _treeView.ItemsSource = rootItems;
      // Returned so that OnProjectChanged can select the new root.
      return rootItem;
    }

    private void OnTreeViewPreviewMouseMove(object sender, MouseEventArgs e)
    {
      // A drag starts only while the left button is held and the pointer has moved past the system
      // minimum drag distance, on either axis, from the press point.
      if (!_isDragging &&
      e.LeftButton == MouseButtonState.Pressed)
      {
        Point position = e.GetPosition(_treeView);

        if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
        Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
          StartDrag(e);
        }
      }
    }

    private void StartDrag(MouseEventArgs e)
    {
      // Hit-tests at the press point rather than at the current pointer, so the dragged item is
      // the one that was pressed on.
      HitTestResult hitTest = VisualTreeHelper.HitTest(_treeView, _startPoint);

      if (hitTest == null ||
      hitTest.VisualHit == null)
      {
        return;
      }

      TreeViewItem tvItem = hitTest.VisualHit.FindParent<TreeViewItem>(false);

      if (tvItem == null)
      {
        return;
      }

      var item = tvItem.DataContext as NodeItem;

      // Only NodeItems whose scene node is not generated can be dragged. The project root and
      // semantic grouping items are not NodeItems.
      if (item == null ||
      item.Tag.IsGenerated())
      {
        return;
      }

      _isDragging = true;

      // The payload is the TreeViewItem container, stored under the format "data" that
      // OnTreeViewDrop reads.
      DragDrop.DoDragDrop(
        this, new DataObject("data", tvItem), DragDropEffects.Move);
    }
    /// <summary>
    /// The preview event records the press point even when a child element handles the press
    /// itself.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseLeftButtonDown(e);
      _startPoint = e.GetPosition(_treeView);
      _isDragging = false;
    }

    /// <summary>
    /// Reorders only within the dragged node's own scene parent; elsewhere in the tree only the
    /// pointer's vertical position counts. Siblings are scanned in order for the first one whose
    /// top offset lies below the drop point. If none does, the node moves to the end.
    /// </summary>
    private void OnTreeViewDrop(object sender, System.Windows.DragEventArgs e)
    {
      IDataObject obj = e.Data;
      TreeViewItem tvitem = obj.GetData("data") as TreeViewItem;
      if (tvitem == null)
        return;
      var item = tvitem.DataContext as NodeItem;
      var parent = tvitem.FindParent<TreeViewItem>(false);
      var dropPosition = e.GetPosition(parent.FindChild<ItemsPresenter>(false));
      var treeItem = item.Tag;
      var currentPosition = treeItem.Parent.Children.IndexOf(treeItem);
      var newPosition = treeItem.Parent.Children.Count - 1;
      foreach (NodeItem listItem in parent.Items)
      {
        var tvItem = _treeView.FindTreeViewItem(listItem);
        var siblingPosition = VisualTreeHelper.GetOffset(tvItem);
        // Moving down needs one less, because taking the node out shifts the later siblings up.
        // Example: with A,B,C,D, dropping A above D finds D at 3 > 0, so newPosition becomes 2 and
        // Move(0,2) gives B,C,A,D.
        if (siblingPosition.Y > dropPosition.Y)
        {
          newPosition = treeItem.Parent.Children.IndexOf(listItem.Tag);
          if (newPosition <= currentPosition)
            break;
          newPosition--;
          break;
        }
      }
      // A sibling whose tag is missing from the parent's children gives -1, and the move is then
      // skipped.
      if (currentPosition != newPosition &&
          newPosition >= 0)
        treeItem.Parent.Children.Move(currentPosition, newPosition);
      _isDragging = false;
    }

    private static void OnProjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var treeView = d as TreeView;
      var rootItem = treeView.FillRootItems();
      // Selecting through the inner tree fires OnTreeViewSelectedItemsChanged, which adds the
      // Project to the editor's selection.
      if (rootItem != null)
        treeView._treeView.SelectedItems.Add(rootItem);
    }

    /// <summary>
    /// Tree model wrapping one source object, its tag. The tag and the owning TreeView are held
    /// through WeakReference, so Tag and TreeView can return null once those objects are collected.
    /// Equality is tag identity: two wrappers of the same object are equal, and an item also equals
    /// its raw tag.
    /// </summary>
    public abstract class Item : NotifyPropertyChange, IChildrenWritable<Item>, IParentWritable<Item>, System.Windows.IWeakEventListener
    {
      private bool _isExpanded;

      private bool _canBeDisabled;
      private bool _canBeHidden;
      private bool _isEnabled;
      private bool _isVisible;
      private bool _skipPropagation;

      private bool _isCurrent;

      private string _name;
      private string _iconName;
      private IList<Item> _children;
      private Item _parent;
      private WeakReference _tag;
      private WeakReference _treeView;

      /// <summary>
      /// RegisterTagChanges runs before the derived constructor bodies, so overrides may rely only
      /// on what is set here, such as the tag.
      /// </summary>
      protected Item(TreeView treeView, object tag, string iconName, bool isExpanded, bool canBeDisabled, bool isEnabled, bool canBeHidden, bool isVisible)
      {
        _isEnabled = isEnabled;
        _isVisible = isVisible;
        _treeView = new WeakReference(treeView);
        _tag = new WeakReference(tag);
        _iconName = iconName;
        _isExpanded = isExpanded;
        _canBeDisabled = canBeDisabled;
        _canBeHidden = canBeHidden;
        RegisterTagChanges();
      }

      public Item Parent
      {
        get { return _parent; }
        set
        {
          _parent = value;
        }
      }
      public object Tag
      {
        get { return _tag.Target; }
      }
      public string Name
      {
        get { return _name; }
        protected set
        {
          SetValue("Name", value != _name, value, _name,
                   () => _name = value);
        }
      }
      /// <summary>
      /// Built on first access through CreateChildren. When an override returns null, the getter
      /// calls CreateChildren again on each later access.
      /// </summary>
      public IList<Item> Children
      {
        get
        {
          if (_children == null)
          {
            _children = CreateChildren();
          }
          return _children;
        }
      }
      public TreeView TreeView { get { return _treeView.Target as TreeView; } }
      public string IconName { get { return _iconName; } }
      public bool IsExpanded
      {
        get { return _isExpanded; }
        set
        {
          SetValue("IsExpanded", value != _isExpanded, value, _isExpanded,
                   () => _isExpanded = value);
        }
      }
      public bool CanBeDisabled { get { return _canBeDisabled; } }
      public bool CanBeHidden { get { return _canBeHidden; } }
      public bool IsEnabled
      {
        get
        {
          return _isEnabled;
        }
        set
        {
          SetValue("IsEnabled", value, _isEnabled,
                   () => _isEnabled = value);
        }
      }
      public bool IsVisible
      {
        get { return _isVisible; }
        set
        {
          SetValue("IsVisible", value, _isVisible,
                   () => _isVisible = value);
        }
      }

      public bool IsCurrent
      {
        get
        {
          return _isCurrent;
        }
        set
        {
          SetValue("IsCurrent", _isCurrent != value, value, _isCurrent,
                   () => _isCurrent = value);
        }
      }



      IEnumerable<Item> IChildren<Item>.Children
      {
        get
        {
          return Children;
        }
      }
      public bool ReceiveWeakEvent(System.Type managerType, object sender, EventArgs e)
      {
        OnTagWeakEvent(sender, e);
        return true;
      }

      public override bool Equals(object obj)
      {
        if (obj is Item)
          return object.ReferenceEquals((obj as Item).Tag, Tag);
        return object.ReferenceEquals(obj, Tag);
      }
      public override int GetHashCode()
      {
        if (Tag != null)
          return Tag.GetHashCode();
        return base.GetHashCode();
      }

      /// <summary>
      /// Changes this item alone. SkipPropagation tells the derived DoOnPropertyChanged not to push
      /// the value on to the child nodes, so a parent made visible by one child doesn't re-show its
      /// other children.
      /// </summary>
      public void SetIsVisibleWithoutChildren(bool isVisible)
      {
        _skipPropagation = true;
        IsVisible = isVisible;
        _skipPropagation = false;
      }
      public void SetIsEnabledWithoutChildren(bool isEnabled)
      {
        _skipPropagation = true;
        IsEnabled = isEnabled;
        _skipPropagation = false;
      }

      protected bool SkipPropagation { get { return _skipPropagation; } }

      protected virtual ImageSource GetIcon(int size)
      {
        // Items without a semantic, such as the project root, have no icon.
        if (Semantic == null)
          return null;
        return IconProvider.Instance.GetIcon(Semantic, size);
      }

      protected virtual IList<Item> CreateChildren()
      {
        return new ParentChildrenList<Item>(this);
      }

      protected abstract void OnTagWeakEvent(object sender, EventArgs e);
      protected abstract void RegisterTagChanges();

      /// <summary>
      /// Turning an item visible or enabled also turns its parent on, without touching the parent's
      /// other children. The parent's own change passes through here as well, so the effect climbs
      /// toward the root. Turning an item off leaves its parent as it is.
      /// </summary>
      protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
      {
        base.DoOnPropertyChanged(propertyName, newValue, oldValue);
        if (propertyName == "IsVisible")
        {
          if (IsVisible)
            if (Parent != null)
              Parent.SetIsVisibleWithoutChildren(true);
        }
        else if (propertyName == "IsEnabled")
        {
          if (IsEnabled)
            if (Parent != null)
              Parent.SetIsEnabledWithoutChildren(true);
        }
      }

      protected static string GetSemantic(ISceneNode<Vector3> sceneNode)
      {
        var semantic = Helper.Semantic(sceneNode);
        // Floor and ceiling nodes count as walls, so a room shows one group for all three.
        if (semantic == "Floor" ||
            semantic == "Ceiling")
        {
          semantic = "Wall";
        }
        return semantic;
      }
      public abstract string Semantic { get; }
    }

    public class ProjectItem : Item
    {
      public ProjectItem(TreeView treeView, Project project) :
        base(treeView, project, "Project", isExpanded: true, canBeDisabled: false, isEnabled: true, canBeHidden: false, isVisible: true)
      {
        Name = Tag.Name.CurrentOrDefault();
      }

      public new Project Tag { get { return base.Tag as Project; } }
      public override string Semantic { get { return null; } }

      protected override IList<Item> CreateChildren()
      {
        // The root's children follow the scene's top-level children, each converted with no parent
        // item.
        return new DelegateTranslatingObservableCollection<object, TreeView.Item>(Helper.Scene(Tag).Children, o => TreeView.Convert(null, o));
      }

      protected override void OnTagWeakEvent(object sender, EventArgs e)
      {
        Name = Tag.Name.CurrentOrDefault();
      }
      /// <summary>
      /// Any of these notifications refreshes Name, because OnTagWeakEvent does not check which one
      /// fired.
      /// </summary>
      protected override void RegisterTagChanges()
      {
        PropertyChangedEventManager.AddListener(Tag, this, "Name");
        PropertyChangedEventManager.AddListener(Tag, this, "Name.Current");
        PropertyChangedEventManager.AddListener(Tag, this, "Name.CurrentUI");
        PropertyChangedEventManager.AddListener(Tag, this, "Name.Invariant");
      }
    }

    public class NodeItem : Item
    {
      /// <summary>
      /// The starting flags are read through casts, so the node must implement both
      /// IEnableableWritable and IVisibleWritable.
      /// </summary>
      public NodeItem(TreeView treeView, ISceneNode<Vector3> tag, string iconName = null, bool autoExpand = true, bool canBeDisabled = false, bool canBeHidden = false) :
        base(treeView, tag, iconName, autoExpand, canBeDisabled, ((IEnableableWritable)tag).IsEnabled, canBeHidden, ((IVisibleWritable)tag).IsVisible)
      {
        Name = tag.Name;
        // Binds the lazily created ChildrenCollection to the node's children. Subclasses whose
        // CreateChildren returns another type, or null, skip this step.
        var childrenCollection = Children as ChildrenCollection;
        if (childrenCollection != null)
          childrenCollection.Items = tag.Children;
      }

      public new ISceneNode<Vector3> Tag
      {
        get { return base.Tag as ISceneNode<Vector3>; }
      }

      public override string Semantic
      {
        get { return Helper.Semantic(Tag); }
      }

      /// <summary>
      /// Setting IsEnabled or IsVisible here runs DoOnPropertyChanged, which writes the value back
      /// to the node and its children.
      /// </summary>
      protected override void OnTagWeakEvent(object sender, EventArgs e)
      {
        var propertyName = e.PropertyName();
        if (propertyName == "Name")
        {
          Name = Tag.Name;
        }
        else if (propertyName == "IsEnabled")
        {
          IsEnabled = Tag.IsEnabled;
        }
        else if (propertyName == "IsVisible")
        {
          IsVisible = Tag.IsVisible;
        }
      }
      protected override void RegisterTagChanges()
      {
        PropertyChangedEventManager.AddListener(Tag, this, "Name");
        PropertyChangedEventManager.AddListener(Tag, this, "IsEnabled");
        PropertyChangedEventManager.AddListener(Tag, this, "IsVisible");
      }

      protected override IList<Item> CreateChildren()
      {
        return new ChildrenCollection(this);
      }

      public class ChildrenCollection: TranslatingObservableCollection<ISceneNode<Vector3>, Item>
      {
        private NodeItem _nodeItem;

        public ChildrenCollection(NodeItem nodeItem) : base(null)
        {
          _nodeItem = nodeItem;
        }

        /// <summary>
        /// Converts each child node through the full factory chain, with this item as its parent.
        /// Every child node must be accepted by some factory, because the result is used directly.
        /// Setting Parent lets a child turned on also turn this item on.
        /// </summary>
        public override Item TranslateItem(ISceneNode<Vector3> item)
        {
          var result = _nodeItem.TreeView.Convert(_nodeItem, item);
          result.Parent = _nodeItem;
          return result;
        }
      }

      /// <summary>
      /// Pushes flag changes onto the scene node and, unless SkipPropagation is set, onto each
      /// direct child node. Child items that already exist hear that change through their weak
      /// listeners and pass it further down. For example, hiding a Level hides its node and each
      /// child node, and each child's item then hides its own children.
      /// </summary>
      protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
      {
        base.DoOnPropertyChanged(propertyName, newValue, oldValue);
        if (propertyName == "IsEnabled")
        {
          Tag.IsEnabled = IsEnabled;
          if (!SkipPropagation)
          {
            foreach (var child in Tag.Children)
            {
              child.IsEnabled = IsEnabled;
            }
          }
        }
        if (propertyName == "IsVisible")
        {
          Tag.IsVisible = IsVisible;
          if (!SkipPropagation)
          {
            foreach (var child in Tag.Children)
            {
              child.IsVisible = IsVisible;
            }
          }
        }
      }
    }

    public class NodeItemWithoutChildren : NodeItem
    {
      public NodeItemWithoutChildren(TreeView treeView, ISceneNode<Vector3> tag, string iconName = null, bool canBeDisabled = false, bool canBeHidden = false) :
        base(treeView, tag, iconName, autoExpand: false, canBeDisabled: canBeDisabled, canBeHidden: canBeHidden)
      { }

      /// <summary>
      /// Without a child list the item shows no children, even if the node has some.
      /// </summary>
      protected override IList<Item> CreateChildren()
      {
        return null;
      }
    }

    public class RoomNodeItem : NodeItem
    {
      public RoomNodeItem(TreeView treeView, ISceneNode<Vector3> tag, string iconName = null) :
        base(treeView, tag, iconName, autoExpand: true, canBeDisabled: true, canBeHidden: true)
      { }

      protected override IList<Item> CreateChildren()
      {
        return new SemanticChildren(this);
      }

      /// <summary>
      /// Children of a room: one grouping item for each distinct semantic among the room node's
      /// child nodes.
      /// </summary>
      private class SemanticChildren : TranslatingObservableCollection<ISceneNode<Vector3>, Item>
      {
        private RoomNodeItem _item;

        public SemanticChildren(RoomNodeItem item) : base(null)
        {
          _item = item;
          Items = item.Tag.Children;
        }

        /// <summary>
        /// Add only creates groups for the semantics of the new nodes. Remove, Replace and Reset
        /// recompute the semantics of all current children and drop groups left without members;
        /// Replace and Reset can also add groups. Move doesn't change membership and is ignored.
        /// Example: a room holding a Wall and a Floor has one "Wall" group.
        /// </summary>
        protected override void OnItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
          bool add = false;
          bool remove = false;
          var items = Items;
          switch (e.Action)
          {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
              items = e.NewItems;
              add = true;
              break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
              return;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
              remove = true;
              break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
              add = true;
              remove = true;
              break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
              add = true;
              remove = true;
              break;
            default:
              break;
          }
          var semantics = new List<string>();
          foreach (var item in items)
          {
            var semantic = GetSemantic(item as ISceneNode<Vector3>);
            semantics.AddNotContained(semantic);
          }
          if (add)
          {
            foreach (var semantic in semantics)
            {
              if (!this.Any(i => string.Equals(i.Semantic, semantic)))
              {
                // The display name comes from SemanticNames. Wall groups start collapsed.
                Add(new SemanticNodeItem(_item, GetSemanticName(semantic), semantic, autoExpand: semantic != "Wall"));
              }
            }
          }
          if (remove)
          {
            for (int j = Count - 1; j >= 0; j--)
            {
              if (!semantics.Contains(this[j].Semantic))
              {
                RemoveAt(j);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Grouping item whose tag and icon name are the semantic string. Its children are the room's
    /// child nodes with that semantic. It wraps no scene node, so it has nothing to listen to.
    /// </summary>
    public class SemanticNodeItem : Item
    {
      public SemanticNodeItem(RoomNodeItem parent, string name, string iconName, bool autoExpand = true) :
        base(parent.TreeView, iconName, iconName, isExpanded: autoExpand, canBeDisabled: false, isEnabled: true, canBeHidden: false, isVisible: true)
      {
        Name = name;
        // Parent is set to the room, so enabling or showing this group also turns the room on.
        base.Parent = parent;
      }

      public new RoomNodeItem Parent
      {
        get
        {
          return base.Parent as RoomNodeItem;
        }
      }

      public override string Semantic
      {
        get { return IconName; }
      }

      protected override IList<Item> CreateChildren()
      {
        return new SemanticChildren(this);
      }

      private class SemanticChildren : TranslatingObservableCollection<ISceneNode<Vector3>, Item>
      {
        private SemanticNodeItem _item;

        public SemanticChildren(SemanticNodeItem item) : base(null)
        {
          _item = item;
          Items = item.Parent.Tag.Children;
        }

        /// <summary>
        /// Keeps the room's children that share this group's semantic, wrapped as collapsed
        /// NodeItems that can be disabled and hidden. Nodes that already have an item, by
        /// reference, are skipped. Move clears the list and re-adds every node, so the order
        /// follows the room's children. Removal drops items whose node is no longer a child of the
        /// room.
        /// </summary>
        protected override void OnItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
          bool add = false;
          bool remove = false;
          var items = Items;
          switch (e.Action)
          {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
              items = e.NewItems;
              add = true;
              break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
              Clear();
              add = true;
              break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
              remove = true;
              break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
              items = e.NewItems;
              add = true;
              remove = true;
              break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
              add = true;
              remove = true;
              break;
            default:
              break;
          }
          if (add)
          {
            foreach (ISceneNode<Vector3> item in items)
            {
              if (!this.Any(i => ReferenceEquals(i.Tag, item)))
              {
                var semantic = GetSemantic(item);
                if (string.Equals(semantic, _item.Semantic))
                  Add(new NodeItem(_item.TreeView, item, GetIconName(item), autoExpand: false, canBeDisabled: true, canBeHidden: true)
                  {
                    Parent = _item,
                  });
              }
            }
          }
          if (remove)
          {
            for (int j = Count - 1; j >= 0; j--)
            {
              if (!_item.Parent.Tag.Children.Contains(this[j].Tag as ISceneNode<Vector3>))
                RemoveAt(j);
            }
          }
        }
      }

      protected override void OnTagWeakEvent(object sender, EventArgs e)
      {
      }

      protected override void RegisterTagChanges()
      {
      }
    }
  }
}
