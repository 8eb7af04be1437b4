// Stand-in for the absent vendor framework: scene viewer, node viewer, geometry viewer and brush viewer contracts and their plain bases.
using System;
using AstraSW.Common;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Views;

namespace AstraSW.Modelling.Scene.Viewers
{
    public interface ISceneViewerHost
    {
        double AspectRatio { get; }
    }

    public interface ISceneViewer<V> where V : struct, IVector<V, double>
    {
        ICameraNode<V> Camera { get; set; }
        ISceneViewerHost SceneViewerHost { get; }
        IBoundingBox<V> SceneBoundingBox { get; }
        IBoundingSphere<V> SceneBoundingSphere { get; }
        void Zoom(IBoundingBox<V> boundingBox, SizeModes3D sizeModes, double aspectRatio);
        void ForceRedraw();
    }

    public interface ISceneNodeViewer<V> where V : struct, IVector<V, double>
    {
        bool IsCompatible(ISceneNode<V> sceneNode);
        ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer);
    }

    public interface IGeometryViewer<V> where V : struct, IVector<V, double>
    {
        bool IsCompatible(ISceneNodeView<V> sceneNodeView);
    }

    public interface IBrushViewer<V> where V : struct, IVector<V, double>
    {
    }

    public class SceneNodeViewer<V> : ISceneNodeViewer<V> where V : struct, IVector<V, double>
    {
        public Predicate<ISceneNode<V>> IsSuitable { get; set; }

        public virtual bool IsCompatible(ISceneNode<V> sceneNode)
        {
            return sceneNode != null && (IsSuitable == null || IsSuitable(sceneNode));
        }

        public ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
        {
            return DoCreateView(node, sceneViewer);
        }

        protected virtual ISceneNodeView<V> DoCreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
        {
            return null;
        }
    }

    public class GroupNodeViewer<V> : SceneNodeViewer<V> where V : struct, IVector<V, double>
    {
        public override bool IsCompatible(ISceneNode<V> sceneNode)
        {
            return base.IsCompatible(sceneNode) && sceneNode is GroupNode<V>;
        }
    }

    public class TextNodeBoxViewer : SceneNodeViewer<Vector2>
    {
        public override bool IsCompatible(ISceneNode<Vector2> sceneNode)
        {
            return base.IsCompatible(sceneNode) && sceneNode is TextNode<Vector2>;
        }
    }

    public class NodePropertyViewer : SceneNodeViewer<Vector3>
    {
        public NodePropertyViewer(TextMaterial<Vector3> material, Func<ISceneNode<Vector3>, string> valueGetter, string observedPropertyName)
        {
            Material = material;
            ValueGetter = valueGetter;
            ObservedPropertyName = observedPropertyName;
        }

        public TextMaterial<Vector3> Material { get; set; }
        public Func<ISceneNode<Vector3>, string> ValueGetter { get; set; }
        public string ObservedPropertyName { get; set; }
    }

    public class NodesToIsolinesViewer : SceneNodeViewer<Vector3>
    {
        public NodesToIsolinesViewer(IMaterial<Vector3> material, string observedPropertyName, Func<ISceneNode<Vector3>, double> valueGetter, Predicate<ISceneNode<Vector3>> childPredicate, double[] isoValues)
        {
            Material = material;
            ObservedPropertyName = observedPropertyName;
            ValueGetter = valueGetter;
            ChildPredicate = childPredicate;
            IsoValues = isoValues;
        }

        public IMaterial<Vector3> Material { get; set; }
        public string ObservedPropertyName { get; set; }
        public Func<ISceneNode<Vector3>, double> ValueGetter { get; set; }
        public Predicate<ISceneNode<Vector3>> ChildPredicate { get; set; }
        public double[] IsoValues { get; set; }

        protected override ISceneNodeView<Vector3> DoCreateView(ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
        {
            return new AstraSW.Modelling.Sharpdx.Scene.D3.Views.NodesToIsolinesView(node, Material, ValueGetter, ChildPredicate, IsoValues, this, sceneViewer);
        }
    }

    public class GeometryViewer<V> : IGeometryViewer<V> where V : struct, IVector<V, double>
    {
        public Predicate<ISceneNodeView<V>> IsSuitable { get; set; }

        public virtual bool IsCompatible(ISceneNodeView<V> sceneNodeView)
        {
            return sceneNodeView != null && (IsSuitable == null || IsSuitable(sceneNodeView));
        }
    }

    public class TextViewer<V> : GeometryViewer<V> where V : struct, IVector<V, double>
    {
    }

    public class BrushViewer<V> : IBrushViewer<V> where V : struct, IVector<V, double>
    {
        public BrushViewer(string effectFileName = null)
        {
            EffectFileName = effectFileName ?? string.Empty;
        }

        public string EffectFileName { get; set; }
    }

    public class ColorBrushViewer : BrushViewer<Vector2>
    {
        public ColorBrushViewer() : base("ColorBrush.fx") { }
    }
}
