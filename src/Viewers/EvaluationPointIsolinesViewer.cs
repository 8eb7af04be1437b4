/*
 * Draws isolines through the enabled evaluated points of an evaluated-points group, with one
 * viewer per displayed band (below, good or above). The base viewer gets a static value getter and
 * a child filter. The value is the point's observed property converted to double, or NaN when it
 * can't be found or converted. When a view is created, the band picks one of the group's three
 * isoline materials. Without an observed value, its material or the chosen material, the base view
 * is used.
 */
using AstraSW.Common;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using BuildingDesign.EvaluatedPoints;
using BuildingDesign.Views;
using System;

namespace BuildingDesign.Viewers
{
    public class EvaluationPointIsolinesViewer : NodesToIsolinesViewer
    {
        public enum DisplayedValues : byte
        {
            Below,
            Good,
            Above
        }

        private DisplayedValues _displayedValues;

        /// <summary>
        /// The child predicate keeps only enabled EvaluatedPoint nodes, so GetValue is called on
        /// evaluated points.
        /// </summary>
        public EvaluationPointIsolinesViewer(DisplayedValues dispValues)
            : base(null, string.Empty, GetValue, (ISceneNode<Vector3> n) => ((IEnableableWritable)n).IsEnabled && n is EvaluatedPoint, null)
        {
            _displayedValues = dispValues;
        }

        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
        {
            return sceneNode is IEvaluatedPointsGroup && base.IsCompatible(sceneNode);
        }

        protected override ISceneNodeView<Vector3> DoCreateView(ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
        {
            var g = (IEvaluatedPointsGroup)node;
            if (g.ObservedValue == null || g.ObservedValue.Material == null)
                return base.DoCreateView(node, sceneViewer);
            CurveMaterial<Vector3> mat;
            switch (_displayedValues)
            {
                case DisplayedValues.Above:
                    mat = g.ObservedValue.Material.GreaterIsolinesMaterial;
                    break;
                case DisplayedValues.Below:
                    mat = g.ObservedValue.Material.LessIsolinesMaterial;
                    break;
                // Good, and any other byte value of the enum, uses the equal-isolines material.
                default:
                    mat = g.ObservedValue.Material.EqualIsolinesMaterial;
                    break;
            }
            if (mat == null)
                return base.DoCreateView(node, sceneViewer);

            return new EvaluationPointIsolinesView(g, mat, ValueGetter, ChildPredicate, _displayedValues, this, sceneViewer);
        }

        private static Double GetValue(ISceneNode<Vector3> node)
        {
            var ep = node as EvaluatedPoint;
            // Finds the enclosing group by its semantic name; no group, or a group without an
            // observed value, gives NaN.
            var baseGroup = Project.Helper.FindSemanticParent(node, new[] { "EvaluatedPointsGroup" }) as IEvaluatedPointsGroup;
            if (baseGroup == null)
                return Double.NaN;
            if (baseGroup.ObservedValue == null)
                return Double.NaN;
            var val = ep.DP[baseGroup.ObservedValue.Property];
            try
            {
                return Convert.ToDouble(val);
            }
            catch
            {
                return Double.NaN;
            }
        }
    }
}
