using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RentaLia.UITools
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class NullToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null hides with Collapsed; any other value, such as a command a view model has set,
        /// shows. The screens set a command to null to hide its button.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// One-way only: a Visibility binding never writes back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
