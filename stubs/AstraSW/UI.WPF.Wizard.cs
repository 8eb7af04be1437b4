// Stand-in for the absent vendor framework: wizard data (pages, current page, navigation) and the wizard control.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AstraSW.Common;
using AstraSW.Common.PropertyDefinitions;

namespace AstraSW.UI.WPF.Wizard
{
    public interface IWizardData : INotifyPropertyChanged
    {
        bool CanFinish { get; }
        bool CanGoBack { get; }
        bool CanGoNext { get; }
        object Current { get; }
        object Result { get; }
        void GoBack();
        void GoNext();
    }

    public class WizardPages : ObservableCollection<object>
    {
        private int _currentIndex = -1;

        public int CurrentIndex
        {
            get { return _currentIndex; }
            set
            {
                if (_currentIndex == value) return;
                _currentIndex = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentIndex"));
                OnPropertyChanged(new PropertyChangedEventArgs("Current"));
            }
        }

        public object Current
        {
            get { return _currentIndex >= 0 && _currentIndex < Count ? this[_currentIndex] : null; }
            set { CurrentIndex = IndexOf(value); }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            CurrentIndex = -1;
        }

        protected override void InsertItem(int index, object item)
        {
            base.InsertItem(index, item);
            if (_currentIndex < 0) CurrentIndex = 0;
            else if (index <= _currentIndex) _currentIndex++;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            if (index < _currentIndex) _currentIndex--;
            else if (index == _currentIndex) { _currentIndex = System.Math.Min(_currentIndex, Count - 1); OnPropertyChanged(new PropertyChangedEventArgs("Current")); }
        }
    }

    public abstract class WizardDataBase : NotifyPropertyChange, IWizardData
    {
        private readonly WizardPages _pages = new WizardPages();

        protected WizardDataBase()
        {
            ((INotifyPropertyChanged)_pages).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Current")
                {
                    OnPropertyChanged("Current");
                    OnPropertyChanged("CanGoBack");
                    OnPropertyChanged("CanGoNext");
                    OnPropertyChanged("CanFinish");
                }
            };
        }

        public WizardPages Pages { get { return _pages; } }

        public object Current { get { return _pages.Current; } }

        public virtual bool CanGoBack { get { return _pages.CurrentIndex > 0; } }

        public virtual bool CanGoNext { get { return _pages.CurrentIndex >= 0 && _pages.CurrentIndex < _pages.Count - 1; } }

        public virtual bool CanFinish { get { return _pages.Count > 0 && _pages.CurrentIndex == _pages.Count - 1; } }

        public virtual object Result { get { return null; } }

        public virtual void GoBack()
        {
            if (CanGoBack) _pages.CurrentIndex--;
        }

        public virtual void GoNext()
        {
            if (CanGoNext) _pages.CurrentIndex++;
        }

        public virtual void Clear()
        {
        }

        public abstract class SubDataBase<T> : NotifyPropertyChange where T : WizardDataBase
        {
            public static readonly IProperty ParentDataProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<SubDataBase<T>>("ParentData");

            private readonly T _parentData;

            protected SubDataBase(T parentData)
            {
                _parentData = parentData;
            }

            public T ParentData { get { return _parentData; } }

            public virtual IEnumerable<IProperty> AvailableProperties { get { yield break; } }
        }
    }

    public abstract class OnePageWizardDataBase : NotifyPropertyChange, IWizardData
    {
        public object Current { get { return this; } }

        public bool CanGoBack { get { return false; } }

        public bool CanGoNext { get { return false; } }

        public virtual bool CanFinish { get { return true; } }

        public virtual object Result { get { return null; } }

        public void GoBack()
        {
        }

        public void GoNext()
        {
        }

        public virtual void Clear()
        {
        }
    }

    public class Wizard : Control
    {
        public static readonly RoutedUICommand BackCommand = new RoutedUICommand("Back", "Back", typeof(Wizard));
        public static readonly RoutedUICommand NextCommand = new RoutedUICommand("Next", "Next", typeof(Wizard));
        public static readonly RoutedUICommand FinishCommand = new RoutedUICommand("Finish", "Finish", typeof(Wizard));
        public static readonly RoutedUICommand CancelCommand = new RoutedUICommand("Cancel", "Cancel", typeof(Wizard));

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(IWizardData), typeof(Wizard), new PropertyMetadata(null, OnDataChanged));
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(object), typeof(Wizard));
        public static readonly DependencyProperty WizardControlTemplateProperty = DependencyProperty.Register("WizardControlTemplate", typeof(ControlTemplate), typeof(Wizard));

        // Back, Next, Finish and Cancel buttons, until a wizard sets controls of its own.
        private static readonly ControlTemplate _defaultControlsTemplate;

        static Wizard()
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var controls = new FrameworkElementFactory(typeof(Control));
            controls.SetValue(DockPanel.DockProperty, Dock.Bottom);
            controls.SetValue(Control.TemplateProperty, new TemplateBindingExtension(WizardControlTemplateProperty));
            var page = new FrameworkElementFactory(typeof(ContentPresenter));
            page.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(CurrentPageProperty));
            root.AppendChild(controls);
            root.AppendChild(page);
            TemplateProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(new ControlTemplate(typeof(Wizard)) { VisualTree = root }));

            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            foreach (var command in new[] { BackCommand, NextCommand, FinishCommand, CancelCommand })
            {
                var button = new FrameworkElementFactory(typeof(Button));
                button.SetValue(Button.CommandProperty, command);
                button.SetValue(ContentControl.ContentProperty, command.Text);
                button.SetValue(FrameworkElement.MarginProperty, new Thickness(4));
                buttons.AppendChild(button);
            }
            _defaultControlsTemplate = new ControlTemplate(typeof(Control)) { VisualTree = buttons };
            _defaultControlsTemplate.Seal();
        }

        public Wizard()
        {
            WizardControlTemplate = _defaultControlsTemplate;
            CommandBindings.Add(new CommandBinding(BackCommand, OnBack, (s, e) => { e.CanExecute = Data != null && Data.CanGoBack; }));
            CommandBindings.Add(new CommandBinding(NextCommand, OnNext, (s, e) => { e.CanExecute = Data != null && Data.CanGoNext; }));
            CommandBindings.Add(new CommandBinding(AstraSW.UI.WPF.CommandHelper.RedoCommand, OnNext, (s, e) => { e.CanExecute = Data != null && Data.CanGoNext; }));
            CommandBindings.Add(new CommandBinding(FinishCommand, OnFinish, (s, e) => { e.CanExecute = Data != null && Data.CanFinish; }));
            CommandBindings.Add(new CommandBinding(CancelCommand, OnCancel));
        }

        public IWizardData Data
        {
            get { return (IWizardData)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public object CurrentPage
        {
            get { return GetValue(CurrentPageProperty); }
        }

        public ControlTemplate WizardControlTemplate
        {
            get { return (ControlTemplate)GetValue(WizardControlTemplateProperty); }
            set { SetValue(WizardControlTemplateProperty, value); }
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wizard = (Wizard)d;
            if (e.OldValue is IWizardData oldData) oldData.PropertyChanged -= wizard.OnDataPropertyChanged;
            if (e.NewValue is IWizardData newData) newData.PropertyChanged += wizard.OnDataPropertyChanged;
            wizard.SetValue(CurrentPageProperty, (e.NewValue as IWizardData)?.Current);
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Current")
                SetValue(CurrentPageProperty, Data?.Current);
            CommandManager.InvalidateRequerySuggested();
        }

        protected virtual void OnBack(object sender, ExecutedRoutedEventArgs e)
        {
            Data.GoBack();
        }

        protected virtual void OnNext(object sender, ExecutedRoutedEventArgs e)
        {
            Data.GoNext();
        }

        protected virtual void OnFinish(object sender, ExecutedRoutedEventArgs e)
        {
            CloseWindow(true);
        }

        protected virtual void OnCancel(object sender, ExecutedRoutedEventArgs e)
        {
            CloseWindow(false);
        }

        protected void CloseWindow(bool result)
        {
            Window window = Tag as Window ?? Window.GetWindow(this);
            if (window == null) return;
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                window.DialogResult = result;
            else
                window.Close();
        }
    }

    // A one-page wizard creates nothing unless it finishes: Cancel, Escape or closing its window clears its data, so
    // the data's result is gone. (A many-page wizard keeps its data after a cancel, for its caller to take back what
    // the wizard added.)
    public class OnePageWizard : Wizard
    {
        private bool _finished;

        public OnePageWizard()
        {
            Loaded += (s, e) =>
            {
                var window = Tag as Window ?? Window.GetWindow(this);
                if (window == null) return;
                window.Closed -= OnWindowClosed;
                window.Closed += OnWindowClosed;
            };
        }

        protected override void OnFinish(object sender, ExecutedRoutedEventArgs e)
        {
            _finished = true;
            base.OnFinish(sender, e);
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            if (!_finished)
                (Data as OnePageWizardDataBase)?.Clear();
        }
    }
}
