// Stand-in for the absent vendor framework: views that a viewer makes of a scene node (state, invalidation, node change tracking).
using System;
using System.ComponentModel;
using AstraSW.Common;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Viewers;

namespace AstraSW.Modelling.Scene.Views
{
    public interface ISceneNodeView<V> : IDisposable where V : struct, IVector<V, double>
    {
        ISceneNode<V> SceneNode { get; }
        ISceneViewer<V> SceneViewer { get; }
        bool IsEnabled { get; }
        bool IsHighlighted { get; set; }
        bool IsSelected { get; set; }
        bool NeedsRecreateGeometryViews { get; set; }
    }

    public abstract class SceneNodeViewBase<V> : ISceneNodeView<V>, INotifyPropertyChanged where V : struct, IVector<V, double>
    {
        private ISceneNode<V> _sceneNode;
        private readonly ISceneViewer<V> _sceneViewer;
        private bool _isHighlighted;
        private bool _isSelected;
        private bool _needsRecreateGeometryViews = true;

        protected SceneNodeViewBase(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer)
        {
            _sceneNode = sceneNode;
            _sceneViewer = sceneViewer;
            if (_sceneNode != null)
            {
                _sceneNode.PropertyChanged += OnSceneNodePropertyChangedHandler;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ISceneNode<V> SceneNode
        {
            get { return _sceneNode; }
        }

        public ISceneViewer<V> SceneViewer
        {
            get { return _sceneViewer; }
        }

        public virtual bool IsEnabled
        {
            get
            {
                return _sceneNode != null && _sceneNode.IsEnabled && (!(_sceneNode is IVisibleWritable visible) || visible.IsVisible)
                    && (_sceneNode.Layer == null || _sceneNode.Layer.IsVisible);
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (value == _isHighlighted)
                {
                    return;
                }
                _isHighlighted = value;
                OnIsHighlightedChanged();
                OnPropertyChanged("IsHighlighted");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                {
                    return;
                }
                _isSelected = value;
                OnIsSelectedChanged();
                OnPropertyChanged("IsSelected");
            }
        }

        public bool NeedsRecreateGeometryViews
        {
            get { return _needsRecreateGeometryViews; }
            set { _needsRecreateGeometryViews = value; }
        }

        public bool NeedsUpdateGeometryViews { get; set; }

        public void InvalidateGeometryViews(bool recreate)
        {
            if (recreate)
            {
                _needsRecreateGeometryViews = true;
            }
            else
            {
                NeedsUpdateGeometryViews = true;
            }
        }

        public virtual void Dispose()
        {
            if (_sceneNode != null)
            {
                _sceneNode.PropertyChanged -= OnSceneNodePropertyChangedHandler;
                _sceneNode = null;
            }
        }

        protected virtual void OnIsHighlightedChanged()
        {
            InvalidateGeometryViews(false);
        }

        protected virtual void OnIsSelectedChanged()
        {
            InvalidateGeometryViews(false);
        }

        protected virtual void OnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && (e.PropertyName == "Geometry" || e.PropertyName.StartsWith("Geometry.")))
            {
                InvalidateGeometryViews(true);
            }
            else if (e.PropertyName == "Material" || (e.PropertyName != null && e.PropertyName.StartsWith("Material.")))
            {
                InvalidateGeometryViews(false);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnSceneNodePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            OnSceneNodePropertyChanged(sender, e);
        }
    }

    public static class Helper
    {
        // The material the view shows now: the selected or highlighted state of the material when the view is in that state.
        public static M GetActualMaterial<V, M>(this ISceneNodeView<V> view, M material)
            where V : struct, IVector<V, double>
            where M : class, IMaterial<V>
        {
            if (material == null)
            {
                return null;
            }
            if (view.IsSelected && material.SelectedState is M selected)
            {
                return selected;
            }
            if (view.IsHighlighted && material.HighlightedState is M highlighted)
            {
                return highlighted;
            }
            return material;
        }
    }
}
