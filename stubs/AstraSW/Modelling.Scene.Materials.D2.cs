// Stand-in for the absent vendor framework: the 2D (Vector2) surface, curve and text materials.
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Materials;

namespace AstraSW.Modelling.Scene.Materials.D2
{
    public class SurfaceMaterial : SurfaceMaterial<Vector2>
    {
        public SurfaceMaterial()
        {
        }

        public SurfaceMaterial(SurfaceModes mode, Brush fill, IMeshParameters<Vector2> meshParameters)
            : base(mode, fill, meshParameters)
        {
        }
    }

    public class CurveMaterial : CurveMaterial<Vector2>
    {
        public CurveMaterial()
        {
        }

        public CurveMaterial(double thickness, Brush fill, CurveDashStyle dashStyle, IMeshParameters<Vector2> meshParameters)
            : base(thickness, fill, dashStyle, meshParameters)
        {
        }
    }

    public class TextMaterial : TextMaterial<Vector2>
    {
        public TextMaterial()
        {
        }

        public TextMaterial(string fontFamily, double size)
            : base(fontFamily, size)
        {
        }
    }
}
