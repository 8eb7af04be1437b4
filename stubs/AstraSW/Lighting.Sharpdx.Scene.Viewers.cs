// Stand-in for the absent vendor framework: illumination-shaded node, geometry and brush viewers (nothing is drawn).
using AstraSW.Lighting.Materials;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Sharpdx.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.Views;

namespace AstraSW.Lighting.Sharpdx.Scene.Viewers
{
    public class IlluminatedNodeViewer : GeometryNodeViewer<Vector3>
    {
        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
        {
            var geometryNode = sceneNode as IGeometryNode<Vector3>;
            return base.IsCompatible(sceneNode) && geometryNode != null && geometryNode.Material is IlluminationMaterial;
        }
    }

    public class IlluminatedGeometryViewer : MeshViewer<Vector3>
    {
        public override bool IsCompatible(ISceneNodeView<Vector3> sceneNodeView)
        {
            var geometryView = sceneNodeView as GeometryNodeView<Vector3>;
            return base.IsCompatible(sceneNodeView) && geometryView != null && geometryView.ActualMaterial is IlluminationMaterial;
        }
    }

    public class IlluminatedMeshViewer : BrushViewer<Vector3>
    {
        public IlluminatedMeshViewer(int valueIndex, bool useColors)
            : base("IlluminatedMesh.fx")
        {
            ValueIndex = valueIndex;
            UseColors = useColors;
        }

        public int ValueIndex { get; private set; }
        public bool UseColors { get; private set; }
        public Vector3 MinValue { get; set; }
        public Vector3 MaxValue { get; set; }
    }

    public class LightBrushViewer : BrushViewer<Vector3>
    {
        public LightBrushViewer() : base("LightBrush.fx") { }
    }
}
