/*
 * Converts a bool to a Visibility for WPF bindings: true gives Visible and false gives Collapsed,
 * and the parameter "Inverted" swaps the two. A null parameter counts as "Normal". ConvertBack
 * returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RentaLia.UITools
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InvertableBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = (bool) value;
            // Enum.Parse is case-sensitive here, so any string other than exactly Normal or
            // Inverted throws, and a non-string parameter fails the cast; a non-bool value already
            // failed the cast above.
            Parameters invert = (Parameters) Enum.Parse(typeof (Parameters), (string) (parameter ?? "Normal"));

            if (invert == Parameters.Inverted)
                return (!boolValue) ? Visibility.Visible : Visibility.Collapsed;
            return (boolValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        private enum Parameters
        {
            Normal,
            Inverted
        }
    }
}
