/*
 * Maps an email sending state to a Visibility value, so that each panel shows for one state. Each
 * shared instance returns Visible for its own state and Collapsed for every other state.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BuildingDesign.Plugin.PurchaseWizard
{
    public class PanelVisibilityConverter : IValueConverter
    {
        public static PanelVisibilityConverter Sending = new PanelVisibilityConverter(EmailSendingState.Sending);
        public static PanelVisibilityConverter Succeded = new PanelVisibilityConverter(EmailSendingState.Succeded);
        public static PanelVisibilityConverter Failed = new PanelVisibilityConverter(EmailSendingState.Failed);

        private EmailSendingState _visibleState;

        public PanelVisibilityConverter(EmailSendingState visibleState)
        {
            _visibleState = visibleState;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be an EmailSendingState; any other type fails the cast.
            var state = (EmailSendingState)value;

            if (state == _visibleState)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotSupportedException();
        }
    }
}
