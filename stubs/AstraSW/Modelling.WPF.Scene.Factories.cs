// Stand-in for the absent vendor framework: the interactive scene node factory that collects picked points and hands the built node to the editor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.UI.WPF;
using Resources = AstraSW.Modelling.WPF.Properties.Resources;

namespace AstraSW.Modelling.WPF.Scene.Factories
{
    public class FactoryMode
    {
        public FactoryMode(string name, string description, int pointsCount)
        {
            Name = name;
            Description = description;
            PointsCount = pointsCount;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public int PointsCount { get; private set; }
    }

    public class SceneNodeFactory<V> : ObserverBase<V> where V : struct, IVector<V, double>
    {
        private readonly List<V> _points = new List<V>();
        private readonly List<FactoryMode> _factoryModes = new List<FactoryMode>();
        private readonly List<CommandBinding> _commandBindings = new List<CommandBinding>();
        private FactoryMode _currentFactoryMode;
        private string _message;

        public SceneNodeFactory(ICommand applyCommand, ICommand undoCommand)
        {
            ApplyCommand = applyCommand;
            UndoCommand = undoCommand;
        }

        public ICommand ApplyCommand { get; private set; }
        public ICommand UndoCommand { get; private set; }
        public Action<ISceneNode<V>, SceneEditor<V>> AddNodeToEditor { get; set; }

        public IList<FactoryMode> FactoryModes
        {
            get { return _factoryModes; }
        }

        public FactoryMode CurrentFactoryMode
        {
            get { return _currentFactoryMode ?? _factoryModes.FirstOrDefault(); }
            set { SetValue("CurrentFactoryMode", !ReferenceEquals(_currentFactoryMode, value), value, _currentFactoryMode, () => _currentFactoryMode = value); }
        }

        public string Message
        {
            get { return _message; }
            protected set { SetValue("Message", _message != value, value, _message, () => _message = value); }
        }

        protected override RoutedUICommandEx[] CreateCommands()
        {
            return _factoryModes.Select(m => new RoutedUICommandEx(m.Name, m.Description, m.Name, GetType())).ToArray();
        }

        public void AddCommandBindings(UIElement target)
        {
            RemoveCommandBindings(target);
            if (ApplyCommand != null)
                _commandBindings.Add(new CommandBinding(ApplyCommand, (s, e) => Apply(), (s, e) => e.CanExecute = CanApply));
            if (UndoCommand != null)
                _commandBindings.Add(new CommandBinding(UndoCommand, (s, e) => Undo(), (s, e) => e.CanExecute = IsEnabled));
            foreach (var binding in _commandBindings)
                target.CommandBindings.Add(binding);
        }

        public void RemoveCommandBindings(UIElement target)
        {
            foreach (var binding in _commandBindings)
                target.CommandBindings.Remove(binding);
            _commandBindings.Clear();
        }

        public bool CanApply
        {
            get
            {
                var mode = CurrentFactoryMode;
                return IsEnabled && _points.Count >= (mode == null || mode.PointsCount <= 0 ? 2 : mode.PointsCount);
            }
        }

        public void AddPoint(V point)
        {
            _points.Add(point);
            Message = AstraSW.Modelling.WPF.Properties.Resources.PickPoint;
            var mode = CurrentFactoryMode;
            if (mode != null && mode.PointsCount > 0 && _points.Count >= mode.PointsCount)
                Apply();
        }

        public void Apply()
        {
            var node = CreateNode(_points.ToList());
            _points.Clear();
            if (node != null && AddNodeToEditor != null)
                AddNodeToEditor(node, Observable as SceneEditor<V>);
            IsEnabled = false;
        }

        public void Undo()
        {
            if (_points.Count > 0)
                _points.RemoveAt(_points.Count - 1);
            else
                IsEnabled = false;
        }

        protected virtual ISceneNode<V> CreateNode(IList<V> points)
        {
            return null;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "IsEnabled")
            {
                _points.Clear();
                Message = IsEnabled ? AstraSW.Modelling.WPF.Properties.Resources.PickPoint : null;
            }
        }

        protected override bool DoSubscribe(SceneViewer<V> observable)
        {
            observable.MouseDown += OnMouseDown;
            return base.DoSubscribe(observable);
        }

        protected override bool DoUnsubscribe(SceneViewer<V> observable)
        {
            observable.MouseDown -= OnMouseDown;
            return base.DoUnsubscribe(observable);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled && e.ChangedButton == MouseButton.Left)
                AddPoint(Observable.CursorPositionInWorld);
        }
    }
}
