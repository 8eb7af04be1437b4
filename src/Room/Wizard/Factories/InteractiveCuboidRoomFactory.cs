/*
 * Room factory in which the user draws the floor rectangle in the scene. Drawing uses the editor's
 * rectangle node factory. Once the drawn node, tagged with this factory, is in the scene root,
 * CreateRoomGeometry takes its rectangle, removes the node and extrudes the rectangle by
 * RoomHeight as the cuboid factory does.
 */
using System.Linq;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Geometry.D3;
using ExtrudedGeometryVector = AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.WPF.Scene.Factories;
using BuildingDesign.Project;
using AstraSW.Common;
using AstraSW.Common.Events;
using AstraSW.DesignCenter;
using AstraSW.Modelling.WPF.Scene.D3.Factories;
using AstraSW.UI.WPF;

namespace BuildingDesign.Room.Wizard.Factories
{
	public class InteractiveCuboidRoomFactory : InteractiveFactory
	{
		public InteractiveCuboidRoomFactory()
			: base(Properties.Resources.TwoPointsCuboidRoomFactoryName)
		{
		}

		protected override ExtrudedGeometryVector CreateRoomGeometry(out ITransformation<Vector3, double> roomTransformation)
		{
			var projectEditor = BuildingDesignInitialization.Instance.Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;
			// Takes the first root child tagged with this instance. If that node is not a
			// rectangle geometry node, the cast gives null and both results are null.
			var node = projectEditor.SceneEditor.SceneManager.Root.Children.FirstOrDefault(n => n.Tag == this) as GeometryNode<AstraSW.Modelling.Geometry.D3.Rectangle>;
			AstraSW.Modelling.Geometry.D3.Rectangle rectangle = null;

			MatrixD3 matrix;
			if (node != null)
			{
				rectangle = node.Geometry;
				matrix = MatrixD3.Rotation(new Vector3(1, 0, 0), -AngleHelper.PIHalf);
				rectangle.Transform(matrix);
				// The room transformation combines the inverse of the rotation just applied with
				// the drawn node's own transformation.
				roomTransformation = matrix.Inverse.Append(node.Transformation);

				// The tag is cleared and the node removed, so a second call finds no node and
				// returns null.
				node.Tag = null;
				projectEditor.SceneEditor.SceneManager.Root.Children.Remove(node);
			}
			else
			{
				roomTransformation = null;
				return null;
			}

			var roomGeometry = new ExtrudedGeometryVector(rectangle, RoomHeight, false);
			roomGeometry.Flip();
			return roomGeometry;
		}

		protected override SceneNodeFactory<Vector3> SelectGeometryFactory(ProjectEditor projectEditor)
		{
			// The editor must contain a RectangleNodeFactory, because ActivateSceneNodeFactory
			// uses this result without a null check.
			return projectEditor.SceneEditor.Factories.FirstOrDefault(f => f is RectangleNodeFactory);
		}
	}
}
