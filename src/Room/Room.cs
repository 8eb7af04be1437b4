/*
 * Models a room as an exploded solid node built from extruded geometry, whose surfaces become
 * separate child nodes. Each surface node is put on the walls layer and given a name and semantic
 * tag by its position: the first surface is the ceiling, the last is the floor, and the ones
 * between are numbered walls.
 */
using System;
using AstraSW.Data;
using AstraSW.Common.XML;
using AstraSW.Common;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Math.LinearAlgebra.Transformations.D3;
using AstraSW.Math.Partitions;
using AstraSW.Modelling.Geometry.D3;
using IGeometry = AstraSW.Math.LinearAlgebra.Geometry.D3.IGeometry;
using ExtrudedGeometryVector = AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Lighting;
using AstraSW.Lighting.Materials;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Materials;

namespace BuildingDesign.Room
{
    public class Room: ExplodedSolidNode
    {
        public Room(ExtrudedGeometryVector geometry, IlluminationMaterial material)
            : base(geometry, material)
        {
            // Tags the room itself. The parameterless constructor used by the Activator skips this
            // step.
            Project.Helper.SetSemantic(this,"Room");
        }
        private Room()
        {
        }
        public ExtrudedGeometryVector Geometry
        {
            get
            {
                // Narrows the base geometry and yields null if the stored geometry is not an
                // ExtrudedGeometryVector.
                return base.Geometry as ExtrudedGeometryVector;
            }
        }


        protected override ISceneNode<Vector3> CreateSurfaceNode(IGeometry geometry, IMaterial<Vector3> material, int index,
            int count)
        {
            var node = base.CreateSurfaceNode(geometry, material, index, count);
            node.Layer = Project.Helper.WallsLayer;
            // The order of checks matters: with count 1 the only surface has index 0 and becomes
            // the ceiling, not the floor. With count 6, index 0 is the ceiling, 1 to 4 are walls
            // and 5 is the floor.
            if (index == 0)
            {
                node.Name = BuildingDesign.Properties.Resources.Ceiling;
                Project.Helper.SetSemantic(node, "Ceiling");

            }
            else if (index < count - 1)
            {
                // Wall numbering starts at zero, so index 1 gets the suffix 0 and index 4 gets 3.
                node.Name = BuildingDesign.Properties.Resources.WallSegment+" "+(index - 1);
                Project.Helper.SetSemantic(node, "Wall");
            }
            else
            {
                node.Name = BuildingDesign.Properties.Resources.Floor;
                Project.Helper.SetSemantic(node, "Floor");

            }
            return node;
        }

        new public class Activator: ExplodedSolidNode.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Creates a bare Room through the private constructor, without the semantic tag
                // set by the public one.
                return new Room();
            }
        }
        
    }
}
