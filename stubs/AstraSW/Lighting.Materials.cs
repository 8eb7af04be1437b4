// Stand-in for the absent vendor framework: the illumination material (colour, reflectance, refraction, shininess) of lit surfaces.
using System;
using System.Collections.Generic;
using AstraSW.Common.Colors;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Materials;
using AstraSW.Modelling.Scene.Materials;

namespace AstraSW.Lighting.Materials
{
    public class IlluminationMaterial : SurfaceMaterial<Vector3>
    {
        public static readonly IProperty ColorProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IlluminationMaterial>("Color");
        public static readonly IProperty ReflectanceProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IlluminationMaterial>("Reflectance");
        public static readonly IProperty ReflectanceSpectrumProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IlluminationMaterial>("ReflectanceSpectrum");
        public static readonly IProperty RefractiveIndexProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IlluminationMaterial>("RefractiveIndex");
        public static readonly IProperty ShininessProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<IlluminationMaterial>("Shininess");

        private Vector3 _reflectanceSpectrum = new Vector3(0.5);
        private double _refractiveIndex = 1;
        private double _shininess;

        public IlluminationMaterial()
            : this(AstraSW.Common.Colors.Colors.White, null, 1, 0)
        {
        }

        public IlluminationMaterial(AstraSW.Common.Colors.IColor color, IMeshParameters<Vector3> meshParameters, double refractiveIndex, double shininess)
            : base(SurfaceModes.Solid, new ColorBrush(color), meshParameters)
        {
            _refractiveIndex = refractiveIndex;
            _shininess = shininess;
        }

        // The colour is the colour of the fill brush.
        public AstraSW.Common.Colors.IColor Color
        {
            get
            {
                var brush = Fill as ColorBrush;
                return brush == null ? null : brush.Color;
            }
            set
            {
                var brush = Fill as ColorBrush;
                if (brush != null)
                    brush.Color = value;
                else
                    Fill = new ColorBrush(value);
                OnPropertyChanged("Color");
            }
        }

        // The reflectance is the mean of the spectrum; setting it makes the spectrum uniform.
        public double Reflectance
        {
            get { return (_reflectanceSpectrum.X1 + _reflectanceSpectrum.X2 + _reflectanceSpectrum.X3) / 3; }
            set { ReflectanceSpectrum = new Vector3(value); }
        }

        public Vector3 ReflectanceSpectrum
        {
            get { return _reflectanceSpectrum; }
            set
            {
                var old = _reflectanceSpectrum;
                SetValue("ReflectanceSpectrum", old != value, value, old, () => _reflectanceSpectrum = value);
                if (old != value) OnPropertyChanged("Reflectance");
            }
        }

        public double RefractiveIndex
        {
            get { return _refractiveIndex; }
            set { SetValue("RefractiveIndex", _refractiveIndex != value, value, _refractiveIndex, () => _refractiveIndex = value); }
        }

        public double Shininess
        {
            get { return _shininess; }
            set { SetValue("Shininess", _shininess != value, value, _shininess, () => _shininess = value); }
        }

        public new IlluminationMaterial Clone()
        {
            return (IlluminationMaterial)DoClone();
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return ColorProperty;
                yield return ReflectanceProperty;
                yield return ReflectanceSpectrumProperty;
                yield return RefractiveIndexProperty;
                yield return ShininessProperty;
                foreach (var p in base.AvailableProperties) yield return p;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_reflectanceSpectrum, "ReflectanceSpectrum");
            data.AddValueType(_refractiveIndex, "RefractiveIndex");
            data.AddValueType(_shininess, "Shininess");
        }

        protected internal override void ReadFrom(IDeserializationData data)
        {
            base.ReadFrom(data);
            _reflectanceSpectrum = data.GetPropertyValue("ReflectanceSpectrum", _reflectanceSpectrum);
            _refractiveIndex = data.GetPropertyValue("RefractiveIndex", _refractiveIndex);
            _shininess = data.GetPropertyValue("Shininess", _shininess);
        }
    }
}
