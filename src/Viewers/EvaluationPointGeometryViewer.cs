/*
 * Renders evaluation point views as points: it accepts only EvaluationPointView items and draws
 * each with that view's ActualMaterial, returning no material for any other view.
 */
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using AstraSW.Math.LinearAlgebra;
using BuildingDesign.Views;

namespace BuildingDesign.Viewers
{
    public class EvaluationPointGeometryViewer : PointViewer
    {
        public EvaluationPointGeometryViewer()
        {
        }

        public override bool IsCompatible(ISceneNodeView<Vector3> item)
        {
            return item is EvaluationPointView;
        }

        protected override PointMaterial<Vector3> GetMaterial(ISceneNodeView<Vector3> view)
        {
            var v = view as EvaluationPointView;
            if (v == null)
                return null;
            return v.ActualMaterial;
        }
    }
}
