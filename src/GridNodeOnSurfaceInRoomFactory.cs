/*
 * Ties a grid-node factory to the room that is its parent and keeps its surface node pointing at a
 * node inside that room. Setting the parent sets Room. Changing Room, or the room mesh changing,
 * runs UpdateSurfaceNode, which finds a matching child of the room. Loading restores the room
 * field without going through the setter. OnActivated then subscribes to the room mesh.
 */
using AstraSW.Common;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Geometry;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Products.Electrical.Drawings;
using AstraSW.Products.Electrical.Factories;
using BuildingDesign.Room;
using System;
using System.Linq;

namespace BuildingDesign
{
    public class GridNodeOnSurfaceInRoomFactory : GridNodeOnSurfaceFactory
    {
        /// <summary>
        /// Registered once in the static constructor and given a display name from the resources;
        /// its Name identifies Room changes in DoOnPropertyChanged.
        /// </summary>
        public static readonly IProperty RoomProperty;
        static GridNodeOnSurfaceInRoomFactory()
        {
            
            RoomProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeOnSurfaceInRoomFactory>("Room");
            Metadata.Name[RoomProperty.Metadata] = Properties.Resources.Room;
        }

        private Room.Room _room;

        public GridNodeOnSurfaceInRoomFactory()
        {
            
        }


        public Room.Room Room
        {
            get { return _room; }
            // The changed flag is reference inequality, so assigning the room already held counts
            // as unchanged.
            private set { SetValue(RoomProperty.Name, !ReferenceEquals(value, _room), value, _room, () => _room = value); }
        }
        
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // The activator reads the room back from this same "Room" entry.
            data.Add(Room, "Room");
        }

        public override void OnActivated(IReader reader)
        {
            base.OnActivated(reader);
            // FillProperties sets _room directly and skips the setter, so the mesh subscription
            // for a loaded room has to be made here.
            if (Room != null)
                Room.Geometry.MeshChanged += OnRoomGeometryMeshChanged;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            
            // Subscribing to the new room and unsubscribing from the old one keeps the handler
            // attached to at most the current room. A replaced room then no longer triggers
            // surface updates.
            if (propertyName == RoomProperty.Name)
            {
                var item = newValue as Room.Room;
                if (item != null)
                    item.Geometry.MeshChanged += OnRoomGeometryMeshChanged;
                
                var oldItem = oldValue as Room.Room;
                if (oldItem != null)
                    oldItem.Geometry.MeshChanged -= OnRoomGeometryMeshChanged;
                
                UpdateSurfaceNode();
            }
            else if (propertyName == ParentProperty.Name)
            {
                // Any parent that is not a Room, including null, clears Room.
                if (newValue is Room.Room)
                    Room = (Room.Room) newValue;
                else
                    Room = null;
            }
        }

        protected override object DoClone()
        {
            var clone = (GridNodeOnSurfaceInRoomFactory) base.DoClone();
            // The clone starts without a room. It gets one when its Parent is set to a Room, which
            // also subscribes it to that room's mesh.
            clone._room = null;

            return clone;
        }

        private void UpdateSurfaceNode()
        {
            // With no room, the surface node is cleared and the method returns at the next check.
            if (Room == null)
                SurfaceNode = null;
            
            if (SurfaceNode == null)
                return;

            // A surface node that already sits under the current room is kept as it is.
            var surfaceRoom = AstraSW.Common.Helper.FindParent(SurfaceNode, p => ReferenceEquals(p, Room));
            if (surfaceRoom != null)
                return;

            // The original node is held because SurfaceNode may be set to null by the
            // Floor/Ceiling lookup. The exploded-index and name lookups below still need the
            // original node.
            var node = SurfaceNode;
            var key = Project.Helper.Semantic(SurfaceNode);
            // Floor and ceiling are matched by their semantic key. If the room has no child with
            // that key, the search falls through to the index match.
            if (key == "Floor" || key == "Ceiling")
            {
                SurfaceNode = Room.Children.FirstOrDefault(n => string.Equals(Project.Helper.Semantic(n), key)) as IGeometryNode<Vector3>;
                
                if (SurfaceNode != null)
                    return;
            }

            var explodedIndex = Helper.ExplodedNodeIndex(node);
            var name = node.Name;
            if (explodedIndex >= 0)
            {
                // A child with the same exploded index is tried first. If none matches and the old
                // node had a name, the first child with an equal name is used.
                SurfaceNode = Room.Children.FirstOrDefault(n => Helper.ExplodedNodeIndex(n) == explodedIndex) as IGeometryNode<Vector3>;
                
                if (SurfaceNode == null && !string.IsNullOrEmpty(name))
                    SurfaceNode = Room.Children.FirstOrDefault(n => string.Equals(n.Name, name)) as IGeometryNode<Vector3>;
            }
            else
                SurfaceNode = null;
        }

        private void OnRoomGeometryMeshChanged(object sender, EventArgs e)
        {
            UpdateSurfaceNode();
        }
        
        #region Activator
        
        public new class Activator : GridNodeOnSurfaceFactory.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new GridNodeOnSurfaceInRoomFactory();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                ((GridNodeOnSurfaceInRoomFactory) item)._room = data.GetPropertyValue("Room", (Room.Room) null);
            }
        }
        
        #endregion
    }
}
