// Stand-in for the absent vendor framework: the DXF import (a plain reader of an ASCII DXF's ENTITIES section).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AstraSW.Common.Colors;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Materials;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;

namespace AstraSW.Modelling.IO
{
    public static class Dxf
    {
        // DXF drawings are Z-up; the scene is X2-up: a quarter turn about X1 maps (x, y, z) to (x, z, -y).
        public static readonly MatrixD3 ImportMatrix = MatrixD3.Rotation(Vector3.E1, -AngleHelper.PIHalf);

        // Reads 3DFACE as a polygon, LINE as a line and LWPOLYLINE as a polyline, each a geometry node of the
        // group, in the drawing's coordinates; other entities are passed over. A file with no ENTITIES section,
        // or whose group codes or numbers do not read, throws.
        public static ISceneNode<Vector3> Read(string fileName, IMeshParameters<Vector3> meshParameters, out string name)
        {
            name = Path.GetFileNameWithoutExtension(fileName);
            var pairs = ReadPairs(fileName);
            var start = Enumerable.Range(0, pairs.Count - 1).FirstOrDefault(i => pairs[i].Code == 0 && pairs[i].Value == "SECTION" && pairs[i + 1].Code == 2 && pairs[i + 1].Value == "ENTITIES", -1);
            if (start < 0)
                throw new InvalidDataException("The file has no ENTITIES section.");
            var group = new GroupNode();
            var surfaceMaterial = new SurfaceMaterial(SurfaceModes.Both, new ColorBrush(Colors.White), meshParameters);
            var curveMaterial = new CurveMaterial(1, new ColorBrush(Colors.Black), null, meshParameters);
            int i = start + 2;
            while (i < pairs.Count && !(pairs[i].Code == 0 && pairs[i].Value == "ENDSEC"))
            {
                var type = pairs[i].Value;
                int end = i + 1;
                while (end < pairs.Count && pairs[end].Code != 0)
                    end++;
                var entity = pairs.GetRange(i + 1, end - i - 1);
                switch (type)
                {
                    case "3DFACE":
                        var corners = new List<Vector3>();
                        foreach (var corner in new[] { 0, 1, 2, 3 }.Select(k => Point(entity, 10 + k, 0)))
                            if (!corners.Any(c => (c - corner).Length < 1e-12))
                                corners.Add(corner);
                        group.Children.Add(new GeometryNode<Polygon>(new Polygon(corners), surfaceMaterial));
                        break;
                    case "LINE":
                        group.Children.Add(new GeometryNode<Line>(new Line(Point(entity, 10, 0), Point(entity, 11, 0)), curveMaterial));
                        break;
                    case "LWPOLYLINE":
                        var elevation = Number(entity, 38, 0);
                        var points = new List<Vector3>();
                        for (int k = 0; k < entity.Count; k++)
                            if (entity[k].Code == 10)
                                points.Add(new Vector3(ToDouble(entity[k].Value), entity.Skip(k + 1).TakeWhile(p => p.Code != 10).Where(p => p.Code == 20).Select(p => ToDouble(p.Value)).FirstOrDefault(), elevation));
                        if ((((int)Number(entity, 70, 0)) & 1) == 1 && points.Count > 0)
                            points.Add(points[0]);
                        group.Children.Add(new GeometryNode<Polyline>(new Polyline(points), curveMaterial));
                        break;
                }
                i = end;
            }
            return group;
        }

        private static List<(int Code, string Value)> ReadPairs(string fileName)
        {
            var lines = File.ReadAllLines(fileName);
            var pairs = new List<(int Code, string Value)>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
                pairs.Add((int.Parse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture), lines[i + 1].Trim()));
            return pairs;
        }

        // The point of the codes code, code + 10 and code + 20 (x, y, z).
        private static Vector3 Point(List<(int Code, string Value)> entity, int code, double missing)
        {
            return new Vector3(Number(entity, code, missing), Number(entity, code + 10, missing), Number(entity, code + 20, missing));
        }

        private static double Number(List<(int Code, string Value)> entity, int code, double missing)
        {
            var index = entity.FindIndex(p => p.Code == code);
            return index < 0 ? missing : ToDouble(entity[index].Value);
        }

        private static double ToDouble(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
