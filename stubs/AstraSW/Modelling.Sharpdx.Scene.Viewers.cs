// Stand-in for the absent vendor framework: the Direct3D scene viewer and its generic node, mesh, text and texture viewers (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using AstraSW.Common;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Sharpdx.Scene.Views;
using AstraSW.Modelling.Sharpdx.Views;

namespace AstraSW.Modelling.Sharpdx.Scene.Viewers
{
    // Builds, for each visible node of the scene, the views that the view mode's node viewers create, and
    // for each enabled view the geometry views of the geometry viewers that take it; nothing is drawn.
    public class SceneViewer<V> : ISceneViewer<V> where V : struct, IVector<V, double>
    {
        private ISceneViewMode<V> _sceneViewMode;
        private ISceneNode<V> _scene;
        private Predicate<ISceneNode<V>> _visibleNodePredicate;
        private readonly Dictionary<ISceneNode<V>, List<ISceneNodeView<V>>> _views = new Dictionary<ISceneNode<V>, List<ISceneNodeView<V>>>();
        private readonly Dictionary<ISceneNodeView<V>, List<object>> _geometryViews = new Dictionary<ISceneNodeView<V>, List<object>>();
        private bool _isBuilding;

        public SceneViewer(ISceneViewMode<V> sceneViewMode)
        {
            SceneViewMode = sceneViewMode;
        }

        public event EventHandler RedrawRequested;

        public ISceneViewMode<V> SceneViewMode
        {
            get { return _sceneViewMode; }
            set
            {
                if (ReferenceEquals(_sceneViewMode, value))
                    return;
                if (_sceneViewMode != null)
                    _sceneViewMode.ViewerSetsChanged -= OnViewerSetsChanged;
                _sceneViewMode = value;
                if (_sceneViewMode != null)
                    _sceneViewMode.ViewerSetsChanged += OnViewerSetsChanged;
                RebuildViews();
            }
        }

        public ICameraNode<V> Camera { get; set; }
        public V Padding { get; set; }

        public Predicate<ISceneNode<V>> VisibleNodePredicate
        {
            get { return _visibleNodePredicate; }
            set
            {
                _visibleNodePredicate = value;
                RebuildViews();
            }
        }

        public ISceneNode<V> Scene
        {
            get { return _scene; }
            set
            {
                if (ReferenceEquals(_scene, value))
                    return;
                if (_scene != null)
                    _scene.PropertyChanged -= OnScenePropertyChanged;
                _scene = value;
                if (_scene != null)
                    _scene.PropertyChanged += OnScenePropertyChanged;
                RebuildViews();
            }
        }

        public ISceneViewerHost SceneViewerHost { get; set; }

        public IBoundingBox<V> SceneBoundingBox
        {
            get { return Scene == null ? null : Scene.GlobalBoundingBox; }
        }

        public IBoundingSphere<V> SceneBoundingSphere
        {
            get { return Scene == null ? null : Scene.GlobalBoundingSphere; }
        }

        public bool IsVisible(ISceneNode<V> node)
        {
            return VisibleNodePredicate == null || VisibleNodePredicate(node);
        }

        // Aims a projection camera at the box's centre, fitting the sizes the modes name; Point names none and leaves
        // the camera where it is.
        public virtual void Zoom(IBoundingBox<V> boundingBox, SizeModes3D sizeModes, double aspectRatio)
        {
            var camera = Camera as ProjectionCameraNode;
            var box = boundingBox as IBoundingBox<Vector3>;
            if (camera != null && box != null)
                camera.Zoom(box, box.Center, sizeModes, aspectRatio);
        }

        public void ForceRedraw()
        {
            RebuildGeometryViews();
            var handler = RedrawRequested;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnViewerSetsChanged(object sender, EventArgs e)
        {
            RebuildViews();
        }

        // A node added anywhere in the scene comes to the scene as the "Parent" of a child ("Children" once per
        // level) when it has taken its place.
        private void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var names = (e.PropertyName ?? string.Empty).Split('.');
            if (names.Length > 1 && names.Last() == "Parent" && names.Take(names.Length - 1).All(n => n == "Children"))
                UpdateViews();
        }

        // A change of a node: this handler comes after the views', so they have taken the change in first.
        // Changes of values of children reach the child's own handler.
        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var name = e.PropertyName;
            if (name == null || name == "Children.Parent" || !name.StartsWith("Children"))
                RebuildGeometryViews();
        }

        // Children added or removed, after the views have taken the change in; an added child is viewed once it
        // has taken its place.
        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                RebuildGeometryViews();
            else
                UpdateViews();
        }

        // The scene's nodes that have taken their place under their parent.
        private static IEnumerable<ISceneNode<V>> SceneNodes(ISceneNode<V> node)
        {
            yield return node;
            foreach (var child in node.Children.ToList())
                if (ReferenceEquals(child.Parent, node))
                    foreach (var n in SceneNodes(child))
                        yield return n;
        }

        private void RebuildViews()
        {
            if (_isBuilding)
                return;
            foreach (var node in _views.Keys.ToList())
                DropViews(node);
            UpdateViews();
        }

        // Drops the views of nodes that left the scene and makes those of nodes that came into it.
        private void UpdateViews()
        {
            if (_isBuilding)
                return;
            _isBuilding = true;
            try
            {
                var nodes = _scene == null || _sceneViewMode == null ? new List<ISceneNode<V>>() : SceneNodes(_scene).Where(IsVisible).ToList();
                var present = new HashSet<ISceneNode<V>>(nodes);
                foreach (var node in _views.Keys.Where(n => !present.Contains(n)).ToList())
                    DropViews(node);
                var nodeViewers = _sceneViewMode == null ? new List<ISceneNodeViewer<V>>() : _sceneViewMode.NodeViewers.OfType<ISceneNodeViewer<V>>().ToList();
                foreach (var node in nodes.Where(n => !_views.ContainsKey(n)))
                    _views[node] = nodeViewers.Where(v => v.IsCompatible(node)).Select(v => v.CreateView(node, this)).Where(v => v != null).ToList();
                // Views may listen to other nodes than their own, so the viewer's handlers move behind theirs.
                foreach (var node in nodes)
                {
                    node.PropertyChanged -= OnNodePropertyChanged;
                    node.PropertyChanged += OnNodePropertyChanged;
                    node.Children.CollectionChanged -= OnChildrenChanged;
                    node.Children.CollectionChanged += OnChildrenChanged;
                }
            }
            finally
            {
                _isBuilding = false;
            }
            RebuildGeometryViews();
        }

        private void DropViews(ISceneNode<V> node)
        {
            node.PropertyChanged -= OnNodePropertyChanged;
            node.Children.CollectionChanged -= OnChildrenChanged;
            foreach (var view in _views[node])
            {
                _geometryViews.Remove(view);
                view.Dispose();
            }
            _views.Remove(node);
        }

        // Makes the geometry views of each enabled view that has none yet or that the view marked as changed,
        // and drops those of disabled views.
        private void RebuildGeometryViews()
        {
            if (_isBuilding || _sceneViewMode == null)
                return;
            _isBuilding = true;
            try
            {
                var geometryViewers = _sceneViewMode.GeometryViewers.OfType<IGeometryViewer<V>>().ToList();
                foreach (var view in _views.Values.SelectMany(v => v))
                {
                    var viewBase = view as SceneNodeViewBase<V>;
                    var textView = view as NodeTextPropertyView<V>;
                    var isEnabled = view.IsEnabled;
                    if (isEnabled && _geometryViews.ContainsKey(view) && !view.NeedsRecreateGeometryViews
                        && (viewBase == null || !viewBase.NeedsUpdateGeometryViews) && (textView == null || textView.IsTextValid))
                        continue;
                    var geometryViews = new List<object>();
                    if (isEnabled)
                    {
                        foreach (var geometryViewer in geometryViewers.Where(v => v.IsCompatible(view)))
                        {
                            var geometryView = CreateGeometryView(geometryViewer, view);
                            if (geometryView != null)
                                geometryViews.Add(geometryView);
                        }
                    }
                    var nodeView = view as GeometryNodeView<Mesh<V>, V>;
                    if (nodeView != null)
                    {
                        nodeView.GeometryViews.Clear();
                        foreach (var mesh in geometryViews.OfType<Mesh<V>>())
                            nodeView.GeometryViews.Add(mesh);
                    }
                    view.NeedsRecreateGeometryViews = false;
                    if (viewBase != null)
                        viewBase.NeedsUpdateGeometryViews = false;
                    if (isEnabled)
                        _geometryViews[view] = geometryViews;
                    else
                        _geometryViews.Remove(view);
                }
            }
            finally
            {
                _isBuilding = false;
            }
        }

        private static object CreateGeometryView(IGeometryViewer<V> geometryViewer, ISceneNodeView<V> view)
        {
            var meshViewer = geometryViewer as MeshViewer<V>;
            if (meshViewer != null)
                return meshViewer.Create(view);
            var textViewer = geometryViewer as TextSpriteViewerBase<V>;
            if (textViewer != null)
                return textViewer.Create(view);
            var pointViewer = geometryViewer as AstraSW.Modelling.Sharpdx.Scene.D3.Viewers.PointViewer;
            var pointView = view as ISceneNodeView<Vector3>;
            return pointViewer != null && pointView != null ? pointViewer.Create(pointView) : null;
        }
    }

    public class GeometryNodeViewer<V> : SceneNodeViewer<V> where V : struct, IVector<V, double>
    {
        public override bool IsCompatible(ISceneNode<V> sceneNode)
        {
            return base.IsCompatible(sceneNode) && sceneNode is IGeometryNode<V>;
        }

        protected override ISceneNodeView<V> DoCreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
        {
            return new GeometryNodeView<V>((IGeometryNode<V>)node, this, sceneViewer);
        }
    }

    public class TextNodeViewer<V> : SceneNodeViewer<V> where V : struct, IVector<V, double>
    {
        public override bool IsCompatible(ISceneNode<V> sceneNode)
        {
            return base.IsCompatible(sceneNode) && sceneNode is TextNode<V>;
        }
    }

    public class MeshViewer<V> : GeometryViewer<V> where V : struct, IVector<V, double>
    {
        public MeshViewer(VertexDeclaration vertexDeclaration = null)
        {
            VertexDeclaration = vertexDeclaration;
        }

        public VertexDeclaration VertexDeclaration { get; set; }

        public override bool IsCompatible(ISceneNodeView<V> sceneNodeView)
        {
            return sceneNodeView is GeometryNodeView<Mesh<V>, V> && base.IsCompatible(sceneNodeView);
        }

        public virtual Mesh<V> Create(ISceneNodeView<V> view)
        {
            var geometryView = view as GeometryNodeView<Mesh<V>, V>;
            if (geometryView == null)
                return null;
            var mesh = new Mesh<V>(geometryView.ActualMaterial, view, this, geometryView.SceneViewer, VertexDeclaration);
            return DoUpdate(geometryView.Geometry, mesh) ? mesh : null;
        }

        public virtual bool Update(Mesh<V> geometryView, ISceneNodeView<V> view)
        {
            var nodeView = view as GeometryNodeView<Mesh<V>, V>;
            return nodeView != null && DoUpdate(nodeView.Geometry, geometryView);
        }

        protected bool DoUpdate<TGeometry>(TGeometry geometry, Mesh<V> mesh)
        {
            if (geometry == null || mesh == null)
                return false;
            mesh.Geometry = geometry;
            return true;
        }
    }

    public class TextSpriteViewerBase<V> : TextItemsHost<V>, IGeometryViewer<V> where V : struct, IVector<V, double>
    {
        public Predicate<ISceneNodeView<V>> IsSuitable { get; set; }

        public virtual bool IsCompatible(ISceneNodeView<V> item)
        {
            return item != null && (IsSuitable == null || IsSuitable(item));
        }

        public TextsMesh<V> Create(ISceneNodeView<V> view)
        {
            return new TextsMesh<V>(CreateTextItems(view));
        }

        // A node's text label stands at the node's origin (meshes lie in their node's coordinates).
        protected virtual IList<TextsMesh<V>.TextItem> CreateTextItems(ISceneNodeView<V> view)
        {
            var items = new List<TextItem>();
            var textView = view as NodeTextPropertyView<V>;
            if (textView == null || string.IsNullOrEmpty(textView.Text))
                return items;
            var position = default(V);
            var host = view.SceneViewer == null ? null : view.SceneViewer.SceneViewerHost as SharpDXControl;
            items.Add(new TextItem(textView.Text, position, textView.Material, host == null ? 96d : host.DPI));
            return items;
        }
    }

    public class TextSpriteViewer<V> : TextSpriteViewerBase<V> where V : struct, IVector<V, double>
    {
        public override bool IsCompatible(ISceneNodeView<V> item)
        {
            return item is NodeTextPropertyView<V> && base.IsCompatible(item);
        }
    }

    public class TextSpriteBrushViewer<V> : BrushViewer<V> where V : struct, IVector<V, double>
    {
        public TextSpriteBrushViewer() : base("TextSprite.fx") { }
    }

    public class TextureBrushViewer<V> : BrushViewer<V> where V : struct, IVector<V, double>
    {
        public TextureBrushViewer() : base("TextureBrush.fx") { }
    }
}
