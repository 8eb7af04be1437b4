/*
 * Turns a polygon the user draws in the scene into area geometry, following the same pattern as
 * the interactive rectangle. SelectGeometryFactory picks the first PolygonNodeFactory, and the
 * inherited activation tags each drawn node with this instance. CreateAreaGeometry later finds
 * that node among the root's children, takes its polygon, detaches the node and returns the
 * geometry with the node's own transformation.
 */
using System.Linq;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.DesignCenter;
using AstraSW.Modelling.WPF.Scene.D3.Factories;
using AstraSW.Modelling.WPF.Scene.Factories;
using AstraSW.UI.WPF;
using BuildingDesign.Project;

namespace BuildingDesign.Area.Wizard.Factories
{
    /// <summary>
    /// Factory of <see cref="Area3D"/> and <see cref="PathArea3D"/>.
    /// </summary>
    public class PolygonAreaFactory : InteractiveFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonAreaFactory"/> class.
        /// </summary>
        public PolygonAreaFactory()
            : base(BuildingDesign.Properties.Resources.PathAreaFactoryName)
        { }

        protected override IGeometry CreateAreaGeometry(out ITransformation<Vector3, double> transformation)
        {
            ProjectEditor editor = AppInitialization<MainPage, BuildingDesignInitialization>.Instance
                .Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;

            GeometryNode<Polygon> sceneNode = editor.SceneEditor.SceneManager.Root.Children.FirstOrDefault(n => n.Tag == this) as GeometryNode<Polygon>;
            Polygon polygon = null;

            if (sceneNode != null)
            {
                polygon = sceneNode.Geometry;
                // Flipping when the normal points against E2 leaves a plane normal with a
                // non-negative E2 component, as CADPolygonAreaFactory also does.
                if (polygon.Plane.Normal.DotProduct(Vector3.E2) < 0.0)
                    polygon.Flip();
                transformation = sceneNode.Transformation;
                sceneNode.Tag = null;
                // The node is removed from whatever parent holds it, falling back to the scene
                // root.
                if (sceneNode.Parent != null)
                    sceneNode.Parent.Children.Remove(sceneNode);
                else
                    editor.SceneEditor.SceneManager.Root.Children.Remove(sceneNode);
            }
            else
            {
                // Without a tagged node nothing was drawn, so CreateObject returns null.
                transformation = null;
                return null;
            }
            return polygon;
        }

        /// <summary>
        /// Selects the geometry factory.
        /// </summary>
        /// <returns></returns>
        protected override SceneNodeFactory<Vector3> SelectGeometryFactory(ProjectEditor projectEditor)
        {
            return projectEditor.SceneEditor.Factories.FirstOrDefault(f => f is PolygonNodeFactory);
        }
    }
}
