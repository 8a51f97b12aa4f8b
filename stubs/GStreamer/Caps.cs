// Stand-in for gstreamer-sharp (Gst; not served by any package registry): media capabilities ("video/x-raw,
// width=(int)1280, framerate=(fraction)30/1") held as named structures of fields, and fractions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gst
{
    /// <summary>
    /// Media capabilities: a list of structures, each a media type name with fields.
    /// </summary>
    public class Caps
    {
        /// <summary>
        /// The structures: media type name and fields.
        /// </summary>
        private readonly List<KeyValuePair<string, Dictionary<string, object>>> structures =
            new List<KeyValuePair<string, Dictionary<string, object>>>();

        /// <summary>
        /// Creates capabilities from their text: structures separated by ';', each "name, field=(type)value, ...";
        /// "ANY" and "EMPTY" hold no structure.
        /// </summary>
        /// <param name="description">The text.</param>
        public Caps(string description)
        {
            foreach (string text in description.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0 && s != "ANY" && s != "EMPTY"))
            {
                string[] parts = text.Split(',');
                var fields = new Dictionary<string, object>();
                foreach (string[] field in parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2)).Where(f => f.Length == 2))
                {
                    fields[field[0].Trim()] = ParseValue(field[1].Trim());
                }

                this.structures.Add(new KeyValuePair<string, Dictionary<string, object>>(parts[0].Trim(), fields));
            }
        }

        /// <summary>
        /// Gets the number of structures.
        /// </summary>
        public int Size => this.structures.Count;

        /// <summary>
        /// Creates capabilities from their text.
        /// </summary>
        /// <param name="description">The text, as for the constructor.</param>
        /// <returns>The capabilities.</returns>
        public static Caps FromString(string description)
        {
            return new Caps(description);
        }

        /// <summary>
        /// Sets a field in every structure.
        /// </summary>
        /// <param name="field">The field name.</param>
        /// <param name="value">The value.</param>
        public void SetField(string field, object value)
        {
            foreach (KeyValuePair<string, Dictionary<string, object>> structure in this.structures)
            {
                structure.Value[field] = value;
            }
        }

        /// <summary>
        /// Gets a field of the first structure; null when absent.
        /// </summary>
        /// <param name="field">The field name.</param>
        /// <returns>The value.</returns>
        public object GetField(string field)
        {
            object value = null;
            this.structures.FirstOrDefault().Value?.TryGetValue(field, out value);
            return value;
        }

        /// <summary>
        /// Reads a field value: "(int)5", "(fraction)30/1", a number, or text.
        /// </summary>
        /// <param name="text">The value text.</param>
        /// <returns>An int, a <see cref="Fraction"/>, a double or a string.</returns>
        private static object ParseValue(string text)
        {
            if (text.StartsWith("(", StringComparison.Ordinal) && text.Contains(")"))
            {
                text = text.Substring(text.IndexOf(')') + 1).Trim();
            }

            string[] ratio = text.Split('/');
            if (ratio.Length == 2 && int.TryParse(ratio[0], out int numerator) && int.TryParse(ratio[1], out int denominator))
            {
                return new Fraction(numerator, denominator);
            }

            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int integer))
            {
                return integer;
            }

            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double real) ? (object)real : text.Trim('"');
        }
    }

    /// <summary>
    /// A fraction, such as a frame rate or an aspect ratio.
    /// </summary>
    public struct Fraction
    {
        /// <summary>
        /// Creates a fraction.
        /// </summary>
        /// <param name="numerator">The numerator.</param>
        /// <param name="denominator">The denominator.</param>
        public Fraction(int numerator, int denominator)
        {
            this.Numerator = numerator;
            this.Denominator = denominator;
        }

        /// <summary>
        /// Creates a fraction.
        /// </summary>
        /// <param name="numerator">The numerator.</param>
        /// <param name="denominator">The denominator.</param>
        public Fraction(uint numerator, uint denominator)
            : this((int)numerator, (int)denominator)
        {
        }

        /// <summary>
        /// Gets the numerator.
        /// </summary>
        public int Numerator { get; }

        /// <summary>
        /// Gets the denominator.
        /// </summary>
        public int Denominator { get; }

        /// <summary>
        /// Multiplies two fractions, reduced to lowest terms.
        /// </summary>
        /// <param name="a">The first fraction.</param>
        /// <param name="b">The second fraction.</param>
        /// <returns>The product.</returns>
        public static Fraction operator *(Fraction a, Fraction b)
        {
            long numerator = (long)a.Numerator * b.Numerator;
            long denominator = (long)a.Denominator * b.Denominator;
            long divisor = GreatestCommonDivisor(numerator, denominator);
            return new Fraction((int)(numerator / divisor), (int)(denominator / divisor));
        }

        /// <summary>
        /// Gets the greatest common divisor of two numbers (1 when both are 0).
        /// </summary>
        /// <param name="a">The first number.</param>
        /// <param name="b">The second number.</param>
        /// <returns>The divisor.</returns>
        internal static long GreatestCommonDivisor(long a, long b)
        {
            a = Math.Abs(a);
            b = Math.Abs(b);
            while (b != 0)
            {
                long remainder = a % b;
                a = b;
                b = remainder;
            }

            return a == 0 ? 1 : a;
        }
    }
}
