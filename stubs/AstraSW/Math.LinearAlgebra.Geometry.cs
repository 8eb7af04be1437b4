// Stand-in for the absent vendor framework: geometry interfaces, bounding box/sphere, mesh parameters, transformable geometry base.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AstraSW.Math.LinearAlgebra.Geometry.Channels;

namespace AstraSW.Math.LinearAlgebra.Geometry
{
    public enum OriginLocation { Center, LeftBottom, RightBottom, RightTop, LeftTop, Main }

    public enum OriginLocation3D { Center, LeftBottom, OuterBack, Main }

    public interface ITransformable<V>
    {
        void Transform(ITransformation<V, double> transformation);
    }

    public interface IBoundingRegion<V> : ITransformable<V>, ICloneable
    {
        bool IsEmpty { get; }
        bool Contains(V point, double tolerance);
    }

    public interface IBoundingBox<V> : IBoundingRegion<V>, IHaveBoundingRegion<V>
    {
        V Position { get; }
        V Size { get; }
        V HalfSize { get; }
        V Center { get; }
        IEnumerable<V> Corners { get; }
        IBoundingBox<V> Merge(IBoundingBox<V> other);
    }

    public interface IBoundingSphere<V> : IBoundingRegion<V>
    {
        V Position { get; }
    }

    public interface IHaveBoundingRegion<V>
    {
        IBoundingRegion<V> BoundingRegion { get; }
        IBoundingBox<V> BoundingBox { get; }
        IBoundingSphere<V> BoundingSphere { get; }
    }

    public interface IGeometry<V> : IHaveBoundingRegion<V>, ITransformable<V>, ICloneable
    {
        bool IsValid { get; }
    }

    public interface ICurve<V> : IGeometry<V> { }

    public interface ISurface<V> : IGeometry<V> { }

    public interface IGeometryWithBorder<out TBorder, V> : IGeometry<V>
    {
        IEnumerable<TBorder> Border { get; }
    }

    public interface ISolid<V> : IGeometryWithBorder<ISurface<V>, V> { }

    // t runs over [0, 1].
    public interface IParametricCurve<V> : ICurve<V>
    {
        V Point(double t);
    }

    // uv runs over [0, 1] x [0, 1].
    public interface IParametricSurface<V> : ISurface<V>
    {
        V Point(Vector2 uv);
        V Normal(bool normalize, Vector2 uv);
    }

    public interface IMeshParameters<V> { }

    public interface ICurveMesher<V>
    {
        IList<V> Mesh(IParametricCurve<V> curve);
    }

    public interface ISurfaceMesher<V>
    {
        // Appends points and triangle corner indexes (three per triangle).
        void Mesh(IParametricSurface<V> surface, IList<V> points, IList<int> triangleIndexes);
    }

    public interface ICurveMeshParameters<V> : IMeshParameters<V>
    {
        ICurveMesher<V> CurveMesher { get; }
    }

    public interface ISurfaceMeshParameters<V> : IMeshParameters<V>
    {
        ISurfaceMesher<V> SurfaceMesher { get; }
    }

    public interface IMeshable
    {
        event EventHandler MeshChanged;
    }

    // The mesh returned is in the geometry's own coordinates and carries the geometry's Transformation.
    public interface IMeshable<in P, V> : IMeshable where P : IMeshParameters<V>
    {
        IGeometry<V> CreateMesh(P parameters);
    }

    public class CurveMeshParameters<V> : ICurveMeshParameters<V>
    {
        public CurveMeshParameters(ICurveMesher<V> curveMesher, ChannelSetDeclaration<V> channels)
        {
            CurveMesher = curveMesher;
            Channels = channels;
        }

        public ICurveMesher<V> CurveMesher { get; }
        public ChannelSetDeclaration<V> Channels { get; }
    }

    public class SurfaceMeshParameters<V> : ISurfaceMeshParameters<V>, ICurveMeshParameters<V>
    {
        public SurfaceMeshParameters(ICurveMesher<V> curveMesher, ISurfaceMesher<V> surfaceMesher, ChannelSetDeclaration<V> polygonChannels, ChannelSetDeclaration<V> triangleChannels)
        {
            CurveMesher = curveMesher;
            SurfaceMesher = surfaceMesher;
            PolygonChannels = polygonChannels;
            TriangleChannels = triangleChannels;
        }

        public ICurveMesher<V> CurveMesher { get; }
        public ISurfaceMesher<V> SurfaceMesher { get; }
        public ChannelSetDeclaration<V> PolygonChannels { get; }
        public ChannelSetDeclaration<V> TriangleChannels { get; }
    }

    // Geometry in local coordinates plus a Transformation; the collection initializer adds transformations.
    public abstract class GeometryWithTransformation<V> : IGeometry<V>, IMeshable, INotifyPropertyChanged, IEnumerable
        where V : struct, IVector<V, double>
    {
        private ITransformation<V, double> _transformation;

        public event EventHandler MeshChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ITransformation<V, double> Transformation
        {
            get => _transformation;
            set
            {
                _transformation = value;
                OnGeometryChanged(nameof(Transformation));
            }
        }

        public abstract bool IsValid { get; }

        protected abstract IBoundingBox<V> GetLocalBoundingBox();

        protected abstract void DoApplyTransformation(ITransformation<V, double> transformation);

        public virtual void Transform(ITransformation<V, double> transformation)
        {
            if (transformation == null) return;
            Transformation = _transformation == null ? transformation : _transformation.Append(transformation);
        }

        public void Add(ITransformation<V, double> transformation) => Transform(transformation);

        public void ApplyTransformation()
        {
            if (_transformation == null) return;
            var t = _transformation;
            _transformation = null;
            DoApplyTransformation(t);
            OnGeometryChanged(nameof(Transformation));
        }

        public IBoundingBox<V> BoundingBox
        {
            get
            {
                var box = GetLocalBoundingBox();
                if (box != null && _transformation != null && !box.IsEmpty)
                {
                    box = (IBoundingBox<V>)box.Clone();
                    box.Transform(_transformation);
                }
                return box;
            }
        }

        public IBoundingSphere<V> BoundingSphere => BoundingBox?.BoundingSphere;

        public IBoundingRegion<V> BoundingRegion => BoundingBox;

        protected virtual void OnGeometryChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            MeshChanged?.Invoke(this, EventArgs.Empty);
        }

        public object Clone()
        {
            var clone = (GeometryWithTransformation<V>)MemberwiseClone();
            clone.MeshChanged = null;
            clone.PropertyChanged = null;
            if (_transformation is ICloneable c) clone._transformation = (ITransformation<V, double>)c.Clone();
            CloneContentsInto(clone);
            return clone;
        }

        // Deep-copies mutable contents (lists) into a fresh memberwise clone.
        protected virtual void CloneContentsInto(GeometryWithTransformation<V> clone) { }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (_transformation != null) yield return _transformation;
        }
    }

    public class BoundingBox : IBoundingBox<Vector3>
    {
        public BoundingBox()
        {
            IsEmpty = true;
        }

        // The box of the given size centred at position.
        public BoundingBox(Vector3 position, Vector3 size)
        {
            Position = position;
            Size = new Vector3(System.Math.Abs(size.X1), System.Math.Abs(size.X2), System.Math.Abs(size.X3));
        }

        public static BoundingBox Empty => new BoundingBox();

        public static BoundingBox FromPoints(IEnumerable<Vector3> points)
        {
            var list = points as ICollection<Vector3> ?? points.ToList();
            if (list.Count == 0) return Empty;
            list.MinMaxCoordinates(out var min, out var max);
            return new BoundingBox((min + max) / 2, max - min);
        }

        public bool IsEmpty { get; private set; }
        // The centre of the box.
        public Vector3 Position { get; private set; }
        public Vector3 Size { get; private set; }
        public Vector3 HalfSize => Size / 2;
        public Vector3 Center => Position;
        public Vector3 Min => Position - HalfSize;
        public Vector3 Max => Position + HalfSize;

        public IEnumerable<Vector3> Corners
        {
            get
            {
                if (IsEmpty) yield break;
                var a = Min;
                var b = Max;
                yield return new Vector3(a.X1, a.X2, a.X3);
                yield return new Vector3(b.X1, a.X2, a.X3);
                yield return new Vector3(b.X1, b.X2, a.X3);
                yield return new Vector3(a.X1, b.X2, a.X3);
                yield return new Vector3(a.X1, a.X2, b.X3);
                yield return new Vector3(b.X1, a.X2, b.X3);
                yield return new Vector3(b.X1, b.X2, b.X3);
                yield return new Vector3(a.X1, b.X2, b.X3);
            }
        }

        public bool Contains(Vector3 p, double tolerance) =>
            !IsEmpty &&
            p.X1 >= Min.X1 - tolerance && p.X1 <= Max.X1 + tolerance &&
            p.X2 >= Min.X2 - tolerance && p.X2 <= Max.X2 + tolerance &&
            p.X3 >= Min.X3 - tolerance && p.X3 <= Max.X3 + tolerance;

        public IBoundingBox<Vector3> Merge(IBoundingBox<Vector3> other)
        {
            if (other == null || other.IsEmpty) return (IBoundingBox<Vector3>)Clone();
            if (IsEmpty) return (IBoundingBox<Vector3>)other.Clone();
            return FromPoints(Corners.Concat(other.Corners));
        }

        public void Transform(ITransformation<Vector3, double> transformation)
        {
            if (IsEmpty || transformation == null) return;
            var box = FromPoints(Corners.Select(transformation.TransformPoint).ToList());
            Position = box.Position;
            Size = box.Size;
        }

        public object Clone() => MemberwiseClone();

        public IBoundingRegion<Vector3> BoundingRegion => this;
        IBoundingBox<Vector3> IHaveBoundingRegion<Vector3>.BoundingBox => this;
        public IBoundingSphere<Vector3> BoundingSphere => IsEmpty ? new BoundingSphere() : new BoundingSphere(Center, HalfSize.Length);

        public override string ToString() => IsEmpty ? "Empty" : Position + " + " + Size;
    }

    public class BoundingSphere : IBoundingSphere<Vector3>, IHaveBoundingRegion<Vector3>
    {
        public BoundingSphere()
        {
            IsEmpty = true;
        }

        public BoundingSphere(Vector3 position, double radius)
        {
            Position = position;
            Radius = System.Math.Abs(radius);
        }

        public static BoundingSphere Empty => new BoundingSphere();

        public bool IsEmpty { get; private set; }
        public Vector3 Position { get; private set; }
        public double Radius { get; private set; }

        public bool Contains(Vector3 point, double tolerance) => !IsEmpty && (point - Position).Length <= Radius + tolerance;

        public void Transform(ITransformation<Vector3, double> transformation)
        {
            if (IsEmpty || transformation == null) return;
            var scale = new[] { Vector3.E1, Vector3.E2, Vector3.E3 }.Max(e => transformation.TransformVector(e).Length);
            Position = transformation.TransformPoint(Position);
            Radius *= scale;
        }

        public object Clone() => MemberwiseClone();

        public IBoundingRegion<Vector3> BoundingRegion => this;
        public IBoundingBox<Vector3> BoundingBox => IsEmpty ? new BoundingBox() : new BoundingBox(Position, new Vector3(2 * Radius));
        IBoundingSphere<Vector3> IHaveBoundingRegion<Vector3>.BoundingSphere => this;

        public override string ToString() => IsEmpty ? "Empty" : Position + " r " + Radius;
    }

    // Points plus index lists (children) and named per-child data channels.
    public abstract class AbstractMesh<V> : GeometryWithTransformation<V> where V : struct, IVector<V, double>
    {
        private Dictionary<string, IList> _childrenChannels = new Dictionary<string, IList>();

        public IList<V> Points { get; private set; } = new List<V>();

        public abstract int ChildrenCount { get; }

        public IList<T> ChildrenChannel<T>(string name) => _childrenChannels.TryGetValue(name, out var list) ? list as IList<T> : null;
        public void SetChildrenChannel<T>(string name, IList<T> values) { _childrenChannels[name] = (IList)values; OnGeometryChanged(name); }

        public void RemoveChild(int index)
        {
            DoRemoveChild(index);
            foreach (var list in _childrenChannels.Values)
            {
                if (index < list.Count) list.RemoveAt(index);
            }
            OnGeometryChanged("Children");
        }

        protected abstract void DoRemoveChild(int index);

        protected override void DoApplyTransformation(ITransformation<V, double> transformation)
        {
            for (int i = 0; i < Points.Count; i++) Points[i] = transformation.TransformPoint(Points[i]);
        }

        protected override void CloneContentsInto(GeometryWithTransformation<V> clone)
        {
            var c = (AbstractMesh<V>)clone;
            c.Points = new List<V>(Points);
            c._childrenChannels = _childrenChannels.ToDictionary(p => p.Key, p => CopyList(p.Value));
        }

        private static IList CopyList(IList list)
        {
            var copy = (IList)System.Activator.CreateInstance(list.GetType().IsArray ? typeof(List<>).MakeGenericType(list.GetType().GetElementType()) : list.GetType());
            foreach (var item in list) copy.Add(item is ICloneable c ? c.Clone() : item);
            return copy;
        }
    }

    public abstract class AbstractSurfaceMesh<V> : AbstractMesh<V>, ISurface<V>, IMeshable<ISurfaceMeshParameters<V>, V> where V : struct, IVector<V, double>
    {
        public override bool IsValid => Points.Count >= 3 && ChildrenCount > 0;

        public abstract AbstractSurfaceMesh<V> ToTriangles(ISurfaceMeshParameters<V> parameters);

        public IGeometry<V> CreateMesh(ISurfaceMeshParameters<V> parameters) => (IGeometry<V>)Clone();
    }

    // Uniform sampling of parametric curves and surfaces, shared by the D2 and D3 meshers.
    internal static class UniformMeshing
    {
        private const int ProbeCount = 32;

        private static double CurveLength<V>(Func<double, V> point) where V : struct, IVector<V, double>
        {
            double length = 0;
            var previous = point(0);
            for (int i = 1; i <= ProbeCount; i++)
            {
                var p = point((double)i / ProbeCount);
                length += p.Subtract(previous).Length;
                previous = p;
            }
            return length;
        }

        private static int Divisions(double length, double step) =>
            step > 0 && !double.IsNaN(length) ? System.Math.Max(1, (int)System.Math.Ceiling(length / step - 1e-9)) : 1;

        public static IList<V> Curve<V>(IParametricCurve<V> curve, double step) where V : struct, IVector<V, double>
        {
            int n = Divisions(CurveLength<V>(curve.Point), step);
            var result = new List<V>(n + 1);
            for (int i = 0; i <= n; i++) result.Add(curve.Point((double)i / n));
            return result;
        }

        public static void Surface<V>(IParametricSurface<V> surface, double step, bool doubleSided, IList<V> points, IList<int> indexes) where V : struct, IVector<V, double>
        {
            int nu = Divisions(System.Math.Max(CurveLength<V>(u => surface.Point(new Vector2(u, 0))), CurveLength<V>(u => surface.Point(new Vector2(u, 1)))), step);
            int nv = Divisions(System.Math.Max(CurveLength<V>(v => surface.Point(new Vector2(0, v))), CurveLength<V>(v => surface.Point(new Vector2(1, v)))), step);
            int start = points.Count;
            for (int j = 0; j <= nv; j++)
                for (int i = 0; i <= nu; i++)
                    points.Add(surface.Point(new Vector2((double)i / nu, (double)j / nv)));
            for (int j = 0; j < nv; j++)
            {
                for (int i = 0; i < nu; i++)
                {
                    int a = start + j * (nu + 1) + i, b = a + 1, c = a + nu + 1, d = c + 1;
                    AddTriangle(indexes, a, b, d, doubleSided);
                    AddTriangle(indexes, a, d, c, doubleSided);
                }
            }
        }

        private static void AddTriangle(IList<int> indexes, int a, int b, int c, bool doubleSided)
        {
            indexes.Add(a); indexes.Add(b); indexes.Add(c);
            if (doubleSided) { indexes.Add(a); indexes.Add(c); indexes.Add(b); }
        }
    }

    public static class Helper
    {
        public static T TransformClone<T, V>(T item, ITransformation<V, double> transformation) where T : ITransformable<V>, ICloneable
        {
            if (item == null) return item;
            var clone = (T)item.Clone();
            if (transformation != null) clone.Transform(transformation);
            return clone;
        }

        public static IBoundingBox<Vector3> Merge(this IEnumerable<IBoundingBox<Vector3>> boxes)
        {
            IBoundingBox<Vector3> result = null;
            foreach (var box in boxes)
            {
                if (box == null || box.IsEmpty) continue;
                result = result == null ? (IBoundingBox<Vector3>)box.Clone() : result.Merge(box);
            }
            return result;
        }
    }
}
