using System;

namespace Melmevo.Core
{
    /// <summary>
    /// The result of comparing two values.
    /// </summary>
    public enum ValueIs
    {
        Smaller = -1,
        Equal = 0,
        Greater = 1,
        Bigger = Greater,
    }

    /// <summary>
    /// Comparison and interpolation of floating point values.
    /// </summary>
    public static class Maths
    {
        /// <summary>
        /// The tolerance used when none is given.
        /// </summary>
        public const double DefaultTolerance = 1e-9;

        /// <summary>
        /// Compares two values with the default tolerance.
        /// </summary>
        public static ValueIs Compare(double a, double b)
        {
            return Compare(a, b, DefaultTolerance);
        }

        /// <summary>
        /// Compares two values: equal when they are no more than the tolerance apart, otherwise Greater when the second
        /// value is greater than the first and Smaller when it is smaller.
        /// </summary>
        public static ValueIs Compare(double a, double b, double tolerance)
        {
            if (Math.Abs(a - b) <= tolerance || a.Equals(b))
                return ValueIs.Equal;

            return b > a ? ValueIs.Greater : ValueIs.Smaller;
        }

        /// <summary>
        /// Linear interpolation of the value at x between the points (xOld, yOld) and (xNow, yNow).
        /// </summary>
        /// <param name="xNow">The axis value of the current sample</param>
        /// <param name="xOld">The axis value of the previous sample</param>
        /// <param name="x">The axis value to find the value at</param>
        /// <param name="yNow">The value of the current sample</param>
        /// <param name="yOld">The value of the previous sample</param>
        public static double FindExactValue(double xNow, double xOld, double x, double yNow, double yOld)
        {
            double span = xNow - xOld;
            if (span == 0 || double.IsNaN(span))
                return yNow;

            return yOld + (yNow - yOld) * (x - xOld) / span;
        }
    }

    /// <summary>
    /// Comparison as an extension of double.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// Compares this value with another with the default tolerance.
        /// </summary>
        public static ValueIs Compare(this double a, double b)
        {
            return Maths.Compare(a, b);
        }
    }
}
