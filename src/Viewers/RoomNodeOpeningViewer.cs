using System;
using System.Linq;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.ValidationResults;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using BuildingDesign.Project;
using BuildingDesign.Views;
using AstraSW.Common.Collections;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Modifiers.D3;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3.Geometry;
using BuildingDesign.Opening;

namespace BuildingDesign.Viewers
{
    /// <summary>
    /// Builds the view for each wall of a room, showing the wall together with the room's openings.
    /// </summary>
    public class RoomNodeOpeningViewer : SceneNodeViewer<Vector3>
    {
        public override bool IsCompatible(ISceneNode<Vector3> sceneNode)
        {
            // Only nodes whose semantic is exactly "Wall" (case-sensitive ordinal comparison) are
            // handled.
            return base.IsCompatible(sceneNode)
                && string.Equals(Project.Helper.Semantic(sceneNode), "Wall");
        }

        protected override ISceneNodeView<Vector3> DoCreateView(ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
        {
            var openings = Project.Helper
                .FindSemanticChildren(node.Parent, "Opening")
                .ToList();
            var walls = Project.Helper.FindSemanticChildren(node, "Wall")
                .ToList();

            // The wall itself is the first match; the cast yields null when it is not an
            // IGeometryNode<Vector3>.
            return new RoomNodeOpeningView(walls.First() as IGeometryNode<Vector3>, openings, this, sceneViewer);
        }
    }
}
