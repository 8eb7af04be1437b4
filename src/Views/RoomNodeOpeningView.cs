/*
 * Geometry view for a node inside a room that keeps its list of openings in step with the room's
 * children. The constructor finds the enclosing "Room" semantic parent and subscribes to changes
 * in that room's child collection. On each change the view reloads the room's "Opening" semantic
 * children and invalidates the geometry views. Dispose detaches the handler, since the
 * subscription makes the room's collection hold a reference to this view.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Sharpdx.Scene.Views;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Common.Events;

namespace BuildingDesign.Views
{
    public class RoomNodeOpeningView : GeometryNodeView<Vector3>
    {
        #region Private fields

        /// <summary>
        /// Enclosing room found at construction. Its Children must implement
        /// INotifyCollectionChanged, or the explicit cast in the constructor throws.
        /// </summary>
        private ISceneNode<Vector3> _roomNode;

        /// <summary>
        /// Starts as the list the caller passes in. It is replaced by a new list on the first room
        /// child change, so the caller's list is not updated after that.
        /// </summary>
        private IList<ISceneNode<Vector3>> _openings;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates RoomNodeOpeningView for given node
        /// </summary>
        /// <param name="geometryNode"></param>
        /// <param name="openings"></param>
        /// <param name="sceneNodeViewer"></param>
        /// <param name="sceneViewer"></param>
        public RoomNodeOpeningView(IGeometryNode<Vector3> geometryNode, IList<ISceneNode<Vector3>> openings, ISceneNodeViewer<Vector3> sceneNodeViewer, ISceneViewer<Vector3> sceneViewer)
            : base(geometryNode, sceneNodeViewer, sceneViewer)
        {
            _openings = openings;
            _roomNode = BuildingDesign.Project.Helper.FindSemanticParent(geometryNode, "Room");
            ((INotifyCollectionChanged)_roomNode.Children).CollectionChanged += new NotifyCollectionChangedEventHandler(RoomChildrenChanged);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets openings
        /// </summary>
        public IList<ISceneNode<Vector3>> Openings
        {
            get { return _openings; }
        }	

        /// <summary>
        /// Gets room node
        /// </summary>
        public ISceneNode<Vector3> RoomNode
        {
            get { return _roomNode; }
        }

        #endregion

        public override void Dispose()
        {
            ((INotifyCollectionChanged)_roomNode.Children).CollectionChanged -= RoomChildrenChanged;
            base.Dispose();
        }

        #region Room call-backs

        /// <summary>
        /// Called when room has changed
        /// </summary>
        private void RoomChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, including add, remove or reset, triggers a full refresh, and
            // the event arguments are ignored. The list is refreshed before invalidation, so
            // anything the invalidation triggers sees the current openings.
            UpdateOpenings();
            InvalidateGeometryViews(false);
        }

        /// <summary>
        /// Update openings
        /// </summary>
        private void UpdateOpenings()
        {
            // ToList copies the search result into a new list, so later room changes leave it
            // unchanged until the next refresh.
            _openings = BuildingDesign.Project.Helper.FindSemanticChildren(RoomNode, "Opening").ToList();
        }

        #endregion
    }
}
