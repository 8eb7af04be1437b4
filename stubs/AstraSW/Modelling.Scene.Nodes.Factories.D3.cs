// Stand-in for the absent vendor framework: the 3D grid node factory (items laid out in the X1-X3 plane).
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;

namespace AstraSW.Modelling.Scene.Nodes.Factories.D3
{
    public class GridNodeFactory : GridNodeFactory<Vector3>
    {
        protected override ITransformation<Vector3, double> CreateTransformation(double x, double y)
        {
            return MatrixD3.Translation(new Vector3(x, 0, y));
        }

        public new class Activator : GridNodeFactory<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new GridNodeFactory();
            }
        }
    }
}
