/*
 * Edits a number held as a string. Up and down commands, the Up and Down keys or the template's
 * repeat buttons add or subtract Step, and Return commits the typed text. When the template is
 * applied, the step is taken from an enclosing qualified editor's quantity, and the buttons are
 * hidden if it comes out as zero. Every change goes through the template's text box: its Text is
 * written, then its TextValue binding is pushed to the source explicitly.
 */
using System.Windows.Controls;
using System.Windows;
using AstraSW.UI.WPF;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AstraSW.Common.Qualities;
using AstraSW.Physics.Qualities;
using AstraSW.Common;

namespace BuildingDesign
{
    public class UpDownDoubleEditor : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(UpDownDoubleEditor),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(double), typeof(UpDownDoubleEditor),
            new PropertyMetadata(0.0));

        /// <summary>
        /// Set in OnApplyTemplate; AddDifference and UpdateBinding use it, so they need the
        /// template to have been applied.
        /// </summary>
        private TextBoxWithDefaultValue _textBox;

        static UpDownDoubleEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownDoubleEditor), new FrameworkPropertyMetadata(typeof(UpDownDoubleEditor)));
        }

        public UpDownDoubleEditor()
        {
            CommandBindings.Add(new CommandBinding(CommandHelper.UpCommand, OnUp));
            CommandBindings.Add(new CommandBinding(CommandHelper.DownCommand, OnDown));
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        /// <summary>
        /// Example: inside a QualifiedDoubleEditor whose quality is a length, the step becomes 25
        /// even if Step was set, while a quality of any other quantity yields 0 and hides both
        /// buttons. With no such parent, or a quality that isn't IQuality&lt;double&gt;, the Step
        /// property value is kept.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _textBox = AstraSW.UI.WPF.Helper.FindChild<TextBoxWithDefaultValue>(this, false);
            _textBox.PreviewKeyDown += OnTextBoxKeyDown;

            double step = Step;

            var qualifiedEditor = AstraSW.UI.WPF.Helper.FindParent<QualifiedDoubleEditor>(_textBox, false);
            if (qualifiedEditor != null)
            {
                var quality = qualifiedEditor.PlainValueQuality as IQuality<double>;

                if (quality != null)
                {
                    step = GetDifference(quality);
                }

                
            }
            if (step == 0)
            {
                var repeatButton = AstraSW.UI.WPF.Helper.FindChild(this, "_upButton") as RepeatButton;
                repeatButton.Visibility = Visibility.Collapsed;
                repeatButton = AstraSW.UI.WPF.Helper.FindChild(this, "_downButton") as RepeatButton;
                repeatButton.Visibility = Visibility.Collapsed;
                _textBox.Padding = new Thickness();
            }
            else
            {
                // Writing the derived value back lets OnUp, OnDown and the arrow keys use it.
                Step = step;
            }
            
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Return)
            {
                UpdateBinding();
                e.Handled = true;
            }
        }

        private void OnUp(object sender, ExecutedRoutedEventArgs e)
        {
            AddDifference(Step);
        }

        private void OnDown(object sender, ExecutedRoutedEventArgs e)
        {
            AddDifference(-Step);
        }

        /// <summary>
        /// Attached to PreviewKeyDown, so this runs before the text box itself handles Up, Down or
        /// Return.
        /// </summary>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                AddDifference(Step);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                AddDifference(-Step);
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                UpdateBinding();
                e.Handled = true;
            }
        }

        private double GetDifference(IQuality<double> quality)
        {
            //Lengths are modified by 25 mm
            if (quality.Context == Quantities.Length) return 25; //mm

            //Angle by 10°
            if (quality.Context == Quantities.PlaneAngle) return 10; //°

            return 0;
        }

        /// <summary>
        /// Reads the bound Value, not the text being typed. Example: Value "100" with difference 25
        /// puts "125" in the box and pushes it to the source. A Value that doesn't parse leaves
        /// everything unchanged.
        /// </summary>
        private void AddDifference(double difference)
        {
            double value;
            if (double.TryParse(Value, out value))
            {
                _textBox.Text = (value + difference).ToString();
                UpdateBinding();
            }
        }

        /// <summary>
        /// Pushes the text box's TextValue to its binding source; nothing happens when
        /// TextValueProperty has no binding.
        /// </summary>
        private void UpdateBinding()
        {
            var be = _textBox.GetBindingExpression(TextBoxWithDefaultValue.TextValueProperty);
            if (be != null) be.UpdateSource();
        }



    }
}
