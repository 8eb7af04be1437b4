// Stand-in for the absent vendor framework: editor view models for vectors, sizes and transformations (plain INotifyPropertyChanged, no WPF types).
using System.Collections.Generic;
using System.ComponentModel;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using PropertyHelper = AstraSW.Common.PropertyDefinitions.Helper;

namespace AstraSW.Math.WPF
{
    // The view host sets Model and listens for its change; component properties edit a copy and reassign Model.
    public abstract class ValueViewModel<T> : INotifyPropertyChanged
    {
        private T _model;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Model
        {
            get => _model;
            set
            {
                _model = value;
                OnPropertyChanged(null);
                OnPropertyChanged(nameof(Model));
            }
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class Vector2ViewModel : ValueViewModel<Vector2>, IHaveAvailableProperties
    {
        public IEnumerable<IProperty> AvailableProperties => new[] { X1IProperty, X2IProperty };

        public static readonly IProperty X1IProperty = PropertyHelper.PropertyOf<Vector2ViewModel>(nameof(X1), true, false);
        public static readonly IProperty X2IProperty = PropertyHelper.PropertyOf<Vector2ViewModel>(nameof(X2), true, false);

        public double X1 { get => Model.X1; set => Model = new Vector2(value, Model.X2); }
        public double X2 { get => Model.X2; set => Model = new Vector2(Model.X1, value); }
    }

    public class Vector3ViewModel : ValueViewModel<Vector3>, IHaveAvailableProperties
    {
        public IEnumerable<IProperty> AvailableProperties => new[] { X1IProperty, X2IProperty, X3IProperty };

        public static readonly IProperty X1IProperty = PropertyHelper.PropertyOf<Vector3ViewModel>(nameof(X1), true, false);
        public static readonly IProperty X2IProperty = PropertyHelper.PropertyOf<Vector3ViewModel>(nameof(X2), true, false);
        public static readonly IProperty X3IProperty = PropertyHelper.PropertyOf<Vector3ViewModel>(nameof(X3), true, false);

        public double X1 { get => Model.X1; set => Model = new Vector3(value, Model.X2, Model.X3); }
        public double X2 { get => Model.X2; set => Model = new Vector3(Model.X1, value, Model.X3); }
        public double X3 { get => Model.X3; set => Model = new Vector3(Model.X1, Model.X2, value); }
    }

    public class Size2ViewModel : ValueViewModel<Size2>, IHaveAvailableProperties
    {
        public IEnumerable<IProperty> AvailableProperties => new[] { WidthIProperty, HeightIProperty };

        public static readonly IProperty WidthIProperty = PropertyHelper.PropertyOf<Size2ViewModel>(nameof(Width), true, false);
        public static readonly IProperty HeightIProperty = PropertyHelper.PropertyOf<Size2ViewModel>(nameof(Height), true, false);

        public double Width { get => Model.Width; set => Model = new Size2(value, Model.Height); }
        public double Height { get => Model.Height; set => Model = new Size2(Model.Width, value); }
    }

    public class Size3ViewModel : ValueViewModel<Size3>, IHaveAvailableProperties
    {
        public IEnumerable<IProperty> AvailableProperties => new[] { WidthIProperty, HeightIProperty, DepthIProperty };

        public static readonly IProperty WidthIProperty = PropertyHelper.PropertyOf<Size3ViewModel>(nameof(Width), true, false);
        public static readonly IProperty HeightIProperty = PropertyHelper.PropertyOf<Size3ViewModel>(nameof(Height), true, false);
        public static readonly IProperty DepthIProperty = PropertyHelper.PropertyOf<Size3ViewModel>(nameof(Depth), true, false);

        public double Width { get => Model.Width; set => Model = new Size3(value, Model.Height, Model.Depth); }
        public double Height { get => Model.Height; set => Model = new Size3(Model.Width, value, Model.Depth); }
        public double Depth { get => Model.Depth; set => Model = new Size3(Model.Width, Model.Height, value); }
    }

    public class TransformationD3ViewModel : ValueViewModel<TransformationD3>
    {
        public static readonly IProperty OffsetX1IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(OffsetX1), true, false);
        public static readonly IProperty OffsetX2IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(OffsetX2), true, false);
        public static readonly IProperty OffsetX3IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(OffsetX3), true, false);
        public static readonly IProperty AngleX1IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(AngleX1), true, false);
        public static readonly IProperty AngleX2IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(AngleX2), true, false);
        public static readonly IProperty AngleX3IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(AngleX3), true, false);
        public static readonly IProperty ScaleX1IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(ScaleX1), true, false);
        public static readonly IProperty ScaleX2IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(ScaleX2), true, false);
        public static readonly IProperty ScaleX3IProperty = PropertyHelper.PropertyOf<TransformationD3ViewModel>(nameof(ScaleX3), true, false);

        // Offsets are lengths in metres and angles in radians, so their editors show them in the display qualities of their quantities.
        static TransformationD3ViewModel()
        {
            foreach (var offset in new[] { OffsetX1IProperty, OffsetX2IProperty, OffsetX3IProperty })
                AstraSW.Common.Metadata.Quality[offset.Metadata] = AstraSW.Physics.Qualities.SI.Base.Meter;
            foreach (var angle in new[] { AngleX1IProperty, AngleX2IProperty, AngleX3IProperty })
                AstraSW.Common.Metadata.Quality[angle.Metadata] = AstraSW.Physics.Qualities.SI.Derived.Radian;
        }

        private bool _showScaleEditor = true;
        private bool _showOffsetEditor = true;
        private bool _showRotationEditor = true;

        public bool ShowScaleEditor { get => _showScaleEditor; set { _showScaleEditor = value; OnPropertyChanged(nameof(ShowScaleEditor)); } }
        public bool ShowOffsetEditor { get => _showOffsetEditor; set { _showOffsetEditor = value; OnPropertyChanged(nameof(ShowOffsetEditor)); } }
        public bool ShowRotationEditor { get => _showRotationEditor; set { _showRotationEditor = value; OnPropertyChanged(nameof(ShowRotationEditor)); } }

        private TransformationD3 Current => Model ?? new TransformationD3();

        private void Edit(System.Action<TransformationD3> change)
        {
            var copy = (TransformationD3)Current.Clone();
            change(copy);
            Model = copy;
        }

        public double OffsetX1 { get => Current.Offset.X1; set => Edit(t => t.Offset = new Vector3(value, t.Offset.X2, t.Offset.X3)); }
        public double OffsetX2 { get => Current.Offset.X2; set => Edit(t => t.Offset = new Vector3(t.Offset.X1, value, t.Offset.X3)); }
        public double OffsetX3 { get => Current.Offset.X3; set => Edit(t => t.Offset = new Vector3(t.Offset.X1, t.Offset.X2, value)); }
        public double AngleX1 { get => Current.AngleX1; set => Edit(t => t.AngleX1 = value); }
        public double AngleX2 { get => Current.AngleX2; set => Edit(t => t.AngleX2 = value); }
        public double AngleX3 { get => Current.AngleX3; set => Edit(t => t.AngleX3 = value); }
        public double ScaleX1 { get => Current.Scale.X1; set => Edit(t => t.Scale = new Vector3(value, t.Scale.X2, t.Scale.X3)); }
        public double ScaleX2 { get => Current.Scale.X2; set => Edit(t => t.Scale = new Vector3(t.Scale.X1, value, t.Scale.X3)); }
        public double ScaleX3 { get => Current.Scale.X3; set => Edit(t => t.Scale = new Vector3(t.Scale.X1, t.Scale.X2, value)); }
    }
}
