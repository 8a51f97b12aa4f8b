/*
 * Converts between enum settings (speed, distance and acceleration units, window layout, x-axis)
 * and booleans, so that several checkable controls can share one enum-typed source property, each
 * control passing its own string parameter. Convert returns true only for the control whose
 * parameter names the current enum value. ConvertBack turns a true value into the enum named by
 * the parameter and returns Binding.DoNothing for false, so a control being unchecked never writes
 * to the source. Parameter strings are matched exactly, including case, against fixed literals.
 * The unit and layout converters fall back to false or to a default member on unrecognised input,
 * while XAxisValueConverter throws.
 */
using System;
using System.Windows.Data;
using Melmevo.DataSource;

namespace CircuitTools
{
    internal class SpeedUnitsConverter : IValueConverter
    {
        /// <summary>
        /// Value must be a boxed SpeedUnit; unboxing null or another type throws. A null or unknown
        /// parameter never matches, so the result is false. For example, MPH with parameter "KMH"
        /// gives false, and MPH with "MPH" gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool retVal = false;
            switch ((SpeedUnit)value)
            {
                case SpeedUnit.KMH:
                    if ((string)parameter == "KMH")
                    {
                        retVal = true;
                    }

                    break;

                case SpeedUnit.MPH:
                    if ((string)parameter == "MPH")
                    {
                        retVal = true;
                    }

                    break;

                // Any enum value other than KMH or MPH leaves every control unchecked.
                default:
                    break;
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // KMH doubles as the result for a true value whose parameter is not recognised, so
            // such a control sets the source to KMH.
            SpeedUnit retVal = SpeedUnit.KMH;
            if ((bool)value)
            {
                switch ((string)parameter)
                {
                    case "KMH":
                        retVal = SpeedUnit.KMH;
                        break;

                    case "MPH":
                        retVal = SpeedUnit.MPH;
                        break;

                    default:
                        break;
                }
            }

            // DoNothing for false leaves the source unchanged, so when one control is checked and
            // another unchecked, only the checked one writes its unit.
            return (bool)value ? retVal : Binding.DoNothing;
        }
    }

    /// <summary>
    /// Follows the same pattern as SpeedUnitsConverter, using the parameter strings "Metres" and
    /// "Feet".
    /// </summary>
    internal class DistanceUnitsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool retVal = false;
            switch ((DistanceUnit)value)
            {
                case DistanceUnit.Metres:
                    if ((string)parameter == "Metres")
                    {
                        retVal = true;
                    }

                    break;

                case DistanceUnit.Feet:
                    if ((string)parameter == "Feet")
                    {
                        retVal = true;
                    }

                    break;

                default:
                    break;
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Metres is returned both for the "Metres" parameter and for any unrecognised
            // parameter on a true value.
            DistanceUnit retVal = DistanceUnit.Metres;
            if ((bool)value)
            {
                switch ((string)parameter)
                {
                    case "Metres":
                        retVal = DistanceUnit.Metres;
                        break;

                    case "Feet":
                        retVal = DistanceUnit.Feet;
                        break;

                    default:
                        break;
                }
            }

            return (bool)value ? retVal : Binding.DoNothing;
        }
    }

    /// <summary>
    /// Unlike the other unit converters, two parameter strings differ from the member names: "M/S"
    /// stands for MperS and "Ft/S" for ftperS.
    /// </summary>
    internal class AccelerationUnitsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool retVal = false;
            switch ((AccelerationUnit)value)
            {
                case AccelerationUnit.G:
                    if ((string)parameter == "G")
                    {
                        retVal = true;
                    }

                    break;

                case AccelerationUnit.MperS:
                    // A control for this unit must pass "M/S"; passing "MperS" would never match,
                    // so that control stays unchecked.
                    if ((string)parameter == "M/S")
                    {
                        retVal = true;
                    }

                    break;

                case AccelerationUnit.ftperS:
                    if ((string)parameter == "Ft/S")
                    {
                        retVal = true;
                    }

                    break;

                default:
                    break;
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // G is the fallback when a true value arrives with a parameter outside "G", "M/S" and
            // "Ft/S".
            AccelerationUnit retVal = AccelerationUnit.G;
            if ((bool)value)
            {
                switch ((string)parameter)
                {
                    case "G":
                        retVal = AccelerationUnit.G;
                        break;

                    case "M/S":
                        retVal = AccelerationUnit.MperS;
                        break;

                    case "Ft/S":
                        retVal = AccelerationUnit.ftperS;
                        break;

                    default:
                        break;
                }
            }

            return (bool)value ? retVal : Binding.DoNothing;
        }
    }

    /// <summary>
    /// Maps every WindowLayouts member in the switch to a parameter string equal to its own member
    /// name, so each layout choice can show as checked.
    /// </summary>
    internal class CurrentLayoutConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool retVal = false;
            // A layout value not listed below falls to the default case and checks no control.
            switch ((WindowLayouts)value)
            {
                case WindowLayouts.Default:
                    if ((string)parameter == "Default")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.Video:
                    if ((string)parameter == "Video")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.Full:
                    if ((string)parameter == "Full")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.Graph:
                    if ((string)parameter == "Graph")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.VidGraph:
                    if ((string)parameter == "VidGraph")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.GraphOnly:
                    if ((string)parameter == "GraphOnly")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.Session:
                    if ((string)parameter == "Session")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.Track:
                    if ((string)parameter == "Track")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.GPlot:
                    if ((string)parameter == "GPlot")
                    {
                        retVal = true;
                    }

                    break;

                case WindowLayouts.GPS:
                    if ((string)parameter == "GPS")
                    {
                        retVal = true;
                    }

                    break;

                default:
                    break;
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This switch has no default case, so an unrecognised parameter with a true value
            // leaves retVal at Default, and the layout switches to Default.
            WindowLayouts retVal = WindowLayouts.Default;
            if ((bool)value)
            {
                switch ((string)parameter)
                {
                    case "Default":
                        retVal = WindowLayouts.Default;
                        break;

                    case "Video":
                        retVal = WindowLayouts.Video;
                        break;

                    case "Full":
                        retVal = WindowLayouts.Full;
                        break;

                    case "Graph":
                        retVal = WindowLayouts.Graph;
                        break;

                    case "VidGraph":
                        retVal = WindowLayouts.VidGraph;
                        break;

                    case "GraphOnly":
                        retVal = WindowLayouts.GraphOnly;
                        break;

                    case "Session":
                        retVal = WindowLayouts.Session;
                        break;

                    case "Track":
                        retVal = WindowLayouts.Track;
                        break;

                    case "GPlot":
                        retVal = WindowLayouts.GPlot;
                        break;

                    case "GPS":
                        retVal = WindowLayouts.GPS;
                        break;
                }
            }

            // A false value returns DoNothing, so unchecking the previously active layout does not
            // reset the source.
            return (bool)value ? retVal : Binding.DoNothing;
        }
    }

    /// <summary>
    /// Unlike the converters above, the parameter is resolved to an XAxis value before comparing,
    /// and an unrecognised parameter throws rather than yielding false.
    /// </summary>
    public class XAxisValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string param = (string)parameter;

            // Value must be a boxed XAxis; null or another type throws here before the parameter
            // is examined.
            XAxis val = (XAxis)value;

            XAxis paramVal;
            switch (param)
            {
                case "Time":
                    paramVal = XAxis.Time;
                    break;
                case "Distance":
                    paramVal = XAxis.Distance;
                    break;
                case "Position":
                    paramVal = XAxis.Position;
                    break;
                // A null parameter also reaches this case, so every binding using this converter
                // must pass "Time", "Distance" or "Position".
                default:
                    throw new Exception("Unhandled XAxis type. (MainWindowConverters.xaml.cs)");
            }
            // Comparing whole enum values means, for example, value Distance with parameter
            // "Distance" gives true and with "Time" gives false.
            return (val == paramVal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string param = (string)parameter;

            XAxis retVal;
            // The parameter is resolved even when value is false, so an unknown parameter throws
            // on uncheck as well as on check.
            switch (param)
            {
                case "Time":
                    retVal = XAxis.Time;
                    break;
                case "Distance":
                    retVal = XAxis.Distance;
                    break;
                case "Position":
                    retVal = XAxis.Position;
                    break;
                default:
                    throw new Exception("Unhandled XAxis type. (MainWindowConverters.xaml.cs)");
            }

            // Only a true value writes the axis named by the parameter; false returns DoNothing,
            // so the control being unchecked leaves the source unchanged.
            return (bool)value ? retVal : Binding.DoNothing;
        }
    }
}
