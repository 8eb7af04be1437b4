/*
 * Builds a room solid from a CAD polygon. When Points changes, the list is shifted so that one
 * corner vertex sits at the origin, and the removed shift is kept as an offset. CreateRoomGeometry
 * then extrudes the local polygon by RoomHeight and returns a translation by that offset, so the
 * base CreateObject places the room back at the polygon's original position.
 */
using System;
using System.Collections.Generic;
using System.Linq;




using AstraSW.Common.Collections;
using AstraSW.Common.Exceptions;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Lighting.Materials;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Physics.Material;

using CADProperties = BuildingDesign.CAD.Properties;
using Properties = BuildingDesign.Properties;

namespace BuildingDesign.Room.Wizard.Factories
{
    /// <summary>
    /// Represents a <see cref="RoomFactory"/> which uses the AutoCAD's polygon.
    /// </summary>
    public class CADPolygonRoomFactory : RoomFactory
    {
        #region Declarations

        /// <summary>
        /// Represents the PointsProperty.
        /// </summary>
        public static readonly IProperty PointsProperty;
        #endregion

        #region Fields

        /// <summary>
        /// Represents the value of the Points.
        /// </summary>
        private INotifyChangeList<Vector3> _points;

        /// <summary>
        /// Shift subtracted from the points; reset to zero by SetDefaultValues.
        /// </summary>
        private Vector3 _offset;
        #endregion

        #region Static Constructor

        static CADPolygonRoomFactory()
        {
            PointsProperty =
                AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CADPolygonRoomFactory>("Points");

            AstraSW.Common.Metadata.Name[PointsProperty.Metadata] = CADProperties.Resources.GetPointsFromCAD;
            AstraSW.Common.Metadata.Group[PointsProperty.Metadata] = CADProperties.Resources.CADGroup;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new instance of <see cref="CADPolygonRoomFactory"/>.
        /// </summary>
        public CADPolygonRoomFactory()
            : base(Properties.Resources.PathRoomFactoryName)
        {
            _points = new NotifyChangeList<Vector3>();
        }
        #endregion

        #region Public Properties

        public override bool IsInteractive { get { return false; } }

        /// <summary>
        /// Gets or sets the points of the room.
        /// </summary>
        public INotifyChangeList<Vector3> Points
        {
            get { return _points; }
            // Change is detected by reference, so reassigning the same list instance counts as no
            // change.
            set { SetValue("Points", value != _points, value, _points, () => { _points = value; }); }
        }

        public override IEnumerable<AstraSW.Common.PropertyDefinitions.IProperty> RoomGeometryProperties
        {
            get
            {
                // Points is listed after the base geometry properties, such as the room height.
                return base.RoomGeometryProperties.Concat(PointsProperty);
            }
        }
        #endregion

        #region Public Methods

        public override bool MoveByOthers
        {
            get { return false; }
        }

        /// <summary>
        /// Clears the points to null, so CreateRoomGeometry then yields no
        /// room.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();

            _points = null;
            _offset = Vector3.Zero;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            if (propertyName == "Points")
            {
                // Reads _points, so it relies on the field already holding the new list; a null or
                // empty list leaves the previous offset in place.
                if (!_points.IsNullOrEmpty())
                {
                    Vector3 a;
                    Vector3 b;


                    AstraSW.Math.LinearAlgebra.Helper.MinMaxCoordinates(_points, out a, out b);

                    // The anchor is the vertex nearest the corner with the lowest X1 and X2 and
                    // the highest X3; e.g. points (2,3,0), (6,3,0), (6,7,0) give offset (2,3,0)
                    // and become (0,0,0), (4,0,0), (4,4,0).
                    _offset = AstraSW.Math.LinearAlgebra.Helper.ClosestTo(_points, new Vector3(a.X1, a.X2, b.X3));

                    // Writes back into the assigned list itself, so the list object the caller
                    // passed in is changed too.
                    for (int i = 0; i < _points.Count; i++)
                        _points[i] = _points[i] - _offset;
                }
            }

            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
        }

        protected override ExtrudedGeometryVector CreateRoomGeometry(out ITransformation<Vector3, double> roomTransformation)
        {
            roomTransformation = null;

            // With no points, both the geometry and the transformation are null, and the base
            // CreateObject then returns null.
            if (_points.IsNullOrEmpty())
                return null;
            
            roomTransformation = MatrixD3.Translation(_offset);

            // Built from the shifted local points, so the geometry sits around the origin and only
            // roomTransformation positions it.
            Polygon poly = new Polygon(_points);

            /// Make sure face the right way!
            if (poly.Plane.Normal.DotProduct(Vector3.E2) < 0d)
                poly.Flip();

            ExtrudedGeometryVector room = new ExtrudedGeometryVector(poly, RoomHeight);

            room.Flip();
            return room;
        }
        #endregion
    }
}
