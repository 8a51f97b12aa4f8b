using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A value held as a double in one unit. Its IConvertible members let Convert.ToDouble and the like read a boxed unit value.
    /// </summary>
    internal interface IUnitValue : IConvertible
    {
        /// <summary>
        /// Always held in the struct's own unit (for example metres or g), never converted here.
        /// </summary>
        double Value { get; }

        /// <summary>
        /// Reporting Double makes Convert treat the value as a double for every target type.
        /// </summary>
        TypeCode IConvertible.GetTypeCode() => TypeCode.Double;

        bool IConvertible.ToBoolean(IFormatProvider provider) => Convert.ToBoolean(this.Value, provider);

        byte IConvertible.ToByte(IFormatProvider provider) => Convert.ToByte(this.Value, provider);

        char IConvertible.ToChar(IFormatProvider provider) => Convert.ToChar(this.Value, provider);

        DateTime IConvertible.ToDateTime(IFormatProvider provider) => Convert.ToDateTime(this.Value, provider);

        decimal IConvertible.ToDecimal(IFormatProvider provider) => Convert.ToDecimal(this.Value, provider);

        /// <summary>
        /// Returned as is, so the provider plays no part.
        /// </summary>
        double IConvertible.ToDouble(IFormatProvider provider) => this.Value;

        short IConvertible.ToInt16(IFormatProvider provider) => Convert.ToInt16(this.Value, provider);

        /// <summary>
        /// Convert rounds to the nearest integer (a half goes to the even one), so 2.5 gives 2; NaN
        /// or a value outside the range throws OverflowException.
        /// </summary>
        int IConvertible.ToInt32(IFormatProvider provider) => Convert.ToInt32(this.Value, provider);

        long IConvertible.ToInt64(IFormatProvider provider) => Convert.ToInt64(this.Value, provider);

        sbyte IConvertible.ToSByte(IFormatProvider provider) => Convert.ToSByte(this.Value, provider);

        float IConvertible.ToSingle(IFormatProvider provider) => Convert.ToSingle(this.Value, provider);

        string IConvertible.ToString(IFormatProvider provider) => this.Value.ToString(provider);

        object IConvertible.ToType(Type conversionType, IFormatProvider provider) => Convert.ChangeType(this.Value, conversionType, provider);

        ushort IConvertible.ToUInt16(IFormatProvider provider) => Convert.ToUInt16(this.Value, provider);

        uint IConvertible.ToUInt32(IFormatProvider provider) => Convert.ToUInt32(this.Value, provider);

        ulong IConvertible.ToUInt64(IFormatProvider provider) => Convert.ToUInt64(this.Value, provider);
    }

    /// <summary>
    /// Writes unit values as text.
    /// </summary>
    internal static class UnitFormat
    {
        /// <summary>
        /// The value in the given format, honouring the options.
        /// </summary>
        public static string Format(double value, IFormatProvider provider, ToStringOptions options, string format)
        {
            // NaN and infinity never get a plus sign; without WithoutNaNAndInfinity they fall
            // through to the culture's own text.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                if ((options & ToStringOptions.WithoutNaNAndInfinity) != 0)
                    return "-";
            }
            else if ((options & ToStringOptions.IncludeSign) != 0 && value > 0)
            {
                // Only strictly positive values get the sign: 1.5 with "F2" gives "+1.50", while 0
                // gives "0.00".
                return "+" + value.ToString(format, provider);
            }

            return value.ToString(format, provider);
        }

        /// <summary>
        /// The value with two decimals in the current culture.
        /// </summary>
        public static string Format(double value, ToStringOptions options = ToStringOptions.None)
        {
            // "F2" rounds to two decimals, so 83.254 gives "83.25".
            return Format(value, CultureInfo.CurrentCulture, options, "F2");
        }
    }
}
