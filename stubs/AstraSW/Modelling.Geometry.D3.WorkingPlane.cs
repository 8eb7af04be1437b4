// Stand-in for the absent vendor framework: the working plane geometry (position, normal, snapping steps) of the scene editor.
using System.Collections.Generic;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using M3 = AstraSW.Math.LinearAlgebra.Geometry.D3;
using PH = AstraSW.Common.PropertyDefinitions.Helper;

namespace AstraSW.Modelling.Geometry.D3.WorkingPlane
{
    public class Plane : GeometryWithTransformation<Plane, Vector3>, IWorkingPlaneGeometry<Vector3>, IGeometry, M3.IPlanarGeometry, ISerializable
    {
        public static readonly IProperty SnapPointsStepProperty = PH.PropertyOf<Plane>("SnapPointsStep");
        public static readonly IProperty AngleSnappingStepProperty = PH.PropertyOf<Plane>("AngleSnappingStep");
        public static readonly IProperty UsePolarSnapPointsProperty = PH.PropertyOf<Plane>("UsePolarSnapPoints");

        private Vector3 _position;
        private Vector3 _normal;
        private double _snapPointsStep = 0.1;
        private double _angleSnappingStep;
        private bool _usePolarSnapPoints;

        // The default plane is the floor: through the origin with normal X2.
        public Plane()
            : this(Vector3.Zero, Vector3.E2)
        {
        }

        public Plane(Vector3 position, Vector3 normal)
        {
            _position = position;
            _normal = normal.Normalized;
        }

        public Vector3 Position
        {
            get { return Transformation == null ? _position : Transformation.TransformPoint(_position); }
        }

        public Vector3 Normal
        {
            get { return Transformation == null ? _normal : Transformation.TransformVector(_normal).Normalized; }
        }

        M3.Plane M3.IPlanarGeometry.Plane
        {
            get { return new M3.Plane(Position, Normal); }
        }

        public double SnapPointsStep
        {
            get { return _snapPointsStep; }
            set { _snapPointsStep = value; OnGeometryChanged("SnapPointsStep"); }
        }

        public double AngleSnappingStep
        {
            get { return _angleSnappingStep; }
            set { _angleSnappingStep = value; OnGeometryChanged("AngleSnappingStep"); }
        }

        public bool UsePolarSnapPoints
        {
            get { return _usePolarSnapPoints; }
            set { _usePolarSnapPoints = value; OnGeometryChanged("UsePolarSnapPoints"); }
        }

        public override bool IsValid
        {
            get { return !_normal.IsNaN() && _normal.Length > 0; }
        }

        protected override IBoundingBox<Vector3> GetLocalBoundingBox()
        {
            return new BoundingBox(_position, Vector3.Zero);
        }

        protected override void DoApplyTransformation(ITransformation<Vector3, double> transformation)
        {
            _position = transformation.TransformPoint(_position);
            _normal = transformation.TransformVector(_normal).Normalized;
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return SnapPointsStepProperty;
                yield return AngleSnappingStepProperty;
                yield return UsePolarSnapPointsProperty;
            }
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_position, "Position");
            data.Add(_normal, "Normal");
            data.Add(Transformation, "Transformation");
            data.Add(_snapPointsStep, "SnapPointsStep");
            data.Add(_angleSnappingStep, "AngleSnappingStep");
            data.Add(_usePolarSnapPoints, "UsePolarSnapPoints");
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }

            public object CreateObject(IDeserializationData data)
            {
                return new Plane(data.GetPropertyValue("Position", Vector3.Zero), data.GetPropertyValue("Normal", Vector3.E2));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                var plane = (Plane)item;
                plane.Transformation = data.GetPropertyValue("Transformation") as ITransformation<Vector3, double>;
                plane.SnapPointsStep = data.GetPropertyValue("SnapPointsStep", 0.1);
                plane.AngleSnappingStep = data.GetPropertyValue("AngleSnappingStep", 0.0);
                plane.UsePolarSnapPoints = data.GetPropertyValue("UsePolarSnapPoints", false);
            }
        }
    }
}
