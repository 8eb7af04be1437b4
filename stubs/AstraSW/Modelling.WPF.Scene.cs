// Stand-in for the absent vendor framework: the scene viewer/editor control, render windows, observers, selection manager and snapper settings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AstraSW.Common;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.WPF.Scene.Factories;
using AstraSW.UI.WPF;

namespace AstraSW.Modelling.WPF.Scene
{
    public class ModellingHelper
    {
        private readonly Dictionary<string, Stack<object>> _values = new Dictionary<string, Stack<object>>();

        public void PushValue(string key, object value)
        {
            Stack<object> stack;
            if (!_values.TryGetValue(key, out stack))
                _values[key] = stack = new Stack<object>();
            stack.Push(value);
        }

        public T PopValue<T>(string key)
        {
            T value;
            if (!TryPopValue(key, out value))
                throw new InvalidOperationException("No value was pushed under '" + key + "'.");
            return value;
        }

        public bool TryPopValue<T>(string key, out T value)
        {
            Stack<object> stack;
            if (!_values.TryGetValue(key, out stack) || stack.Count == 0)
            {
                value = default(T);
                return false;
            }
            var item = stack.Pop();
            value = item == null ? default(T) : (T)item;
            return true;
        }
    }

    public class SceneManager<V> where V : struct, IVector<V, double>
    {
        public SceneManager()
        {
            Root = new SceneNode<V>();
            SelectedNodes = new ObservableCollection<ISceneNode<V>>();
        }

        public SceneNode<V> Root { get; private set; }
        public ObservableCollection<ISceneNode<V>> SelectedNodes { get; private set; }
    }

    public abstract class ObserverBase<V> : NotifyPropertyChange where V : struct, IVector<V, double>
    {
        private bool _isEnabled;
        private IList<RoutedUICommandEx> _commands;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetValue("IsEnabled", _isEnabled != value, value, _isEnabled, () => _isEnabled = value); }
        }

        public SceneViewer<V> Observable { get; private set; }

        public IList<RoutedUICommandEx> Commands
        {
            get
            {
                if (_commands == null)
                    _commands = CreateCommands() ?? new RoutedUICommandEx[0];
                return _commands;
            }
        }

        protected virtual RoutedUICommandEx[] CreateCommands()
        {
            return new RoutedUICommandEx[0];
        }

        public bool Subscribe(SceneViewer<V> observable)
        {
            if (ReferenceEquals(Observable, observable))
                return true;
            Unsubscribe();
            Observable = observable;
            if (!DoSubscribe(observable))
            {
                Observable = null;
                return false;
            }
            observable.Observers.Add(this);
            return true;
        }

        public bool Unsubscribe()
        {
            var observable = Observable;
            if (observable == null)
                return false;
            DoUnsubscribe(observable);
            observable.Observers.Remove(this);
            Observable = null;
            return true;
        }

        protected virtual bool DoSubscribe(SceneViewer<V> observable)
        {
            return true;
        }

        protected virtual bool DoUnsubscribe(SceneViewer<V> observable)
        {
            return true;
        }
    }

    public class RenderWindow<V> : IDisposable where V : struct, IVector<V, double>
    {
        public RenderWindow(ISceneViewerHost sceneViewerHost, AstraSW.Modelling.Sharpdx.Scene.Viewers.SceneViewer<V> sceneViewer, AstraSW.Modelling.Sharpdx.Scene.Viewers.SceneViewer<Vector2> sceneViewer2D)
        {
            SceneViewerHost = sceneViewerHost;
            SceneViewer = sceneViewer;
            SceneViewer2D = sceneViewer2D;
            if (sceneViewer != null)
                sceneViewer.SceneViewerHost = sceneViewerHost;
            if (sceneViewer2D != null)
                sceneViewer2D.SceneViewerHost = sceneViewerHost;
        }

        public ISceneViewerHost SceneViewerHost { get; private set; }
        public AstraSW.Modelling.Sharpdx.Scene.Viewers.SceneViewer<V> SceneViewer { get; private set; }
        public AstraSW.Modelling.Sharpdx.Scene.Viewers.SceneViewer<Vector2> SceneViewer2D { get; private set; }

        public void Dispose()
        {
            var disposable = SceneViewerHost as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }
    }

    public class SceneViewer<V> : Control, IDisposable where V : struct, IVector<V, double>
    {
        public static readonly DependencyProperty CursorPositionInWorldProperty = DependencyProperty.Register(
            "CursorPositionInWorld", typeof(V), typeof(SceneViewer<V>),
            new FrameworkPropertyMetadata(default(V), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly List<RenderWindow<V>> _renderWindows = new List<RenderWindow<V>>();
        private ISceneNode<V> _scene;

        public SceneViewer()
        {
            Observers = new ObservableCollection<ObserverBase<V>>();
            SceneManager = new SceneManager<V>();
        }

        public V CursorPositionInWorld
        {
            get { return (V)GetValue(CursorPositionInWorldProperty); }
            set { SetValue(CursorPositionInWorldProperty, value); }
        }

        public ObservableCollection<ObserverBase<V>> Observers { get; private set; }
        public SceneManager<V> SceneManager { get; private set; }
        public SceneViewMode<V> SceneViewMode { get; set; }
        public SceneViewMode<Vector2> SceneViewMode2D { get; set; }
        public RenderWindow<V> CurrentRenderWindow { get; private set; }
        public bool IsDisposed { get; private set; }

        public ISceneNode<V> Scene
        {
            get { return _scene; }
            set
            {
                if (ReferenceEquals(_scene, value))
                    return;
                if (_scene != null)
                    SceneManager.Root.Children.Remove(_scene);
                _scene = value;
                if (_scene != null)
                    SceneManager.Root.Children.Add(_scene);
                foreach (var renderWindow in _renderWindows)
                    if (renderWindow.SceneViewer != null)
                        renderWindow.SceneViewer.Scene = _scene;
            }
        }

        // A transparent background over the whole view lets the empty view take the mouse; the view draws
        // no scene, so the pointer is shown as a cross at the mouse.
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            if (IsMouseOver)
            {
                var mouse = System.Windows.Input.Mouse.GetPosition(this);
                var pen = new Pen(Brushes.Black, 1);
                drawingContext.DrawLine(pen, new Point(mouse.X - 8, mouse.Y), new Point(mouse.X + 8, mouse.Y));
                drawingContext.DrawLine(pen, new Point(mouse.X, mouse.Y - 8), new Point(mouse.X, mouse.Y + 8));
            }
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            InvalidateVisual();
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            InvalidateVisual();
        }

        public void AddRenderWindow(RenderWindow<V> renderWindow)
        {
            _renderWindows.Add(renderWindow);
            if (renderWindow.SceneViewer != null)
                renderWindow.SceneViewer.Scene = _scene;
            if (CurrentRenderWindow == null)
                CurrentRenderWindow = renderWindow;
        }

        public virtual void Dispose()
        {
            if (IsDisposed)
                return;
            foreach (var observer in Observers.ToList())
                observer.Unsubscribe();
            foreach (var renderWindow in _renderWindows)
                renderWindow.Dispose();
            _renderWindows.Clear();
            CurrentRenderWindow = null;
            IsDisposed = true;
        }
    }

    public class SceneEditor<V> : SceneViewer<V> where V : struct, IVector<V, double>
    {
        public SceneEditor()
        {
            ModellingHelper = new ModellingHelper();
        }

        public ModellingHelper ModellingHelper { get; private set; }
        public WorkingPlane<V> WorkingPlane { get; set; }

        public IEnumerable<SceneNodeFactory<V>> Factories
        {
            get { return Observers.OfType<SceneNodeFactory<V>>(); }
        }
    }

    public class SnapperSettings<V> : NotifyPropertyChange where V : struct, IVector<V, double>
    {
        private bool _hitTestSceneNodes = true;
        private bool _snapToSceneNodes = true;
        private bool _snapToWorkingPlane = true;

        public bool HitTestSceneNodes
        {
            get { return _hitTestSceneNodes; }
            set { SetValue("HitTestSceneNodes", _hitTestSceneNodes != value, value, _hitTestSceneNodes, () => _hitTestSceneNodes = value); }
        }

        public bool SnapToSceneNodes
        {
            get { return _snapToSceneNodes; }
            set { SetValue("SnapToSceneNodes", _snapToSceneNodes != value, value, _snapToSceneNodes, () => _snapToSceneNodes = value); }
        }

        public bool SnapToWorkingPlane
        {
            get { return _snapToWorkingPlane; }
            set { SetValue("SnapToWorkingPlane", _snapToWorkingPlane != value, value, _snapToWorkingPlane, () => _snapToWorkingPlane = value); }
        }

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SnapperSettings<V>>("HitTestSceneNodes");
                yield return AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SnapperSettings<V>>("SnapToSceneNodes");
                yield return AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SnapperSettings<V>>("SnapToWorkingPlane");
            }
        }
    }

    public class SnapParameters
    {
        public SnapParameters()
        {
            HitTestTolerance = 0.01;
            Tolerance = 10;
        }

        public double HitTestTolerance { get; set; }
        public double Tolerance { get; set; }
    }
}
