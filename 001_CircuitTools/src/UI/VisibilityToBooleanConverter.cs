using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CircuitTools
{
    /// <summary>
    /// Shows a visibility setting as a check box: checked when visible; unchecking collapses.
    /// </summary>
    public class VisibilityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both read as unchecked, as does any value that is not a
            // Visibility.
            return value is Visibility visibility && visibility == Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool also gives Collapsed.
            return value is bool isChecked && isChecked ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
