// Stand-in for the absent vendor framework: 3D planes, lines, polylines, triangles, meshes, meshers and mesh algorithms.
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Math.LinearAlgebra.Geometry.Channels;
using AstraSW.Modelling.Scene.Nodes;

namespace AstraSW.Math.LinearAlgebra.Geometry.D3
{
    public interface IGeometry : IGeometry<Vector3> { }

    public interface IPlanarGeometry : IGeometry<Vector3>
    {
        Plane Plane { get; }
    }

    public class Plane : ICloneable
    {
        public Plane(Vector3 position, Vector3 normal)
        {
            Position = position;
            Normal = normal.Normalized;
        }

        public Vector3 Position { get; }
        public Vector3 Normal { get; }

        // Newell's method; a degenerate outline gives a NaN normal.
        public static Plane FromPoints(IList<Vector3> points)
        {
            var n = Vector3.Zero;
            for (int i = 0; i < points.Count; i++)
            {
                var a = points[i];
                var b = points[(i + 1) % points.Count];
                n += new Vector3((a.X2 - b.X2) * (a.X3 + b.X3), (a.X3 - b.X3) * (a.X1 + b.X1), (a.X1 - b.X1) * (a.X2 + b.X2));
            }
            return new Plane(points.Count == 0 ? Vector3.Zero : points.Centroid(), n.Length < 1e-15 ? Vector3.NaN : n);
        }

        public double SignedDistance(Vector3 point) => (point - Position).DotProduct(Normal);
        public Vector3 Project(Vector3 point) => point - Normal * SignedDistance(point);
        public object Clone() => new Plane(Position, Normal);
        public override string ToString() => Position + " n " + Normal;
    }

    public struct LineIntersection
    {
        public LineIntersection(Vector3 point, double parameter)
        {
            Point = point;
            Parameter = parameter;
        }

        public Vector3 Point { get; }
        public double Parameter { get; }
    }

    public struct TriangleIndex
    {
        public TriangleIndex(int index1, int index2, int index3)
        {
            Index1 = index1;
            Index2 = index2;
            Index3 = index3;
        }

        public int Index1 { get; set; }
        public int Index2 { get; set; }
        public int Index3 { get; set; }
    }

    // Base of the small point-based shapes below: transforms apply directly to the points.
    public abstract class PointsGeometry : IGeometry
    {
        public abstract IList<Vector3> Points { get; }
        public virtual bool IsValid => Points.Count >= 2 && !Points.Any(p => p.IsNaN());
        public IBoundingBox<Vector3> BoundingBox => Geometry.BoundingBox.FromPoints(Points);
        public IBoundingSphere<Vector3> BoundingSphere => BoundingBox.BoundingSphere;
        public IBoundingRegion<Vector3> BoundingRegion => BoundingBox;
        public void Transform(ITransformation<Vector3, double> transformation)
        {
            if (transformation == null) return;
            for (int i = 0; i < Points.Count; i++) Points[i] = transformation.TransformPoint(Points[i]);
        }
        public abstract object Clone();
    }

    public class Line : PointsGeometry, ICurve<Vector3>, IParametricCurve<Vector3>
    {
        private readonly Vector3[] _points = new Vector3[2];

        public Line() { }

        public Line(Vector3 start, Vector3 direction)
        {
            _points[0] = start;
            _points[1] = start + direction;
        }

        public static Line FromPoints(Vector3 start, Vector3 end) => new Line(start, end - start);

        public override IList<Vector3> Points => _points;
        public Vector3 Start { get => _points[0]; set => _points[0] = value; }
        public Vector3 End { get => _points[1]; set => _points[1] = value; }
        public Vector3 Direction => End - Start;
        public double Length => Direction.Length;
        public override bool IsValid => base.IsValid && Length > 0;
        public Vector3 Point(double t) => Start + Direction * t;
        public override object Clone() => FromPoints(Start, End);
        public override string ToString() => Start + " -> " + End;
    }

    public class Polyline : PointsGeometry, ICurve<Vector3>, IParametricCurve<Vector3>
    {
        private readonly List<Vector3> _points;

        public Polyline() : this(Enumerable.Empty<Vector3>()) { }

        public Polyline(IEnumerable<Vector3> points, bool isClosed = false)
        {
            _points = points.ToList();
            IsClosed = isClosed;
        }

        public override IList<Vector3> Points => _points;
        public bool IsClosed { get; set; }

        public IEnumerable<Line> Segments
        {
            get
            {
                for (int i = 0; i + 1 < _points.Count; i++) yield return Line.FromPoints(_points[i], _points[i + 1]);
                if (IsClosed && _points.Count > 2) yield return Line.FromPoints(_points[_points.Count - 1], _points[0]);
            }
        }

        public double Length => Segments.Sum(s => s.Length);

        public Vector3 Point(double t)
        {
            var target = Length * System.Math.Max(0, System.Math.Min(1, t));
            double walked = 0;
            Line last = null;
            foreach (var s in Segments)
            {
                last = s;
                if (walked + s.Length >= target && s.Length > 0) return s.Point((target - walked) / s.Length);
                walked += s.Length;
            }
            return last?.End ?? (_points.Count > 0 ? _points[0] : Vector3.NaN);
        }

        public override object Clone() => new Polyline(_points, IsClosed);
    }

    public class Triangle : PointsGeometry, ISurface<Vector3>, IPlanarGeometry, IParametricSurface<Vector3>
    {
        private readonly Vector3[] _points = new Vector3[3];

        public Triangle() { }

        public Triangle(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            _points[0] = point1;
            _points[1] = point2;
            _points[2] = point3;
        }

        public override IList<Vector3> Points => _points;
        public Vector3 Point1 { get => _points[0]; set => _points[0] = value; }
        public Vector3 Point2 { get => _points[1]; set => _points[1] = value; }
        public Vector3 Point3 { get => _points[2]; set => _points[2] = value; }
        public Vector3 NormalVector => (Point2 - Point1).CrossProduct(Point3 - Point1);
        public double Area => NormalVector.Length / 2;
        public override bool IsValid => base.IsValid && Area > 0;
        public Plane Plane => new Plane(Point1, NormalVector);

        public IEnumerable<Line> Segments
        {
            get
            {
                yield return Line.FromPoints(Point1, Point2);
                yield return Line.FromPoints(Point2, Point3);
                yield return Line.FromPoints(Point3, Point1);
            }
        }

        // u runs from Point1 towards Point2, v collapses that edge towards Point3.
        public Vector3 Point(Vector2 uv) => Point1 + (Point2 - Point1) * (uv.X1 * (1 - uv.X2)) + (Point3 - Point1) * uv.X2;
        public Vector3 Normal(bool normalize, Vector2 uv) => normalize ? NormalVector.Normalized : NormalVector;
        public override object Clone() => new Triangle(Point1, Point2, Point3);
    }

    public class PolylineMesh : AbstractMesh<Vector3>, ICurve<Vector3>, IGeometry, IMeshable<ICurveMeshParameters<Vector3>, Vector3>
    {
        private List<int[]> _childrenIndexes = new List<int[]>();

        public PolylineMesh() { }

        public PolylineMesh(IEnumerable<IEnumerable<Vector3>> polylines)
        {
            foreach (var p in polylines) AddPolyline(p);
        }

        public IList<int[]> ChildrenIndexes => _childrenIndexes;
        public override int ChildrenCount => _childrenIndexes.Count;
        public override bool IsValid => _childrenIndexes.Count > 0 && _childrenIndexes.All(c => c.Length >= 2);

        public Polyline this[int index] => new Polyline(_childrenIndexes[index].Select(i => Points[i]));

        public void AddPolyline(IEnumerable<Vector3> points)
        {
            var start = Points.Count;
            foreach (var p in points) Points.Add(p);
            _childrenIndexes.Add(Enumerable.Range(start, Points.Count - start).ToArray());
            OnGeometryChanged("Children");
        }

        public IEnumerable<Line> Segments
        {
            get
            {
                for (int i = 0; i < ChildrenCount; i++)
                    foreach (var s in this[i].Segments) yield return s;
            }
        }

        protected override void DoRemoveChild(int index) => _childrenIndexes.RemoveAt(index);
        protected override IBoundingBox<Vector3> GetLocalBoundingBox() => Geometry.BoundingBox.FromPoints(Points);
        public IGeometry<Vector3> CreateMesh(ICurveMeshParameters<Vector3> parameters) => (IGeometry<Vector3>)Clone();

        protected override void CloneContentsInto(GeometryWithTransformation<Vector3> clone)
        {
            base.CloneContentsInto(clone);
            ((PolylineMesh)clone)._childrenIndexes = _childrenIndexes.Select(c => (int[])c.Clone()).ToList();
        }
    }

    public class PolygonMesh : AbstractSurfaceMesh<Vector3>, IGeometry
    {
        private List<int[]> _childrenIndexes = new List<int[]>();

        public PolygonMesh() { }

        public PolygonMesh(IEnumerable<IEnumerable<Vector3>> polygons)
        {
            foreach (var p in polygons) AddPolygon(p);
        }
        public override int ChildrenCount => _childrenIndexes.Count;

        public IList<Vector3> this[int index] => _childrenIndexes[index].Select(i => Points[i]).ToList();

        public void AddPolygon(IEnumerable<Vector3> points)
        {
            var start = Points.Count;
            foreach (var p in points) Points.Add(p);
            _childrenIndexes.Add(Enumerable.Range(start, Points.Count - start).ToArray());
            OnGeometryChanged("Children");
        }

        public void ReplacePolygon(int index, IEnumerable<IEnumerable<Vector3>> pieces)
        {
            var replacement = new List<int[]>();
            foreach (var piece in pieces)
            {
                var start = Points.Count;
                foreach (var p in piece) Points.Add(p);
                replacement.Add(Enumerable.Range(start, Points.Count - start).ToArray());
            }
            _childrenIndexes.RemoveAt(index);
            _childrenIndexes.InsertRange(index, replacement);
            OnGeometryChanged("Children");
        }

        protected override void DoRemoveChild(int index) => _childrenIndexes.RemoveAt(index);
        protected override IBoundingBox<Vector3> GetLocalBoundingBox() => Geometry.BoundingBox.FromPoints(_childrenIndexes.SelectMany(c => c).Select(i => Points[i]));

        public override TriangleMesh ToTriangles(ISurfaceMeshParameters<Vector3> parameters)
        {
            var result = new TriangleMesh();
            foreach (var p in Points) result.Points.Add(p);
            for (int c = 0; c < _childrenIndexes.Count; c++)
            {
                foreach (var t in Helper.EarClip(this[c]))
                {
                    result.ChildrenIndexes.Add(new TriangleIndex(_childrenIndexes[c][t.Index1], _childrenIndexes[c][t.Index2], _childrenIndexes[c][t.Index3]));
                }
            }
            result.Transformation = Transformation;
            return result;
        }

        protected override void CloneContentsInto(GeometryWithTransformation<Vector3> clone)
        {
            base.CloneContentsInto(clone);
            ((PolygonMesh)clone)._childrenIndexes = _childrenIndexes.Select(c => (int[])c.Clone()).ToList();
        }
    }

    public class TriangleMesh : AbstractSurfaceMesh<Vector3>, IGeometry
    {
        private List<TriangleIndex> _childrenIndexes = new List<TriangleIndex>();

        public IList<TriangleIndex> ChildrenIndexes => _childrenIndexes;
        public override int ChildrenCount => _childrenIndexes.Count;

        // A detached copy of the triangle; changing it does not change the mesh.
        public Triangle this[int index]
        {
            get
            {
                var t = _childrenIndexes[index];
                return new Triangle(Points[t.Index1], Points[t.Index2], Points[t.Index3]);
            }
        }

        public void AddTriangle(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            var start = Points.Count;
            Points.Add(point1);
            Points.Add(point2);
            Points.Add(point3);
            _childrenIndexes.Add(new TriangleIndex(start, start + 1, start + 2));
            OnGeometryChanged("Children");
        }

        public IEnumerable<Triangle> Triangles => Enumerable.Range(0, ChildrenCount).Select(i => this[i]);

        protected override void DoRemoveChild(int index) => _childrenIndexes.RemoveAt(index);
        protected override IBoundingBox<Vector3> GetLocalBoundingBox() => Geometry.BoundingBox.FromPoints(_childrenIndexes.SelectMany(t => new[] { t.Index1, t.Index2, t.Index3 }).Select(i => Points[i]));
        public override TriangleMesh ToTriangles(ISurfaceMeshParameters<Vector3> parameters) => (TriangleMesh)Clone();

        protected override void CloneContentsInto(GeometryWithTransformation<Vector3> clone)
        {
            base.CloneContentsInto(clone);
            ((TriangleMesh)clone)._childrenIndexes = new List<TriangleIndex>(_childrenIndexes);
        }
    }

    public abstract class CornerShape : GeometryWithTransformation<Vector3>
    {
        public enum Corner
        {
            LeftBottom,
            RightBottom,
            RightTop,
            LeftTop,
            SW = LeftBottom,
            SE = RightBottom,
            NE = RightTop,
            NW = LeftTop,
        }
    }

    // Shape kinds; the modelling shapes of the same names are built on them.
    public abstract class Rectangle : GeometryWithTransformation<Vector3> { }
    public abstract class Ellipse : GeometryWithTransformation<Vector3> { }
    public abstract class Cuboid : GeometryWithTransformation<Vector3> { }
    public abstract class Cylinder : GeometryWithTransformation<Vector3> { }
    public abstract class Ellipsoid : GeometryWithTransformation<Vector3> { }
    public abstract class ExtrudedGeometryVector : GeometryWithTransformation<Vector3> { }
    public abstract class LShape : CornerShape { }
    public abstract class SlantCornerShape : CornerShape { }

    public class UniformParametricCurveMesher : ICurveMesher<Vector3>
    {
        public UniformParametricCurveMesher(double step)
        {
            Step = step;
        }

        public double Step { get; }
        public IList<Vector3> Mesh(IParametricCurve<Vector3> curve) => UniformMeshing.Curve(curve, Step);
    }

    public class UniformParametricSurfaceMesher : ISurfaceMesher<Vector3>
    {
        public UniformParametricSurfaceMesher(double step, bool doubleSided)
        {
            Step = step;
            DoubleSided = doubleSided;
        }

        public double Step { get; }
        public bool DoubleSided { get; }
        public void Mesh(IParametricSurface<Vector3> surface, IList<Vector3> points, IList<int> triangleIndexes) =>
            UniformMeshing.Surface(surface, Step, DoubleSided, points, triangleIndexes);
    }

    public static class Helper
    {
        public static readonly SurfaceMeshParameters<Vector3> DefaultMeshParameters = new SurfaceMeshParameters<Vector3>(
            new UniformParametricCurveMesher(0.1),
            new UniformParametricSurfaceMesher(0.1, false),
            new ChannelSetDeclaration<Vector3>(CommonChannels<Vector3>.Position, CommonChannels.PolygonNormal),
            new ChannelSetDeclaration<Vector3>(CommonChannels<Vector3>.Position, CommonChannels.Normal));

        private const double Epsilon = 1e-9;

        public static PolygonMesh ToPolygons(this IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable, ISurfaceMeshParameters<Vector3> parameters)
        {
            var mesh = meshable.CreateMesh(parameters ?? DefaultMeshParameters);
            switch (mesh)
            {
                case PolygonMesh polygons:
                    return polygons;
                case TriangleMesh triangles:
                    var result = new PolygonMesh(triangles.Triangles.Select(t => t.Points));
                    result.Transformation = triangles.Transformation;
                    return result;
                default:
                    return mesh == null ? null : ToPolygonMesh(Triangulate(mesh, parameters));
            }
        }

        private static PolygonMesh ToPolygonMesh(TriangleMesh triangles) =>
            triangles == null ? null : new PolygonMesh(triangles.Triangles.Select(t => t.Points));

        // Triangles of a geometry in the coordinates the geometry is placed in (its Transformation applied).
        public static TriangleMesh Triangulate(this IGeometry<Vector3> geometry, ISurfaceMeshParameters<Vector3> parameters = null)
        {
            parameters = parameters ?? DefaultMeshParameters;
            TriangleMesh result;
            switch (geometry)
            {
                case null:
                    return null;
                case TriangleMesh triangles:
                    result = (TriangleMesh)triangles.Clone();
                    break;
                case AbstractSurfaceMesh<Vector3> surfaceMesh:
                    result = surfaceMesh.ToTriangles(parameters) as TriangleMesh;
                    break;
                case Triangle triangle:
                    result = new TriangleMesh();
                    result.AddTriangle(triangle.Point1, triangle.Point2, triangle.Point3);
                    break;
                case IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable:
                    var mesh = meshable.CreateMesh(parameters);
                    return ReferenceEquals(mesh, geometry) ? null : Triangulate(mesh, parameters);
                case IParametricSurface<Vector3> surface:
                    result = new TriangleMesh();
                    var indexes = new List<int>();
                    parameters.SurfaceMesher.Mesh(surface, result.Points, indexes);
                    for (int i = 0; i + 2 < indexes.Count; i += 3) result.ChildrenIndexes.Add(new TriangleIndex(indexes[i], indexes[i + 1], indexes[i + 2]));
                    return result;
                case IGeometryWithBorder<ISurface<Vector3>, Vector3> solid:
                    result = new TriangleMesh();
                    foreach (var border in solid.Border)
                    {
                        var part = Triangulate(border, parameters);
                        if (part == null) continue;
                        foreach (var t in part.Triangles) result.AddTriangle(t.Point1, t.Point2, t.Point3);
                    }
                    return result;
                default:
                    return null;
            }
            if (result != null) result.ApplyTransformation();
            return result;
        }

        // Straight segments of a curve in its placed coordinates.
        public static IEnumerable<Line> Segments(this ICurve<Vector3> curve, ICurveMeshParameters<Vector3> parameters = null)
        {
            switch (curve)
            {
                case Line line:
                    return new[] { line };
                case Polyline polyline:
                    return polyline.Segments;
                case PolylineMesh mesh:
                    var placed = (PolylineMesh)mesh.Clone();
                    placed.ApplyTransformation();
                    return placed.Segments.ToList();
                case IMeshable<ICurveMeshParameters<Vector3>, Vector3> meshable:
                    var m = meshable.CreateMesh(parameters ?? DefaultMeshParameters);
                    return ReferenceEquals(m, curve) || !(m is ICurve<Vector3> c) ? Enumerable.Empty<Line>() : Segments(c, parameters);
                case IParametricCurve<Vector3> parametric:
                    var points = (parameters ?? DefaultMeshParameters).CurveMesher.Mesh(parametric);
                    return new Polyline(points).Segments.ToList();
                default:
                    return Enumerable.Empty<Line>();
            }
        }

        // Points where the infinite line through line.Start along line.Direction meets the geometry.
        public static IEnumerable<LineIntersection> IntersectionPoints(this IGeometry<Vector3> geometry, Line line, double tolerance)
        {
            var result = new List<LineIntersection>();
            var dir = line.Direction;
            if (geometry is ICurve<Vector3> curve)
            {
                foreach (var s in curve.Segments())
                {
                    var (pa, pb) = ClosestPoints(line.Start, dir, s.Start, s.Direction, false, true);
                    if ((pa - pb).Length <= tolerance) result.Add(new LineIntersection(pb, (pa - line.Start).DotProduct(dir) / dir.DotProduct(dir)));
                }
            }
            else
            {
                var triangles = Triangulate(geometry);
                if (triangles != null)
                {
                    foreach (var t in triangles.Triangles)
                    {
                        if (IntersectLineTriangle(line.Start, dir, t, tolerance, out var param)) result.Add(new LineIntersection(line.Start + dir * param, param));
                    }
                }
            }
            return result.OrderBy(i => i.Parameter).ToList();
        }

        public static bool Intersects(this ICurve<Vector3> curve, ICurve<Vector3> other, double tolerance)
        {
            var others = other.Segments().ToList();
            foreach (var a in curve.Segments())
            {
                foreach (var b in others)
                {
                    var (pa, pb) = ClosestPoints(a.Start, a.Direction, b.Start, b.Direction, true, true);
                    if ((pa - pb).Length <= tolerance) return true;
                }
            }
            return false;
        }

        // Ray parity test on the solid's triangles; points within tolerance of the boundary count as inside.
        public static bool Contains(this ISolid<Vector3> solid, Vector3 point, double tolerance)
        {
            var triangles = Triangulate(solid);
            if (triangles == null || triangles.ChildrenCount == 0) return false;
            var box = triangles.BoundingBox;
            if (!box.Contains(point, tolerance)) return false;
            var list = triangles.Triangles.ToList();
            if (list.Any(t => DistanceToTriangle(point, t) <= tolerance)) return true;
            var ray = new Vector3(0.5773519, 0.5773481, 0.5773503);
            int hits = 0;
            foreach (var t in list)
            {
                if (IntersectLineTriangle(point, ray, t, 0, out var param) && param > 0) hits++;
            }
            return hits % 2 == 1;
        }

        // Cuts the cross-section of a convex solid out of every planar polygon of the mesh it crosses.
        public static void Subtract(AbstractSurfaceMesh<Vector3> mesh, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> solid, ISurfaceMeshParameters<Vector3> parameters)
        {
            if (mesh == null || !(solid is IGeometry<Vector3> solidGeometry)) return;
            var solidTriangles = Triangulate(solidGeometry, parameters);
            if (solidTriangles == null || solidTriangles.ChildrenCount == 0) return;
            if (mesh.Transformation != null) solidTriangles.Transform(mesh.Transformation.Inverse);
            solidTriangles.ApplyTransformation();
            var cutter = solidTriangles.Triangles.ToList();

            if (mesh is PolygonMesh polygons)
            {
                for (int c = polygons.ChildrenCount - 1; c >= 0; c--)
                {
                    var pieces = SubtractFromPolygon(polygons[c], cutter);
                    if (pieces != null) polygons.ReplacePolygon(c, pieces);
                }
            }
            else if (mesh is TriangleMesh triangles)
            {
                for (int c = triangles.ChildrenCount - 1; c >= 0; c--)
                {
                    var pieces = SubtractFromPolygon(triangles[c].Points, cutter);
                    if (pieces == null) continue;
                    triangles.RemoveChild(c);
                    foreach (var piece in pieces)
                        foreach (var t in EarClip(piece))
                            triangles.AddTriangle(piece[t.Index1], piece[t.Index2], piece[t.Index3]);
                }
            }
        }

        // Null when the polygon is untouched, else the pieces left around the hole.
        private static List<IList<Vector3>> SubtractFromPolygon(IList<Vector3> polygon, List<Triangle> cutter)
        {
            var plane = Plane.FromPoints(polygon);
            if (plane.Normal.IsNaN()) return null;
            var section = new List<Vector3>();
            foreach (var t in cutter)
            {
                var p = t.Points;
                var d = p.Select(plane.SignedDistance).ToArray();
                for (int i = 0; i < 3; i++)
                {
                    int j = (i + 1) % 3;
                    if (System.Math.Abs(d[i]) < Epsilon) section.Add(plane.Project(p[i]));
                    else if (d[i] * d[j] < 0) section.Add(plane.Project(p[i] + (p[j] - p[i]) * (d[i] / (d[i] - d[j]))));
                }
            }
            var hull = ConvexHull(section, plane);
            if (hull.Count < 3) return null;

            var center = hull.Centroid();
            var remaining = polygon.ToList();
            var pieces = new List<IList<Vector3>>();
            for (int k = 0; k < hull.Count; k++)
            {
                var a = hull[k];
                var inward = plane.Normal.CrossProduct(hull[(k + 1) % hull.Count] - a);
                if ((center - a).DotProduct(inward) < 0) inward = inward.Negated;
                var outside = Clip(remaining, a, inward.Negated);
                if (Area(outside, plane) > 1e-12) pieces.Add(outside);
                remaining = Clip(remaining, a, inward);
                if (remaining.Count < 3) break;
            }
            if (Area(remaining, plane) <= 1e-12) return null;
            return pieces;
        }

        // Keeps the part of the polygon where (p - origin)·direction >= 0.
        private static List<Vector3> Clip(IList<Vector3> polygon, Vector3 origin, Vector3 direction)
        {
            var result = new List<Vector3>();
            for (int i = 0; i < polygon.Count; i++)
            {
                var p = polygon[i];
                var q = polygon[(i + 1) % polygon.Count];
                var dp = (p - origin).DotProduct(direction);
                var dq = (q - origin).DotProduct(direction);
                if (dp >= 0) result.Add(p);
                if (dp * dq < 0) result.Add(p + (q - p) * (dp / (dp - dq)));
            }
            return result;
        }

        private static double Area(IList<Vector3> polygon, Plane plane)
        {
            if (polygon.Count < 3) return 0;
            var n = Vector3.Zero;
            for (int i = 0; i < polygon.Count; i++) n += polygon[i].CrossProduct(polygon[(i + 1) % polygon.Count]);
            return System.Math.Abs(n.DotProduct(plane.Normal)) / 2;
        }

        private static (Vector3 u, Vector3 v) Basis(Vector3 normal)
        {
            var helper = System.Math.Abs(normal.X1) < 0.9 ? Vector3.E1 : Vector3.E2;
            var u = normal.CrossProduct(helper).Normalized;
            return (u, normal.CrossProduct(u));
        }

        private static List<Vector3> ConvexHull(List<Vector3> points, Plane plane)
        {
            var (u, v) = Basis(plane.Normal);
            var pts = points.Select(p => (p, x: (p - plane.Position).DotProduct(u), y: (p - plane.Position).DotProduct(v)))
                .OrderBy(p => p.x).ThenBy(p => p.y).ToList();
            if (pts.Count < 3) return pts.Select(p => p.p).ToList();
            double Cross((Vector3 p, double x, double y) o, (Vector3 p, double x, double y) a, (Vector3 p, double x, double y) b) =>
                (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
            var hull = new List<(Vector3 p, double x, double y)>();
            foreach (var pass in new[] { pts, Enumerable.Reverse(pts).ToList() })
            {
                int start = hull.Count;
                foreach (var p in pass)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 1e-12) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return hull.Select(p => p.p).ToList();
        }

        // Triangulates a simple planar polygon (convex or not) by ear clipping; indexes refer to the polygon's points.
        public static List<TriangleIndex> EarClip(IList<Vector3> polygon)
        {
            var result = new List<TriangleIndex>();
            if (polygon.Count < 3) return result;
            var plane = Plane.FromPoints(polygon);
            if (plane.Normal.IsNaN()) return result;
            var (u, v) = Basis(plane.Normal);
            var p2 = polygon.Select(p => new Vector2((p - plane.Position).DotProduct(u), (p - plane.Position).DotProduct(v))).ToList();
            var remaining = Enumerable.Range(0, polygon.Count).ToList();
            int guard = 0;
            while (remaining.Count > 3 && guard++ < 10 * polygon.Count)
            {
                bool clipped = false;
                for (int i = 0; i < remaining.Count; i++)
                {
                    int ia = remaining[(i + remaining.Count - 1) % remaining.Count], ib = remaining[i], ic = remaining[(i + 1) % remaining.Count];
                    var a = p2[ia]; var b = p2[ib]; var c = p2[ic];
                    if ((b - a).CrossProduct(c - b) <= Epsilon) continue;
                    bool inside = false;
                    foreach (var k in remaining)
                    {
                        if (k == ia || k == ib || k == ic) continue;
                        var p = p2[k];
                        if ((b - a).CrossProduct(p - a) >= 0 && (c - b).CrossProduct(p - b) >= 0 && (a - c).CrossProduct(p - c) >= 0) { inside = true; break; }
                    }
                    if (inside) continue;
                    result.Add(new TriangleIndex(ia, ib, ic));
                    remaining.RemoveAt(i);
                    clipped = true;
                    break;
                }
                if (!clipped) break;
            }
            if (remaining.Count == 3) result.Add(new TriangleIndex(remaining[0], remaining[1], remaining[2]));
            else
                for (int i = 1; i + 1 < remaining.Count; i++) result.Add(new TriangleIndex(remaining[0], remaining[i], remaining[i + 1]));
            return result;
        }

        // Möller–Trumbore on the infinite line origin + t * direction.
        private static bool IntersectLineTriangle(Vector3 origin, Vector3 direction, Triangle t, double tolerance, out double parameter)
        {
            parameter = double.NaN;
            var e1 = t.Point2 - t.Point1;
            var e2 = t.Point3 - t.Point1;
            var p = direction.CrossProduct(e2);
            var det = e1.DotProduct(p);
            if (System.Math.Abs(det) < 1e-15) return false;
            var s = origin - t.Point1;
            var u = s.DotProduct(p) / det;
            var q = s.CrossProduct(e1);
            var v = direction.DotProduct(q) / det;
            var scale = System.Math.Max(e1.Length, e2.Length);
            var slack = scale > 0 ? tolerance / scale : 0;
            if (u < -slack || v < -slack || u + v > 1 + slack) return false;
            parameter = e2.DotProduct(q) / det;
            return true;
        }

        private static double DistanceToTriangle(Vector3 point, Triangle t)
        {
            var plane = t.Plane;
            if (!plane.Normal.IsNaN())
            {
                var projected = plane.Project(point);
                if (IntersectLineTriangle(point, plane.Normal, t, 0, out _)) return (point - projected).Length;
            }
            return t.Segments.Min(s =>
            {
                var (a, b) = ClosestPoints(point, Vector3.Zero, s.Start, s.Direction, true, true);
                return (a - b).Length;
            });
        }

        // Closest points of p1 + s*d1 and p2 + t*d2, each parameter optionally clamped to [0, 1].
        private static (Vector3, Vector3) ClosestPoints(Vector3 p1, Vector3 d1, Vector3 p2, Vector3 d2, bool clamp1, bool clamp2)
        {
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2);
            var r = p1 - p2;
            double f = d2.DotProduct(r);
            double s, t;
            double Clamp(double x, bool c) => c ? System.Math.Max(0, System.Math.Min(1, x)) : x;
            if (a <= Epsilon && e <= Epsilon) return (p1, p2);
            if (a <= Epsilon)
            {
                s = 0;
                t = Clamp(f / e, clamp2);
            }
            else
            {
                double c = d1.DotProduct(r);
                if (e <= Epsilon)
                {
                    t = 0;
                    s = Clamp(-c / a, clamp1);
                }
                else
                {
                    double b = d1.DotProduct(d2);
                    double denom = a * e - b * b;
                    s = denom > Epsilon * a * e ? Clamp((b * f - c * e) / denom, clamp1) : 0;
                    t = (b * s + f) / e;
                    if (clamp2 && t < 0) { t = 0; s = Clamp(-c / a, clamp1); }
                    else if (clamp2 && t > 1) { t = 1; s = Clamp((b - c) / a, clamp1); }
                }
            }
            return (p1 + d1 * s, p2 + d2 * t);
        }
    }
}
