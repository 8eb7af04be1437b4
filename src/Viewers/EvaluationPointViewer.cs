/*
 * Creates an EvaluationPointView for each evaluated point that has an enclosing evaluated-points
 * group. IsCompatible runs the same semantic parent lookup as DoCreateView. View creation then
 * assumes the point cast and the lookup both succeed.
 */
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using BuildingDesign.EvaluatedPoints;
using BuildingDesign.Views;

namespace BuildingDesign.Viewers
{
    public class EvaluationPointViewer : SceneNodeViewer<Vector3>
    {

        public override bool IsCompatible(ISceneNode<Vector3> node)
        {
            var ep = node as EvaluatedPoint;
            if (ep == null)
                return false;
            // Points outside an evaluated-points group get no view from this viewer.
            var baseGroup = Project.Helper.FindSemanticParent(node, new[] { "EvaluatedPointsGroup" }) as IEvaluatedPointsGroup;
            if (baseGroup == null)
                return false;
            return true;
        }

        protected override ISceneNodeView<Vector3> DoCreateView(ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
        {
            EvaluatedPoint ep = node as EvaluatedPoint;
            IEvaluatedPointsGroup g = Project.Helper.FindSemanticParent(node, new[] { "EvaluatedPointsGroup" }) as IEvaluatedPointsGroup;
            return new EvaluationPointView(ep, g, this, sceneViewer);
        }
    }
}
