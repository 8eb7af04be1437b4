// Stand-in for the absent vendor framework: views of geometry nodes and node text labels; they keep their state and draw nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using AstraSW.Modelling.Sharpdx.Views;

namespace AstraSW.Modelling.Sharpdx.Scene.Views
{
    public class GeometryNodeView<TMesh, V> : SceneNodeViewBase<V>
        where TMesh : Mesh<V>
        where V : struct, IVector<V, double>
    {
        private IMaterial<V> _actualMaterial;
        private readonly List<TMesh> _geometryViews = new List<TMesh>();

        public GeometryNodeView(IGeometryNode<V> geometryNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
            : base(geometryNode, sceneNodeViewer, sceneViewer)
        {
        }

        protected GeometryNodeView(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
            : base(sceneNode, sceneNodeViewer, sceneViewer)
        {
        }

        public virtual IGeometry<V> Geometry
        {
            get
            {
                var node = SceneNode as IGeometryNode<V>;
                return node == null ? null : node.Geometry;
            }
        }

        public IMaterial<V> ActualMaterial
        {
            get
            {
                if (_actualMaterial != null)
                    return _actualMaterial;
                var node = SceneNode as IGeometryNode<V>;
                return node == null ? null : node.Material;
            }
            set { _actualMaterial = value; }
        }

        public IList<TMesh> GeometryViews
        {
            get { return _geometryViews; }
        }
    }

    public class GeometryNodeView<V> : GeometryNodeView<Mesh<V>, V> where V : struct, IVector<V, double>
    {
        public GeometryNodeView(IGeometryNode<V> geometryNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
            : base(geometryNode, sceneNodeViewer, sceneViewer)
        {
        }

        protected GeometryNodeView(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
            : base(sceneNode, sceneNodeViewer, sceneViewer)
        {
        }
    }

    public class NodeTextPropertyView<V> : SceneNodeViewBase<V> where V : struct, IVector<V, double>
    {
        private TextMaterial<V> _material;
        private string _text;
        private bool _isTextValid;

        public NodeTextPropertyView(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer, TextMaterial<V> material)
            : base(sceneNode, sceneNodeViewer, sceneViewer)
        {
            _material = material;
        }

        public TextMaterial<V> Material
        {
            get { return _material; }
            set
            {
                if (ReferenceEquals(_material, value))
                    return;
                _material = value;
                InvalidateText();
            }
        }

        public string Text
        {
            get
            {
                if (!_isTextValid)
                {
                    _text = TextValue;
                    _isTextValid = true;
                }
                return _text;
            }
        }

        public bool IsTextValid
        {
            get { return _isTextValid; }
        }

        protected virtual string TextValue
        {
            get { return string.Empty; }
        }

        public void InvalidateText()
        {
            _isTextValid = false;
        }
    }

    public class NodeDynamicPropertyView<V> : NodeTextPropertyView<V> where V : struct, IVector<V, double>
    {
        public NodeDynamicPropertyView(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer, TextMaterial<V> material, Func<ISceneNode<V>, string> getter, string propertyName)
            : base(sceneNode, sceneNodeViewer, sceneViewer, material)
        {
            Getter = getter;
            PropertyName = propertyName;
        }

        public Func<ISceneNode<V>, string> Getter { get; private set; }
        public string PropertyName { get; private set; }

        protected override string TextValue
        {
            get { return Getter == null ? string.Empty : Getter(SceneNode) ?? string.Empty; }
        }

        protected override void OnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnSceneNodePropertyChanged(sender, e);
            if (e.PropertyName == PropertyName)
                InvalidateText();
        }
    }
}
