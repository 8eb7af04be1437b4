using System;
using System.Linq;
using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3;
using BRectangle = AstraSW.Math.LinearAlgebra.Geometry.D3.Rectangle;
using BuildingDesign.CAD.Properties;

namespace BuildingDesign.Area.Wizard.Factories
{
    /// <summary>
    /// Factory of <see cref="Area3D"/> that builds the room through coordinates.
    /// </summary>
    public class CADRectangleAreaFactory : RectangleAreaFactory
    {
        /// <summary>
        /// Corners property.
        /// </summary>
        public static readonly IProperty CornersProperty;

        private Vector3[] _corners;
        private Vector3 _offset;

        /// <summary>
        /// Initializes the <see cref="CADRectangleAreaFactory"/> class.
        /// </summary>
        static CADRectangleAreaFactory()
        {
            PropertyWithDescriptor p;

            p = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CADRectangleAreaFactory>("Corners");
            CornersProperty = p;
            AstraSW.Common.Metadata.Name[p.Metadata] = BuildingDesign.CAD.Properties.Resources.GetCornersFromCAD;
            AstraSW.Common.Metadata.Group[p.Metadata] = BuildingDesign.CAD.Properties.Resources.CADGroup;
            // Width and depth are read-only only for this subclass, because OnCornersChanged
            // derives them from the corners.
            AstraSW.Common.Metadata.IsReadOnly.SetValue(RectangleAreaFactory.AreaWidthProperty.Metadata, true, typeof(CADRectangleAreaFactory), null);
            AstraSW.Common.Metadata.IsReadOnly.SetValue(RectangleAreaFactory.AreaDepthProperty.Metadata, true, typeof(CADRectangleAreaFactory), null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CADRectangleAreaFactory"/> class.
        /// </summary>
        public CADRectangleAreaFactory()
            : base(BuildingDesign.Properties.Resources.TwoPointsRectangleAreaFactoryName)
        { }

       
        /// <summary>
        /// Gets a value indicating whether this factory should be configured interactively.
        /// </summary>
        /// <value>
        /// <c>true</c> if this factory should be configured interactively; otherwise, <c>false</c>.
        /// </value>
        public override bool IsInteractive
        { get { return false; } }

        /// <summary>
        /// Gets or sets the corners.
        /// </summary>
        /// <value>
        /// The corners.
        /// </value>
        public Vector3[] Corners
        {
            get
            { return _corners; }
            set
            {
                // Reference comparison: changing elements inside the same array does not trigger a
                // recompute; assign a new array.
                if (_corners != value)
                {
                    _corners = value;
                    OnCornersChanged();
                    OnPropertyChanged("Corners");
                }
            }
        }

        /// <summary>
        /// Gets the properties of the Area.
        /// </summary>
        /// <value>
        /// The area properties.
        /// </value>
        public override IEnumerable<IProperty> AreaGeometryProperties
        { get { return base.AreaGeometryProperties.Concat(CornersProperty); } }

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
            // Assigning through the properties raises change notifications, but the corners and
            // offset are cleared on the fields directly, so OnCornersChanged does not run here.
            AreaWidth = 0;
            AreaDepth = 0;
            _offset = Vector3.Zero;
            _corners = null;
        }

        /// <summary>
        /// Creates the Area geometry.
        /// </summary>
        /// <param name="areaTransformation">The area transformation.</param>
        /// <returns></returns>
        protected override IGeometry CreateAreaGeometry(out ITransformation<Vector3, double> areaTransformation)
        {
            IGeometry geometry = base.CreateAreaGeometry(out areaTransformation);
            // The base transform is replaced by a translation to the minimum corner plus half the
            // size, which puts the centred rectangle between the two corners.
            areaTransformation = MatrixD3.Translation(_offset + new Vector3(AreaWidth / 2, 0, AreaDepth / 2));

            return geometry;
        }

        /// <summary>
        /// Called when [corners changed].
        /// </summary>
        private void OnCornersChanged()
        {
            Vector3[] corners = Corners;
            // Only exactly two opposite corners define the rectangle; null or any other count
            // collapses it to zero size and leaves the last offset unchanged.
            if (corners == null || corners.Length != 2)
            {
                AreaWidth = 0;
                AreaDepth = 0;
            }
            else
            {
                _offset = Corners.Min();
                // Width comes from X and depth from the third coordinate, so the corners' height
                // difference is ignored. Example: (2,0,3) and (7,0,1) give width 5 and depth 2.
                Vector3 vector = Corners[0] - Corners[1];
                AreaWidth = Math.Abs(vector.X1);
                AreaDepth = Math.Abs(vector.X3);
            }
        }
    }
}
