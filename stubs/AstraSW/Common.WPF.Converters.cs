// Stand-in for the absent vendor framework: value converters (bool inversion and text, culture names, delegates, enum texts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace AstraSW.Common.WPF.Converters
{
    public class BoolInvertConverter : IValueConverter
    {
        public static readonly BoolInvertConverter Instance = new BoolInvertConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool ? (object)!(bool)value : Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }

    public class BoolToTextConverter : IValueConverter
    {
        public static readonly BoolToTextConverter Instance = new BoolToTextConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return string.Empty;
            return (bool)value ? "Yes" : "No";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == "Yes")
                return true;
            if (text == "No")
                return false;
            return Binding.DoNothing;
        }
    }

    public class CultureToNameConverter : IValueConverter
    {
        public static readonly CultureToNameConverter DisplayNameInstance = new CultureToNameConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var info = value as CultureInfo;
            return info == null ? value : info.DisplayName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;
            return CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.DisplayName == name) ?? Binding.DoNothing;
        }
    }

    public class DelegateConverter : IValueConverter
    {
        private readonly Func<object, object> _convert;
        private readonly Func<object, object> _convertBack;

        public DelegateConverter(Func<object, object> convert, Func<object, object> convertBack = null)
        {
            _convert = convert;
            _convertBack = convertBack;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _convert == null ? value : _convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _convertBack == null ? Binding.DoNothing : _convertBack(value);
        }
    }

    public class EnumToTextConverter : IValueConverter
    {
        private readonly IDictionary<Enum, string> _texts;

        public EnumToTextConverter(IDictionary<Enum, string> texts)
        {
            _texts = texts;
        }

        public static EnumToTextConverter Create<T>(string[] texts) where T : struct
        {
            var values = Enum.GetValues(typeof(T)).Cast<Enum>().ToArray();
            var map = new Dictionary<Enum, string>();
            for (int i = 0; i < values.Length && i < texts.Length; i++)
                map[values[i]] = texts[i];
            return new EnumToTextConverter(map);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text;
            return value is Enum && _texts.TryGetValue((Enum)value, out text) ? text : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            var pair = _texts.FirstOrDefault(p => p.Value == text);
            return pair.Key ?? Binding.DoNothing;
        }
    }
}
