/*
 * A toggle button that stands for one culture, its DataContext, and stays checked only while that
 * culture is the application's current one. Checking it by a click writes its culture into the
 * shared culture selector. The selector's "Culture" change then reaches every such button through
 * the weak listener, and each one re-checks itself against the new culture. Opacity and cursor
 * follow IsChecked: a checked button is opaque with an arrow cursor, an unchecked one is dimmed to
 * 0.3 with a hand cursor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using AstraSW.Common;
using AstraSW.Common.WPF.Converters;
using AstraSW.UI.WPF;

namespace BuildingDesign
{
    public class CultureSelectionButton : ToggleButton, IWeakEventListener
    {
        public CultureSelectionButton()
        {
            // A weak event listener is used so the selector, which lives as long as the
            // application, holds no strong reference to each button.
            PropertyChangedEventManager.AddListener(CultureSelector, this, "Culture");

            Loaded += OnLoaded;

            this.SetBinding(OpacityProperty, new Binding("IsChecked") { Mode = BindingMode.OneWay,
                Converter = new DelegateConverter(selected => (bool)selected ? 1.0 : 0.3)
                , Source = this});
            this.SetBinding(CursorProperty, new Binding("IsChecked") { Mode = BindingMode.OneWay,
                Converter = new DelegateConverter(selected => (bool)selected ? Cursors.Arrow : Cursors.Hand)
                , Source = this });
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Each listening button recomputes its state, so the buttons whose DataContext equals
            // the new culture end checked and all others end unchecked.
            IsChecked = CultureSelector.Culture.Equals(DataContext);
            return true;
        }

        protected AstraSW.Common.CultureSelector CultureSelector
        {
            get { return (Application.Current as ApplicationBase).CultureSelector; }
        }

        protected override void OnClick()
        {
            // A click on a checked button is swallowed, so the user cannot uncheck the current
            // culture; the selection moves only by clicking another button.
            if (IsChecked == true)
            {
                return;
            }
            base.OnClick();
        }
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (IsChecked == true)
            {
                CultureSelector.Culture = DataContext as System.Globalization.CultureInfo;
            }
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself so the initial sync with the selector runs once, on the
            // first load.
            Loaded -= OnLoaded;
            IsChecked = CultureSelector.Culture.Equals(DataContext);
        }
    }
}
