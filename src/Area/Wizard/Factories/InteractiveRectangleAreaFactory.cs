/*
 * Turns a rectangle the user draws in the scene into area geometry. SelectGeometryFactory picks
 * the editor's first RectangleNodeFactory, and the inherited ActivateSceneNodeFactory makes that
 * factory tag each drawn node with this instance and add it under the scene root.
 * CreateAreaGeometry, reached through CreateObject, then looks up that tagged node in the current
 * project editor, takes its rectangle, detaches the node and hands back the geometry with a
 * transform. So the drawing must be finished before CreateObject runs, or it returns null.
 */
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.Modelling.WPF.Scene.D3.Factories;
using BuildingDesign.Project;
using BRectangle = AstraSW.Modelling.Geometry.D3.Rectangle;
using AstraSW.Modelling.WPF.Scene.Factories;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Nodes.D3;
using System.Linq;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene;
using AstraSW.UI.WPF;
using AstraSW.DesignCenter;

namespace BuildingDesign.Area.Wizard.Factories
{
    /// <summary>
    /// Factory of <see cref="Area3D"/> and <see cref="RectangleArea3D"/>.
    /// </summary>
    public class InteractiveRectangleAreaFactory : InteractiveFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveRectangleAreaFactory"/> class.
        /// </summary>
        public InteractiveRectangleAreaFactory()
            : base(BuildingDesign.Properties.Resources.TwoPointsRectangleAreaFactoryName)
        { }


        protected override IGeometry CreateAreaGeometry(out ITransformation<Vector3, double> transformation)
        {
            ProjectEditor editor = AppInitialization<MainPage, BuildingDesignInitialization>.Instance
                .Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;

            GeometryNode<BRectangle> sceneNode = editor.SceneEditor.SceneManager.Root.Children.FirstOrDefault(n => n.Tag == this) as GeometryNode<BRectangle>;
            BRectangle rectangle = null;

            if (sceneNode != null)
            {
                rectangle = sceneNode.Geometry;
                // The drawn rectangle is turned by minus half pi about the X1 axis, the same turn
                // RectangleAreaFactory gives its own rectangle.
                MatrixD3 rotation = MatrixD3.Rotation(new Vector3(1.0, 0.0, 0.0), -AstraSW.Math.AngleHelper.PIHalf);
                rectangle.Transform(rotation);
                // The inverse rotation is combined with the node's transformation, offsetting the
                // turn just baked into the geometry.
                transformation = rotation.Inverse.Append(sceneNode.Transformation);
                sceneNode.Tag = null;
                editor.SceneEditor.SceneManager.Root.Children.Remove(sceneNode);
            }
            else
            {
                // No tagged node means nothing was drawn, and the null geometry makes CreateObject
                // return null.
                transformation = null;
                return null;
            }

            return rectangle;
        }

        /// <summary>
        /// Selects the geometry factory.
        /// </summary>
        /// <returns></returns>
        protected override SceneNodeFactory<Vector3> SelectGeometryFactory(ProjectEditor projectEditor)
        {
            return projectEditor.SceneEditor.Factories.FirstOrDefault(f => f is RectangleNodeFactory);
        }
    }
}
