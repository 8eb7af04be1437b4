// Stand-in for the absent vendor framework: the 3D scene editor and its manipulators (rotators, translator, trackball, selector, snapper) with real transformation maths.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3.WorkingPlane;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.Scene.Nodes.Factories;
using AstraSW.UI.WPF;
using Resources = AstraSW.Modelling.WPF.Properties.Resources;
using M3 = AstraSW.Math.LinearAlgebra.Geometry.D3;

namespace AstraSW.Modelling.WPF.Scene.D3
{
    public class SceneEditor : SceneEditor<Vector3>
    {
        // The cursor in the world is where the ray from the camera through the mouse meets the working plane;
        // it is set before the tools' handlers read it.
        protected override void OnMouseMove(MouseEventArgs e)
        {
            var camera = CurrentRenderWindow == null ? null : CurrentRenderWindow.SceneViewer.Camera as ProjectionCameraNode;
            if (camera != null && WorkingPlane != null && WorkingPlane.Geometry != null && ActualWidth > 0 && ActualHeight > 0)
            {
                var mouse = e.GetPosition(this);
                var ray = camera.Ray(mouse.X, mouse.Y, ActualWidth, ActualHeight);
                var global = WorkingPlane.GlobalTransformation;
                var position = global == null ? WorkingPlane.Geometry.Position : global.TransformPoint(WorkingPlane.Geometry.Position);
                var normal = global == null ? WorkingPlane.Geometry.Normal : global.TransformVector(WorkingPlane.Geometry.Normal);
                var along = ray.Direction.DotProduct(normal);
                var t = along == 0 ? -1 : (position - ray.Start).DotProduct(normal) / along;
                var snapper = Observers.OfType<Snapper>().FirstOrDefault(o => o.IsEnabled && o.IsSnapingEnabled);
                Vector3? cursor = t > 0 ? ray.Point(t) : (Vector3?)null;
                if (snapper != null)
                    cursor = snapper.Snap(cursor, ray, camera.Ray(mouse.X + snapper.SnapParameters.Tolerance, mouse.Y, ActualWidth, ActualHeight));
                if (cursor != null)
                    CursorPositionInWorld = cursor.Value;
            }
            base.OnMouseMove(e);
        }
    }

    internal static class TransformationHelper
    {
        public static ITransformation<V, double> Translation<V>(V offset) where V : struct, IVector<V, double>
        {
            object boxed = offset;
            if (boxed is Vector3)
                return (ITransformation<V, double>)(object)MatrixD3.Translation((Vector3)boxed);
            return null;
        }

        public static ITransformation<V, double> AboutPoint<V>(ITransformation<V, double> transformation, V center) where V : struct, IVector<V, double>
        {
            var toCenter = Translation(center);
            if (transformation == null || toCenter == null)
                return transformation;
            return toCenter.Inverse.Append(transformation).Append(toCenter);
        }

        public static void ApplyInWorld<V>(ISceneNode<V> node, ITransformation<V, double> world) where V : struct, IVector<V, double>
        {
            if (world == null)
                return;
            var local = node.Transformation;
            var global = node.GlobalTransformation;
            ITransformation<V, double> parentGlobal = global == null ? null : (local == null ? global : local.Inverse.Append(global));
            var step = parentGlobal == null ? world : parentGlobal.Append(world).Append(parentGlobal.Inverse);
            node.Transformation = local == null ? step : local.Append(step);
        }
    }

    // What each manipulation changed from its start: the selected nodes' transformations and grid item rotations from
    // before it, with the scene editor it ran in; Undo on an element puts back those of the last one run in that element.
    internal static class Manipulations
    {
        private static readonly List<Tuple<System.Windows.Media.Visual, Action>> _undo = new List<Tuple<System.Windows.Media.Visual, Action>>();

        public static bool CanUndo(object target)
        {
            return _undo.Any(r => IsIn(r.Item1, target));
        }

        public static void Start<V>(System.Windows.Media.Visual editor, IEnumerable<ISceneNode<V>> nodes) where V : struct, IVector<V, double>
        {
            var saved = nodes.Select(n => Tuple.Create(n, n.Transformation, n is GridNodeFactory<V> ? ((GridNodeFactory<V>)n).ItemRotation : null)).ToList();
            _undo.Add(Tuple.Create(editor, (Action)(() =>
            {
                foreach (var item in saved)
                {
                    item.Item1.Transformation = item.Item2;
                    if (item.Item1 is GridNodeFactory<V>)
                        ((GridNodeFactory<V>)item.Item1).ItemRotation = item.Item3;
                }
            })));
        }

        public static void Undo(object target)
        {
            var record = _undo.LastOrDefault(r => IsIn(r.Item1, target));
            if (record == null)
                return;
            _undo.Remove(record);
            record.Item2();
        }

        private static bool IsIn(System.Windows.Media.Visual editor, object target)
        {
            return target is System.Windows.Media.Visual && editor.IsDescendantOf((System.Windows.Media.Visual)target);
        }
    }

    public class Rotator<V> : ObserverBase<V> where V : struct, IVector<V, double>
    {
        protected ITransformation<V, double> _rotationInverse;
        private V _centerOfRotation;
        private bool _isRotating;

        public V CenterOfRotation
        {
            get { return _centerOfRotation; }
            set { SetValue("CenterOfRotation", !_centerOfRotation.Equals(value), value, _centerOfRotation, () => _centerOfRotation = value); }
        }

        public V StartPosition { get; protected set; }

        protected override RoutedUICommandEx[] CreateCommands()
        {
            return new[] { new RoutedUICommandEx(AstraSW.Modelling.WPF.Properties.Resources.Rotator, null, "Rotator", GetType()) };
        }

        protected virtual ITransformation<V, double> CreateRotation()
        {
            return null;
        }

        public void ApplyRotation(ITransformation<V, double> rotation, ITransformation<V, double> inverse)
        {
            if (Observable == null || rotation == null)
                return;
            var step = inverse == null ? rotation : inverse.Append(rotation);
            var world = TransformationHelper.AboutPoint(step, CenterOfRotation);
            foreach (var node in Observable.SceneManager.SelectedNodes.ToList())
                TransformationHelper.ApplyInWorld(node, world);
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "IsEnabled")
            {
                _rotationInverse = null;
                _isRotating = false;
                if (IsEnabled && Observable != null)
                    Manipulations.Start(Observable, Observable.SceneManager.SelectedNodes);
            }
        }

        protected override bool DoSubscribe(AstraSW.Modelling.WPF.Scene.SceneViewer<V> observable)
        {
            observable.MouseDown += OnMouseDown;
            observable.MouseMove += OnMouseMove;
            observable.MouseUp += OnMouseUp;
            return base.DoSubscribe(observable);
        }

        protected override bool DoUnsubscribe(AstraSW.Modelling.WPF.Scene.SceneViewer<V> observable)
        {
            observable.MouseDown -= OnMouseDown;
            observable.MouseMove -= OnMouseMove;
            observable.MouseUp -= OnMouseUp;
            return base.DoUnsubscribe(observable);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled || e.ChangedButton != MouseButton.Left)
                return;
            StartPosition = Observable.CursorPositionInWorld;
            _isRotating = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEnabled || !_isRotating)
                return;
            var rotation = CreateRotation();
            if (rotation == null)
                return;
            ApplyRotation(rotation, _rotationInverse);
            _rotationInverse = rotation.Inverse;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;
            _isRotating = false;
            _rotationInverse = null;
        }
    }

    public class Rotator : Rotator<Vector3>
    {
        protected override ITransformation<Vector3, double> CreateRotation()
        {
            if (Observable == null)
                return null;
            var axis = Vector3.E3;
            var editor = Observable as SceneEditor<Vector3>;
            if (editor != null && editor.WorkingPlane != null && editor.WorkingPlane.Geometry != null)
                axis = editor.WorkingPlane.Geometry.Normal;
            var from = InPlane(StartPosition - CenterOfRotation, axis);
            var to = InPlane(Observable.CursorPositionInWorld - CenterOfRotation, axis);
            if (from.IsZero || to.IsZero)
                return null;
            return MatrixD3.Rotation(from.Normalized, to.Normalized, Vector3.Zero);
        }

        private static Vector3 InPlane(Vector3 vector, Vector3 normal)
        {
            var n = normal.Normalized;
            return vector - n * vector.DotProduct(n);
        }
    }

    public class Translator : ObserverBase<Vector3>
    {
        private bool _isTranslating;
        private Vector3 _lastPosition;

        protected override RoutedUICommandEx[] CreateCommands()
        {
            return new[] { new RoutedUICommandEx(AstraSW.Modelling.WPF.Properties.Resources.Translator, null, "Translator", GetType()) };
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "IsEnabled" && IsEnabled && Observable != null)
                Manipulations.Start(Observable, Observable.SceneManager.SelectedNodes);
        }

        public void ApplyTranslation(Vector3 offset)
        {
            if (Observable == null)
                return;
            ITransformation<Vector3, double> world = MatrixD3.Translation(offset);
            foreach (var node in Observable.SceneManager.SelectedNodes.ToList())
                TransformationHelper.ApplyInWorld(node, world);
        }

        protected override bool DoSubscribe(AstraSW.Modelling.WPF.Scene.SceneViewer<Vector3> observable)
        {
            observable.MouseDown += OnMouseDown;
            observable.MouseMove += OnMouseMove;
            observable.MouseUp += OnMouseUp;
            return base.DoSubscribe(observable);
        }

        protected override bool DoUnsubscribe(AstraSW.Modelling.WPF.Scene.SceneViewer<Vector3> observable)
        {
            observable.MouseDown -= OnMouseDown;
            observable.MouseMove -= OnMouseMove;
            observable.MouseUp -= OnMouseUp;
            return base.DoUnsubscribe(observable);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled || e.ChangedButton != MouseButton.Left)
                return;
            _lastPosition = Observable.CursorPositionInWorld;
            _isTranslating = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEnabled || !_isTranslating)
                return;
            var position = Observable.CursorPositionInWorld;
            var offset = position - _lastPosition;
            if (offset.IsZero)
                return;
            ApplyTranslation(offset);
            _lastPosition = position;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                _isTranslating = false;
        }
    }

    public enum TrackballModes
    {
        Rotate,
        Pan,
        Zoom,
        Roll
    }

    public class Trackball : ObserverBase<Vector3>
    {
        private Point? _lastPoint;

        public Trackball()
        {
            AllowedModes = new ObservableCollection<TrackballModes> { TrackballModes.Rotate, TrackballModes.Pan, TrackballModes.Zoom, TrackballModes.Roll };
            StepSize = AstraSW.Math.AngleHelper.PIHalf / 6;
            RotationSpeed = 0.01;
            PanSpeed = 0.01;
            ZoomSpeed = 0.001;
        }

        public ObservableCollection<TrackballModes> AllowedModes { get; private set; }
        public Action<ITransformation<Vector3, double>> ProcessTransform { get; set; }
        public Vector3 Center { get; set; }
        public Plane WorkingPlane { get; set; }
        public bool UseStepSize { get; set; }
        public double StepSize { get; set; }
        public double RotationSpeed { get; set; }
        public double PanSpeed { get; set; }
        public double ZoomSpeed { get; set; }

        public ITransformation<Vector3, double> Rotation(double horizontalAngle, double verticalAngle, bool roll)
        {
            if (UseStepSize && StepSize > 0)
            {
                horizontalAngle = System.Math.Round(horizontalAngle / StepSize) * StepSize;
                verticalAngle = System.Math.Round(verticalAngle / StepSize) * StepSize;
            }
            ITransformation<Vector3, double> rotation = roll
                ? MatrixD3.Rotation(Vector3.E3, horizontalAngle)
                : MatrixD3.Rotation(Vector3.E2, horizontalAngle);
            if (!roll)
                rotation = rotation.Append(MatrixD3.Rotation(Vector3.E1, verticalAngle));
            return TransformationHelper.AboutPoint(rotation, Center);
        }

        protected void Process(ITransformation<Vector3, double> transformation)
        {
            var process = ProcessTransform;
            if (process != null && transformation != null)
                process(transformation);
        }

        protected override bool DoSubscribe(AstraSW.Modelling.WPF.Scene.SceneViewer<Vector3> observable)
        {
            observable.MouseDown += OnMouseDown;
            observable.MouseMove += OnMouseMove;
            observable.MouseUp += OnMouseUp;
            observable.MouseWheel += OnMouseWheel;
            return base.DoSubscribe(observable);
        }

        protected override bool DoUnsubscribe(AstraSW.Modelling.WPF.Scene.SceneViewer<Vector3> observable)
        {
            observable.MouseDown -= OnMouseDown;
            observable.MouseMove -= OnMouseMove;
            observable.MouseUp -= OnMouseUp;
            observable.MouseWheel -= OnMouseWheel;
            return base.DoUnsubscribe(observable);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled && (e.ChangedButton == MouseButton.Right || e.ChangedButton == MouseButton.Middle))
                _lastPoint = e.GetPosition(Observable);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEnabled || _lastPoint == null)
                return;
            var point = e.GetPosition(Observable);
            var dx = point.X - _lastPoint.Value.X;
            var dy = point.Y - _lastPoint.Value.Y;
            _lastPoint = point;
            if (e.MiddleButton == MouseButtonState.Pressed && AllowedModes.Contains(TrackballModes.Pan))
                Process(MatrixD3.Translation(dx * PanSpeed, -dy * PanSpeed, 0));
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                var roll = Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && AllowedModes.Contains(TrackballModes.Roll);
                if (roll || AllowedModes.Contains(TrackballModes.Rotate))
                    Process(Rotation(dx * RotationSpeed, dy * RotationSpeed, roll));
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right || e.ChangedButton == MouseButton.Middle)
                _lastPoint = null;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (IsEnabled && AllowedModes.Contains(TrackballModes.Zoom))
                Process(MatrixD3.Translation(0, 0, e.Delta * ZoomSpeed));
        }
    }

    public class Selector : ObserverBase<Vector3>
    {
        private Point? _pressedAt;

        public bool HitTestOnlyIncomingNormal { get; set; }
        public bool EnableBoxSelection { get; set; }
        public double HitTestTolerance { get; set; }

        protected override RoutedUICommandEx[] CreateCommands()
        {
            return new[] { new RoutedUICommandEx(AstraSW.Modelling.WPF.Properties.Resources.Selector, null, "Selector", GetType()) };
        }

        protected override bool DoSubscribe(AstraSW.Modelling.WPF.Scene.SceneViewer<Vector3> observable)
        {
            observable.MouseDown += OnMouseDown;
            observable.MouseUp += OnMouseUp;
            return base.DoSubscribe(observable);
        }

        protected override bool DoUnsubscribe(AstraSW.Modelling.WPF.Scene.SceneViewer<Vector3> observable)
        {
            observable.MouseDown -= OnMouseDown;
            observable.MouseUp -= OnMouseUp;
            return base.DoUnsubscribe(observable);
        }

        // A click that places a point for a node factory selects nothing.
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var editor = Observable as SceneEditor<Vector3>;
            _pressedAt = IsEnabled && e.ChangedButton == MouseButton.Left && (editor == null || !editor.Factories.Any(f => f.IsEnabled))
                ? e.GetPosition(Observable) : (Point?)null;
        }

        // A left click without a drag selects the nearest node the ray from the camera through the mouse meets;
        // with Ctrl it adds or removes that node, and a click on nothing clears the selection.
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var pressedAt = _pressedAt;
            if (e.ChangedButton != MouseButton.Left)
                return;
            _pressedAt = null;
            var viewer = Observable.CurrentRenderWindow == null ? null : Observable.CurrentRenderWindow.SceneViewer;
            var camera = viewer == null ? null : viewer.Camera as ProjectionCameraNode;
            var mouse = e.GetPosition(Observable);
            if (!IsEnabled || pressedAt == null || camera == null || (mouse - pressedAt.Value).Length > SystemParameters.MinimumHorizontalDragDistance)
                return;
            var ray = camera.Ray(mouse.X, mouse.Y, Observable.ActualWidth, Observable.ActualHeight);
            var hit = Hits(Observable.Scene, ray, viewer.IsVisible, HitTestTolerance).OrderBy(h => h.Item1).Select(h => h.Item2).FirstOrDefault();
            var selected = Observable.SceneManager.SelectedNodes;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                if (hit != null && !selected.Remove(hit))
                    selected.Add(hit);
            }
            else if (hit == null || selected.Count != 1 || selected[0] != hit)
            {
                selected.Clear();
                if (hit != null)
                    selected.Add(hit);
            }
        }

        // Where the ray meets the geometry nodes in front of its start; a disabled or hidden node, or one on a hidden
        // layer, is passed over with its children.
        private static IEnumerable<Tuple<double, ISceneNode<Vector3>>> Hits(ISceneNode<Vector3> node, M3.Line ray, Predicate<ISceneNode<Vector3>> isVisible, double tolerance)
        {
            if (node == null || !node.IsEnabled || !node.IsVisible || (node.Layer != null && !node.Layer.IsVisible) || !isVisible(node))
                return Enumerable.Empty<Tuple<double, ISceneNode<Vector3>>>();
            var hits = node.Children.SelectMany(c => Hits(c, ray, isVisible, tolerance));
            var geometryNode = node as IGeometryNode<Vector3>;
            if (geometryNode == null || geometryNode.Geometry == null)
                return hits;
            // An affine map keeps the ray's parameters, so the hits in the node's own space are ordered as in the world.
            var local = (M3.Line)ray.Clone();
            local.Transform(node.InverseGlobalTransformation);
            return M3.Helper.IntersectionPoints(geometryNode.Geometry, local, tolerance).Where(i => i.Parameter > 0)
                .Select(i => Tuple.Create(i.Parameter, node)).Concat(hits);
        }
    }

    public class Snapper : ObserverBase<Vector3>
    {
        private SnapperSettings _settings = new SnapperSettings();

        public Snapper()
        {
            SnapParameters = new SnapParameters();
        }

        public bool HitTestOnlyIncomingNormal { get; set; }
        public bool IsSnapingEnabled { get; set; }
        public SnapParameters SnapParameters { get; private set; }

        public SnapperSettings Settings
        {
            get { return _settings; }
            set { SetValue("Settings", !ReferenceEquals(_settings, value), value, _settings, () => _settings = value); }
        }

        // Where the cursor goes for the mouse ray, given its point on the working plane (null when the ray misses it) and
        // the ray Tolerance pixels aside: a scene node's vertex within that distance of the ray, when snapping to scene
        // nodes; else the nearest scene surface the ray meets before the working plane (only surfaces facing the ray with
        // HitTestOnlyIncomingNormal), when hit-testing them; else the point on the working plane, moved to the plane's
        // point step (polar: distance on the step and angle on the angle step about the plane's position).
        public Vector3? Snap(Vector3? onPlane, M3.Line ray, M3.Line aside)
        {
            var editor = Observable as SceneEditor<Vector3>;
            var viewer = Observable == null || Observable.CurrentRenderWindow == null ? null : Observable.CurrentRenderWindow.SceneViewer;
            var nodes = (Observable == null ? Enumerable.Empty<IGeometryNode<Vector3>>() : Visible(Observable.Scene, viewer)).ToList();
            var dir = ray.Direction;
            if (Settings.SnapToSceneNodes)
            {
                var vertex = nodes.SelectMany(n => Vertices(n)).Select(p => new { Point = p, At = (p - ray.Start).DotProduct(dir) / dir.DotProduct(dir) })
                    .Where(v => v.At > 0).Select(v => new { v.Point, v.At, Off = (v.Point - ray.Point(v.At)).Length / (aside.Point(v.At) - ray.Point(v.At)).Length })
                    .Where(v => v.Off <= 1).OrderBy(v => v.Off).ThenBy(v => v.At).FirstOrDefault();
                if (vertex != null)
                    return vertex.Point;
            }
            if (Settings.HitTestSceneNodes)
            {
                var hits = nodes.SelectMany(n => Hits(n, ray, SnapParameters.HitTestTolerance, HitTestOnlyIncomingNormal)).ToList();
                var atPlane = onPlane == null ? double.PositiveInfinity : (onPlane.Value - ray.Start).DotProduct(dir) / dir.DotProduct(dir);
                if (hits.Count > 0 && hits.Min() < atPlane - SnapParameters.HitTestTolerance / dir.Length)
                    return ray.Point(hits.Min());
            }
            var plane = editor == null || editor.WorkingPlane == null ? null : editor.WorkingPlane.Geometry as AstraSW.Modelling.Geometry.D3.WorkingPlane.Plane;
            if (onPlane == null || plane == null || !Settings.SnapToWorkingPlane)
                return onPlane;
            return OnPlaneSteps(onPlane.Value, plane, editor.WorkingPlane.GlobalTransformation);
        }

        private static Vector3 OnPlaneSteps(Vector3 point, AstraSW.Modelling.Geometry.D3.WorkingPlane.Plane plane, ITransformation<Vector3, double> global)
        {
            var normal = plane.Normal;
            var u = (System.Math.Abs(normal.X1) < 0.9 ? Vector3.E1 : Vector3.E3);
            u = (u - normal * u.DotProduct(normal)).Normalized;
            var v = normal.CrossProduct(u);
            var origin = global == null ? plane.Position : global.TransformPoint(plane.Position);
            if (global != null)
            {
                u = global.TransformVector(u).Normalized;
                v = global.TransformVector(v).Normalized;
            }
            double a = (point - origin).DotProduct(u), b = (point - origin).DotProduct(v), step = plane.SnapPointsStep;
            if (plane.UsePolarSnapPoints)
            {
                double radius = System.Math.Sqrt(a * a + b * b), angle = System.Math.Atan2(b, a), angleStep = plane.AngleSnappingStep;
                if (step > 0)
                    radius = System.Math.Round(radius / step) * step;
                if (angleStep > 0)
                    angle = System.Math.Round(angle / angleStep) * angleStep;
                a = radius * System.Math.Cos(angle);
                b = radius * System.Math.Sin(angle);
            }
            else if (step > 0)
            {
                a = System.Math.Round(a / step) * step;
                b = System.Math.Round(b / step) * step;
            }
            return origin + u * a + v * b;
        }

        private static IEnumerable<IGeometryNode<Vector3>> Visible(ISceneNode<Vector3> node, AstraSW.Modelling.Sharpdx.Scene.Viewers.SceneViewer<Vector3> viewer)
        {
            if (node == null || !node.IsEnabled || !node.IsVisible || (node.Layer != null && !node.Layer.IsVisible) || (viewer != null && !viewer.IsVisible(node)))
                return Enumerable.Empty<IGeometryNode<Vector3>>();
            var children = node.Children.SelectMany(c => Visible(c, viewer));
            var geometryNode = node as IGeometryNode<Vector3>;
            return geometryNode == null || geometryNode.Geometry == null ? children : new[] { geometryNode }.Concat(children);
        }

        // The corners of the node's triangles or curve segments, in the world.
        private static IEnumerable<Vector3> Vertices(IGeometryNode<Vector3> node)
        {
            var curve = node.Geometry as AstraSW.Math.LinearAlgebra.Geometry.ICurve<Vector3>;
            var points = curve != null ? M3.Helper.Segments(curve).SelectMany(s => new[] { s.Start, s.End })
                : (M3.Helper.Triangulate(node.Geometry) ?? new M3.TriangleMesh()).Points;
            var global = node.GlobalTransformation;
            return global == null ? points : points.Select(p => global.TransformPoint(p));
        }

        // The ray's parameters where it meets the node's triangles in front of its start; an affine map keeps them, so
        // the parameters in the node's own space are those in the world.
        private static IEnumerable<double> Hits(IGeometryNode<Vector3> node, M3.Line ray, double tolerance, bool onlyIncoming)
        {
            var local = (M3.Line)ray.Clone();
            if (node.InverseGlobalTransformation != null)
                local.Transform(node.InverseGlobalTransformation);
            var triangles = node.Geometry is AstraSW.Math.LinearAlgebra.Geometry.ICurve<Vector3> ? null : M3.Helper.Triangulate(node.Geometry);
            if (triangles == null)
                return Enumerable.Empty<double>();
            return triangles.Triangles.Where(t => !onlyIncoming || t.NormalVector.DotProduct(local.Direction) < 0)
                .SelectMany(t => M3.Helper.IntersectionPoints(t, local, tolerance)).Where(i => i.Parameter > 0).Select(i => i.Parameter);
        }
    }

    public class SnapperSettings : SnapperSettings<Vector3>, ISerializable
    {
        public void Serialize(ISerializationData data)
        {
            data.Add(HitTestSceneNodes, "HitTestSceneNodes", SerializationType.Element);
            data.Add(SnapToSceneNodes, "SnapToSceneNodes", SerializationType.Element);
            data.Add(SnapToWorkingPlane, "SnapToWorkingPlane", SerializationType.Element);
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }

            public object CreateObject(IDeserializationData data)
            {
                return new SnapperSettings();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                var settings = (SnapperSettings)item;
                settings.HitTestSceneNodes = data.GetPropertyValue<bool>("HitTestSceneNodes", true);
                settings.SnapToSceneNodes = data.GetPropertyValue<bool>("SnapToSceneNodes", true);
                settings.SnapToWorkingPlane = data.GetPropertyValue<bool>("SnapToWorkingPlane", true);
            }
        }
    }
}
