/*
 * Cuboid room factory that takes its size from two corner points supplied by CAD instead of typed
 * dimensions. Setting Corners recomputes width and depth from the two points and stores
 * Corners.Min() as an offset. CreateRoomGeometry builds the base cuboid and replaces its
 * transformation with a translation to that offset. Width and depth are flagged read-only for this
 * type, and Corners is added to the editable geometry properties.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BuildingDesign.Project;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.MultiNamed;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Geometry.D3;
using ExtrudedGeometryVector = AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.Nodes;
using static AstraSW.Physics.Qualities.SI.Base;
using AstraSW.Common.Config.Physics;
using AstraSW.Modelling.Geometry;

namespace BuildingDesign.Room.Wizard.Factories
{
	public class CADCuboidRoomFactory : CuboidRoomFactory
	{
		public static readonly IProperty CornersProperty;

		private Vector3[] _corners;
		private Vector3 _offset;

		#region construction

		static CADCuboidRoomFactory()
		{
			IProperty p;
			CornersProperty = p = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<CADCuboidRoomFactory>("Corners");
			Metadata.Name[p.Metadata] = global::BuildingDesign.CAD.Properties.Resources.GetCornersFromCAD;
			Metadata.Group[p.Metadata] = global::BuildingDesign.CAD.Properties.Resources.CADGroup;
			// The read-only flag is set for the CADCuboidRoomFactory type only, because here width
			// and depth follow from the corners.
			Metadata.IsReadOnly.SetValue(RoomWidthProperty.Metadata, true, typeof(CADCuboidRoomFactory));
			Metadata.IsReadOnly.SetValue(RoomDepthProperty.Metadata, true, typeof(CADCuboidRoomFactory));
		}

		public CADCuboidRoomFactory()
			: base(Properties.Resources.TwoPointsCuboidRoomFactoryName)
		{
		}
		#endregion

		#region Properties

		public override bool IsInteractive
		{
			get { return false; }
		}

		public Vector3[] Corners
		{
			get
			{ 
				return _corners; 
			}
			set
			{
				// This is a reference comparison, so assigning the same array again, even with
				// edited elements, does not recompute the size.
				if (_corners == value)
					return;

				_corners = value;
				OnCornersChanged();
				OnPropertyChanged("Corners");
			}
		}
		#endregion

		#region RoomFactory

		public override IEnumerable<IProperty> RoomGeometryProperties
		{
			get
			{
				return base.RoomGeometryProperties.Concat(new IProperty[] { CornersProperty });
			}
		}

		public override bool MoveByOthers
		{
			get
			{
				return false;
			}
		}

		public override void SetDefaultValues()
		{
			base.SetDefaultValues();
			// Width and depth go through the validating setters. The field is then cleared
			// directly, so OnCornersChanged does not run.
			RoomWidth = 8;
			RoomDepth = 5;
			_offset = Vector3.Zero;
			_corners = null;
		}

		protected override ExtrudedGeometryVector CreateRoomGeometry(out ITransformation<Vector3, double> roomTransformation)
		{
			var roomGeometry = base.CreateRoomGeometry(out roomTransformation);
			// The base always outputs a null transformation, so the room is placed only by the
			// corner offset.
			roomTransformation = MatrixD3.Translation(_offset);
			return roomGeometry;
		}
		#endregion

		#region Private

		private void OnCornersChanged()
		{
			var points = Corners;
			// Anything other than exactly two corners resets the size to 8 by 5 and leaves _offset
			// as it was.
			if (points == null || points.Length != 2)
			{ 
				RoomWidth = 8d;
				RoomDepth = 5d;
				return;
			}

			_offset = Corners.Min();
			// For example, corners (1,0,2) and (4,0,7) give a delta of (-3,0,-5), so width 3 and
			// depth 5, and X2 is ignored. Corners that share an X1 or X3 value give 0, which the
			// RoomWidth and RoomDepth setters reject.
			var delta = Corners[0] - Corners[1];
			RoomWidth = System.Math.Abs(delta.X1);
			RoomDepth = System.Math.Abs(delta.X3);
		}

		#endregion
	}
}
