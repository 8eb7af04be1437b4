using System;
using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Geometry.D3;

namespace BuildingDesign.Area.Wizard.Factories
{
    /// <summary>
    /// Factory of <see cref="Area3D"/>.
    /// </summary>
    public class RectangleAreaFactory : AreaFactory
    {

        /// <summary>
        /// Area Length.
        /// </summary>
        public static readonly IProperty AreaWidthProperty;

        /// <summary>
        /// Area Width.
        /// </summary>
        public static readonly IProperty AreaDepthProperty;

        /// <summary>
        /// Both sizes are in metres, per the Quality metadata set in the static constructor.
        /// </summary>
        private double _areaWidth;
        private double _areaDepth;

        /// <summary>
        /// Initializes the <see cref="RectangleAreaFactory"/> class.
        /// </summary>
        static RectangleAreaFactory()
        {
            PropertyWithDescriptor p;

            // The display names cross over: AreaWidth is shown as Length and AreaDepth as Width.
            // Keep the property name strings equal to the C# property names, since SetValue raises
            // changes by these names.
            p = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<RectangleAreaFactory>("AreaWidth");
            AreaWidthProperty = p;
            AstraSW.Common.Metadata.Name[p.Metadata] = AstraSW.Common.Properties.Resources.Length;
            AstraSW.Common.Metadata.Group[p.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
            AstraSW.Common.Metadata.Quality[p.Metadata] = AstraSW.Physics.Qualities.SI.Base.Meter;

            p = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<RectangleAreaFactory>("AreaDepth");
            AreaDepthProperty = p;
            AstraSW.Common.Metadata.Name[p.Metadata] = AstraSW.Common.Properties.Resources.Width;
            AstraSW.Common.Metadata.Group[p.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
            AstraSW.Common.Metadata.Quality[p.Metadata] = AstraSW.Physics.Qualities.SI.Base.Meter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleAreaFactory"/> class.
        /// </summary>
        public RectangleAreaFactory()
            : this(BuildingDesign.Properties.Resources.RectangleAreaFactoryName)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleAreaFactory"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected RectangleAreaFactory(string name)
            : base(name)
        { }

        /// <summary>
        /// area Width.
        /// </summary>
        /// <value>The area width.</value>
        public double AreaWidth
        {
            get
            { return _areaWidth; }
            set
            {
                SetValue("AreaWidth", value != _areaWidth, value, _areaWidth, () => _areaWidth = value);
            }
        }

        /// <summary>
        /// area Length.
        /// </summary>
        /// <value>The area Length.</value>
        public double AreaDepth
        {
            get
            { return _areaDepth; }
            set
            {
                SetValue("AreaDepth", value != _areaDepth, value, _areaDepth, () => _areaDepth = value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is interactive.
        /// </summary>
        /// <value><c>true</c> if this instance is interactive; otherwise, <c>false</c>.</value>
        public override bool IsInteractive
        { get { return false; } }

        /// <summary>
        /// Order here decides the order the properties are listed: depth first, then width.
        /// </summary>
        public override IEnumerable<IProperty> AreaGeometryProperties
        {
            get
            {
                yield return AreaDepthProperty;
                yield return AreaWidthProperty;
            }
        }

        protected override IGeometry CreateAreaGeometry(out ITransformation<Vector3, double> areaTransformation)
        {
            areaTransformation = null;
            // The rectangle is centred on the origin, so a 25 by 15 area spans -12.5..12.5 by
            // -7.5..7.5 before rotation.
            Rectangle rectangle = new Rectangle(new Size2(AreaWidth, AreaDepth), OriginLocation.Center);
            // A rotation of -90 degrees about X turns the rectangle from its own plane into the
            // horizontal floor plane; no extra transform is applied.
            rectangle.Transform(MatrixD3.Rotation(new Vector3(1.0, 0.0, 0.0), -AstraSW.Math.AngleHelper.PIHalf));
            return rectangle;
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            // Defaults give a 25 m by 15 m floor.
            AreaWidth = 25.0;
            AreaDepth = 15.0;
        }
    }
}
