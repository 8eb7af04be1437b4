// Stand-in for the absent vendor framework: the 3D scene viewer, the default scene viewer control, and 3D geometry and brush viewers (nothing is drawn).
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Sharpdx.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.Views;
using AstraSW.Modelling.Sharpdx.Views;
using AstraSW.Modelling.WPF.Scene;

namespace AstraSW.Modelling.Sharpdx.Scene.D3.Viewers
{
    public class SceneViewer : AstraSW.Modelling.Sharpdx.Scene.Viewers.SceneViewer<Vector3>
    {
        public SceneViewer(ISceneViewMode<Vector3> sceneViewMode) : base(sceneViewMode) { }
    }

    public class DefaultSceneViewer : AstraSW.Modelling.WPF.Scene.SceneViewer<Vector3>
    {
        public DefaultSceneViewer(bool isStatic = false)
        {
            IsStatic = isStatic;
        }

        public bool IsStatic { get; private set; }
        public ISceneNode<Vector2> CursorNode { get; private set; }

        public void AddRenderWindow()
        {
            if (CurrentRenderWindow != null)
                return;
            CursorNode = CreateDefaultCursorNode();
            AddRenderWindow(CreateRenderWindow());
        }

        protected virtual RenderWindow<Vector3> CreateRenderWindow()
        {
            return new RenderWindow<Vector3>(new SharpDXControl(), new SceneViewer(SceneViewMode), new AstraSW.Modelling.Sharpdx.Scene.D2.Viewers.SceneViewer(SceneViewMode2D));
        }

        protected virtual ISceneNode<Vector2> CreateDefaultCursorNode()
        {
            return new SceneNode<Vector2>();
        }
    }

    public class PointViewer : GeometryViewer<Vector3>
    {
        public override bool IsCompatible(ISceneNodeView<Vector3> item)
        {
            return base.IsCompatible(item) && GetMaterial(item) != null;
        }

        // The point's mesh: the view's material at the node's origin (meshes lie in their node's coordinates).
        public virtual Mesh<Vector3> Create(ISceneNodeView<Vector3> view)
        {
            var material = GetMaterial(view);
            return material == null ? null : new Mesh<Vector3>(material, view, this, view.SceneViewer, null) { Geometry = Vector3.Zero };
        }

        protected virtual PointMaterial<Vector3> GetMaterial(ISceneNodeView<Vector3> view)
        {
            var geometryView = view as GeometryNodeView<Vector3>;
            return geometryView == null ? null : geometryView.ActualMaterial as PointMaterial<Vector3>;
        }
    }

    public class FilledGeometryViewer : MeshViewer<Vector3>
    {
        public FilledGeometryViewer() { }

        public FilledGeometryViewer(VertexDeclaration vertexDeclaration) : base(vertexDeclaration) { }
    }

    public class WireGeometryViewer : MeshViewer<Vector3>
    {
    }

    public class SimpleWireGeometryViewer : MeshViewer<Vector3>
    {
    }

    public class ColorStrokeViewer : BrushViewer<Vector3>
    {
        public ColorStrokeViewer() : base("ColorStroke.fx") { }
    }

    public class ColorSimpleStrokeViewer : BrushViewer<Vector3>
    {
        public ColorSimpleStrokeViewer() : base("ColorSimpleStroke.fx") { }
    }

    public class PointSpriteViewer : BrushViewer<Vector3>
    {
        public PointSpriteViewer() : base("PointSprite.fx") { }
    }
}
