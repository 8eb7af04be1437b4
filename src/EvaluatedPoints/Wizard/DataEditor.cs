/*
 * A WPF control that presents a wizard Data object through the Data dependency property. Its
 * default style is keyed to its own type, its width comes from GetWizardWidth capped at 800, and
 * it takes focus once loaded.
 */
namespace BuildingDesign.EvaluatedPoints.Wizard
{
    using System.Windows;
    using System.Windows.Controls;

    public class DataEditor : Control
    {
        public static readonly DependencyProperty DataProperty;

        static DataEditor()
        {
            DataProperty = DependencyProperty.Register( "Data", typeof( Data ), typeof( DataEditor ) );

            DefaultStyleKeyProperty.OverrideMetadata( typeof( DataEditor ), new FrameworkPropertyMetadata( typeof( DataEditor ) ) );
        }

        public DataEditor()
        {
            IsTabStop = false;
            Width = DataEditor.GetWizardWidth(800);

            Loaded += OnLoaded;
        }

        public Data Data
        {
            get { return GetValue( DataProperty ) as Data; }
            set { SetValue( DataProperty, value ); }
        }

        /// <summary>
        /// Returns 95% of the primary screen width, capped at maxWidth. With the constructor's cap
        /// of 800, a 1920 screen gives 1824 and then 800, while an 800 screen gives 760.
        /// </summary>
        public static double GetWizardWidth( double maxWidth = 1200 )
        {
            var width = SystemParameters.PrimaryScreenWidth;
            var renderWidth = 0.95 * width;

            if( renderWidth <= maxWidth )
                return renderWidth;

            return maxWidth;
        }

        void OnLoaded( object sender, RoutedEventArgs e )
        {
            Focus();
        }
    }
}
