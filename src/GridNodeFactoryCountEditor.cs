/*
 * A WPF control whose two commands ask a GridNodeOnSurfaceFactory to recompute its step from its
 * count, once with padding and once without. The static constructor gives the control its own
 * default style key, the instance constructor binds both commands, and DepthCount is passed as the
 * first argument of ComputeStepFromCount.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Converters;
using AstraSW.UI.WPF.InputViews;

using AstraSW.Modelling.Scene.Nodes;

namespace BuildingDesign
{
    public class GridNodeFactoryCountEditor : Control
    {
        //# SIC Need to declare the commands expected to be part of the view

        public static readonly DependencyProperty DepthCountProperty = 
            DependencyProperty.Register("DepthCount", typeof(bool), typeof(GridNodeFactoryCountEditor), new PropertyMetadata(false));

        public static readonly RoutedUICommandEx RecomputeStepCommand =
            new RoutedUICommandEx(Properties.Resources.RecomputeStep, null, "RecomputeStep", typeof(GridNodeFactoryCountEditor));

        public static readonly RoutedUICommandEx RecomputeStepPaddingCommand =
            new RoutedUICommandEx(Properties.Resources.RecomputeStepPadding, null, "RecomputeStepPadding", typeof(GridNodeFactoryCountEditor));

        #region Class constructor
        static GridNodeFactoryCountEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GridNodeFactoryCountEditor), new FrameworkPropertyMetadata(typeof(GridNodeFactoryCountEditor)));
        }
        #endregion 

        #region Constructors
        public GridNodeFactoryCountEditor()
        {
            CommandBindings.Add(new CommandBinding(RecomputeStepCommand, OnRecomputeStep));
            CommandBindings.Add(new CommandBinding(RecomputeStepPaddingCommand, OnRecomputeStepPadding));
        }
        #endregion

        #region DepthCount
        /// <summary>
        /// Defaults to false, as registered in DepthCountProperty, and is read at the moment each
        /// command runs.
        /// </summary>
        public bool DepthCount
        {
            get { return (bool)GetValue(DepthCountProperty); }
            set { SetValue(DepthCountProperty, value); }
        }
        #endregion
        
        #region Recompute step commands
        /// <summary>
        /// The factory comes from the Tag of the button that raised the command, so the command
        /// source must be a Button whose Tag holds a GridNodeOnSurfaceFactory; otherwise a
        /// NullReferenceException follows.
        /// </summary>
        private void OnRecomputeStep(object sender, ExecutedRoutedEventArgs e)
        {
            GridNodeOnSurfaceFactory factory = ((e.Source as Button).Tag as GridNodeOnSurfaceFactory);
            factory.ComputeStepFromCount(DepthCount, false);
        }

        /// <summary>
        /// Same as OnRecomputeStep except that it passes true as the second argument, which gives
        /// the padding variant.
        /// </summary>
        private void OnRecomputeStepPadding(object sender, ExecutedRoutedEventArgs e)
        {
            GridNodeOnSurfaceFactory factory = ((e.Source as Button).Tag as GridNodeOnSurfaceFactory);
            factory.ComputeStepFromCount(DepthCount, true);
        }
        #endregion
    }
}
