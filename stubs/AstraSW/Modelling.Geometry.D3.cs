// Stand-in for the absent vendor framework: parametric 3D shapes (polygon, rectangle, L/slant-corner shapes, ellipse, triangle, line, polyline, cuboid, cylinder, ellipsoid, extrusion) with their maths.
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Geometry;
using M3 = AstraSW.Math.LinearAlgebra.Geometry.D3;
using PH = AstraSW.Common.PropertyDefinitions.Helper;

namespace AstraSW.Modelling.Geometry.D3
{
    public enum CSGOperation { Union, Intersection, Difference }

    public enum LineTypes { Segment, Ray, Line }

    public interface IGeometry : M3.IGeometry
    {
    }

    internal interface IOutline
    {
        IList<Vector3> Vertices { get; }
    }

    internal static class Shapes
    {
        public static Vector3 Apply(ITransformation<Vector3, double> t, Vector3 p)
        {
            return t == null ? p : t.TransformPoint(p);
        }

        public static List<Vector3> Apply(ITransformation<Vector3, double> t, IEnumerable<Vector3> points)
        {
            return points.Select(p => Apply(t, p)).ToList();
        }

        public static ITransformation<Vector3, double> Combine(ITransformation<Vector3, double> first, ITransformation<Vector3, double> next)
        {
            return first == null ? next : first.Append(next);
        }

        public static ITransformation<Vector3, double> CloneOf(ITransformation<Vector3, double> t)
        {
            var c = t as ICloneable;
            return c == null ? t : (ITransformation<Vector3, double>)c.Clone();
        }

        // Twice the vector area of a closed outline (Newell); its length is twice the area.
        public static Vector3 AreaVector(IList<Vector3> points)
        {
            var n = Vector3.Zero;
            for (int i = 0; i < points.Count; i++)
                n += points[i].CrossProduct(points[(i + 1) % points.Count]);
            return n;
        }

        public static Vector2 OriginOffset(OriginLocation origin, double w, double h)
        {
            switch (origin)
            {
                case OriginLocation.Center: return new Vector2(-w / 2, -h / 2);
                case OriginLocation.RightBottom: return new Vector2(-w, 0);
                case OriginLocation.RightTop: return new Vector2(-w, -h);
                case OriginLocation.LeftTop: return new Vector2(0, -h);
                default: return Vector2.Zero;
            }
        }

        public static List<Vector3> Ring(double rx, double ry, int count, Func<double, double, Vector3> point)
        {
            var result = new List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                double a = 2 * System.Math.PI * i / count;
                result.Add(point(rx * System.Math.Cos(a), ry * System.Math.Sin(a)));
            }
            return result;
        }

        // Outline of a w x h rectangle with the right-top corner cut (notch or slant) by a x b, then mirrored to the given corner; counter-clockwise about +X3.
        public static List<Vector3> CornerOutline(Size2 size, Size2 cut, M3.CornerShape.Corner corner, OriginLocation origin, bool slant)
        {
            double w = size.Width, h = size.Height, a = cut.Width, b = cut.Height;
            var pts = new List<Vector2> { new Vector2(0, 0), new Vector2(w, 0), new Vector2(w, h - b) };
            if (!slant) pts.Add(new Vector2(w - a, h - b));
            pts.Add(new Vector2(w - a, h));
            pts.Add(new Vector2(0, h));
            bool mirrorX = corner == M3.CornerShape.Corner.LeftTop || corner == M3.CornerShape.Corner.LeftBottom;
            bool mirrorY = corner == M3.CornerShape.Corner.RightBottom || corner == M3.CornerShape.Corner.LeftBottom;
            var o = OriginOffset(origin, w, h);
            var result = pts.Select(p => new Vector3((mirrorX ? w - p.X1 : p.X1) + o.X1, (mirrorY ? h - p.X2 : p.X2) + o.X2, 0)).ToList();
            if (mirrorX ^ mirrorY) result.Reverse();
            return result;
        }

        public static M3.PolygonMesh Mesh(IEnumerable<IList<Vector3>> polygons, ITransformation<Vector3, double> transformation)
        {
            return new M3.PolygonMesh(polygons.Select(p => (IEnumerable<Vector3>)p)) { Transformation = CloneOf(transformation) };
        }

        // Outward faces of a prism between a bottom outline and the same outline moved by vector: top first, sides, bottom last.
        public static List<List<Vector3>> PrismFaces(IList<Vector3> outline, Vector3 vector, bool flipped)
        {
            var bottom = outline.ToList();
            if (AreaVector(bottom).DotProduct(vector) < 0) bottom.Reverse();
            var top = bottom.Select(p => p + vector).ToList();
            var faces = new List<List<Vector3>> { top };
            for (int i = 0; i < bottom.Count; i++)
            {
                int j = (i + 1) % bottom.Count;
                faces.Add(new List<Vector3> { bottom[i], bottom[j], top[j], top[i] });
            }
            var floor = bottom.ToList();
            floor.Reverse();
            faces.Add(floor);
            if (flipped) foreach (var f in faces) f.Reverse();
            return faces;
        }
    }

    // Flat shapes given by an outline in local coordinates; placed by Transformation.
    public abstract class PlanarShape<T> : GeometryWithTransformation<T, Vector3>, IGeometry, M3.IPlanarGeometry, IParametricSurface<Vector3>, IGeometryWithBorder<ICurve<Vector3>, Vector3>, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, IOutline
        where T : AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3>
    {
        private bool _flipped;
        private ITransformation<Vector3, double> _applied;

        protected abstract IList<Vector3> OutlinePoints { get; }

        // Outline in local coordinates (transformations applied with ApplyTransformation included).
        public IList<Vector3> LocalVertices
        {
            get
            {
                var points = Shapes.Apply(_applied, OutlinePoints);
                if (_flipped) points.Reverse();
                return points;
            }
        }

        // Outline in placed coordinates.
        public IList<Vector3> Vertices
        {
            get { return Shapes.Apply(Transformation, LocalVertices); }
        }

        // The outline's edges, in placed coordinates.
        public IEnumerable<ICurve<Vector3>> Border
        {
            get
            {
                var points = Vertices;
                for (int i = 0; i < points.Count; i++)
                    yield return new Line(points[i], points[(i + 1) % points.Count]);
            }
        }

        public M3.Plane Plane
        {
            get { return M3.Plane.FromPoints(Vertices); }
        }

        public double Area
        {
            get { return Shapes.AreaVector(Vertices).Length / 2; }
        }

        // uv spans the outline's bounding rectangle in its plane, u along the first edge, in placed coordinates.
        public Vector3 Point(Vector2 uv)
        {
            var points = Vertices;
            var u = (points[1] - points[0]).Normalized;
            var v = Plane.Normal.CrossProduct(u);
            double minU = points.Min(p => (p - points[0]).DotProduct(u)), maxU = points.Max(p => (p - points[0]).DotProduct(u));
            double minV = points.Min(p => (p - points[0]).DotProduct(v)), maxV = points.Max(p => (p - points[0]).DotProduct(v));
            return points[0] + u * (minU + uv.X1 * (maxU - minU)) + v * (minV + uv.X2 * (maxV - minV));
        }

        // The same at every uv: the plane's normal, or unnormalized twice the area vector.
        public Vector3 Normal(bool normalize, Vector2 uv)
        {
            return normalize ? Plane.Normal : Shapes.AreaVector(Vertices);
        }

        public override bool IsValid
        {
            get { return OutlinePoints.Count >= 3 && !OutlinePoints.Any(p => p.IsNaN()) && Area > 0; }
        }

        public void Flip()
        {
            _flipped = !_flipped;
            OnGeometryChanged("Flipped");
        }

        protected override IBoundingBox<Vector3> GetLocalBoundingBox()
        {
            return AstraSW.Math.LinearAlgebra.Geometry.BoundingBox.FromPoints(LocalVertices);
        }

        protected override void DoApplyTransformation(ITransformation<Vector3, double> transformation)
        {
            _applied = Shapes.Combine(_applied, transformation);
        }

        public AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3> CreateMesh(ISurfaceMeshParameters<Vector3> parameters)
        {
            return Shapes.Mesh(new[] { LocalVertices }, Transformation);
        }

        protected void Changed(string propertyName)
        {
            OnGeometryChanged(propertyName);
        }
    }

    public class Polygon : PlanarShape<Polygon>
    {
        public static readonly IProperty PointsProperty = PH.PropertyOf<Polygon>("Points");

        private List<Vector3> _points;

        public Polygon()
            : this(Enumerable.Empty<Vector3>())
        {
        }

        public Polygon(IEnumerable<Vector3> points)
        {
            _points = points.ToList();
        }

        public IList<Vector3> Points
        {
            get { return _points; }
            set
            {
                _points = value == null ? new List<Vector3>() : value.ToList();
                Changed("Points");
            }
        }

        protected override IList<Vector3> OutlinePoints
        {
            get { return _points; }
        }

        protected override void DoApplyTransformation(ITransformation<Vector3, double> transformation)
        {
            _points = Shapes.Apply(transformation, _points);
        }

        protected override void CloneContentsInto(AstraSW.Math.LinearAlgebra.Geometry.GeometryWithTransformation<Vector3> clone)
        {
            ((Polygon)clone)._points = _points.ToList();
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { PointsProperty }.Concat(base.AvailableProperties); }
        }
    }

    public class Rectangle : PlanarShape<M3.Rectangle>
    {
        public enum RectangleSections { Top, Bottom }

        public static readonly IProperty SizeProperty = PH.PropertyOf<Rectangle>("Size");
        public static readonly IProperty OriginLocationProperty = PH.PropertyOf<Rectangle>("OriginLocation");

        private Size2 _size;
        private OriginLocation _originLocation;

        public Rectangle()
            : this(new Size2(1), OriginLocation.Center)
        {
        }

        public Rectangle(Size2 size, OriginLocation originLocation)
        {
            _size = size;
            _originLocation = originLocation;
        }

        // Top: the rectangle spans +X1 and +X2 from the origin; Bottom: +X1 and -X2.
        public Rectangle(Size2 size, RectangleSections section)
            : this(size, section == RectangleSections.Top ? OriginLocation.LeftBottom : OriginLocation.LeftTop)
        {
        }

        public Size2 Size
        {
            get { return _size; }
            set { _size = value; Changed("Size"); }
        }

        public OriginLocation OriginLocation
        {
            get { return _originLocation; }
            set { _originLocation = value; Changed("OriginLocation"); }
        }

        protected override IList<Vector3> OutlinePoints
        {
            get
            {
                double w = _size.Width, h = _size.Height;
                var o = Shapes.OriginOffset(_originLocation, w, h);
                return new[] { new Vector3(o.X1, o.X2, 0), new Vector3(o.X1 + w, o.X2, 0), new Vector3(o.X1 + w, o.X2 + h, 0), new Vector3(o.X1, o.X2 + h, 0) };
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { SizeProperty, OriginLocationProperty }.Concat(base.AvailableProperties); }
        }
    }

    public class LShape : PlanarShape<M3.LShape>
    {
        public static readonly IProperty SizeProperty = PH.PropertyOf<LShape>("Size");
        public static readonly IProperty CornerSizeProperty = PH.PropertyOf<LShape>("CornerSize");
        public static readonly IProperty CornerProperty = PH.PropertyOf<LShape>("Corner");
        public static readonly IProperty OriginLocationProperty = PH.PropertyOf<LShape>("OriginLocation");

        private readonly CornerShapeData _data;

        public LShape(Size2 size, Size2 cornerSize, M3.CornerShape.Corner corner, OriginLocation originLocation)
        {
            _data = new CornerShapeData(size, cornerSize, corner, originLocation, Changed);
        }

        public Size2 Size { get { return _data.Size; } set { _data.Size = value; } }
        public Size2 CornerSize { get { return _data.CornerSize; } set { _data.CornerSize = value; } }
        public M3.CornerShape.Corner Corner { get { return _data.Corner; } set { _data.Corner = value; } }
        public OriginLocation OriginLocation { get { return _data.OriginLocation; } set { _data.OriginLocation = value; } }

        protected override IList<Vector3> OutlinePoints
        {
            get { return Shapes.CornerOutline(Size, CornerSize, Corner, OriginLocation, false); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { SizeProperty, CornerSizeProperty, CornerProperty, OriginLocationProperty }.Concat(base.AvailableProperties); }
        }
    }

    public class SlantCornerShape : PlanarShape<M3.SlantCornerShape>
    {
        public static readonly IProperty SizeProperty = PH.PropertyOf<SlantCornerShape>("Size");
        public static readonly IProperty CornerSizeProperty = PH.PropertyOf<SlantCornerShape>("CornerSize");
        public static readonly IProperty CornerProperty = PH.PropertyOf<SlantCornerShape>("Corner");
        public static readonly IProperty OriginLocationProperty = PH.PropertyOf<SlantCornerShape>("OriginLocation");

        private readonly CornerShapeData _data;

        public SlantCornerShape(Size2 size, Size2 cornerSize, M3.CornerShape.Corner corner, OriginLocation originLocation)
        {
            _data = new CornerShapeData(size, cornerSize, corner, originLocation, Changed);
        }

        public Size2 Size { get { return _data.Size; } set { _data.Size = value; } }
        public Size2 CornerSize { get { return _data.CornerSize; } set { _data.CornerSize = value; } }
        public M3.CornerShape.Corner Corner { get { return _data.Corner; } set { _data.Corner = value; } }
        public OriginLocation OriginLocation { get { return _data.OriginLocation; } set { _data.OriginLocation = value; } }

        protected override IList<Vector3> OutlinePoints
        {
            get { return Shapes.CornerOutline(Size, CornerSize, Corner, OriginLocation, true); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { SizeProperty, CornerSizeProperty, CornerProperty, OriginLocationProperty }.Concat(base.AvailableProperties); }
        }
    }

    internal sealed class CornerShapeData
    {
        private readonly Action<string> _changed;
        private Size2 _size, _cornerSize;
        private M3.CornerShape.Corner _corner;
        private OriginLocation _originLocation;

        public CornerShapeData(Size2 size, Size2 cornerSize, M3.CornerShape.Corner corner, OriginLocation originLocation, Action<string> changed)
        {
            _size = size;
            _cornerSize = cornerSize;
            _corner = corner;
            _originLocation = originLocation;
            _changed = changed;
        }

        public Size2 Size { get { return _size; } set { _size = value; _changed("Size"); } }
        public Size2 CornerSize { get { return _cornerSize; } set { _cornerSize = value; _changed("CornerSize"); } }
        public M3.CornerShape.Corner Corner { get { return _corner; } set { _corner = value; _changed("Corner"); } }
        public OriginLocation OriginLocation { get { return _originLocation; } set { _originLocation = value; _changed("OriginLocation"); } }
    }

    public class Ellipse : PlanarShape<M3.Ellipse>
    {
        public const int Segments = 64;

        public static readonly IProperty SizeProperty = PH.PropertyOf<Ellipse>("Size");

        private Size2 _size;

        public Ellipse()
            : this(new Size2(1))
        {
        }

        // size holds the two radii, centred on the origin in the X1-X2 plane.
        public Ellipse(Size2 size)
        {
            _size = size;
        }

        public Size2 Size
        {
            get { return _size; }
            set { _size = value; Changed("Size"); }
        }

        protected override IList<Vector3> OutlinePoints
        {
            get { return Shapes.Ring(_size.Width, _size.Height, Segments, (x, y) => new Vector3(x, y, 0)); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { SizeProperty }.Concat(base.AvailableProperties); }
        }
    }

    public class Triangle : PlanarShape<Triangle>
    {
        public static readonly IProperty Point1Property = PH.PropertyOf<Triangle>("Point1");
        public static readonly IProperty Point2Property = PH.PropertyOf<Triangle>("Point2");
        public static readonly IProperty Point3Property = PH.PropertyOf<Triangle>("Point3");

        private Vector3[] _points = new Vector3[3];

        public Triangle()
        {
        }

        public Triangle(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            _points = new[] { point1, point2, point3 };
        }

        public Vector3 Point1 { get { return _points[0]; } set { _points[0] = value; Changed("Point1"); } }
        public Vector3 Point2 { get { return _points[1]; } set { _points[1] = value; Changed("Point2"); } }
        public Vector3 Point3 { get { return _points[2]; } set { _points[2] = value; Changed("Point3"); } }

        protected override IList<Vector3> OutlinePoints
        {
            get { return _points; }
        }

        protected override void DoApplyTransformation(ITransformation<Vector3, double> transformation)
        {
            _points = Shapes.Apply(transformation, _points).ToArray();
        }

        protected override void CloneContentsInto(AstraSW.Math.LinearAlgebra.Geometry.GeometryWithTransformation<Vector3> clone)
        {
            ((Triangle)clone)._points = (Vector3[])_points.Clone();
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { Point1Property, Point2Property, Point3Property }.Concat(base.AvailableProperties); }
        }
    }

    // Curves given by points in local coordinates.
    public abstract class PointsCurve<T> : GeometryWithTransformation<T, Vector3>, IGeometry, ICurve<Vector3>, IMeshable<ICurveMeshParameters<Vector3>, Vector3>
        where T : AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3>
    {
        protected abstract IList<Vector3> CurvePoints { get; set; }

        public override bool IsValid
        {
            get { return CurvePoints.Count >= 2 && !CurvePoints.Any(p => p.IsNaN()); }
        }

        protected override IBoundingBox<Vector3> GetLocalBoundingBox()
        {
            return AstraSW.Math.LinearAlgebra.Geometry.BoundingBox.FromPoints(CurvePoints);
        }

        protected override void DoApplyTransformation(ITransformation<Vector3, double> transformation)
        {
            CurvePoints = Shapes.Apply(transformation, CurvePoints);
        }

        public AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3> CreateMesh(ICurveMeshParameters<Vector3> parameters)
        {
            return new M3.PolylineMesh(new[] { CurvePoints.ToList() }) { Transformation = Shapes.CloneOf(Transformation) };
        }

        protected void Changed(string propertyName)
        {
            OnGeometryChanged(propertyName);
        }
    }

    public class Line : PointsCurve<Line>
    {
        public static readonly IProperty StartProperty = PH.PropertyOf<Line>("Start");
        public static readonly IProperty EndProperty = PH.PropertyOf<Line>("End");
        public static readonly IProperty TypeProperty = PH.PropertyOf<Line>("Type");

        private Vector3 _start, _end;
        private LineTypes _type;

        public Line()
        {
        }

        public Line(Vector3 start, Vector3 end)
        {
            _start = start;
            _end = end;
        }

        public Vector3 Start { get { return _start; } set { _start = value; Changed("Start"); } }
        public Vector3 End { get { return _end; } set { _end = value; Changed("End"); } }
        public LineTypes Type { get { return _type; } set { _type = value; Changed("Type"); } }

        protected override IList<Vector3> CurvePoints
        {
            get { return new[] { _start, _end }; }
            set { _start = value[0]; _end = value[1]; }
        }

        public override bool IsValid
        {
            get { return base.IsValid && _start != _end; }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { StartProperty, EndProperty, TypeProperty }.Concat(base.AvailableProperties); }
        }
    }

    public class Polyline : PointsCurve<Polyline>
    {
        public static readonly IProperty PointsProperty = PH.PropertyOf<Polyline>("Points");

        private List<Vector3> _points;

        public Polyline()
            : this(Enumerable.Empty<Vector3>())
        {
        }

        public Polyline(IEnumerable<Vector3> points)
        {
            _points = points.ToList();
        }

        public IList<Vector3> Points
        {
            get { return _points; }
            set { _points = value == null ? new List<Vector3>() : value.ToList(); Changed("Points"); }
        }

        protected override IList<Vector3> CurvePoints
        {
            get { return _points; }
            set { _points = value.ToList(); }
        }

        protected override void CloneContentsInto(AstraSW.Math.LinearAlgebra.Geometry.GeometryWithTransformation<Vector3> clone)
        {
            ((Polyline)clone)._points = _points.ToList();
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { PointsProperty }.Concat(base.AvailableProperties); }
        }
    }

    // Solids whose border is a list of flat faces in local coordinates.
    public abstract class FacetedSolid<T> : GeometryWithTransformation<T, Vector3>, IGeometry, ISolid<Vector3>, IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>
        where T : AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3>
    {
        private bool _flipped;
        private ITransformation<Vector3, double> _applied;

        protected abstract List<List<Vector3>> OutwardFaces { get; }

        // Faces in local coordinates; reversed after Flip so that they face inwards.
        public IList<IList<Vector3>> LocalFaces
        {
            get
            {
                var faces = OutwardFaces.Select(f => (IList<Vector3>)Shapes.Apply(_applied, f)).ToList();
                if (_flipped) foreach (var f in faces) ((List<Vector3>)f).Reverse();
                return faces;
            }
        }

        // Each face as a polygon placed like this solid.
        public IEnumerable<ISurface<Vector3>> Border
        {
            get
            {
                foreach (var face in LocalFaces)
                    yield return new Polygon(face) { Transformation = Shapes.CloneOf(Transformation) };
            }
        }

        public void Flip()
        {
            _flipped = !_flipped;
            OnGeometryChanged("Flipped");
        }

        protected override IBoundingBox<Vector3> GetLocalBoundingBox()
        {
            return AstraSW.Math.LinearAlgebra.Geometry.BoundingBox.FromPoints(LocalFaces.SelectMany(f => f));
        }

        protected override void DoApplyTransformation(ITransformation<Vector3, double> transformation)
        {
            _applied = Shapes.Combine(_applied, transformation);
        }

        public AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3> CreateMesh(ISurfaceMeshParameters<Vector3> parameters)
        {
            return Shapes.Mesh(LocalFaces, Transformation);
        }

        protected void Changed(string propertyName)
        {
            OnGeometryChanged(propertyName);
        }
    }

    public class Cuboid : FacetedSolid<M3.Cuboid>
    {
        public static readonly IProperty SizeProperty = PH.PropertyOf<Cuboid>("Size");
        public static readonly IProperty OriginLocationProperty = PH.PropertyOf<Cuboid>("OriginLocation");

        private Size3 _size;
        private OriginLocation3D _originLocation = OriginLocation3D.Center;

        public Cuboid()
            : this(1, 1, 1)
        {
        }

        // Width along X1, height along X2, depth along X3.
        public Cuboid(double width, double height, double depth)
        {
            _size = new Size3(width, height, depth);
        }

        public Size3 Size { get { return _size; } set { _size = value; Changed("Size"); } }

        // Center: centred on the origin; LeftBottom/Main: spans +X1, +X2, +X3; OuterBack: spans +X1, +X2 and -X3.
        public OriginLocation3D OriginLocation { get { return _originLocation; } set { _originLocation = value; Changed("OriginLocation"); } }

        public override bool IsValid
        {
            get { return _size.Width > 0 && _size.Height > 0 && _size.Depth > 0; }
        }

        protected override List<List<Vector3>> OutwardFaces
        {
            get
            {
                double w = _size.Width, h = _size.Height, d = _size.Depth;
                var o = _originLocation == OriginLocation3D.Center ? new Vector3(-w / 2, -h / 2, -d / 2)
                    : _originLocation == OriginLocation3D.OuterBack ? new Vector3(0, 0, -d) : Vector3.Zero;
                var bottom = new List<Vector3> { o, o + new Vector3(w, 0, 0), o + new Vector3(w, 0, d), o + new Vector3(0, 0, d) };
                return Shapes.PrismFaces(bottom, new Vector3(0, h, 0), false);
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { SizeProperty, OriginLocationProperty }.Concat(base.AvailableProperties); }
        }
    }

    public class Cylinder : FacetedSolid<M3.Cylinder>
    {
        public const int Segments = 32;

        public static readonly IProperty RadiusProperty = PH.PropertyOf<Cylinder>("Radius");
        public static readonly IProperty HeightProperty = PH.PropertyOf<Cylinder>("Height");

        private double _radius, _height;

        public Cylinder()
            : this(1, 1)
        {
        }

        // Axis along X2, centred on the origin.
        public Cylinder(double radius, double height)
        {
            _radius = radius;
            _height = height;
        }

        public double Radius { get { return _radius; } set { _radius = value; Changed("Radius"); } }
        public double Height { get { return _height; } set { _height = value; Changed("Height"); } }

        public override bool IsValid
        {
            get { return _radius > 0 && _height > 0; }
        }

        protected override List<List<Vector3>> OutwardFaces
        {
            get
            {
                var ring = Shapes.Ring(_radius, _radius, Segments, (x, z) => new Vector3(x, -_height / 2, z));
                return Shapes.PrismFaces(ring, new Vector3(0, _height, 0), false);
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { RadiusProperty, HeightProperty }.Concat(base.AvailableProperties); }
        }
    }

    public class Ellipsoid : FacetedSolid<M3.Ellipsoid>
    {
        public const int Segments = 24;

        public static readonly IProperty RadiiProperty = PH.PropertyOf<Ellipsoid>("Radii");

        private Vector3 _radii;

        public Ellipsoid()
            : this(new Vector3(1))
        {
        }

        public Ellipsoid(Vector3 radii)
        {
            _radii = radii;
        }

        public Vector3 Radii { get { return _radii; } set { _radii = value; Changed("Radii"); } }

        public override bool IsValid
        {
            get { return _radii.X1 > 0 && _radii.X2 > 0 && _radii.X3 > 0; }
        }

        protected override List<List<Vector3>> OutwardFaces
        {
            get
            {
                int n = Segments, m = Segments / 2;
                Func<int, int, Vector3> p = (i, j) =>
                {
                    double phi = 2 * System.Math.PI * i / n, theta = System.Math.PI * j / m - System.Math.PI / 2;
                    return new Vector3(_radii.X1 * System.Math.Cos(theta) * System.Math.Cos(phi), _radii.X2 * System.Math.Sin(theta), -_radii.X3 * System.Math.Cos(theta) * System.Math.Sin(phi));
                };
                var faces = new List<List<Vector3>>();
                for (int j = 0; j < m; j++)
                    for (int i = 0; i < n; i++)
                    {
                        var f = new List<Vector3> { p(i, j), p(i + 1, j), p(i + 1, j + 1), p(i, j + 1) };
                        faces.Add(f.Where((v, k) => k == 0 || (v - f[k - 1]).Length > 1e-12).ToList());
                    }
                return faces;
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { RadiiProperty }.Concat(base.AvailableProperties); }
        }
    }

    // A flat base swept along a vector.
    public class ExtrudedGeometryVector : FacetedSolid<M3.ExtrudedGeometryVector>
    {
        public static readonly IProperty BaseProperty = PH.PropertyOf<ExtrudedGeometryVector>("Base");
        public static readonly IProperty HeightProperty = PH.PropertyOf<ExtrudedGeometryVector>("Height");

        private M3.IPlanarGeometry _base;
        private Vector3 _vector;
        private bool _centered;

        // The base is extruded by height along its (placed) normal; centered extrudes height/2 to both sides.
        public ExtrudedGeometryVector(M3.IPlanarGeometry baseGeometry, double height, bool centered = false)
            : this(baseGeometry, baseGeometry.Plane.Normal * height, centered)
        {
        }

        public ExtrudedGeometryVector(M3.IPlanarGeometry baseGeometry, Vector3 vector)
            : this(baseGeometry, vector, false)
        {
        }

        private ExtrudedGeometryVector(M3.IPlanarGeometry baseGeometry, Vector3 vector, bool centered)
        {
            _vector = vector;
            _centered = centered;
            Base = baseGeometry;
        }

        public M3.IPlanarGeometry Base
        {
            get { return _base; }
            set
            {
                if (_base is IMeshable old) old.MeshChanged -= OnBaseChanged;
                _base = value;
                if (_base is IMeshable meshable) meshable.MeshChanged += OnBaseChanged;
                Changed("Base");
            }
        }

        public Vector3 Vector
        {
            get { return _vector; }
            set { _vector = value; Changed("Vector"); Changed("Height"); }
        }

        // Length of the extrusion; setting it keeps the direction.
        public double Height
        {
            get { return _vector.Length; }
            set
            {
                var length = _vector.Length;
                Vector = length > 0 ? _vector * (value / length) : (_base == null ? Vector3.E2 : _base.Plane.Normal) * value;
            }
        }

        public override bool IsValid
        {
            get { return _base != null && _base.IsValid && _vector.Length > 0; }
        }

        private IList<Vector3> BaseOutline
        {
            get
            {
                var outline = _base as IOutline;
                if (outline != null) return outline.Vertices;
                var triangle = _base as M3.Triangle;
                return triangle == null ? new List<Vector3>() : triangle.Points.ToList();
            }
        }

        protected override List<List<Vector3>> OutwardFaces
        {
            get
            {
                var shift = _centered ? _vector * -0.5 : Vector3.Zero;
                return Shapes.PrismFaces(BaseOutline.Select(p => p + shift).ToList(), _vector, false);
            }
        }

        private void OnBaseChanged(object sender, EventArgs e)
        {
            Changed("Base");
        }

        protected override void CloneContentsInto(AstraSW.Math.LinearAlgebra.Geometry.GeometryWithTransformation<Vector3> clone)
        {
            var c = (ExtrudedGeometryVector)clone;
            c._base = null;
            c.Base = _base == null ? null : (M3.IPlanarGeometry)_base.Clone();
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { BaseProperty, HeightProperty }.Concat(base.AvailableProperties); }
        }
    }

    public class PolygonMesh : M3.PolygonMesh, IGeometry
    {
        public PolygonMesh()
        {
        }
    }

    public class PolylineMesh : M3.PolylineMesh, IGeometry
    {
        public PolylineMesh()
        {
        }
    }
}
