using System;
using System.Collections.Generic;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// An inclusive range of values. The default (and Empty) range is unset: its Min and Max are zero and IsNaN is true.
    /// </summary>
    public struct Range<T> : IEquatable<Range<T>> where T : struct, IComparable<T>
    {
        /// <summary>
        /// This tells a built range from default, so Range(0, 0) is set and unequal to Empty
        /// although both ends are zero.
        /// </summary>
        private readonly bool isSet;

        public Range(T min, T max)
        {
            this.Min = min;
            this.Max = max;
            this.isSet = true;
        }

        /// <summary>
        /// The range that is not set.
        /// </summary>
        public static Range<T> Empty => default(Range<T>);

        public T Min { get; }

        public T Max { get; }

        /// <summary>
        /// True when the range is not set, or when either end is not a number.
        /// </summary>
        public bool IsNaN => !this.isSet || IsNotANumber(this.Min) || IsNotANumber(this.Max);

        /// <summary>
        /// True when the value lies between Min and Max, both included.
        /// </summary>
        public bool Contains(T value)
        {
            // isSet is not checked, so Empty contains default(T), e.g. 0. A range with Min above
            // Max contains nothing.
            return value.CompareTo(this.Min) >= 0 && value.CompareTo(this.Max) <= 0;
        }

        public bool Equals(Range<T> other)
        {
            return this.isSet == other.isSet && EqualityComparer<T>.Default.Equals(this.Min, other.Min) && EqualityComparer<T>.Default.Equals(this.Max, other.Max);
        }

        public override bool Equals(object obj)
        {
            return obj is Range<T> other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            // isSet is left out, so Empty and Range(0, 0) share a hash while unequal, which
            // hashing allows.
            return HashCode.Combine(this.Min, this.Max);
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", this.Min, this.Max);
        }

        public static bool operator ==(Range<T> a, Range<T> b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Range<T> a, Range<T> b)
        {
            return !a.Equals(b);
        }

        private static bool IsNotANumber(T value)
        {
            // Only double and float can be NaN; for any other T this is always false.
            return (value is double d && double.IsNaN(d)) || (value is float f && float.IsNaN(f));
        }
    }
}
