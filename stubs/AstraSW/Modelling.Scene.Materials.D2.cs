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
    }

    public class CurveMaterial : CurveMaterial<Vector2>
    {
        public CurveMaterial()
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
