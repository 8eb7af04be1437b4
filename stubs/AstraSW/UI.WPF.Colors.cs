// Stand-in for the absent vendor framework: the colour editors and the converter between the framework's colours and WPF colours.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AstraSW.Common.Colors;

namespace AstraSW.UI.WPF.Colors
{
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorPicker), new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty DropDownModeProperty = DependencyProperty.Register("DropDownMode", typeof(bool), typeof(ColorPicker), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowAlphaEditorProperty = DependencyProperty.Register("ShowAlphaEditor", typeof(bool), typeof(ColorPicker), new PropertyMetadata(true));
    }

    public class ColorPad : Control
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorPad), new PropertyMetadata(System.Windows.Media.Colors.Black));
    }

    public class ColorConverter : IValueConverter
    {
        public static readonly ColorConverter Instance = new ColorConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = value as IColor;
            return color == null ? (object)System.Windows.Media.Colors.Transparent : Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (Color)value;
            return new ColorSRGB(color.A, color.R, color.G, color.B);
        }
    }
}
