// Stand-in for the absent vendor framework: vectors, sizes, 3D affine matrix and Euler transformation, vector helpers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace AstraSW.Math.LinearAlgebra
{
    public interface IVector<V, T> where V : struct, IVector<V, T>
    {
        T Length { get; }
        V Subtract(V other);
    }

    public interface ITransformation<V, T>
    {
        bool IsIdentity { get; }
        ITransformation<V, T> Inverse { get; }
        V TransformPoint(V point);
        void TransformPoint(ref V point);
        V TransformVector(V vector);
        void TransformVector(ref V vector);
        ITransformation<V, T> Append(ITransformation<V, T> next);
        ITransformation<V, T> Prepend(ITransformation<V, T> previous);
    }

    public struct Vector3 : IVector<Vector3, double>, IEquatable<Vector3>, IFormattable
    {
        public const int ByteLenght = 3 * sizeof(double);
        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 E0 = new Vector3(1, 0, 0);
        public static readonly Vector3 E1 = new Vector3(1, 0, 0);
        public static readonly Vector3 E2 = new Vector3(0, 1, 0);
        public static readonly Vector3 E3 = new Vector3(0, 0, 1);
        public static readonly Vector3 NaN = new Vector3(double.NaN, double.NaN, double.NaN);

        public Vector3(double x1, double x2, double x3) { X1 = x1; X2 = x2; X3 = x3; }
        public Vector3(double all) : this(all, all, all) { }

        public double X1 { get; set; }
        public double X2 { get; set; }
        public double X3 { get; set; }
        public double LengthSquared => X1 * X1 + X2 * X2 + X3 * X3;
        public double Length => System.Math.Sqrt(LengthSquared);
        public Vector3 Normalized { get { var l = Length; return new Vector3(X1 / l, X2 / l, X3 / l); } }
        public Vector3 Negated => new Vector3(-X1, -X2, -X3);
        public bool IsZero => X1 == 0 && X2 == 0 && X3 == 0;
        public bool IsNaN() => double.IsNaN(X1) || double.IsNaN(X2) || double.IsNaN(X3);

        public double DotProduct(Vector3 other) => X1 * other.X1 + X2 * other.X2 + X3 * other.X3;
        public Vector3 CrossProduct(Vector3 o) => new Vector3(X2 * o.X3 - X3 * o.X2, X3 * o.X1 - X1 * o.X3, X1 * o.X2 - X2 * o.X1);
        public Vector3 Subtract(Vector3 other) => this - other;

        public byte[] GetBytes()
        {
            var result = new byte[ByteLenght];
            BitConverter.GetBytes(X1).CopyTo(result, 0);
            BitConverter.GetBytes(X2).CopyTo(result, 8);
            BitConverter.GetBytes(X3).CopyTo(result, 16);
            return result;
        }

        public static Vector3 FromBytes(byte[] buffer, int index) =>
            new Vector3(BitConverter.ToDouble(buffer, index), BitConverter.ToDouble(buffer, index + 8), BitConverter.ToDouble(buffer, index + 16));

        public static implicit operator Vector3(double value) => new Vector3(value);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X1 + b.X1, a.X2 + b.X2, a.X3 + b.X3);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X1 - b.X1, a.X2 - b.X2, a.X3 - b.X3);
        public static Vector3 operator -(Vector3 a) => a.Negated;
        public static Vector3 operator *(Vector3 a, double f) => new Vector3(a.X1 * f, a.X2 * f, a.X3 * f);
        public static Vector3 operator *(double f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, double f) => new Vector3(a.X1 / f, a.X2 / f, a.X3 / f);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public bool Equals(Vector3 other) => X1.Equals(other.X1) && X2.Equals(other.X2) && X3.Equals(other.X3);
        public override bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X1, X2, X3);
        public override string ToString() => ToString(null, CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider) =>
            string.Format(formatProvider, "{0}; {1}; {2}", X1.ToString(format, formatProvider), X2.ToString(format, formatProvider), X3.ToString(format, formatProvider));
    }

    public struct Vector2 : IVector<Vector2, double>, IEquatable<Vector2>, IFormattable
    {
        public static readonly Vector2 Zero = new Vector2(0, 0);

        public Vector2(double x1, double x2) { X1 = x1; X2 = x2; }

        public double X1 { get; set; }
        public double X2 { get; set; }
        public double Length => System.Math.Sqrt(X1 * X1 + X2 * X2);
        public double CrossProduct(Vector2 other) => X1 * other.X2 - X2 * other.X1;
        public Vector2 Subtract(Vector2 other) => this - other;

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X1 - b.X1, a.X2 - b.X2);

        public bool Equals(Vector2 other) => X1.Equals(other.X1) && X2.Equals(other.X2);
        public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X1, X2);
        public override string ToString() => ToString(null, CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider formatProvider) =>
            string.Format(formatProvider, "{0}; {1}", X1.ToString(format, formatProvider), X2.ToString(format, formatProvider));
    }

    public struct Size2 : IEquatable<Size2>
    {
        public static readonly Size2 NaN = new Size2(double.NaN, double.NaN);

        public Size2(double width, double height) { Width = width; Height = height; }
        public Size2(double size) : this(size, size) { }

        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsNaN => double.IsNaN(Width) || double.IsNaN(Height);

        public bool Equals(Size2 other) => Width.Equals(other.Width) && Height.Equals(other.Height);
        public override bool Equals(object obj) => obj is Size2 s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} x {1}", Width, Height);
    }

    public struct Size3 : IEquatable<Size3>
    {
        public Size3(double width, double height, double depth) { Width = width; Height = height; Depth = depth; }

        public double Width { get; set; }
        public double Height { get; set; }
        public double Depth { get; set; }

        public bool Equals(Size3 other) => Width.Equals(other.Width) && Height.Equals(other.Height) && Depth.Equals(other.Depth);
        public override bool Equals(object obj) => obj is Size3 s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height, Depth);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} x {1} x {2}", Width, Height, Depth);
    }

    // Affine map p' = L p + T (column vectors); A.Append(B) applies A first, then B.
    public sealed class MatrixD3 : ITransformation<Vector3, double>, IEquatable<MatrixD3>, ICloneable
    {
        private readonly double[] _m; // row-major 3x4: [L | T]

        public static MatrixD3 Identity => new MatrixD3(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0);

        public MatrixD3(double m11, double m12, double m13, double m14, double m21, double m22, double m23, double m24, double m31, double m32, double m33, double m34)
        {
            _m = new[] { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34 };
        }

        public double this[int row, int column] => _m[row * 4 + column];
        public Vector3 Offset => new Vector3(_m[3], _m[7], _m[11]);

        public static MatrixD3 Translation(Vector3 offset) => Translation(offset.X1, offset.X2, offset.X3);
        public static MatrixD3 Translation(double x1, double x2, double x3) => new MatrixD3(1, 0, 0, x1, 0, 1, 0, x2, 0, 0, 1, x3);
        public static MatrixD3 Scale(double s1, double s2, double s3) => new MatrixD3(s1, 0, 0, 0, 0, s2, 0, 0, 0, 0, s3, 0);
        public static MatrixD3 Scale(Vector3 scale) => Scale(scale.X1, scale.X2, scale.X3);

        // Right-handed rotation by angle (radians) about axis through the origin.
        public static MatrixD3 Rotation(Vector3 axis, double angle)
        {
            var a = axis.Normalized;
            double c = System.Math.Cos(angle), s = System.Math.Sin(angle), t = 1 - c;
            double x = a.X1, y = a.X2, z = a.X3;
            return new MatrixD3(
                t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0);
        }

        public static MatrixD3 Rotation(Vector3 axis, double angle, Vector3 center) =>
            Translation(center.Negated).Append(Rotation(axis, angle)).Append(Translation(center));

        // Smallest rotation turning direction from onto direction to, about center.
        public static MatrixD3 Rotation(Vector3 from, Vector3 to, Vector3 center)
        {
            var f = from.Normalized;
            var t = to.Normalized;
            var axis = f.CrossProduct(t);
            var cos = System.Math.Max(-1.0, System.Math.Min(1.0, f.DotProduct(t)));
            MatrixD3 rotation;
            if (axis.Length < 1e-12)
            {
                if (cos > 0)
                {
                    rotation = Identity;
                }
                else
                {
                    var helper = System.Math.Abs(f.X1) < 0.9 ? E(0) : E(1);
                    rotation = Rotation(f.CrossProduct(helper), System.Math.PI);
                }
            }
            else
            {
                rotation = Rotation(axis, System.Math.Atan2(axis.Length, cos));
            }
            return Translation(center.Negated).Append(rotation).Append(Translation(center));
        }

        private static Vector3 E(int i) => i == 0 ? Vector3.E1 : i == 1 ? Vector3.E2 : Vector3.E3;

        public static MatrixD3 From(ITransformation<Vector3, double> transformation)
        {
            if (transformation == null) return Identity;
            if (transformation is MatrixD3 m) return m;
            if (transformation is TransformationD3 t) return t.ToMatrix();
            var o = transformation.TransformPoint(Vector3.Zero);
            var c1 = transformation.TransformPoint(Vector3.E1) - o;
            var c2 = transformation.TransformPoint(Vector3.E2) - o;
            var c3 = transformation.TransformPoint(Vector3.E3) - o;
            return new MatrixD3(c1.X1, c2.X1, c3.X1, o.X1, c1.X2, c2.X2, c3.X2, o.X2, c1.X3, c2.X3, c3.X3, o.X3);
        }

        // this * other (apply other first)
        private MatrixD3 Multiply(MatrixD3 b)
        {
            var a = _m;
            var r = new double[12];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double v = a[i * 4] * b._m[j] + a[i * 4 + 1] * b._m[4 + j] + a[i * 4 + 2] * b._m[8 + j];
                    if (j == 3) v += a[i * 4 + 3];
                    r[i * 4 + j] = v;
                }
            }
            return new MatrixD3(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11]);
        }

        public double Determinant =>
            _m[0] * (_m[5] * _m[10] - _m[6] * _m[9]) - _m[1] * (_m[4] * _m[10] - _m[6] * _m[8]) + _m[2] * (_m[4] * _m[9] - _m[5] * _m[8]);

        public bool IsIdentity => Equals(Identity);

        public MatrixD3 Inverse
        {
            get
            {
                var d = Determinant;
                double i11 = (_m[5] * _m[10] - _m[6] * _m[9]) / d, i12 = (_m[2] * _m[9] - _m[1] * _m[10]) / d, i13 = (_m[1] * _m[6] - _m[2] * _m[5]) / d;
                double i21 = (_m[6] * _m[8] - _m[4] * _m[10]) / d, i22 = (_m[0] * _m[10] - _m[2] * _m[8]) / d, i23 = (_m[2] * _m[4] - _m[0] * _m[6]) / d;
                double i31 = (_m[4] * _m[9] - _m[5] * _m[8]) / d, i32 = (_m[1] * _m[8] - _m[0] * _m[9]) / d, i33 = (_m[0] * _m[5] - _m[1] * _m[4]) / d;
                double tx = _m[3], ty = _m[7], tz = _m[11];
                return new MatrixD3(
                    i11, i12, i13, -(i11 * tx + i12 * ty + i13 * tz),
                    i21, i22, i23, -(i21 * tx + i22 * ty + i23 * tz),
                    i31, i32, i33, -(i31 * tx + i32 * ty + i33 * tz));
            }
        }

        ITransformation<Vector3, double> ITransformation<Vector3, double>.Inverse => Inverse;

        public Vector3 TransformPoint(Vector3 p) => new Vector3(
            _m[0] * p.X1 + _m[1] * p.X2 + _m[2] * p.X3 + _m[3],
            _m[4] * p.X1 + _m[5] * p.X2 + _m[6] * p.X3 + _m[7],
            _m[8] * p.X1 + _m[9] * p.X2 + _m[10] * p.X3 + _m[11]);
        public void TransformPoint(ref Vector3 point) => point = TransformPoint(point);
        public Vector3 TransformVector(Vector3 v) => new Vector3(
            _m[0] * v.X1 + _m[1] * v.X2 + _m[2] * v.X3,
            _m[4] * v.X1 + _m[5] * v.X2 + _m[6] * v.X3,
            _m[8] * v.X1 + _m[9] * v.X2 + _m[10] * v.X3);
        public void TransformVector(ref Vector3 vector) => vector = TransformVector(vector);

        public MatrixD3 Append(MatrixD3 next) => next.Multiply(this);
        public MatrixD3 Prepend(MatrixD3 previous) => Multiply(previous);
        public ITransformation<Vector3, double> Append(ITransformation<Vector3, double> next) => next == null ? this : Append(From(next));
        public ITransformation<Vector3, double> Prepend(ITransformation<Vector3, double> previous) => previous == null ? this : Prepend(From(previous));

        public object Clone() => new MatrixD3(_m[0], _m[1], _m[2], _m[3], _m[4], _m[5], _m[6], _m[7], _m[8], _m[9], _m[10], _m[11]);

        public bool Equals(MatrixD3 other)
        {
            if (other is null) return false;
            for (int i = 0; i < 12; i++) if (System.Math.Abs(_m[i] - other._m[i]) > 1e-12) return false;
            return true;
        }
        public override bool Equals(object obj) => obj is MatrixD3 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(System.Math.Round(_m[0], 9), System.Math.Round(_m[5], 9), System.Math.Round(_m[10], 9), System.Math.Round(_m[3], 9), System.Math.Round(_m[7], 9), System.Math.Round(_m[11], 9));
        public override string ToString() => string.Join("; ", _m.Select(v => v.ToString(CultureInfo.InvariantCulture)));
    }

    // Scale, then rotation about X1, X2, X3 (radians), then Offset.
    public class TransformationD3 : ITransformation<Vector3, double>, INotifyPropertyChanged, ICloneable
    {
        private Vector3 _offset;
        private Vector3 _scale = new Vector3(1, 1, 1);
        private double _angleX1, _angleX2, _angleX3;

        public TransformationD3() { }
        public TransformationD3(Vector3 offset, double angleX1, double angleX2, double angleX3)
        {
            _offset = offset; _angleX1 = angleX1; _angleX2 = angleX2; _angleX3 = angleX3;
        }
        public TransformationD3(Vector3 offset, double angleX1, double angleX2, double angleX3, Vector3 scale)
            : this(offset, angleX1, angleX2, angleX3)
        {
            _scale = scale;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Vector3 Offset { get => _offset; set { _offset = value; OnPropertyChanged(nameof(Offset)); } }
        public Vector3 Scale { get => _scale; set { _scale = value; OnPropertyChanged(nameof(Scale)); } }
        public double AngleX1 { get => _angleX1; set { _angleX1 = value; OnPropertyChanged(nameof(AngleX1)); } }
        public double AngleX2 { get => _angleX2; set { _angleX2 = value; OnPropertyChanged(nameof(AngleX2)); } }
        public double AngleX3 { get => _angleX3; set { _angleX3 = value; OnPropertyChanged(nameof(AngleX3)); } }

        protected virtual void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public MatrixD3 ToMatrix() =>
            MatrixD3.Scale(_scale)
                .Append(MatrixD3.Rotation(Vector3.E1, _angleX1))
                .Append(MatrixD3.Rotation(Vector3.E2, _angleX2))
                .Append(MatrixD3.Rotation(Vector3.E3, _angleX3))
                .Append(MatrixD3.Translation(_offset));

        public static TransformationD3 FromMatrix(MatrixD3 m)
        {
            var c1 = new Vector3(m[0, 0], m[1, 0], m[2, 0]);
            var c2 = new Vector3(m[0, 1], m[1, 1], m[2, 1]);
            var c3 = new Vector3(m[0, 2], m[1, 2], m[2, 2]);
            double s1 = c1.Length, s2 = c2.Length, s3 = c3.Length;
            if (m.Determinant < 0) s1 = -s1;
            // R = Rz(c) * Ry(b) * Rx(a)
            double r00 = c1.X1 / s1, r10 = c1.X2 / s1, r20 = c1.X3 / s1;
            double r21 = c2.X3 / s2, r22 = c3.X3 / s3, r01 = c2.X1 / s2, r11 = c2.X2 / s2;
            double b = System.Math.Asin(System.Math.Max(-1.0, System.Math.Min(1.0, -r20)));
            double a, c;
            if (System.Math.Abs(System.Math.Cos(b)) > 1e-9)
            {
                a = System.Math.Atan2(r21, r22);
                c = System.Math.Atan2(r10, r00);
            }
            else
            {
                a = System.Math.Atan2(r01 * System.Math.Sign(-r20), r11);
                c = 0;
            }
            return new TransformationD3(m.Offset, a, b, c, new Vector3(s1, s2, s3));
        }

        public bool IsIdentity => ToMatrix().IsIdentity;
        public ITransformation<Vector3, double> Inverse => ToMatrix().Inverse;
        public Vector3 TransformPoint(Vector3 point) => ToMatrix().TransformPoint(point);
        public void TransformPoint(ref Vector3 point) => point = TransformPoint(point);
        public Vector3 TransformVector(Vector3 vector) => ToMatrix().TransformVector(vector);
        public void TransformVector(ref Vector3 vector) => vector = TransformVector(vector);
        public ITransformation<Vector3, double> Append(ITransformation<Vector3, double> next) => ToMatrix().Append(next);
        public ITransformation<Vector3, double> Prepend(ITransformation<Vector3, double> previous) => ToMatrix().Prepend(previous);
        public object Clone() => new TransformationD3(_offset, _angleX1, _angleX2, _angleX3, _scale);
    }

    public static class Helper
    {
        public static void MinMaxCoordinates(this IEnumerable<Vector3> points, out Vector3 min, out Vector3 max)
        {
            min = new Vector3(double.PositiveInfinity);
            max = new Vector3(double.NegativeInfinity);
            bool any = false;
            foreach (var p in points)
            {
                any = true;
                min = new Vector3(System.Math.Min(min.X1, p.X1), System.Math.Min(min.X2, p.X2), System.Math.Min(min.X3, p.X3));
                max = new Vector3(System.Math.Max(max.X1, p.X1), System.Math.Max(max.X2, p.X2), System.Math.Max(max.X3, p.X3));
            }
            if (!any)
            {
                min = Vector3.NaN;
                max = Vector3.NaN;
            }
        }

        // Smallest coordinates of the points, taken axis by axis (the lower corner of their box).
        public static Vector3 Min(this IEnumerable<Vector3> points)
        {
            points.MinMaxCoordinates(out var min, out var max);
            return min;
        }

        public static Vector3 ClosestTo(this IEnumerable<Vector3> points, Vector3 target)
        {
            var best = Vector3.NaN;
            var bestDistance = double.PositiveInfinity;
            foreach (var p in points)
            {
                var d = (p - target).LengthSquared;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = p;
                }
            }
            return best;
        }

        public static void TransformPoints(this IList<Vector3> points, ITransformation<Vector3, double> transformation)
        {
            if (transformation == null) return;
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = transformation.TransformPoint(points[i]);
            }
        }

        public static TransformationD3 ToTransformationD3(this ITransformation<Vector3, double> transformation)
        {
            if (transformation is TransformationD3 t) return (TransformationD3)t.Clone();
            return TransformationD3.FromMatrix(MatrixD3.From(transformation));
        }

        public static Vector3 Centroid(this IEnumerable<Vector3> points)
        {
            var sum = Vector3.Zero;
            int n = 0;
            foreach (var p in points) { sum += p; n++; }
            return n == 0 ? Vector3.NaN : sum / n;
        }
    }
}
