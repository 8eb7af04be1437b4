/*
 * A templated control that offers two commands, center and minimize, acting on the padding of a
 * GridNodeOnSurfaceFactory. The factory is taken from the Tag of the Button that raised the
 * command, and the current FrontPadding value is passed along to the factory call. The command
 * bindings are added per instance in the constructor, so commands raised by buttons inside this
 * control's template are handled by that instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AstraSW.UI.WPF;

namespace BuildingDesign
{
    public class GridNodeFactoryPaddingEditor : Control
    {
        #region Fields ----------------------------------------------------------------------------
        #endregion

        #region Events ----------------------------------------------------------------------------

        /// <summary>
        /// Defaults to false, so commands pass false unless the template or a binding sets it.
        /// </summary>
        public static readonly DependencyProperty FrontPaddingProperty
            = DependencyProperty.Register("FrontPadding", typeof(bool), typeof(GridNodeFactoryPaddingEditor), new  PropertyMetadata(false));

        /// <summary>
        /// Static commands shared by all instances; each one's display text comes from the resource
        /// strings.
        /// </summary>
        public static readonly RoutedUICommandEx CenterPaddingCommand =
            new RoutedUICommandEx(Properties.Resources.CenterPadding, null, "CenterPadding", typeof(GridNodeFactoryPaddingEditor));

        public static readonly RoutedUICommandEx MinimizePaddingCommand =
            new RoutedUICommandEx(Properties.Resources.MinimizePadding, null, "MinimizePadding", typeof(GridNodeFactoryPaddingEditor));

        #endregion

        #region Dependency Properties -------------------------------------------------------------

        public bool FrontPadding
        {
            get { return (bool)GetValue(FrontPaddingProperty); }
            set { SetValue(FrontPaddingProperty, value); }
        }
        #endregion

        #region Methods ---------------------------------------------------------------------------

        static GridNodeFactoryPaddingEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridNodeFactoryPaddingEditor), new FrameworkPropertyMetadata(typeof(GridNodeFactoryPaddingEditor)));
        }

        public GridNodeFactoryPaddingEditor()
        {
            // The bindings live on the control, so executed events routed up from its template's
            // buttons end here.
            CommandBindings.Add(new CommandBinding(CenterPaddingCommand, OnCenterPadding));
            CommandBindings.Add(new CommandBinding(MinimizePaddingCommand, OnMinimizePadding));
        }

        void OnCenterPadding(object sender, ExecutedRoutedEventArgs e)
        {
            // The command source is expected to be a Button whose Tag holds the factory to adjust.
            GridNodeOnSurfaceFactory f = (e.Source as Button).Tag as GridNodeOnSurfaceFactory;
            f.CenterPadding(FrontPadding);

        }

        void OnMinimizePadding(object sender, ExecutedRoutedEventArgs e)
        {
            GridNodeOnSurfaceFactory f = (e.Source as Button).Tag as GridNodeOnSurfaceFactory;
            // Same lookup as centering; only the factory method called differs.
            f.MinimizePadding(FrontPadding);
        }
        #endregion
    }
}
