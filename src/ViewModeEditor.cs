/*
 * A WPF control with no appearance of its own that exposes a single ViewMode3D dependency
 * property, and its look comes from a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;
using BuildingDesign.Project.ViewMode;

namespace BuildingDesign
{
    public class ViewModeEditor : Control
    {
        static ViewModeEditor()
        {
            // Without this override, WPF would not look for a theme style keyed to ViewModeEditor.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewModeEditor),
                new FrameworkPropertyMetadata(typeof(ViewModeEditor)));
        }

        /// <summary>
        /// Defaults to null until a ViewMode3D is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register("ViewMode",
                                                                                                 typeof (ViewMode3D),
                                                                                                 typeof (ViewModeEditor),
                                                                                                 new UIPropertyMetadata(null));

        public ViewMode3D ViewMode
        {
            get { return (ViewMode3D) GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }
    }
}
