using AstraSW.Math.LinearAlgebra;
using AstraSW.UI.WPF;

namespace BuildingDesign.CAD
{
    /// <summary>
    /// Represent the extended <see cref="System.Windows.Controls.Control">Control</see> that can be used for getting points from CAD application.
    /// </summary>
    public class CADPointsEditor : System.Windows.Controls.Control
    {
        #region public static Properties

        /// <summary>
        /// Indentifies <see cref="GetCADPointsCommand" />.
        /// </summary>
        public static readonly AstraSW.UI.WPF.RoutedUICommandEx GetCADPointsCommand = new AstraSW.UI.WPF.RoutedUICommandEx(BuildingDesign.CAD.Properties.Resources.GetPointsFromCAD, null, "GetCADPoints", typeof(CADPointsEditor));

        /// <summary>
        /// Identifies the CADEndCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CADEndCommandProperty = System.Windows.DependencyProperty.Register("CADEndCommand", typeof(bool), typeof(CADPointsEditor), new System.Windows.PropertyMetadata(false));

        /// <summary>
        /// Identifies <see cref="CADPointsGetType" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CADPointsGetTypeProperty = System.Windows.DependencyProperty.Register("CADPointsGetType", typeof(CADPointsGetTypes), typeof(CADPointsEditor), new System.Windows.PropertyMetadata(CADPointsGetTypes.SinglePoint));

        /// <summary>
        /// Identifies <see cref="AutoGetPoints" /> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AutoGetPointsProperty = System.Windows.DependencyProperty.Register("AutoGetPoints", typeof(bool), typeof(CADPointsEditor), new System.Windows.PropertyMetadata(true));
        #endregion
        #region public Properties

        #region CADPointsGetType

        /// <summary>
        /// Gets or sets <see cref="CADPointsGetTypes" />, which specifies how the points will be retrieved from CAD.
        /// </summary>
        /// <value>
        /// A <see cref="CADPointsGetTypes" /> value, which specifies how the points will be retrieved from CAD.
        /// </value>
        public CADPointsGetTypes CADPointsGetType
        {
            get
            {
                return (CADPointsGetTypes)GetValue(CADPointsGetTypeProperty);
            }
            set
            {
                SetValue(CADPointsGetTypeProperty, value);
            }
        }
        #endregion
        #region AutoGetPoints

        /// <summary>
        /// Gets or sets a value indicating whether to automatically run the command for points retrieval from CAD, when the control is used.
        /// </summary>
        /// <value>
        /// <see langword="true" />, if points are automatically retrieved; otherwise <see langword="false" />. The default value is <see langword="true" />.
        /// </value>
        public bool AutoGetPoints
        {
            get
            {
                return (bool)GetValue(AutoGetPointsProperty);
            }
            set
            {
                SetValue(AutoGetPointsProperty, value);
            }
        }
        #endregion
        #endregion
        #region Methods

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="CADPointsEditor" /> class.
        /// </summary>
        static CADPointsEditor()
        {
            // Looks up the default style keyed by this type, which must supply a ValueControl in
            // its template for points to be stored.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CADPointsEditor), new System.Windows.FrameworkPropertyMetadata(typeof(CADPointsEditor)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CADPointsEditor" /> class.
        /// </summary>
        public CADPointsEditor()
        {
            CommandBindings.Add(new System.Windows.Input.CommandBinding(GetCADPointsCommand, OnGetPoints));
            Loaded += OnLoaded;
        }
        #endregion

        #region OnApplyTemplate

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. Finds the value control within the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _valueControl = this.FindChild<AstraSW.UI.WPF.ValueControl>();
        }
        #endregion

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unsubscribes on the first load so points are requested automatically only once, even
            // if the control is loaded again.
            Loaded -= OnLoaded;
            // Points are requested automatically only when the template supplied a value control
            // that has no value yet, so an existing value is never overwritten.
            if (_valueControl != null && _valueControl.Value == null && AutoGetPoints )
            {
                GetCADPointsCommand.Execute(false, this);
            }
        }
        private void OnGetPoints(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // If the CAD application cannot be attached, the command ends without touching the
            // current value.
            if (!CADProvider.Instance.TryAttach(true))
            {
                return;
            }
            BuildingDesign.CAD.ICADInterop interop = CADProvider.Instance.ActiveInterop;
            interop.FocusCad();
            switch (CADPointsGetType)
            {
                case CADPointsGetTypes.TwoCorners:
                {
                    OnNewPointsCollection(interop.GetTwoCorners());
                    break;
                }
                case CADPointsGetTypes.SinglePoint:
                {
                    OnNewPointsCollection(interop.GetPoint());
                    break;
                }
                case CADPointsGetTypes.Polyline:
                {
                    // Polyline points arrive through a callback, so the result may come after this
                    // method has returned.
                    interop.GetPoints(OnNewPointsCollection);
                    break;
                }
            }
        }
        private void OnNewPointsCollection(System.Collections.Generic.IList<Vector3> points)
        {
            // The CAD results can come from another thread, so the value is set on the control's
            // UI thread.
            this.Dispatcher.BeginInvoke(new System.Action<System.Collections.Generic.IList<Vector3>>(SetPoints), points);
        }
        private void SetPoints(System.Collections.Generic.IList<Vector3> points)
        {
            System.Windows.Window window = System.Windows.Window.GetWindow(this);
            // When Activate fails because the CAD application holds the foreground, briefly making
            // the window topmost brings it back in front.
            if (window != null && !window.Activate())
            {
                window.Topmost = true;
                window.Activate();
                window.Topmost = false;
            }
            if (points == null)
            {
                // A null result clears the value, so a cancelled pick removes the earlier points.
                _valueControl.Value = null;
            }
            else if (CADPointsGetType == CADPointsGetTypes.Polyline)
            {
                // A polyline is wrapped in a change-notifying list; the other types are copied
                // to an array.
                _valueControl.Value = new AstraSW.Common.Collections.NotifyChangeList<Vector3>(points, false);
            }
            else
            {
                _valueControl.Value = System.Linq.Enumerable.ToArray(points);
            }
            // Detach runs only after points are received, and never when attaching failed.
            CADProvider.Instance.Detach();
        }
        #endregion
        #region Fields

        /// <summary>
        /// References the value control we have found when applying template.
        /// </summary>
        private AstraSW.UI.WPF.ValueControl _valueControl;
        #endregion
    }
}
