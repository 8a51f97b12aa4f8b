/*
 * Supplies three WPF binding converters. One turns a truthy value into a Visibility. One formats a
 * detected-lap count, with a warning when no start/finish is defined. One maps an enum value to a
 * checked state and back. Each coerces its bound input through BindingHelper, and an unconvertible
 * value counts as false or zero.
 */
using Melmevo.WPF.Utilities;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CircuitTools
{
    class CircuitFoundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility desiredVisibility = Visibility.Collapsed;

            // The parameter picks the hidden state: a Visibility is used as given, the string
            // "Hidden" gives Hidden, and anything else, including "Invert", gives Collapsed.
            if (parameter is Visibility)
            {
                desiredVisibility = (Visibility)parameter;
            }
            else
            {
                desiredVisibility = (parameter as string) == "Hidden" ? Visibility.Hidden : Visibility.Collapsed;
            }

            bool result = BindingHelper.ConvertToBool(value) ?? false;

            // "Invert" flips the test, so true with "Invert" yields Collapsed and false yields
            // Visible.
            if ((parameter as string) == "Invert")
                result = !result;

            if (result)
                desiredVisibility = Visibility.Visible;

            return desiredVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class LapsDetectedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int left = (int)(BindingHelper.ConvertToDouble(values[0]) ?? 0);
            int right = (int)(BindingHelper.ConvertToDouble(values[1]) ?? 0);
            bool startFinishDefined = BindingHelper.ConvertToBool(values[2]) ?? false;

            // The start/finish flag is consulted only when both counts are zero; if it is false,
            // the NoStartFinishDefined resource text is appended in brackets.
            if (left == 0 && right == 0)
            {
                return startFinishDefined ? "0" : "0 (" + (string)Application.Current.Resources["NoStartFinishDefined"] + ")";
            }

            // Otherwise the first value is shown; the second count only takes part in the zero
            // test.
            return ((int)values[0]).ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class GenerateSectorSettingsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter names an enum member, and the result is true when the bound value
            // equals it.
            return (SectorGenerationTypes)Enum.Parse(typeof(SectorGenerationTypes), (string)parameter) == (SectorGenerationTypes)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking returns Binding.DoNothing, so the source keeps the value set by whichever
            // option was checked.
            return (bool)value ? (SectorGenerationTypes)Enum.Parse(typeof(SectorGenerationTypes), (string)parameter) : Binding.DoNothing;
        }
    }
}
