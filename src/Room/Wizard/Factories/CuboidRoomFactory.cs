/*
 * Room factory that builds a box-shaped room from a width and depth in meters and the RoomHeight
 * from RoomFactory. Width and depth are registered properties with captions, the geometry group
 * and the meter quality, and they are listed ahead of the base factory's geometry properties.
 * CreateRoomGeometry rotates a width-by-depth rectangle about the x-axis, extrudes it by
 * RoomHeight and flips the result. It leaves placement to the caller by returning a null
 * transformation.
 */
using System;
using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.MultiNamed;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Geometry.D3;
using ExtrudedGeometryVector = AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector;
using static AstraSW.Physics.Qualities.SI.Base;

namespace BuildingDesign.Room.Wizard.Factories
{
	public class CuboidRoomFactory : RoomFactory
	{
		public static readonly IProperty RoomWidthProperty;
		public static readonly IProperty RoomDepthProperty;

		private double _roomWidth;
		private double _roomDepth;

		#region construction

		static CuboidRoomFactory()
		{
			IProperty p;
			RoomWidthProperty = p = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CuboidRoomFactory>("RoomWidth");
			// RoomWidth is shown under the Length caption and RoomDepth under the Width caption.
			Metadata.Name[p.Metadata] = global::AstraSW.Common.Properties.Resources.Length;
			Metadata.Group[p.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
			Metadata.Quality[p.Metadata] = AstraSW.Physics.Qualities.SI.Base.Meter;

			RoomDepthProperty = p = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CuboidRoomFactory>("RoomDepth");
			Metadata.Name[p.Metadata] = global::AstraSW.Common.Properties.Resources.Width;
			Metadata.Group[p.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
			Metadata.Quality[p.Metadata] = AstraSW.Physics.Qualities.SI.Base.Meter;
		}

		public CuboidRoomFactory()
			: this(Properties.Resources.CuboidRoomFactoryName)
		{
		}

		protected CuboidRoomFactory(string name)
			: base(name)
		{
		}

		#endregion

		#region Properties

		public double RoomWidth
		{
			get
			{
				return _roomWidth;
			}
			set
			{
				// Zero and negative values fail validation before anything changes. SetValue then
				// receives the change test, the new and old values, and the assignment to run.
				ValidationHelper.ValidateArgument<double>(value, 0.0, ComparisonOperators.Greater, "RoomWidth");

				SetValue("RoomWidth", value != _roomWidth, value, _roomWidth, () =>
				{
					_roomWidth = value;
				});
			}
		}

		public double RoomDepth
		{
			get
			{
				return _roomDepth;
			}
			set
			{
				ValidationHelper.ValidateArgument<double>(value, 0.0, ComparisonOperators.Greater, "RoomDepth");

				SetValue("RoomDepth", value != _roomDepth, value, _roomDepth, () =>
				{
					_roomDepth = value;
				});
			}
		}
		#endregion

		#region RoomFactory

		public override bool IsInteractive
		{
			get { return false; }
		}

		public override bool MoveByOthers
		{
			get { return true; }
		}

		public override IEnumerable<IProperty> RoomGeometryProperties
		{
			get
			{
				// Depth is yielded before width and then the base properties. The sequence is
				// lazy, so base.RoomGeometryProperties is read again on each enumeration.
				yield return RoomDepthProperty;
				yield return RoomWidthProperty;
				foreach (var p in base.RoomGeometryProperties)
				{
					yield return p;
				}
			}
		}

		public override void SetDefaultValues()
		{
			base.SetDefaultValues();

			// Defaults are written to the fields directly, which skips validation and the change
			// handling in SetValue.
			_roomWidth = 8; // In meters.
			_roomDepth = 5;
		}

		protected override ExtrudedGeometryVector CreateRoomGeometry(out ITransformation<Vector3, double> roomTransformation)
		{
			roomTransformation = null;

			var rectangle = new AstraSW.Modelling.Geometry.D3.Rectangle(new Size2(RoomWidth, RoomDepth), AstraSW.Modelling.Geometry.D3.Rectangle.RectangleSections.Bottom);
			// A quarter turn (-PI/2) about the x-axis is applied to the rectangle before it is
			// extruded.
			rectangle.Transform(MatrixD3.Rotation(new Vector3(1, 0, 0), -AngleHelper.PIHalf));

			var roomGeometry = new ExtrudedGeometryVector(rectangle, RoomHeight, false);
			// InteractiveCuboidRoomFactory repeats this same sequence of rotating, extruding by
			// RoomHeight and flipping.
			roomGeometry.Flip();

			return roomGeometry;
		}

		#endregion
	}
}
