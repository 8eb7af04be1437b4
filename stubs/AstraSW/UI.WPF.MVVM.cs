// Stand-in for the absent vendor framework: view-host templates that put a view model between a value and its view.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AstraSW.UI.WPF.MVVM
{
    public static class Helper
    {
        public static DataTemplate CreateViewHostTemplate<T>(DataTemplate view, Func<object> createViewModel, Binding binding)
        {
            var host = new FrameworkElementFactory(typeof(ViewHost));
            host.SetValue(ContentControl.ContentTemplateProperty, view);
            host.SetValue(ViewHost.ViewModelFactoryProperty, createViewModel);
            host.SetValue(ViewHost.ModelTypeProperty, typeof(T));
            host.SetBinding(ViewHost.ValueProperty, binding);
            return new DataTemplate { VisualTree = host };
        }

        internal sealed class ViewHost : ContentControl
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ViewHost), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ViewHost)d).PushValue()));
            public static readonly DependencyProperty ViewModelFactoryProperty = DependencyProperty.Register("ViewModelFactory", typeof(Func<object>), typeof(ViewHost), new PropertyMetadata(null, (d, e) => ((ViewHost)d).CreateViewModel()));
            public static readonly DependencyProperty ModelTypeProperty = DependencyProperty.Register("ModelType", typeof(Type), typeof(ViewHost), new PropertyMetadata(null));

            private object _viewModel;
            private PropertyInfo _modelProperty;
            private bool _updating;

            private void CreateViewModel()
            {
                var notifying = _viewModel as INotifyPropertyChanged;
                if (notifying != null)
                    notifying.PropertyChanged -= OnViewModelPropertyChanged;
                var factory = (Func<object>)GetValue(ViewModelFactoryProperty);
                _viewModel = factory == null ? null : factory();
                _modelProperty = _viewModel == null ? null : _viewModel.GetType().GetProperty("Model", BindingFlags.Public | BindingFlags.Instance);
                notifying = _viewModel as INotifyPropertyChanged;
                if (notifying != null)
                    notifying.PropertyChanged += OnViewModelPropertyChanged;
                Content = _viewModel;
                PushValue();
            }

            private void PushValue()
            {
                if (_updating || _modelProperty == null || !_modelProperty.CanWrite)
                    return;
                var value = GetValue(ValueProperty);
                if (value != null && !_modelProperty.PropertyType.IsInstanceOfType(value))
                    return;
                _updating = true;
                _modelProperty.SetValue(_viewModel, value);
                _updating = false;
            }

            private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (_updating || _modelProperty == null || (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != "Model"))
                    return;
                _updating = true;
                SetCurrentValue(ValueProperty, _modelProperty.GetValue(_viewModel));
                _updating = false;
            }
        }
    }
}
