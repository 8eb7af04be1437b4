// Stand-in for the absent vendor framework: the dynamic property that holds a scene node's illuminated mesh.
using AstraSW.Common.Collections;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;

namespace AstraSW.Lighting.Scene.Nodes
{
    public static class Helper
    {
        public static readonly DynamicProperty IlluminatedMeshProperty = DynamicProperty.Register<object>("IlluminatedMesh", typeof(SceneNode<Vector3>), null);

    }
}
