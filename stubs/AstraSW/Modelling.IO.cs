// Stand-in for the absent vendor framework: the DXF import entry points (reading the format is not part of the stand-in).
using System;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Scene.Nodes;

namespace AstraSW.Modelling.IO
{
    public static class Dxf
    {
        // DXF drawings are Z-up; the scene is X2-up: a quarter turn about X1 maps (x, y, z) to (x, z, -y).
        public static readonly MatrixD3 ImportMatrix = MatrixD3.Rotation(Vector3.E1, -AngleHelper.PIHalf);

        public static ISceneNode<Vector3> Read(string fileName, IMeshParameters<Vector3> meshParameters, out string name)
        {
            name = System.IO.Path.GetFileNameWithoutExtension(fileName);
            throw new NotSupportedException("Reading DXF files is not part of the stand-in framework.");
        }
    }
}
