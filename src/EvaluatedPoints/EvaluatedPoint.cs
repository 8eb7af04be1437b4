/*
 * Defines the scene node for one evaluated point. CreateInitialized gives it the "EvaluatedPoint"
 * semantic, a localized name and the evaluated-points layer. Its own bounding box and bounding
 * sphere are both empty. The nested Activator builds instances during deserialization.
 */
namespace BuildingDesign.EvaluatedPoints
{
    using AstraSW.Common.XML;
    using AstraSW.Math.LinearAlgebra;
    using AstraSW.Math.LinearAlgebra.Geometry;
    using AstraSW.Math.LinearAlgebra.Geometry.D3;
    using AstraSW.Modelling.Scene.Nodes;
    using BuildingDesign.Project;
    using Properties;

    public class EvaluatedPoint : SceneNode<Vector3>
    {
        /// <summary>
        /// Private, so instances come only from CreateInitialized or the Activator.
        /// </summary>
        EvaluatedPoint() { }

        public static EvaluatedPoint CreateInitialized()
        {
            var result = new EvaluatedPoint();

            // GridEvaluatedPointsGroup.EvaluatedPoints selects children by this exact semantic
            // string, so the two must stay in step.
            result.SetSemantic( "EvaluatedPoint" );
            result.Name = Resources.EvaluatedPoint;
            result.Layer = BuildingDesign.Project.Helper.EvaluatedPointsLayer;

            return result;
        }

        /// <summary>
        /// Empty bounds: the point adds no extent of its own to bounding-volume queries.
        /// </summary>
        protected override IBoundingBox<Vector3> GetBoundingBoxOfThisNode()
        {
            return AstraSW.Math.LinearAlgebra.Geometry.BoundingBox.Empty;
        }

        protected override IBoundingSphere<Vector3> GetBoundingSphereOfThisNode()
        {
            return AstraSW.Math.LinearAlgebra.Geometry.BoundingSphere.Empty;
        }

        public class Activator : SceneNode<Vector3>.Activator
        {
            public override object CreateObject( IDeserializationData data )
            {
                // Returns a bare instance: the semantic, name and layer that CreateInitialized
                // sets are not set here.
                return new EvaluatedPoint();
            }
        }
    }
}
