// Stand-in for the absent vendor framework: angle constants, math resource values and XML registration of the math types.
using System;
using System.Globalization;
using System.Linq;
using System.Resources;
using AstraSW.Common.Collections;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;

namespace AstraSW.Math
{
    public static class AngleHelper
    {
        public const double PI = System.Math.PI;
        public const double PIHalf = System.Math.PI / 2;

        public static double DegreeToRadian(double degrees) => degrees * System.Math.PI / 180.0;
    }

    public class ResourceValue<T> : ResourceValueBase<T>
    {
        public ResourceValue(string name) : base(name) { }

        protected override ResourceManager ResourceManager => AstraSW.Math.Properties.Resources.ResourceManager;

        public new class Activator : ResourceValueBase<T>.Activator
        {
            protected override ResourceValueBase<T> DoCreateObject(string name) => new ResourceValue<T>(name);
        }
    }

    public static class Helper
    {
        private static CultureInfo CultureOf(CultureInfo culture) => culture ?? CultureInfo.InvariantCulture;

        private static string Join(CultureInfo culture, params double[] values) =>
            string.Join(";", values.Select(v => v.ToString("R", CultureOf(culture))));

        private static double[] Split(CultureInfo culture, string text) =>
            text.Split(';').Select(s => double.Parse(s, NumberStyles.Float, CultureOf(culture))).ToArray();

        public static void AddXMLSerializators(IWriter writer)
        {
            writer.AddEnumXmlWriter<OriginLocation>();
            writer.AddEnumXmlWriter<OriginLocation3D>();
            writer.AddEnumXmlWriter<CornerShape.Corner>();
            writer.XmlWriters[typeof(Vector3)] = new DelegateXmlValueWriter((w, xml, value) => { var v = (Vector3)value; xml.WriteString(Join(w.Culture, v.X1, v.X2, v.X3)); });
            writer.XmlWriters[typeof(Vector2)] = new DelegateXmlValueWriter((w, xml, value) => { var v = (Vector2)value; xml.WriteString(Join(w.Culture, v.X1, v.X2)); });
            writer.XmlWriters[typeof(Size2)] = new DelegateXmlValueWriter((w, xml, value) => { var v = (Size2)value; xml.WriteString(Join(w.Culture, v.Width, v.Height)); });
            writer.XmlWriters[typeof(Size3)] = new DelegateXmlValueWriter((w, xml, value) => { var v = (Size3)value; xml.WriteString(Join(w.Culture, v.Width, v.Height, v.Depth)); });
            writer.XmlWriters[typeof(MatrixD3)] = new DelegateXmlValueWriter((w, xml, value) =>
            {
                var m = (MatrixD3)value;
                xml.WriteString(Join(w.Culture, Enumerable.Range(0, 12).Select(i => m[i / 4, i % 4]).ToArray()));
            });
            writer.XmlWriters[typeof(TransformationD3)] = new DelegateXmlValueWriter((w, xml, value) =>
            {
                var t = (TransformationD3)value;
                xml.WriteString(Join(w.Culture, t.Offset.X1, t.Offset.X2, t.Offset.X3, t.AngleX1, t.AngleX2, t.AngleX3, t.Scale.X1, t.Scale.X2, t.Scale.X3));
            });
        }

        public static void AddXMLActivators(IReader reader)
        {
            reader.AddEnumParser<OriginLocation>();
            reader.AddEnumParser<OriginLocation3D>();
            reader.AddEnumParser<CornerShape.Corner>();
            reader.XmlParsers[typeof(Vector3).ToString()] = new DelegateXmlParser((r, xml) => { var v = Split(r.Culture, xml.ReadElementContentAsString()); return new Vector3(v[0], v[1], v[2]); });
            reader.XmlParsers[typeof(Vector2).ToString()] = new DelegateXmlParser((r, xml) => { var v = Split(r.Culture, xml.ReadElementContentAsString()); return new Vector2(v[0], v[1]); });
            reader.XmlParsers[typeof(Size2).ToString()] = new DelegateXmlParser((r, xml) => { var v = Split(r.Culture, xml.ReadElementContentAsString()); return new Size2(v[0], v[1]); });
            reader.XmlParsers[typeof(Size3).ToString()] = new DelegateXmlParser((r, xml) => { var v = Split(r.Culture, xml.ReadElementContentAsString()); return new Size3(v[0], v[1], v[2]); });
            reader.XmlParsers[typeof(MatrixD3).ToString()] = new DelegateXmlParser((r, xml) =>
            {
                var m = Split(r.Culture, xml.ReadElementContentAsString());
                return new MatrixD3(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11]);
            });
            reader.XmlParsers[typeof(TransformationD3).ToString()] = new DelegateXmlParser((r, xml) =>
            {
                var t = Split(r.Culture, xml.ReadElementContentAsString());
                return new TransformationD3(new Vector3(t[0], t[1], t[2]), t[3], t[4], t[5], new Vector3(t[6], t[7], t[8]));
            });
            reader.Activators[typeof(ResourceValue<string>).ToString()] = new ResourceValue<string>.Activator();
        }
    }
}
