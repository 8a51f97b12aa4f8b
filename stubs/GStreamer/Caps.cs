// Stand-in for gstreamer-sharp (Gst; not served by any package registry): media capabilities (a media type such as
// "video/x-raw", or "ANY") held as named structures of fields set through SetField, and fractions.
using System;
using System.Collections.Generic;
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
        /// Creates capabilities from their text: a media type, one structure with no fields; "ANY" holds no structure.
        /// </summary>
        /// <param name="description">The text.</param>
        public Caps(string description)
        {
            if (description != "ANY")
            {
                this.structures.Add(new KeyValuePair<string, Dictionary<string, object>>(description, new Dictionary<string, object>()));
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
