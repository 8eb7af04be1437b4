/*
 * A WPF control whose two commands ask a GridNodeOnSurfaceFactory to recompute its count from its
 * step, once with padding and once without. The static constructor gives the control its own
 * default style key, the instance constructor binds both commands, and DepthStep is passed as the
 * first argument of ComputeCountFromStep.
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
    public class GridNodeFactoryStepEditor : Control
    {
        //# SIC Need to declare the commands expected to be part of the view

        public static readonly DependencyProperty DepthStepProperty = 
            DependencyProperty.Register("DepthStep", typeof(bool), typeof(GridNodeFactoryStepEditor), new PropertyMetadata(false));

        public static readonly RoutedUICommandEx RecomputeCountCommand =
            new RoutedUICommandEx(Properties.Resources.RecomputeCount, null, "RecomputeCount", typeof(GridNodeFactoryStepEditor));

        public static readonly RoutedUICommandEx RecomputeCountPaddingCommand =
            new RoutedUICommandEx(Properties.Resources.RecomputeCountPadding, null, "RecomputeCountPadding", typeof(GridNodeFactoryStepEditor));

        #region Class constructor
        static GridNodeFactoryStepEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GridNodeFactoryStepEditor), new FrameworkPropertyMetadata(typeof(GridNodeFactoryStepEditor)));
        }
        #endregion 

        #region Constructors
        public GridNodeFactoryStepEditor()
        {
            CommandBindings.Add(new CommandBinding(RecomputeCountCommand, OnRecomputeCount));
            CommandBindings.Add(new CommandBinding(RecomputeCountPaddingCommand, OnRecomputeCountPadding));
        }
        #endregion

        #region DepthStep
        /// <summary>
        /// Defaults to false, as registered in DepthStepProperty, and is read at the moment each
        /// command runs.
        /// </summary>
        public bool DepthStep
        {
            get { return (bool)GetValue(DepthStepProperty); }
            set { SetValue(DepthStepProperty, value); }
        }
        #endregion

        #region Recompute step commands
        /// <summary>
        /// The factory comes from the Tag of the button that raised the command, so the command
        /// source must be a Button whose Tag holds a GridNodeOnSurfaceFactory; otherwise a
        /// NullReferenceException follows.
        /// </summary>
        private void OnRecomputeCount(object sender, ExecutedRoutedEventArgs e)
        {
            GridNodeOnSurfaceFactory factory = ((e.Source as Button).Tag as GridNodeOnSurfaceFactory);
            factory.ComputeCountFromStep(DepthStep, false);
        }

        /// <summary>
        /// Same as OnRecomputeCount except that it passes true as the second argument, which gives
        /// the padding variant.
        /// </summary>
        private void OnRecomputeCountPadding(object sender, ExecutedRoutedEventArgs e)
        {
            GridNodeOnSurfaceFactory factory = ((e.Source as Button).Tag as GridNodeOnSurfaceFactory);
            factory.ComputeCountFromStep(DepthStep, true);
        }
        #endregion
    }
}
