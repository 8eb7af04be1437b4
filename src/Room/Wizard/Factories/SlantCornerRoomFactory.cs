/*
 * Builds a room whose corner is cut on a slant. It reuses every property, default, validation and
 * sort rank of LShapedRoomFactory, and only the display name and the shape class differ.
 */
using System;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3;
using BuildingDesign.Properties;
using OriginLocation = AstraSW.Math.LinearAlgebra.Geometry.OriginLocation;

namespace BuildingDesign.Room.Wizard.Factories
{
    public class SlantCornerRoomFactory : LShapedRoomFactory
    {
        public SlantCornerRoomFactory()
        {
            // Replaces the name that the base constructor set from the L-shaped resource.
            Name = Resources.SlantCornerRoomFactoryName;
        }

        protected override ExtrudedGeometryVector CreateRoomGeometry( out ITransformation< Vector3, Double > roomTransformation )
        {
            roomTransformation = null;
            // Passes the same sizes, corner and origin as the L-shaped room, but to
            // SlantCornerShape. The rotation, extrusion and flip are the same as in the base.
            var polygon = new SlantCornerShape(
                new Size2( RoomWidth, RoomDepth ), new Size2( A, B ),
                Corner, OriginLocation.Main )
                { 
                    //Align to XY
                    MatrixD3.Rotation( Vector3.E0, -AngleHelper.PIHalf )
                };

            // extrude it to the height
            var extrudedPolygon = new ExtrudedGeometryVector( polygon, RoomHeight, false );
            extrudedPolygon.Flip();
            return extrudedPolygon;
        }
    }
}
