/*
 * Builds an L-shaped room from five values: the room's overall width and depth, a second width and
 * depth (A and B), and the corner they apply to. The static constructor registers each value's
 * property metadata and its display rank once per type. Instances keep the values in fields behind
 * setters that accept only positive lengths, and SetDefaultValues seeds those fields.
 * CreateRoomGeometry turns the values into an LShape outline, rotates it, extrudes it to the room
 * height from the base factory and flips it. The factory reports itself as not interactive, so
 * Wizard.OnNext does not close the window when it is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common;
using Metadata = AstraSW.Common.Metadata;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.UI.WPF.PropertyDefinitions;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using static AstraSW.Math.LinearAlgebra.Geometry.D3.CornerShape;
using AstraSW.Modelling;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.WPF.Scene.Factories;
using AstraSW.Modelling.WPF.Scene.SceneEditors;
using AstraSW.Modelling.WPF.Scene.SceneViewers.D3;
using static AstraSW.Physics.Qualities.SI.Base;
using BuildingDesign.Project;
using BuildingDesign.Properties;
using Corner = AstraSW.Math.LinearAlgebra.Geometry.D3.CornerShape.Corner;
using OriginLocation = AstraSW.Math.LinearAlgebra.Geometry.OriginLocation;

namespace BuildingDesign.Room.Wizard.Factories
{
    public class LShapedRoomFactory : RoomFactory
    {
        #region Static fields and constructor

        /// <summary>
        ///   Corner's Property
        /// </summary>
        public static readonly IProperty CornerProperty;

        /// <summary>
        ///   RoomWidth's Property
        /// </summary>
        public static readonly IProperty RoomWidthProperty;

        /// <summary>
        ///   RoomDepth's Property
        /// </summary>
        public static readonly IProperty RoomDepthProperty;

        /// <summary>
        ///   Width's Property
        /// </summary>
        public static readonly IProperty AProperty;

        /// <summary>
        ///   Depth's Property
        /// </summary>
        public static readonly IProperty BProperty;

        /// <summary>
        /// Runs once before the type is first used. Each property is created as a property of this
        /// factory and placed in the Geometry group, and the four lengths are tagged with the meter
        /// quality.
        /// </summary>
        static LShapedRoomFactory()
        {
            #region Properties

            CornerProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LShapedRoomFactory>( "Corner", true, false, null );
            Metadata.Name[CornerProperty.Metadata] = Resources.RoomCorner;
            Metadata.Group[CornerProperty.Metadata] = AstraSW.Math.Properties.Resources.Geometry;

            // The display name of RoomWidth comes from the Length resource, and RoomDepth's comes
            // from the Width resource. The labels shown therefore follow those resources, not the
            // property names.
            RoomWidthProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LShapedRoomFactory>( "RoomWidth", true, false, null );
            Metadata.Name[RoomWidthProperty.Metadata] = AstraSW.Common.Properties.Resources.Length;
            Metadata.Quality[RoomWidthProperty.Metadata] = Meter.Instance;
            Metadata.Group[RoomWidthProperty.Metadata] = AstraSW.Math.Properties.Resources.Geometry;

            RoomDepthProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LShapedRoomFactory>( "RoomDepth", true, false, null );
            Metadata.Name[RoomDepthProperty.Metadata] = AstraSW.Common.Properties.Resources.Width;
            Metadata.Quality[RoomDepthProperty.Metadata] = Meter.Instance;
            Metadata.Group[RoomDepthProperty.Metadata] = AstraSW.Math.Properties.Resources.Geometry;

            AProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LShapedRoomFactory>( "A", true, false, null );
            Metadata.Group[AProperty.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
            Metadata.Quality[AProperty.Metadata] = Meter.Instance;
            Metadata.Name[AProperty.Metadata] = Resources.CornerWidth_Name;

            BProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<LShapedRoomFactory>( "B", true, false, null );
            Metadata.Group[BProperty.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
            Metadata.Quality[BProperty.Metadata] = Meter.Instance;
            Metadata.Name[BProperty.Metadata] = Resources.CornerDepth_Name;

            #endregion

            #region Sort Criteria

            // Sets the ranks in the shared PropertiesGroupNameComparer map: width 1, depth 2, the
            // base factory's height 3, A 4, B 5 and corner 6. The map is keyed by property name,
            // so assigning the same name again replaces its rank.
            PropertiesGroupNameComparer.Instance.PropertyMap[RoomWidthProperty.Name] = 1;

            PropertiesGroupNameComparer.Instance.PropertyMap[RoomDepthProperty.Name] = 2;

            PropertiesGroupNameComparer.Instance.PropertyMap[RoomFactory.RoomHeightProperty.Name] = 3;

            PropertiesGroupNameComparer.Instance.PropertyMap[AProperty.Name] = 4;

            PropertiesGroupNameComparer.Instance.PropertyMap[BProperty.Name] = 5;

            PropertiesGroupNameComparer.Instance.PropertyMap[CornerProperty.Name] = 6;
            #endregion
        } 

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of <see cref="LShapedRoomFactory"   />.
        /// </summary>
        public LShapedRoomFactory()
            : base(Resources.LShapedRoomFactoryName)
        {
        }
        #endregion

        #region Instance fields

        /// <summary>
        /// Until SetDefaultValues runs, the four lengths hold 0, which the setters themselves would
        /// refuse, and the corner holds the enum's default.
        /// </summary>
        private double _roomWidth;
        private double _roomDepth;
        private double _a;
        private double _b;
        private Corner _corner;
        #endregion

        #region Instance properties

        /// <summary>
        ///   Corner
        /// </summary>
        public Corner Corner
        {
            get { return _corner; }
            // The corner setter has no validation, so any Corner value is accepted.
            set
            {
                SetValue(
                    "Corner",
                    predicate: value != _corner,
                    newValue: value,
                    oldValue: _corner,
                    setter: () => _corner = value );
            }
        }

        /// <summary>
        ///   RoomWidth
        /// </summary>
        public double RoomWidth
        {
            get { return _roomWidth; }
            set
            {
                // Throws on any width that is not strictly greater than zero, before SetValue
                // runs. SetValue receives whether the value differs from the field, the old and
                // new values, and the assignment to perform.
                ValidationHelper.ValidateArgument( value, 0, ComparisonOperators.Gt, "RoomWidth" );
                SetValue(
                    "RoomWidth",
                    predicate: value != _roomWidth,
                    newValue: value,
                    oldValue: _roomWidth,
                    setter: () => _roomWidth = value
                    );
            }
        }
        /// <summary>
        ///   RoomDepth
        /// </summary>
        public double RoomDepth
        {
            get { return _roomDepth; }
            set
            {
                // Depth uses the same positive-only check as RoomWidth.
                ValidationHelper.ValidateArgument( value, 0, ComparisonOperators.Gt, "RoomDepth" );
                SetValue(
                    "RoomDepth",
                    predicate: value != _roomDepth,
                    newValue: value,
                    oldValue: _roomDepth,
                    setter: () => _roomDepth = value
                    );
            }
        }
        /// <summary>
        ///   A
        /// </summary>
        public double A
        {
            get { return _a; }
            set
            {
                // A and B are checked only against zero. Nothing here compares them with RoomWidth
                // or RoomDepth, so their fit inside the room is left to LShape.
                ValidationHelper.ValidateArgument( value, 0, ComparisonOperators.Gt, "A" );
                SetValue(
                    "A",
                    predicate: value != _a,
                    newValue: value,
                    oldValue: _a,
                    setter: () => _a = value
                    );
            }
        }
        /// <summary>
        ///   B
        /// </summary>
        public double B
        {
            get { return _b; }
            set
            {
                ValidationHelper.ValidateArgument( value, 0, ComparisonOperators.Gt, "B" );
                SetValue(
                    "B",
                    predicate: value != _b,
                    newValue: value,
                    oldValue: _b,
                    setter: () => _b = value
                    );
            }
        }

        /// <summary>
        ///   Gets a boolean value indicating whether the factory is interactive.
        /// </summary>
        public override Boolean IsInteractive
        {
            // Because this returns false, the close in Wizard.OnNext is not taken for this
            // factory, and the geometry is built from the numeric values alone.
            get { return false; }
        }

        /// <summary>
        ///   Gets a boolean value indicating whether the room geometry parameters are changed
        ///   after room location is changed.
        /// </summary>
        public override Boolean MoveByOthers
        {
            get { return true; }
        }

        /// <summary>
        ///   Gets enumerable of <see cref = "IProperty" /> defining factory.
        /// </summary>
        public override IEnumerable<IProperty> RoomGeometryProperties
        {
            // Appends this factory's five properties after the base list, in the order shown. The
            // order in which they are displayed is set separately by the ranks in the static
            // constructor.
            get { return base.RoomGeometryProperties.Concat( CornerProperty, RoomWidthProperty, RoomDepthProperty, AProperty, BProperty); }
        }
        #endregion
        #region Instance methods

        /// <summary>
        /// Calls the base defaults first, then writes the fields directly, which skips the setters'
        /// validation and SetValue. The defaults are the NE corner, an 8 by 5 room, and A = 3, B =
        /// 2.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            _corner = Corner.NE;
            _roomWidth = 8;
            _roomDepth = 5;
            _a = 3;
            _b = 2;
        }

        protected override ExtrudedGeometryVector CreateRoomGeometry( out ITransformation< Vector3, Double > roomTransformation )
        {
            // No separate room transformation is returned. The only transform applied is the
            // rotation added to the shape below.
            roomTransformation = null;
            // The collection initializer adds a rotation of -π/2 about E0 to the LShape, which the
            // inline note says aligns it to the XY plane. With the defaults, the sizes passed are
            // (8, 5) and (3, 2).
            var polygon = new LShape(
                new Size2( RoomWidth, RoomDepth ), new Size2( A, B ),
                Corner, OriginLocation.Main )
                { //Align to XY
                    MatrixD3.Rotation( Vector3.E0, -AngleHelper.PIHalf )
                };
            // extrude it to the height
            var extrudedPolygon = new ExtrudedGeometryVector( polygon, RoomHeight, false );
            // The extruded solid is flipped before it is returned, just as PolygonRoomFactory and
            // SlantCornerRoomFactory do.
            extrudedPolygon.Flip();
            return extrudedPolygon; 
        }
        #endregion

    }
}
