/*
 * A templated control that lets the user pick the kind of evaluated point value from a combo box
 * that lists the factories registered for IEvaluatedPointValue. A factory and a value are matched
 * by comparing the factory's Name with the value's Id. OnApplyTemplate locates the combo box,
 * fills it and selects the factory of the current value. Picking a different factory creates a
 * fresh value and stores it in EvaluatedPointValue. Values set from outside are mirrored into the
 * combo box by the property-changed callback, so the two directions feed each other and are kept
 * from looping by the Id comparison.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using AstraSW.Common.Factories;
using BuildingDesign.EvaluatedPoints;
using AstraSW.UI.WPF;

namespace BuildingDesign
{
    public class EvaluatedPointValueEditor : Control
    {
        #region Fields ----------------------------------------------------------------------------
        /// <summary>
        /// The combo box of the applied template; it is null until OnApplyTemplate runs.
        /// </summary>
        ComboBox _combobox;

        #endregion

        #region Events ----------------------------------------------------------------------------
        public static readonly
            DependencyProperty EvaluatedPointValueProperty
                = DependencyProperty.Register("EvaluatedPointValue",
                                              typeof(IEvaluatedPointValue),
                                              typeof(EvaluatedPointValueEditor),
                                              new PropertyMetadata(new PropertyChangedCallback(OnEvaluatedPointValueChanged))
                                              );



        #endregion

        #region Dependency Properties -------------------------------------------------------------

        public IEvaluatedPointValue EvaluatedPointValue
        {
            get { return (IEvaluatedPointValue)GetValue(EvaluatedPointValueProperty); }
            set { SetValue(EvaluatedPointValueProperty, value); }
        }
        #endregion

        #region Methods ---------------------------------------------------------------------------
        static EvaluatedPointValueEditor()
        {
            // Points the default style key at this type so the theme style, whose template must
            // contain a ComboBox, is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EvaluatedPointValueEditor), new FrameworkPropertyMetadata(typeof(EvaluatedPointValueEditor)));
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _combobox = AstraSW.UI.WPF.Helper.FindChild<ComboBox>(this);
            IEnumerable<IFactory> list = AstraSW.Common.Factories.FactoryProvider.Instance.FactoriesFor(typeof(IEvaluatedPointValue));
            _combobox.ItemsSource = list;
            // With a null EvaluatedPointValue the predicate fails for every factory, so
            // FirstOrDefault yields null and nothing is selected.
            _combobox.SelectedItem = list.FirstOrDefault(i => EvaluatedPointValue != null && i.Name.Equals(EvaluatedPointValue.Id));
            // The handler is attached only after the initial selection, so showing the current
            // value does not create a new one.
            _combobox.SelectionChanged += OnComboBoxSelectionChanged;
        }

        void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                IFactory<IEvaluatedPointValue> factory = e.AddedItems[0] as IFactory<IEvaluatedPointValue>;
                // A new value is created only when the chosen factory's Name differs from the
                // current value's Id. When the callback below selects the matching item, this
                // comparison keeps the existing value and its settings instead of replacing them.
                if (EvaluatedPointValue == null || (EvaluatedPointValue != null && !factory.Name.Equals(EvaluatedPointValue.Id)))
                {
                    // Setting the property runs OnEvaluatedPointValueChanged, which selects the
                    // same factory again; the Id check above then stops the round trip.
                    EvaluatedPointValue = factory.CreateObject();
                }
            }

        }

        static void OnEvaluatedPointValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EvaluatedPointValueEditor editor = d as EvaluatedPointValueEditor;
            IEvaluatedPointValue value = e.NewValue as IEvaluatedPointValue;
            // Before the template is applied there is no combo box yet; OnApplyTemplate selects
            // the value then.
            if (editor._combobox == null)
                return;
            if (value == null)
            {
                // Clearing the selection raises SelectionChanged with no added items, which the
                // handler ignores.
                editor._combobox.SelectedIndex = -1;
                return;
            }
            IEnumerable<IFactory> list = editor._combobox.ItemsSource.OfType<IFactory>();
            // If no factory Name equals the value's Id, SelectedItem becomes null and the combo
            // box shows nothing.
            editor._combobox.SelectedItem = list.FirstOrDefault(i => i.Name.Equals(value.Id));
        }



        #endregion
    }
}
