/*
 * Renders a room's filled geometry with its openings cut out of it. IsCompatible limits this
 * viewer to RoomNodeOpeningView. Create meshes the room geometry into polygons and subtracts each
 * opening after moving it into the room node's local frame. It then caches the polygon mesh in
 * MeshCache and triangulates it into the render mesh. Update always reports success without
 * rebuilding anything.
 */
namespace BuildingDesign.Viewers
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using BuildingDesign.Views;
	using BuildingDesign.Opening;

	using AstraSW.Common;
	using AstraSW.Common.Collections;
	using AstraSW.Math.LinearAlgebra;
	using AstraSW.Math.LinearAlgebra.Geometry;
	using AstraSW.Math.LinearAlgebra.Geometry.D3;
	using AstraSW.Modelling.Geometry;
	using AstraSW.Modelling.Sharpdx;
	using AstraSW.Modelling.Sharpdx.Views;
	using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
	using AstraSW.Modelling.Sharpdx.Scene.Views;
	using AstraSW.Modelling.Scene.Nodes;
	using AstraSW.Modelling.Scene.Nodes.D3;
	using AstraSW.Modelling.Scene.Views;
	using AstraSW.Modelling.Scene.Materials;

	public class RoomGeometryOpeningViewer : FilledGeometryViewer
	{
		public override bool IsCompatible(ISceneNodeView<Vector3> sceneNodeView)
		{
			return base.IsCompatible(sceneNodeView) && sceneNodeView is RoomNodeOpeningView;
		}


		public override AstraSW.Modelling.Sharpdx.Views.Mesh<Vector3> Create(ISceneNodeView<Vector3> view)
		{
			GeometryNodeView<Mesh<Vector3>, Vector3> geoView = view as GeometryNodeView<Mesh<Vector3>, Vector3>;
			IMaterial<Vector3> actualMaterial = geoView.ActualMaterial;
			AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3> geometry = geoView.Geometry;
			// Mesh parameters come from the view's actual material and are reused for
			// polygonising, subtraction and triangulation.
			IMeshParameters<Vector3> meshPars = AstraSW.Modelling.Scene.Materials.Helper.MeshParameters(actualMaterial);

			//Get the opening node view.
			RoomNodeOpeningView openingView = view as RoomNodeOpeningView;
			if (openingView == null)
			{
				return null;
			}

			AbstractSurfaceMesh<Vector3> meshPolygonOpening = null;

			//Get the mesh						
			if (meshPolygonOpening == null)
			{
				meshPolygonOpening = DoCreatePolygons(geometry, meshPars);


				List<IGeometryNode> allGeometryNodes = new List<IGeometryNode>();
				// Collects each opening node together with all of its descendants, keeping only
				// the geometry nodes.
				foreach (ISceneNode<Vector3> node in openingView.Openings)
				{
					allGeometryNodes.Add(node.ThisAndAllChildren().OfType<IGeometryNode>());
				}

				foreach (IGeometryNode openingNode in allGeometryNodes)
				{
					// Combining the room's inverse global transformation with the opening's global
					// one places the opening in the room's local coordinates. Identity is used
					// when the room has no inverse.
					var transform = openingView.SceneNode.InverseGlobalTransformation;
					if (transform == null)
					{
						transform = AstraSW.Math.LinearAlgebra.MatrixD3.Identity;
					}
					if (openingNode.GlobalTransformation != null)
					{
						transform = transform.Append(openingNode.GlobalTransformation);
					}

					// The transform is applied to the result of Clone rather than to
					// openingNode.Geometry itself.
					var opening = openingNode.Geometry.Clone() as AstraSW.Modelling.Geometry.IGeometry<Vector3>;
					opening.Transform(transform);

					// Openings are subtracted one after another from the same polygon mesh, so
					// overlapping openings each cut their own region.
					AstraSW.Math.LinearAlgebra.Geometry.D3.Helper.Subtract(meshPolygonOpening, opening as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>, meshPars as ISurfaceMeshParameters<Vector3>);
				}


				// Stored under the room geometry, the mesh parameters and the PolygonMesh type.
				MeshCache<Vector3>.Instance.CacheMesh(geometry, meshPars, typeof(PolygonMesh), meshPolygonOpening);
			}

			{
				Mesh<Vector3> mesh = new Mesh<Vector3>(actualMaterial, view, this, view.SceneViewer, VertexDeclaration);
				var meshTri = meshPolygonOpening.ToTriangles(meshPars as ISurfaceMeshParameters<Vector3>);

				// When DoUpdate reports failure, no mesh is returned for this view.
				if (DoUpdate(meshTri, mesh))
				{
					return mesh;
				}
				return null;
			}
		}


		/// <summary>
		/// Returns true without touching the mesh, so changes only show after Create runs again.
		/// </summary>
		public override bool Update(Mesh<Vector3> geometryView, ISceneNodeView<Vector3> view)
		{
			return true;
		}

		protected AstraSW.Math.LinearAlgebra.Geometry.D3.PolygonMesh DoCreatePolygons(AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3> geometry, AstraSW.Math.LinearAlgebra.Geometry.IMeshParameters<Vector3> meshParameters)
		{
			IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable = geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;

			PolygonMesh polygons = meshable.ToPolygons(meshParameters as ISurfaceMeshParameters<Vector3>);
			// The polygon mesh's transformation is applied before it is returned, so openings are
			// subtracted from transformed coordinates.
			polygons.ApplyTransformation();
			return polygons;
		}
	}
}
