// Stand-in for the absent vendor framework: the 3D isoline view of a node group (isolines over a triangle mesh of the group's points).
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.Views;

namespace AstraSW.Modelling.Sharpdx.Scene.D3.Views
{
    public class NodesToIsolinesView : GeometryNodeView<Vector3>
    {
        private double[] _isoValues;
        private IGeometry<Vector3> _isolines;

        public NodesToIsolinesView(ISceneNode<Vector3> group, IMaterial<Vector3> material, Func<ISceneNode<Vector3>, double> valueGetter, Predicate<ISceneNode<Vector3>> childPredicate, double[] isoValues, ISceneNodeViewer<Vector3> sceneNodeViewer, ISceneViewer<Vector3> sceneViewer)
            : base(group, sceneNodeViewer, sceneViewer)
        {
            ActualMaterial = material;
            ValueGetter = valueGetter;
            ChildPredicate = childPredicate;
            _isoValues = isoValues;
        }

        public Func<ISceneNode<Vector3>, double> ValueGetter { get; private set; }
        public Predicate<ISceneNode<Vector3>> ChildPredicate { get; private set; }
        public bool IsGeometryValid { get; private set; }

        public double[] IsoValues
        {
            get { return _isoValues; }
            set
            {
                _isoValues = value;
                InvalidateGeometry();
            }
        }

        // The isolines of the iso values, in the group's coordinates; the channel "IsoValues" holds each line's value.
        public override IGeometry<Vector3> Geometry
        {
            get
            {
                if (!IsGeometryValid)
                {
                    _isolines = CreateIsolines();
                    IsGeometryValid = true;
                }
                return _isolines;
            }
        }

        public void InvalidateGeometry()
        {
            IsGeometryValid = false;
            _isolines = null;
            InvalidateGeometryViews(false);
        }

        // A Delaunay triangulation of the points, seen along the axis in which they spread least; the mesh
        // keeps the points in their order, so index i is points[i].
        protected virtual TriangleMesh CreateTriangleMesh(List<Vector3> points)
        {
            var mesh = new TriangleMesh();
            foreach (var point in points)
                mesh.Points.Add(point);
            if (points.Count < 3)
                return mesh;
            var extents = new Func<Vector3, double>[] { p => p.X1, p => p.X2, p => p.X3 }.Select(c => points.Max(c) - points.Min(c)).ToArray();
            var drop = Array.IndexOf(extents, extents.Min());
            var uv = points.Select(p => drop == 0 ? new Vector2(p.X2, p.X3) : drop == 1 ? new Vector2(p.X1, p.X3) : new Vector2(p.X1, p.X2)).ToList();
            var size = System.Math.Max(extents.Max(), 1) * 100;
            var minU = uv.Min(p => p.X1);
            var minV = uv.Min(p => p.X2);
            uv.Add(new Vector2(minU - size, minV - size));
            uv.Add(new Vector2(minU + 2 * size, minV - size));
            uv.Add(new Vector2(minU - size, minV + 2 * size));
            var triangles = new List<int[]> { new[] { points.Count, points.Count + 1, points.Count + 2 } };
            for (int i = 0; i < points.Count; i++)
            {
                if (Enumerable.Range(0, i).Any(j => (uv[j] - uv[i]).Length < 1e-9))
                    continue;
                var bad = triangles.Where(t => InCircumcircle(uv[t[0]], uv[t[1]], uv[t[2]], uv[i])).ToList();
                var edges = bad.SelectMany(t => new[] { new[] { t[0], t[1] }, new[] { t[1], t[2] }, new[] { t[2], t[0] } }).ToList();
                var border = edges.Where(e => edges.Count(o => o[0] == e[1] && o[1] == e[0]) == 0).ToList();
                triangles.RemoveAll(bad.Contains);
                triangles.AddRange(border.Select(e => new[] { e[0], e[1], i }));
            }
            foreach (var t in triangles.Where(t => t.All(i => i < points.Count)))
                mesh.ChildrenIndexes.Add(new TriangleIndex(t[0], t[1], t[2]));
            return mesh;
        }

        private static bool InCircumcircle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
        {
            double ax = a.X1 - p.X1, ay = a.X2 - p.X2, bx = b.X1 - p.X1, by = b.X2 - p.X2, cx = c.X1 - p.X1, cy = c.X2 - p.X2;
            var det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            var orientation = (b.X1 - a.X1) * (c.X2 - a.X2) - (b.X2 - a.X2) * (c.X1 - a.X1);
            return orientation > 0 ? det > 1e-12 : det < -1e-12;
        }

        // Each iso value crosses a triangle's edges where the values at its ends lie on both sides of it; the
        // crossings of neighbouring triangles share an edge, so they chain into polylines.
        private IGeometry<Vector3> CreateIsolines()
        {
            if (SceneNode == null || ValueGetter == null || _isoValues == null || _isoValues.Length == 0)
                return null;
            var nodes = SceneNode.AllChildren().Where(n => ChildPredicate == null || ChildPredicate(n)).ToList();
            var points = new List<Vector3>();
            foreach (var node in nodes)
            {
                var position = Vector3.Zero;
                if (node.GlobalTransformation != null)
                    node.GlobalTransformation.TransformPoint(ref position);
                if (SceneNode.InverseGlobalTransformation != null)
                    SceneNode.InverseGlobalTransformation.TransformPoint(ref position);
                points.Add(position);
            }
            var values = nodes.Select(ValueGetter).ToList();
            var mesh = CreateTriangleMesh(points);
            if (mesh == null)
                return null;
            var isolines = new PolylineMesh();
            var isoValues = new List<double>();
            foreach (var isoValue in _isoValues)
            {
                var crossings = new Dictionary<Tuple<int, int>, Vector3>();
                var links = new Dictionary<Tuple<int, int>, List<Tuple<int, int>>>();
                foreach (var t in mesh.ChildrenIndexes)
                {
                    var corners = new[] { t.Index1, t.Index2, t.Index3 };
                    if (corners.Any(i => i >= values.Count || double.IsNaN(values[i])))
                        continue;
                    var cut = new List<Tuple<int, int>>();
                    for (int k = 0; k < 3; k++)
                    {
                        int a = corners[k], b = corners[(k + 1) % 3];
                        if ((values[a] >= isoValue) == (values[b] >= isoValue))
                            continue;
                        var key = Tuple.Create(System.Math.Min(a, b), System.Math.Max(a, b));
                        crossings[key] = mesh.Points[a] + (mesh.Points[b] - mesh.Points[a]) * ((isoValue - values[a]) / (values[b] - values[a]));
                        cut.Add(key);
                    }
                    if (cut.Count != 2)
                        continue;
                    Link(links, cut[0], cut[1]);
                    Link(links, cut[1], cut[0]);
                }
                var open = links.Keys.Where(k => links[k].Count == 1);
                foreach (var start in open.Concat(links.Keys).ToList())
                {
                    if (!links.ContainsKey(start))
                        continue;
                    var line = new List<Vector3> { crossings[start] };
                    var current = start;
                    while (links.ContainsKey(current) && links[current].Count > 0)
                    {
                        var next = links[current][0];
                        links[current].Remove(next);
                        links[next].Remove(current);
                        if (links[current].Count == 0)
                            links.Remove(current);
                        current = next;
                        if ((crossings[current] - line[line.Count - 1]).Length > 1e-12)
                            line.Add(crossings[current]);
                    }
                    links.Remove(current);
                    if (line.Count < 2)
                        continue;
                    isolines.AddPolyline(line);
                    isoValues.Add(isoValue);
                }
            }
            if (isolines.ChildrenCount == 0)
                return null;
            isolines.SetChildrenChannel<double>("IsoValues", isoValues);
            return isolines;
        }

        private static void Link(Dictionary<Tuple<int, int>, List<Tuple<int, int>>> links, Tuple<int, int> from, Tuple<int, int> to)
        {
            List<Tuple<int, int>> list;
            if (!links.TryGetValue(from, out list))
                links[from] = list = new List<Tuple<int, int>>();
            list.Add(to);
        }
    }
}
