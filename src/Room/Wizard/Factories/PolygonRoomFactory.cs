/*
 * Builds a room from a polygon node in the scene whose Tag is this factory. SelectGeometryFactory
 * picks the editor's polygon node factory. CreateRoomGeometry then looks up the tagged node, takes
 * its polygon and transformation, removes the node from the scene, and extrudes the polygon to the
 * room height.
 */
#region Using Directives

using System;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.WPF.Controls.PropertyGridControl;
using AstraSW.DesignCenter;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling;
using AstraSW.Modelling.Geometry;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Geometry.Descriptors;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.WPF.Scene.Factories;
using AstraSW.Modelling.WPF.Scene.SceneEditors;
using AstraSW.Modelling.WPF.Scene.SceneViewers.D3;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.PropertyDefinitions;
using BuildingDesign.Project;
using BuildingDesign.Properties;
#endregion

namespace BuildingDesign.Room.Wizard.Factories
{
    public class PolygonRoomFactory : InteractiveFactory
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of <see cref="PolygonRoomFactory"   />.
        /// </summary>
        public PolygonRoomFactory()
            : base(Resources.PathRoomFactoryName)
        {
        }
        #endregion

        protected override ExtrudedGeometryVector CreateRoomGeometry( out ITransformation< Vector3, Double > roomTransformation )
        {
            var editor = AppInitialization< MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.GetCurrentProjectEditor()
                as ProjectEditor;
            // Only direct children of the scene root are searched. The first child tagged with
            // this factory is taken, and if it is not a GeometryNode<Polygon>, the result is null.
            var polygonNode = editor.SceneEditor.SceneManager.Root.Children.FirstOrDefault(
                n => ReferenceEquals(n.Tag, this)) as GeometryNode< Polygon>;
            Polygon polygon = null;
            if (polygonNode != null)
            {
                polygon = polygonNode.Geometry;
                // The dot product with E2 is the normal's Z component. A polygon facing downward
                // is flipped in place, so the polygon owned by the node is modified before
                // extrusion.
                if (polygon.Plane.Normal.DotProduct( Vector3.E2 ) < 0)
                    polygon.Flip();
                roomTransformation = polygonNode.Transformation;
                // Clearing Tag and removing the node means a second call finds no node and returns
                // null.
                polygonNode.Tag = null;
                if (polygonNode.Parent != null)
                    polygonNode.Parent.Children.Remove( polygonNode );
                else
                    editor.SceneEditor.SceneManager.Root.Children.Remove( polygonNode );
            }
            else
            {
                // Without a tagged polygon node there is no geometry, so both outputs are null.
                roomTransformation = null;
                return null;
            }

            // extrude it to the height
            var extrudedPolygon = new ExtrudedGeometryVector( polygon, RoomHeight, false );
            extrudedPolygon.Flip();
            return extrudedPolygon;
        }

        protected override SceneNodeFactory< Vector3 > SelectGeometryFactory( ProjectEditor projectEditor )
        {
            // Returns null if the editor has no PolygonNodeFactory among its factories.
            return projectEditor.SceneEditor.Factories.FirstOrDefault(
                f => f is AstraSW.Modelling.WPF.Scene.D3.Factories.PolygonNodeFactory );
        }
    }
}
