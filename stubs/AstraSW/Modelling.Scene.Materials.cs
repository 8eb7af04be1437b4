// Stand-in for the absent vendor framework: scene materials (surface, curve, point, text), dash styles and material helpers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.Common.Colors;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Materials;
using AstraSW.Modelling.Scene;

namespace AstraSW.Modelling.Scene.Materials
{
    public interface IMaterial<V> : ICloneable, INotifyPropertyChanged where V : struct, IVector<V, double>
    {
        string Name { get; }
        string Description { get; }
        IMaterial<V> SelectedState { get; set; }
        IMaterial<V> HighlightedState { get; set; }
    }

    public abstract class Material<V> : DynamicProperties, IMaterial<V> where V : struct, IVector<V, double>
    {
        private string _name;
        private string _description;
        private IMaterial<V> _selectedState;
        private IMaterial<V> _highlightedState;
        private IMeshParameters<V> _meshParameters;

        public string Name
        {
            get { return _name; }
            set { SetValue("Name", _name != value, value, _name, () => _name = value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetValue("Description", _description != value, value, _description, () => _description = value); }
        }

        public IMaterial<V> SelectedState
        {
            get { return _selectedState; }
            set { SetValue("SelectedState", !ReferenceEquals(_selectedState, value), value, _selectedState, () => _selectedState = value); }
        }

        public IMaterial<V> HighlightedState
        {
            get { return _highlightedState; }
            set { SetValue("HighlightedState", !ReferenceEquals(_highlightedState, value), value, _highlightedState, () => _highlightedState = value); }
        }

        public IMeshParameters<V> MeshParameters
        {
            get { return _meshParameters; }
            set { SetValue("MeshParameters", !ReferenceEquals(_meshParameters, value), value, _meshParameters, () => _meshParameters = value); }
        }

        public new Material<V> Clone()
        {
            return (Material<V>)DoClone();
        }

        protected override object DoClone()
        {
            var clone = (Material<V>)base.DoClone();
            clone._selectedState = CloneState(_selectedState, clone);
            clone._highlightedState = CloneState(_highlightedState, clone);
            return clone;
        }

        private IMaterial<V> CloneState(IMaterial<V> state, Material<V> clone)
        {
            if (state == null) return null;
            if (ReferenceEquals(state, this)) return clone;
            return (IMaterial<V>)state.Clone();
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_name, "Name");
            data.Add(_description, "Description");
            data.Add(_selectedState, "SelectedState", SerializationType.Reference);
            data.Add(_highlightedState, "HighlightedState", SerializationType.Reference);
            data.Add(_meshParameters, "MeshParameters", SerializationType.Reference);
        }

        protected internal virtual void ReadFrom(IDeserializationData data)
        {
            _name = data.GetPropertyValue("Name") as string;
            _description = data.GetPropertyValue("Description") as string;
            _selectedState = data.GetPropertyValue("SelectedState") as IMaterial<V>;
            _highlightedState = data.GetPropertyValue("HighlightedState") as IMaterial<V>;
            _meshParameters = data.GetPropertyValue("MeshParameters") as IMeshParameters<V> ?? _meshParameters;
        }

        object ICloneable.Clone()
        {
            return DoClone();
        }
    }

    public class CurveDashStyle
    {
        public CurveDashStyle(string name, params double[] dashes)
        {
            Name = name;
            Dashes = dashes ?? new double[0];
        }

        public string Name { get; private set; }
        public IList<double> Dashes { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class CurveDashStyles
    {
        public static readonly CurveDashStyle Solid = new CurveDashStyle("Solid");
        public static readonly CurveDashStyle Dash = new CurveDashStyle("Dash", 4, 2);
        public static readonly CurveDashStyle Dot = new CurveDashStyle("Dot", 1, 2);
        public static readonly CurveDashStyle DashDot = new CurveDashStyle("DashDot", 4, 2, 1, 2);

        public static IEnumerable<CurveDashStyle> All
        {
            get { return new[] { Solid, Dash, Dot, DashDot }; }
        }

        public static CurveDashStyle ByName(string name)
        {
            return All.FirstOrDefault(s => s.Name == name);
        }
    }

    public class CurveMaterial<V> : Material<V> where V : struct, IVector<V, double>
    {
        public static readonly IProperty ThicknessProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CurveMaterial<V>>("Thickness");
        public static readonly IProperty FillProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CurveMaterial<V>>("Fill");
        public static readonly IProperty DashStyleProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CurveMaterial<V>>("DashStyle");

        private double _thickness = 1;
        private Brush _fill;
        private CurveDashStyle _dashStyle;

        public CurveMaterial()
        {
        }

        public CurveMaterial(double thickness, Brush fill, CurveDashStyle dashStyle, IMeshParameters<V> meshParameters)
        {
            _thickness = thickness;
            _fill = fill;
            _dashStyle = dashStyle;
            MeshParameters = meshParameters;
            RegisterSubChange(true, _fill, "Fill");
        }

        public double Thickness
        {
            get { return _thickness; }
            set { SetValue("Thickness", _thickness != value, value, _thickness, () => _thickness = value); }
        }

        public Brush Fill
        {
            get { return _fill; }
            set { SetValue("Fill", !ReferenceEquals(_fill, value), value, _fill, () => _fill = value, true); }
        }

        public CurveDashStyle DashStyle
        {
            get { return _dashStyle; }
            set { SetValue("DashStyle", !ReferenceEquals(_dashStyle, value), value, _dashStyle, () => _dashStyle = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties) yield return p;
                yield return FillProperty;
                yield return ThicknessProperty;
                yield return DashStyleProperty;
            }
        }

        protected override object DoClone()
        {
            var clone = (CurveMaterial<V>)base.DoClone();
            clone._fill = _fill == null ? null : (Brush)_fill.Clone();
            clone.RegisterSubChange(true, clone._fill, "Fill");
            return clone;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_thickness, "Thickness");
            data.Add(_fill, "Fill", SerializationType.Reference);
            data.Add(_dashStyle == null ? null : _dashStyle.Name, "DashStyle");
        }

        protected internal override void ReadFrom(IDeserializationData data)
        {
            base.ReadFrom(data);
            _thickness = data.GetPropertyValue("Thickness", _thickness);
            _fill = data.GetPropertyValue("Fill") as Brush;
            _dashStyle = CurveDashStyles.ByName(data.GetPropertyValue("DashStyle") as string);
            RegisterSubChange(true, _fill, "Fill");
        }
    }

    public class CurveMaterial : CurveMaterial<Vector3>
    {
        public CurveMaterial()
        {
        }

        public CurveMaterial(double thickness, Brush fill, CurveDashStyle dashStyle, IMeshParameters<Vector3> meshParameters)
            : base(thickness, fill, dashStyle, meshParameters)
        {
        }
    }

    public class SurfaceMaterial<V> : Material<V> where V : struct, IVector<V, double>
    {
        public static readonly IProperty ModeProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SurfaceMaterial<V>>("Mode");
        public static readonly IProperty FillProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SurfaceMaterial<V>>("Fill");
        public static readonly IProperty WireProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SurfaceMaterial<V>>("Wire");

        private SurfaceModes _mode;
        private Brush _fill;
        private CurveMaterial<V> _wire = new CurveMaterial<V>();

        public SurfaceMaterial()
        {
            RegisterSubChange(true, _wire, "Wire");
        }

        public SurfaceMaterial(SurfaceModes mode, Brush fill, IMeshParameters<V> meshParameters)
            : this()
        {
            _mode = mode;
            _fill = fill;
            MeshParameters = meshParameters;
            RegisterSubChange(true, _fill, "Fill");
        }

        public SurfaceModes Mode
        {
            get { return _mode; }
            set { SetValue("Mode", _mode != value, value, _mode, () => _mode = value); }
        }

        public Brush Fill
        {
            get { return _fill; }
            set { SetValue("Fill", !ReferenceEquals(_fill, value), value, _fill, () => _fill = value, true); }
        }

        public CurveMaterial<V> Wire
        {
            get { return _wire; }
            set { SetValue("Wire", !ReferenceEquals(_wire, value), value, _wire, () => _wire = value, true); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties) yield return p;
                yield return FillProperty;
                yield return ModeProperty;
                yield return WireProperty;
            }
        }

        protected override object DoClone()
        {
            var clone = (SurfaceMaterial<V>)base.DoClone();
            clone._fill = _fill == null ? null : (Brush)_fill.Clone();
            clone._wire = _wire == null ? null : (CurveMaterial<V>)_wire.Clone();
            clone.RegisterSubChange(true, clone._fill, "Fill");
            clone.RegisterSubChange(true, clone._wire, "Wire");
            return clone;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_mode, "Mode");
            data.Add(_fill, "Fill", SerializationType.Reference);
            data.Add(_wire, "Wire", SerializationType.Reference);
        }

        protected internal override void ReadFrom(IDeserializationData data)
        {
            base.ReadFrom(data);
            _mode = data.GetPropertyValue("Mode", _mode);
            _fill = data.GetPropertyValue("Fill") as Brush;
            _wire = data.GetPropertyValue("Wire") as CurveMaterial<V>;
            RegisterSubChange(true, _fill, "Fill");
            RegisterSubChange(true, _wire, "Wire");
        }
    }

    public class PointMaterial<V> : Material<V> where V : struct, IVector<V, double>
    {
        public static readonly IProperty SizeProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<PointMaterial<V>>("Size");
        public static readonly IProperty FillProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<PointMaterial<V>>("Fill");

        private double _size = 1;
        private double _thickness = 1;
        private Brush _fill;

        public PointMaterial()
        {
        }

        public PointMaterial(double size, double thickness, Brush fill)
        {
            _size = size;
            _thickness = thickness;
            _fill = fill;
            RegisterSubChange(true, _fill, "Fill");
        }

        public double Size
        {
            get { return _size; }
            set { SetValue("Size", _size != value, value, _size, () => _size = value); }
        }

        public Brush Fill
        {
            get { return _fill; }
            set { SetValue("Fill", !ReferenceEquals(_fill, value), value, _fill, () => _fill = value, true); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties) yield return p;
                yield return FillProperty;
                yield return SizeProperty;
            }
        }

        protected override object DoClone()
        {
            var clone = (PointMaterial<V>)base.DoClone();
            clone._fill = _fill == null ? null : (Brush)_fill.Clone();
            clone.RegisterSubChange(true, clone._fill, "Fill");
            return clone;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_size, "Size");
            data.AddValueType(_thickness, "Thickness");
            data.Add(_fill, "Fill", SerializationType.Reference);
        }

        protected internal override void ReadFrom(IDeserializationData data)
        {
            base.ReadFrom(data);
            _size = data.GetPropertyValue("Size", _size);
            _thickness = data.GetPropertyValue("Thickness", _thickness);
            _fill = data.GetPropertyValue("Fill") as Brush;
            RegisterSubChange(true, _fill, "Fill");
        }
    }

    public class TextMaterial<V> : Material<V> where V : struct, IVector<V, double>
    {
        public static readonly IProperty FontFamilyProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("FontFamily");
        public static readonly IProperty SizeProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Size");
        public static readonly IProperty ColorProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Color");

        private string _fontFamily = "Arial";
        private double _size = 12;
        private IColor _color = AstraSW.Common.Colors.Colors.Black;
        private ContentBox<V> _box;

        public TextMaterial()
        {
        }

        public TextMaterial(string fontFamily, double size)
        {
            _fontFamily = fontFamily;
            _size = size;
        }

        public string FontFamily
        {
            get { return _fontFamily; }
            set { SetValue("FontFamily", _fontFamily != value, value, _fontFamily, () => _fontFamily = value); }
        }

        public double Size
        {
            get { return _size; }
            set { SetValue("Size", _size != value, value, _size, () => _size = value); }
        }

        public IColor Color
        {
            get { return _color; }
            set { SetValue("Color", !Equals(_color, value), value, _color, () => _color = value); }
        }

        public ContentBox<V> Box
        {
            get { return _box; }
            set { SetValue("Box", !ReferenceEquals(_box, value), value, _box, () => _box = value, true); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var p in base.AvailableProperties) yield return p;
                yield return FontFamilyProperty;
                yield return SizeProperty;
                yield return ColorProperty;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_fontFamily, "FontFamily");
            data.AddValueType(_size, "Size");
            data.Add(_color, "Color", SerializationType.Reference);
            data.Add(_box, "Box", SerializationType.Reference);
        }

        protected internal override void ReadFrom(IDeserializationData data)
        {
            base.ReadFrom(data);
            _fontFamily = data.GetPropertyValue("FontFamily") as string ?? _fontFamily;
            _size = data.GetPropertyValue("Size", _size);
            _color = data.GetPropertyValue("Color") as IColor ?? _color;
            _box = data.GetPropertyValue("Box") as ContentBox<V>;
        }
    }

    public class TextMaterial : TextMaterial<Vector3>
    {
        public TextMaterial()
        {
        }
    }

    public static class Helper
    {
        public static IMeshParameters<V> MeshParameters<V>(this IMaterial<V> material) where V : struct, IVector<V, double>
        {
            var m = material as Material<V>;
            return m == null ? null : m.MeshParameters;
        }

        public static void AddActivator<T>(IReader reader) where T : Material<Vector3>, new()
        {
            reader.Activators[typeof(T).ToString()] = new DelegateActivator(d => new T(), (d, item) => ((T)item).ReadFrom(d));
        }

        public static void AddActivator2D<T>(IReader reader) where T : Material<Vector2>, new()
        {
            reader.Activators[typeof(T).ToString()] = new DelegateActivator(d => new T(), (d, item) => ((T)item).ReadFrom(d));
        }
    }
}
