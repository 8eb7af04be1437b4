// Stand-in for the absent vendor framework: uniform meshers for 2D parametric curves and surfaces.
using System.Collections.Generic;

namespace AstraSW.Math.LinearAlgebra.Geometry.D2
{
    public class UniformParametricCurveMesher : ICurveMesher<Vector2>
    {
        public UniformParametricCurveMesher(double step)
        {
            Step = step;
        }

        public double Step { get; }
        public IList<Vector2> Mesh(IParametricCurve<Vector2> curve) => UniformMeshing.Curve(curve, Step);
    }

    public class UniformParametricSurfaceMesher : ISurfaceMesher<Vector2>
    {
        public UniformParametricSurfaceMesher(double step, bool doubleSided)
        {
            Step = step;
            DoubleSided = doubleSided;
        }

        public double Step { get; }
        public bool DoubleSided { get; }
        public void Mesh(IParametricSurface<Vector2> surface, IList<Vector2> points, IList<int> triangleIndexes) =>
            UniformMeshing.Surface(surface, Step, DoubleSided, points, triangleIndexes);
    }
}
