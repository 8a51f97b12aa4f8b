// Stand-in for the enum localisation helpers Enumeration.Localization (ResourceEnumConverter) and Globalized_Enum
// (GlobalizedStringConverter), not served by any package registry: an enum value reads as the string found under
// the key "EnumTypeName_MemberName" (e.g. "PlaybackSpeed_X1") in the application resources, else as its name.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Enumeration.Localization
{
    /// <summary>
    /// Turns enum values into their display strings.
    /// </summary>
    public static class ResourceEnumConverter
    {
        /// <summary>
        /// Gets the display string of an enum value: the application resource "EnumTypeName_MemberName", or the
        /// member name when there is no such resource (or no application).
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The display string.</returns>
        public static string ConvertToString(this Enum value)
        {
            string name = value.ToString();
            System.Windows.Application application = System.Windows.Application.Current;
            return application?.Resources[value.GetType().Name + "_" + name] as string ?? name;
        }
    }
}

namespace Globalized_Enum
{
    using Enumeration.Localization;

    /// <summary>
    /// The type converter of localised enums: value to display string and back (used by WPF bindings and the
    /// property grid).
    /// </summary>
    public class GlobalizedStringConverter : EnumConverter
    {
        /// <summary>
        /// Creates the converter of an enum type.
        /// </summary>
        /// <param name="type">The enum type.</param>
        public GlobalizedStringConverter(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Converts a value to its display string.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="value">The enum value.</param>
        /// <param name="destinationType">The type to convert to.</param>
        /// <returns>The converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum enumValue)
            {
                return enumValue.ConvertToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Converts a display string (or a member name) to its value.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="value">The string.</param>
        /// <returns>The enum value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                Enum match = Enum.GetValues(this.EnumType).Cast<Enum>().FirstOrDefault(e => e.ConvertToString() == text);
                if (match != null)
                {
                    return match;
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
