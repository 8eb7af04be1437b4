// Stand-in for the absent vendor framework: WPF helper methods (visual tree search, focus, templates, windows, popups, styles, resources).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using AstraSW.Common.XML;
using AstraSW.UI.WPF.PropertyDefinitions;

namespace AstraSW.UI.WPF
{
    public static class Helper
    {
        public static T FindChild<T>(this DependencyObject element, bool alsoCheckSelf = false) where T : class
        {
            return FindChild(element, c => c is T, alsoCheckSelf) as T;
        }

        public static DependencyObject FindChild(this DependencyObject element, string name, Type type = null)
        {
            return FindChild(element, c => c is FrameworkElement && ((FrameworkElement)c).Name == name && (type == null || type.IsInstanceOfType(c)), false);
        }

        public static DependencyObject FindChild(this DependencyObject element, Predicate<DependencyObject> predicate, bool alsoCheckSelf = false)
        {
            if (element == null)
                return null;
            if (alsoCheckSelf && predicate(element))
                return element;
            foreach (var child in Children(element))
            {
                var found = FindChild(child, predicate, true);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static T FindParent<T>(this DependencyObject element, bool alsoCheckSelf = false) where T : class
        {
            var current = alsoCheckSelf ? element : Parent(element);
            while (current != null)
            {
                var result = current as T;
                if (result != null)
                    return result;
                current = Parent(current);
            }
            return null;
        }

        public static bool FocusChild<T>(DependencyObject element) where T : UIElement
        {
            var child = FindChild<T>(element, true);
            return child != null && child.Focus();
        }

        public static bool FocusChild(DependencyObject element, string name)
        {
            var child = FindChild(element, name) as UIElement;
            return child != null && child.Focus();
        }

        public static DataTemplate CreateTemplate<T>() where T : DependencyObject
        {
            return new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(T)) };
        }

        public static DataTemplate CreateTemplate<T>(DependencyProperty property, BindingBase binding) where T : DependencyObject
        {
            var factory = new FrameworkElementFactory(typeof(T));
            factory.SetBinding(property, binding);
            return new DataTemplate { VisualTree = factory };
        }

        public static DataTemplate CreateTemplate<T>(DependencyProperty property, string path) where T : DependencyObject
        {
            return CreateTemplate<T>(property, new Binding(path));
        }

        public static DataTemplate CreatePropertiesControlEditorTemplate(bool showGroups, bool isReadOnly)
        {
            var template = CreateTemplate<PropertiesControl>(ValueControl.ValueProperty, ValueControl.ViewerBinding);
            template.VisualTree.SetBinding(PropertiesControl.ValuePropertiesProperty, new Binding("AvailableProperties") { Mode = BindingMode.OneWay });
            template.VisualTree.SetValue(PropertiesControl.ShowGroupsProperty, showGroups);
            template.VisualTree.SetValue(ValueControl.IsReadOnlyProperty, isReadOnly);
            return template;
        }

        public static void Add(ResourceDictionary resources, DataTemplate template, object context = null, params Type[] types)
        {
            if (context == null)
            {
                if (types.Length == 0)
                    resources[new DataTemplateKey(template.DataType)] = template;
                foreach (var type in types)
                    resources[new DataTemplateKey(type)] = template;
                return;
            }
            foreach (var type in types.Length == 0 ? new[] { (Type)template.DataType } : types)
                resources[ValueControl.TemplateKey(context, type)] = template;
        }

        public static T CreateWindow<T>(object content, string title, ImageSource icon = null, Window owner = null, Style style = null, bool setOwner = true, double width = 0, double height = 0,
            ResizeMode resizeMode = ResizeMode.CanResize, WindowStyle windowStyle = WindowStyle.SingleBorderWindow, SizeToContent sizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation startupLocation = WindowStartupLocation.CenterOwner) where T : Window, new()
        {
            var window = new T
            {
                Content = content,
                Title = title ?? string.Empty,
                ResizeMode = resizeMode,
                WindowStyle = windowStyle,
                SizeToContent = sizeToContent,
                WindowStartupLocation = startupLocation,
                ShowInTaskbar = false,
            };
            if (icon != null)
                window.Icon = icon;
            if (style != null)
                window.Style = style;
            if (width > 0)
                window.Width = width;
            if (height > 0)
                window.Height = height;
            var ownerWindow = owner ?? (setOwner ? GetCurrentWindow() : null);
            if (ownerWindow != null && !ReferenceEquals(ownerWindow, window) && ownerWindow.IsVisible)
                window.Owner = ownerWindow;
            return window;
        }

        public static Window GetCurrentWindow()
        {
            var application = Application.Current;
            if (application == null)
                return null;
            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
        }

        public static Rect GetScreenBounds(Window window)
        {
            return SystemParameters.WorkArea;
        }

        public static Popup ToPopup(this UIElement child, UIElement placementTarget = null, bool open = false, Brush background = null, bool allowTransparency = false, bool autoClose = true, bool focusable = true)
        {
            var content = child;
            if (background != null)
                content = new Border { Background = background, Child = child };
            var popup = new Popup
            {
                Child = content,
                PlacementTarget = placementTarget,
                AllowsTransparency = allowTransparency,
                StaysOpen = !autoClose,
                Focusable = focusable,
            };
            if (open)
                popup.IsOpen = true;
            return popup;
        }

        public static Style BaseOn(this Style style, Style other, bool copyTriggers)
        {
            var result = new Style(style.TargetType, style);
            foreach (var setter in other.Setters)
                result.Setters.Add(setter);
            if (copyTriggers)
                foreach (var trigger in other.Triggers)
                    result.Triggers.Add(trigger);
            return result;
        }

        public static Thickness Multiple(this Thickness thickness, double factor)
        {
            return new Thickness(thickness.Left * factor, thickness.Top * factor, thickness.Right * factor, thickness.Bottom * factor);
        }

        public static object LoadTemplatedContentWithBindings(DataTemplate template, object data, bool updateBindings)
        {
            var content = template.LoadContent();
            var element = content as FrameworkElement;
            if (element != null)
                element.DataContext = data;
            var contentElement = content as FrameworkContentElement;
            if (contentElement != null)
                contentElement.DataContext = data;
            if (updateBindings)
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.DataBind, new Action(() => { }));
            return content;
        }

        public static void AskToSendReportEmail(string message)
        {
            var question = message + Environment.NewLine + Environment.NewLine + "Send an error report by e-mail?";
            if (MessageBox.Show(question, ApplicationInfo.Instance.Name, MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
                return;
            var subject = Uri.EscapeDataString(ApplicationInfo.Instance.Name + " error report");
            var body = Uri.EscapeDataString(message + Environment.NewLine + string.Join(Environment.NewLine, ApplicationLog.Instance.Entries));
            Process.Start(new ProcessStartInfo("mailto:?subject=" + subject + "&body=" + body) { UseShellExecute = true });
        }

        public static void AddXMLActivators(IReader reader)
        {
        }

        public static void AddXMLSerializators(IWriter writer)
        {
        }

        private static IEnumerable<DependencyObject> Children(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                int count = VisualTreeHelper.GetChildrenCount(element);
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                        yield return VisualTreeHelper.GetChild(element, i);
                    yield break;
                }
            }
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
                yield return child;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            if (element == null)
                return null;
            DependencyObject parent = null;
            if (element is Visual || element is Visual3D)
                parent = VisualTreeHelper.GetParent(element);
            if (parent == null)
                parent = LogicalTreeHelper.GetParent(element);
            if (parent == null)
            {
                var frameworkElement = element as FrameworkElement;
                if (frameworkElement != null)
                    parent = frameworkElement.TemplatedParent;
            }
            return parent;
        }
    }
}
