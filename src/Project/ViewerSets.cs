/*
 * Extension methods that switch a 2D scene view mode between viewer sets by clearing and refilling
 * its geometry, brush and node viewer lists. Each method fully replaces the current set, so
 * whichever ran last decides which viewers the mode holds.
 */
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.D2.Viewers;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Sharpdx.Scene.Viewers;

namespace BuildingDesign.Project
{
    public static class ViewerSets
    {
        /// <summary>
        /// The viewers registered here match SetIlluminationViewers exactly, so a change meant for
        /// both modes has to be made in both methods.
        /// </summary>
        public static void SetIsoLinesViewers(this ISceneViewMode<Vector2> viewMode2D)
        {
            // Clearing before adding makes each call replace the list rather than append to it, so
            // switching modes repeatedly never stacks duplicate viewers.
            viewMode2D.GeometryViewers.Clear();
            viewMode2D.GeometryViewers.Add(new FilledGeometryViewer());
            viewMode2D.GeometryViewers.Add(new WireGeometryViewer());

            viewMode2D.BrushViewers.Clear();
            viewMode2D.BrushViewers.Add(new ColorStrokeViewer());
            viewMode2D.BrushViewers.Add(new ColorBrushViewer());
            viewMode2D.BrushViewers.Add(new TextureBrushViewer<Vector2>());

            viewMode2D.NodeViewers.Clear();
            viewMode2D.NodeViewers.Add(new GroupNodeViewer<Vector2>());
            viewMode2D.NodeViewers.Add(new SceneNodeViewer<Vector2>());
            viewMode2D.NodeViewers.Add(new GeometryNodeViewer<Vector2>());
            viewMode2D.NodeViewers.Add(new TextNodeViewer<Vector2>());
        }
        /// <summary>
        /// The same viewers in the same order as SetIsoLinesViewers, kept as a separate method.
        /// </summary>
        public static void SetIlluminationViewers(this ISceneViewMode<Vector2> viewMode2D)
        {
            viewMode2D.GeometryViewers.Clear();
            viewMode2D.GeometryViewers.Add(new FilledGeometryViewer());
            viewMode2D.GeometryViewers.Add(new WireGeometryViewer());

            viewMode2D.BrushViewers.Clear();
            viewMode2D.BrushViewers.Add(new ColorStrokeViewer());
            viewMode2D.BrushViewers.Add(new ColorBrushViewer());
            viewMode2D.BrushViewers.Add(new TextureBrushViewer<Vector2>());

            viewMode2D.NodeViewers.Clear();
            viewMode2D.NodeViewers.Add(new GroupNodeViewer<Vector2>());
            viewMode2D.NodeViewers.Add(new SceneNodeViewer<Vector2>());
            viewMode2D.NodeViewers.Add(new GeometryNodeViewer<Vector2>());
            viewMode2D.NodeViewers.Add(new TextNodeViewer<Vector2>());
        }
        /// <summary>
        /// This set differs from the other two: it uses the simple wire and stroke viewers, adds a
        /// text viewer to the geometry list, puts the color brush viewer before the stroke viewer,
        /// and registers node viewers in a different order.
        /// </summary>
        public static void SetGeometryViewers(this ISceneViewMode<Vector2> viewMode2D)
        {
            viewMode2D.GeometryViewers.Clear();
            viewMode2D.GeometryViewers.Add(new FilledGeometryViewer());
            viewMode2D.GeometryViewers.Add(new SimpleWireGeometryViewer());
            viewMode2D.GeometryViewers.Add(new TextViewer<Vector2>());

            viewMode2D.BrushViewers.Clear();
            viewMode2D.BrushViewers.Add(new ColorBrushViewer());
            viewMode2D.BrushViewers.Add(new ColorSimpleStrokeViewer());
            viewMode2D.BrushViewers.Add(new TextureBrushViewer<Vector2>());

            viewMode2D.NodeViewers.Clear();
            viewMode2D.NodeViewers.Add(new GeometryNodeViewer<Vector2>());
            viewMode2D.NodeViewers.Add(new TextNodeViewer<Vector2>());
            viewMode2D.NodeViewers.Add(new GroupNodeViewer<Vector2>());

            // TextNodeBoxViewer is registered only by this method.
            viewMode2D.NodeViewers.Add(new TextNodeBoxViewer());
            viewMode2D.NodeViewers.Add(new SceneNodeViewer<Vector2>());
        }
    }
}
