/*
 * Shows each evaluated point's Name as text in the project's default text material. The base
 * viewer gets the material, a name getter and the observed property name "Name", and DoCreateView
 * passes them on to an EvaluationPointNameView.
 */
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using BuildingDesign.EvaluatedPoints;
using BuildingDesign.Views;

namespace BuildingDesign.Viewers
{
    public class EvaluationPointNameViewer : NodePropertyViewer
    {
        public EvaluationPointNameViewer()
            : base(Project.Helper.DefaultTextMaterial, n => ((ISceneItem)n).Name, "Name")
        {
        }

        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
        {
            // The base check runs first, then the node must also be an EvaluatedPoint.
            return base.IsCompatible(sceneNode) && sceneNode is EvaluatedPoint;
        }

        protected override ISceneNodeView<Vector3> DoCreateView(ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
        {
            return new EvaluationPointNameView(node as EvaluatedPoint, this, sceneViewer, Material, ValueGetter, ObservedPropertyName);
        }
    }
}
