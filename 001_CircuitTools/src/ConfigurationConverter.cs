/*
 * Converts a ConfigurationTypes value into a Visibility for WPF bindings. Release gives Hidden,
 * which hides the element but keeps its layout space, and every other value gives Visible;
 * converting back is not supported.
 */
namespace CircuitTools
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    internal class ConfigurationConverter : IValueConverter
    {
        #region Public

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (ConfigurationTypes)value == ConfigurationTypes.Release ? Visibility.Hidden : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
