// Stand-in for the absent vendor framework: brushes (colour fill with opacity), surface modes and the 3D surface material.
using System;
using System.Collections.Generic;
using AstraSW.Common.Collections;
using AstraSW.Common.Colors;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Scene.Materials;

namespace AstraSW.Modelling.Materials
{
    public enum SurfaceModes { Solid, Wire, Both, No }

    public abstract class Brush : DynamicProperties
    {
        public static readonly IProperty OpacityProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Brush>("Opacity");

        private double _opacity = 1;

        public double Opacity
        {
            get { return _opacity; }
            set { SetValue("Opacity", _opacity != value, value, _opacity, () => _opacity = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties) yield return p;
                yield return OpacityProperty;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_opacity, "Opacity");
        }

        protected internal virtual void ReadFrom(IDeserializationData data)
        {
            _opacity = data.GetPropertyValue("Opacity", _opacity);
        }
    }

    public class ColorBrush : Brush
    {
        public static readonly IProperty ColorProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<ColorBrush>("Color");

        private IColor _color = AstraSW.Common.Colors.Colors.Black;

        public ColorBrush()
        {
        }

        public ColorBrush(IColor color)
        {
            _color = color;
        }

        public IColor Color
        {
            get { return _color; }
            set { SetValue("Color", !Equals(_color, value), value, _color, () => _color = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return ColorProperty;
                foreach (var p in base.AvailableProperties) yield return p;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_color, "Color", SerializationType.Reference);
        }

        protected internal override void ReadFrom(IDeserializationData data)
        {
            base.ReadFrom(data);
            _color = data.GetPropertyValue("Color") as IColor ?? _color;
        }

        public override string ToString()
        {
            return _color == null ? "" : _color.ToString();
        }
    }

    public class SurfaceMaterial : SurfaceMaterial<Vector3>
    {
        public SurfaceMaterial()
        {
        }

        public SurfaceMaterial(SurfaceModes mode, Brush fill, IMeshParameters<Vector3> meshParameters)
            : base(mode, fill, meshParameters)
        {
        }
    }
}
