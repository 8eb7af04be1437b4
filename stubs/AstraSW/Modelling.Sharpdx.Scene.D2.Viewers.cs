// Stand-in for the absent vendor framework: the 2D scene viewer and 2D geometry and brush viewers (nothing is drawn).
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Views;

namespace AstraSW.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class SceneViewer : SceneViewer<Vector2>
    {
        public SceneViewer(ISceneViewMode<Vector2> sceneViewMode) : base(sceneViewMode) { }
    }

    public class FilledGeometryViewer : MeshViewer<Vector2>
    {
        public FilledGeometryViewer() { }
    }

    public class WireGeometryViewer : MeshViewer<Vector2>
    {
    }

    public class SimpleWireGeometryViewer : MeshViewer<Vector2>
    {
    }

    public class ColorStrokeViewer : BrushViewer<Vector2>
    {
        public ColorStrokeViewer() : base("ColorStroke.fx") { }
    }

    public class ColorSimpleStrokeViewer : BrushViewer<Vector2>
    {
        public ColorSimpleStrokeViewer() : base("ColorSimpleStroke.fx") { }
    }
}
