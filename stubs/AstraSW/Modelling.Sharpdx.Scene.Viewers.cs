// Stand-in for the absent vendor framework: the Direct3D scene viewer and its generic node, mesh, text and texture viewers (nothing is drawn).
using System;
using System.Collections.Generic;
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
    public class SceneViewer<V> : ISceneViewer<V> where V : struct, IVector<V, double>
    {
        public SceneViewer(ISceneViewMode<V> sceneViewMode)
        {
            SceneViewMode = sceneViewMode;
        }

        public event EventHandler RedrawRequested;

        public ISceneViewMode<V> SceneViewMode { get; set; }
        public ICameraNode<V> Camera { get; set; }
        public V Padding { get; set; }
        public Predicate<ISceneNode<V>> VisibleNodePredicate { get; set; }
        public ISceneNode<V> Scene { get; set; }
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

        // Aims a projection camera at the box's centre, fitting the sizes the modes name; Point fits none.
        public virtual void Zoom(IBoundingBox<V> boundingBox, SizeModes3D sizeModes, double aspectRatio)
        {
            var camera = Camera as ProjectionCameraNode;
            var box = boundingBox as IBoundingBox<Vector3>;
            if (camera != null && box != null)
                camera.Zoom(box, box.Center, sizeModes, aspectRatio);
        }

        public void ForceRedraw()
        {
            var handler = RedrawRequested;
            if (handler != null)
                handler(this, EventArgs.Empty);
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

        protected virtual IList<TextsMesh<V>.TextItem> CreateTextItems(ISceneNodeView<V> view)
        {
            return new List<TextItem>();
        }
    }

    public class TextSpriteViewer<V> : TextSpriteViewerBase<V> where V : struct, IVector<V, double>
    {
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
