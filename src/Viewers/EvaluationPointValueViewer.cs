/*
 * Creates value views for evaluated points that sit inside an evaluated-points group, found
 * through a semantic parent lookup. IsCompatible and DoCreateView repeat the same lookup. The view
 * gets the group, the point and the observed value's material, which is null when nothing is
 * observed.
 */
using AstraSW.Common;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using BuildingDesign.EvaluatedPoints;
using BuildingDesign.Views;

namespace BuildingDesign.Viewers
{
    public class EvaluationPointValueViewer : SceneNodeViewer<Vector3>
    {
        public EvaluationPointValueViewer()
            : base()
        {
        }

        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
        {
            var ep = sceneNode as EvaluatedPoint;
            if (ep != null)
            {
                // A point without an enclosing group is rejected, which DoCreateView relies on
                // when it reads g.ObservedValue without a null check on g.
                var baseGroup = Project.Helper.FindSemanticParent(ep, new[] { "EvaluatedPointsGroup" }) as IEvaluatedPointsGroup;
                if (baseGroup == null)
                    return false;
                return true;
            }
            return false;
        }

        protected override ISceneNodeView<Vector3> DoCreateView(ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
        {
            EvaluatedPoint ep = node as EvaluatedPoint;
            IEvaluatedPointsGroup g = Project.Helper.FindSemanticParent(node, new[] { "EvaluatedPointsGroup" }) as IEvaluatedPointsGroup;
            // A group without an observed value gives no material yet; the view then shows no
            // text until a value is observed.
            return new EvaluationPointValueView(g, ep, this, sceneViewer, g.ObservedValue?.Material);
        }
    }
}
