// Stand-in for the absent vendor framework: scene-wide types (camera views, text boxes, view modes holding the viewer sets).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Materials;

namespace AstraSW.Modelling.Scene
{
    public enum CameraView
    {
        Top,
        Bottom,
        Front,
        Back,
        Left,
        Right,
        XY,
    }

    public enum RelativePositions
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public class ContentBox<V> : NotifyPropertyChange where V : struct, IVector<V, double>
    {
        private RelativePositions _anchor = RelativePositions.Center;
        private IMaterial<V> _background;

        public RelativePositions Anchor
        {
            get { return _anchor; }
            set { SetValue("Anchor", value != _anchor, value, _anchor, () => _anchor = value); }
        }

        public IMaterial<V> Background
        {
            get { return _background; }
            set { SetValue("Background", !ReferenceEquals(value, _background), value, _background, () => _background = value, true); }
        }
    }

    public interface ISceneViewMode<V> where V : struct, IVector<V, double>
    {
        ObservableCollection<object> NodeViewers { get; }
        ObservableCollection<object> GeometryViewers { get; }
        ObservableCollection<object> BrushViewers { get; }
        IMaterial<V> DefaultMaterial { get; }
        event EventHandler ViewerSetsChanged;
    }

    public class SceneViewMode<V> : NotifyPropertyChange, ISceneViewMode<V>, ISerializable where V : struct, IVector<V, double>
    {
        private ObservableCollection<object> _nodeViewers = new ObservableCollection<object>();
        private ObservableCollection<object> _geometryViewers = new ObservableCollection<object>();
        private ObservableCollection<object> _brushViewers = new ObservableCollection<object>();
        private IMaterial<V> _defaultMaterial;
        private TextMaterial<V> _selectingTextMaterial;
        private TextMaterial<V> _highlightingTextMaterial;

        public SceneViewMode(IMaterial<V> defaultMaterial, TextMaterial<V> selectingTextMaterial = null, TextMaterial<V> highlightingTextMaterial = null)
        {
            _defaultMaterial = defaultMaterial;
            _selectingTextMaterial = selectingTextMaterial;
            _highlightingTextMaterial = highlightingTextMaterial;
        }

        public SceneViewMode()
        {
        }

        public event EventHandler ViewerSetsChanged;

        public ObservableCollection<object> NodeViewers
        {
            get { return _nodeViewers; }
        }

        public ObservableCollection<object> GeometryViewers
        {
            get { return _geometryViewers; }
        }

        public ObservableCollection<object> BrushViewers
        {
            get { return _brushViewers; }
        }

        public IMaterial<V> DefaultMaterial
        {
            get { return _defaultMaterial; }
            set { SetValue("DefaultMaterial", !ReferenceEquals(value, _defaultMaterial), value, _defaultMaterial, () => _defaultMaterial = value); }
        }

        public virtual IMaterial<V> SelectingMaterial(IMaterial<V> material)
        {
            return material;
        }

        public void NotifyViewerSetsChanged()
        {
            ViewerSetsChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged("ViewerSets");
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.Add(_defaultMaterial, "DefaultMaterial", SerializationType.Reference);
            data.Add(_selectingTextMaterial, "SelectingTextMaterial", SerializationType.Reference);
            data.Add(_highlightingTextMaterial, "HighlightingTextMaterial", SerializationType.Reference);
        }

        protected override object DoClone()
        {
            var clone = (SceneViewMode<V>)base.DoClone();
            clone._nodeViewers = new ObservableCollection<object>(_nodeViewers);
            clone._geometryViewers = new ObservableCollection<object>(_geometryViewers);
            clone._brushViewers = new ObservableCollection<object>(_brushViewers);
            clone.ViewerSetsChanged = null;
            return clone;
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }

            public virtual object CreateObject(IDeserializationData data)
            {
                return new SceneViewMode<V>();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var viewMode = (SceneViewMode<V>)item;
                viewMode._defaultMaterial = data.GetPropertyValue("DefaultMaterial") as IMaterial<V>;
                viewMode._selectingTextMaterial = data.GetPropertyValue("SelectingTextMaterial") as TextMaterial<V>;
                viewMode._highlightingTextMaterial = data.GetPropertyValue("HighlightingTextMaterial") as TextMaterial<V>;
            }
        }
    }

    public static class Helper
    {
        public static readonly SceneViewMode<Vector2> DefaultSceneViewMode2D = new SceneViewMode<Vector2>();
    }
}
