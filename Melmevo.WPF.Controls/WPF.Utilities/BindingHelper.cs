using System.Globalization;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Reading the values that bindings hand to converters, which may be unset, null, or of another type than expected.
    /// </summary>
    public static class BindingHelper
    {
        /// <summary>
        /// The value as a bool: a bool, a "True"/"False" text, or a number (true when not 0); null for anything else.
        /// </summary>
        public static bool? ConvertToBool(object value)
        {
            if (value is bool flag)
            {
                return flag;
            }

            if (value is string text)
            {
                return bool.TryParse(text, out bool parsed) ? parsed : (bool?)null;
            }

            double? number = ConvertToDouble(value);
            return number.HasValue ? number.Value != 0 : (bool?)null;
        }

        /// <summary>
        /// The value as a double: any number, or a text holding one; null for anything else.
        /// </summary>
        public static double? ConvertToDouble(object value)
        {
            switch (value)
            {
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                case ulong _:
                case float _:
                case double _:
                case decimal _:
                    return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case string text:
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double parsed) ? parsed : (double?)null;
                default:
                    return null;
            }
        }
    }
}
