// Stand-in for the absent vendor framework: colours in sRGB bytes and linear scRGB floats, converting between the two, and named colours.
using System;
using System.Globalization;
using AstraSW.Common.XML;

namespace AstraSW.Common.Colors
{
    public interface IColor
    {
        byte A { get; }
        byte R { get; }
        byte G { get; }
        byte B { get; }
    }

    internal static class Transfer
    {
        public static byte ToSRGB(float value)
        {
            double c = System.Math.Min(1.0, System.Math.Max(0.0, value));
            c = c <= 0.0031308 ? c * 12.92 : 1.055 * System.Math.Pow(c, 1.0 / 2.4) - 0.055;
            return (byte)System.Math.Round(c * 255.0);
        }

        public static byte ToByte(float value)
        {
            return (byte)System.Math.Round(System.Math.Min(1.0, System.Math.Max(0.0, value)) * 255.0);
        }
    }

    public struct ColorSRGB : IColor, IEquatable<ColorSRGB>, ISerializable
    {
        private readonly byte _a, _r, _g, _b;

        public ColorSRGB(byte r, byte g, byte b)
            : this(255, r, g, b)
        {
        }

        public ColorSRGB(byte a, byte r, byte g, byte b)
        {
            _a = a;
            _r = r;
            _g = g;
            _b = b;
        }

        public byte A { get { return _a; } }
        public byte R { get { return _r; } }
        public byte G { get { return _g; } }
        public byte B { get { return _b; } }

        public bool Equals(ColorSRGB other)
        {
            return _a == other._a && _r == other._r && _g == other._g && _b == other._b;
        }

        public override bool Equals(object obj)
        {
            return obj is ColorSRGB other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (_a << 24) | (_r << 16) | (_g << 8) | _b;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", _a, _r, _g, _b);
        }

        public void Serialize(ISerializationData data)
        {
            data.AddValueType(_a, "A");
            data.AddValueType(_r, "R");
            data.AddValueType(_g, "G");
            data.AddValueType(_b, "B");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                return new ColorSRGB(data.GetPropertyValue<byte>("A", 255), data.GetPropertyValue<byte>("R", 0), data.GetPropertyValue<byte>("G", 0), data.GetPropertyValue<byte>("B", 0));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }

    public struct ColorScRGB : IColor, IEquatable<ColorScRGB>, ISerializable
    {
        private readonly float _a, _r, _g, _b;

        public ColorScRGB(float r, float g, float b)
            : this(1f, r, g, b)
        {
        }

        public ColorScRGB(float a, float r, float g, float b)
        {
            _a = a;
            _r = r;
            _g = g;
            _b = b;
        }

        public byte A { get { return Transfer.ToByte(_a); } }
        public byte R { get { return Transfer.ToSRGB(_r); } }
        public byte G { get { return Transfer.ToSRGB(_g); } }
        public byte B { get { return Transfer.ToSRGB(_b); } }

        public bool Equals(ColorScRGB other)
        {
            return _a == other._a && _r == other._r && _g == other._g && _b == other._b;
        }

        public override bool Equals(object obj)
        {
            return obj is ColorScRGB other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_a, _r, _g, _b);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "sc#{0}, {1}, {2}, {3}", _a, _r, _g, _b);
        }

        public void Serialize(ISerializationData data)
        {
            data.AddValueType(_a, "A");
            data.AddValueType(_r, "R");
            data.AddValueType(_g, "G");
            data.AddValueType(_b, "B");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                return new ColorScRGB(data.GetPropertyValue<float>("A", 1f), data.GetPropertyValue<float>("R", 0f), data.GetPropertyValue<float>("G", 0f), data.GetPropertyValue<float>("B", 0f));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }

    public static class Colors
    {
        public static ColorSRGB Black { get { return new ColorSRGB(0, 0, 0); } }
        public static ColorSRGB White { get { return new ColorSRGB(255, 255, 255); } }
        public static ColorSRGB Red { get { return new ColorSRGB(255, 0, 0); } }
        public static ColorSRGB Green { get { return new ColorSRGB(0, 128, 0); } }
        public static ColorSRGB Blue { get { return new ColorSRGB(0, 0, 255); } }
        public static ColorSRGB Yellow { get { return new ColorSRGB(255, 255, 0); } }
        public static ColorSRGB LightGray { get { return new ColorSRGB(211, 211, 211); } }
        public static ColorSRGB ForestGreen { get { return new ColorSRGB(34, 139, 34); } }
    }
}
