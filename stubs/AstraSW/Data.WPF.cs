// Stand-in for the absent vendor framework: data editing for WPF (e-mail and multi-culture validation, password editor, background work with a progress window).
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AstraSW.Common;

namespace AstraSW.Data.WPF
{
    public class EmailValidationRule : ValidationRule
    {
        public static readonly EmailValidationRule Instance = new EmailValidationRule();
        private static readonly Regex Pattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.CultureInvariant);

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value == null ? null : value.ToString();
            return text != null && Pattern.IsMatch(text.Trim()) ? ValidationResult.ValidResult : new ValidationResult(false, "The value is not a valid e-mail address.");
        }
    }

    public class MultiCultureStringValidationRule : ValidationRule
    {
        public static readonly MultiCultureStringValidationRule NonEmptyValueValidation = new MultiCultureStringValidationRule();

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var multiCulture = value as IMultiCulture<string>;
            bool empty = multiCulture != null
                ? string.IsNullOrWhiteSpace(multiCulture.Invariant) && string.IsNullOrWhiteSpace(multiCulture.Current)
                : string.IsNullOrWhiteSpace(value as string);
            return empty ? new ValidationResult(false, "The value must not be empty.") : ValidationResult.ValidResult;
        }
    }

    public class PasswordEditor : ContentControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty HashFunctionProperty = DependencyProperty.Register("HashFunction", typeof(Func<string, string>), typeof(PasswordEditor), new PropertyMetadata(null));

        private readonly PasswordBox _box = new PasswordBox();

        public PasswordEditor()
        {
            _box.PasswordChanged += OnPasswordChanged;
            Content = _box;
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public Func<string, string> HashFunction
        {
            get { return (Func<string, string>)GetValue(HashFunctionProperty); }
            set { SetValue(HashFunctionProperty, value); }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var hash = HashFunction;
            var typed = _box.Password;
            SetCurrentValue(PasswordProperty, hash == null || string.IsNullOrEmpty(typed) ? typed : hash(typed));
        }
    }

    public static class Helper
    {
        public static TResult DoAsync<TResult, TWindow>(Func<TResult> work, int delay, string title, DataTemplate contentTemplate) where TWindow : Window, new()
        {
            var task = Task.Run(work);
            if (!task.Wait(System.Math.Max(delay, 0)))
            {
                var window = new TWindow
                {
                    Title = title ?? string.Empty,
                    ContentTemplate = contentTemplate,
                    Content = title,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = false,
                };
                var owner = AstraSW.UI.WPF.Helper.GetCurrentWindow();
                if (owner != null && owner.IsVisible)
                    window.Owner = owner;
                task.ContinueWith(t => window.Close(), TaskScheduler.FromCurrentSynchronizationContext());
                if (!task.IsCompleted)
                    window.ShowDialog();
            }
            return task.GetAwaiter().GetResult();
        }
    }
}
