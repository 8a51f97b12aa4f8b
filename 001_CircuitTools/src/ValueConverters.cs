using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Melmevo.WPF.Utilities;
using Microsoft.Win32;
namespace CircuitTools
{
    /// <summary>
    /// Visibility COnverter
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a bool; a null or non-bool value throws here. False maps to
            // Collapsed, which takes no layout space.
            Visibility visibility = (bool)value ? Visibility.Visible : Visibility.Collapsed;

            //Invert the visibility if the Invert string was passed in.
            if ((string)parameter == "Invert")
            {
                visibility = visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Enables and disables the start button based on whether the selected SD drive is valid.
    /// </summary>
    sealed class StartCopyEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Directory.Exists returns false for a null or empty path, so the button stays
            // disabled until a drive is chosen.
            return Directory.Exists((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Supplies the tool tip for the start button.
    /// </summary>
    sealed class StartCopyToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            StringBuilder sb = new StringBuilder();
            if (Directory.Exists((string)value))
            {
                // Any parameter other than "copy", including null, selects the move text.
                if ((parameter as string) == "copy")
                {
                    sb.Append((string)System.Windows.Application.Current.Resources["StartTransferCopy"]);
                }
                else
                {
                    sb.Append((string)System.Windows.Application.Current.Resources["StartTransferMove"]);
                }
            }
            else
            {
                // AppendLine puts the two messages on separate lines of the tool tip.
                sb.AppendLine((string)System.Windows.Application.Current.Resources["SDNotExist"]);
                sb.Append((string)System.Windows.Application.Current.Resources["SelectSDDrive"]);
            }
            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Determines whether or not the Progressbar should be visible,
    /// based on whether it is zero and the status label is null or empty.
    /// </summary>
    sealed class ProgressVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;

            // Expects progress at index 0 and status at index 1. A null conversion counts as 0,
            // and negative progress is treated like zero.
            var progressValue = BindingHelper.ConvertToDouble(values[0]) ?? 0;
            var statusString = values[1] as string ?? String.Empty;

            var paramString = parameter as string ?? String.Empty;

            if (progressValue > 0 || !string.IsNullOrEmpty(statusString))
            {
                visibility = Visibility.Visible;
            }

            //Invert the visibility if the Invert string was passed in.
            if (paramString == "Invert")
            {
                visibility = visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            }
            return visibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


}
