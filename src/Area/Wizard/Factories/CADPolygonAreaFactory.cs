using System;
using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3;
using BuildingDesign.CAD.Properties;
using BRectangle = AstraSW.Math.LinearAlgebra.Geometry.D3.Rectangle;

namespace BuildingDesign.Area.Wizard.Factories
{
    /// <summary>
    /// Factory of <see cref="Area3D"/> that builds the Area through path.
    /// </summary>
    public class CADPolygonAreaFactory : AreaFactory
    {
        #region Properties

        /// <summary>
        /// Points property.
        /// </summary>
        public static readonly IProperty PointsProperty;

        /// <summary>
        /// Initializes the <see cref="CADPolygonAreaFactory"/> class.
        /// </summary>
        static CADPolygonAreaFactory()
        {
            PropertyWithDescriptor p;

            p = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CADPolygonAreaFactory>("Points");
            PointsProperty = p;
            AstraSW.Common.Metadata.Name[p.Metadata] = Resources.GetPointsFromCAD;
            AstraSW.Common.Metadata.Group[p.Metadata] = Resources.CADGroup;
        }

        #endregion

        /// <summary>
        /// Points are stored shifted so that _offset becomes their origin; _offset adds the shift
        /// back at creation.
        /// </summary>
        private INotifyChangeList<Vector3> _points;
        private Vector3 _offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="CADPolygonAreaFactory"/> class.
        /// </summary>
        public CADPolygonAreaFactory()
            : base(BuildingDesign.Properties.Resources.PathAreaFactoryName, null)
        {
            _points = new NotifyChangeList<Vector3>();
        }

     

        /// <summary>
        /// Gets a value indicating whether this factory should be configured interactively.
        /// </summary>
        /// <value>
        /// <c>true</c> if this factory should be configured interactively; otherwise, <c>false</c>.
        /// </value>
        public override bool IsInteractive
        { get { return false; } }

        /// <summary>
        /// Gets or sets the points.
        /// </summary>
        /// <value>
        /// The points.
        /// </value>
        public INotifyChangeList<Vector3> Points
        {
            get
            { return _points; }
            set
            {
                SetValue("Points", value != _points, value, _points, () => _points = value);
            }
        }

        /// <summary>
        /// Gets the properties of the Area.
        /// </summary>
        /// <value>
        /// The area properties.
        /// </value>
        public override IEnumerable<IProperty> AreaGeometryProperties
        {
            get
            {
                yield return PointsProperty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [move by others].
        /// </summary>
        /// <value><c>true</c> if [move by others]; otherwise, <c>false</c>.</value>
        public override bool MoveByOthers
        { get { return false; } }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            // The list is nulled, so CreateAreaGeometry returns null until
            // Points is set again.
            _points = null;
            _offset = Vector3.Zero;
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            // Runs before base so listeners see the already-shifted points. Null or empty lists
            // leave the points and offset as they are.
            if (propertyName == "Points" && !_points.IsNullOrEmpty())
            {
                Vector3 min, max;
                AstraSW.Math.LinearAlgebra.Helper.MinMaxCoordinates(_points, out min, out max);
                // The anchor is the real point nearest to the (min X, min Y, max Z) corner of the
                // bounding box, so the offset is always one of the given points.
                _offset = AstraSW.Math.LinearAlgebra.Helper.ClosestTo(_points, new Vector3(min.X1, min.X2, max.X3));
                // Shifting in place edits the caller's list; assigning the same list again is
                // ignored by SetValue (reference equal), so it is not shifted twice.
                for (Int32 i = 0; i < _points.Count; i++)
                    _points[i] -= _offset;
            }
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
        }

        /// <summary>
        /// Creates the Area geometry.
        /// </summary>
        /// <param name="areaTransformation">The Area transformation.</param>
        /// <returns></returns>
        protected override IGeometry CreateAreaGeometry(out ITransformation<Vector3, double> areaTransformation)
        {
            areaTransformation = null;
            if (_points.IsNullOrEmpty())
                return null;
            areaTransformation = MatrixD3.Translation(_offset);
            Polygon polygon = new Polygon(_points);
            // The polygon is flipped when its normal points against +Y, so every floor faces up
            // whatever the winding of the points.
            if (polygon.Plane.Normal.DotProduct(Vector3.E2) < 0.0)
                polygon.Flip();
            return polygon;
        }
    }
}
