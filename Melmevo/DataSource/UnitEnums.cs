using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Units that speeds are shown in. Members spelled several ways are one unit.
    /// </summary>
    public enum SpeedUnit
    {
        KilometresPerHour = 0,
        Kph = KilometresPerHour,
        KMH = KilometresPerHour,
        MilesPerHour = 1,
        MPH = MilesPerHour,
    }

    /// <summary>
    /// Units that distances are shown in. Miles stands for the imperial units, shown in feet.
    /// </summary>
    public enum DistanceUnit
    {
        Metres = 0,
        Feet = 1,
        Miles = Feet,
    }

    /// <summary>
    /// Units that accelerations are shown in. Members spelled several ways are one unit.
    /// </summary>
    public enum AccelerationUnit
    {
        G = 0,
        MetresPerSecondSquared = 1,
        MperS = MetresPerSecondSquared,
        FeetPerSecondSquared = 2,
        ftperS = FeetPerSecondSquared,
    }

    /// <summary>
    /// Units that latitudes and longitudes are written in.
    /// </summary>
    public enum LatLongUnit
    {
        /// <summary>
        /// Signed minutes of arc, as in the data files, e.g. +03119.09973.
        /// </summary>
        Minutes,
    }

    /// <summary>
    /// Forms that times are written in.
    /// </summary>
    public enum TimeUnit
    {
        /// <summary>
        /// Seconds with two decimals, e.g. 83.25.
        /// </summary>
        Seconds,

        /// <summary>
        /// Minutes and seconds, e.g. 1:23.25.
        /// </summary>
        MinuteSeconds,
    }

    /// <summary>
    /// Options for writing a value as text.
    /// </summary>
    [Flags]
    public enum ToStringOptions
    {
        None = 0,

        /// <summary>
        /// Write a plus sign before positive values.
        /// </summary>
        IncludeSign = 1,

        /// <summary>
        /// Write "-" instead of NaN or infinity.
        /// </summary>
        WithoutNaNAndInfinity = 2,
    }

    /// <summary>
    /// The kind of GPS fix, shown by its number.
    /// </summary>
    public enum SolutionType
    {
    }

    /// <summary>
    /// Factors between distance units.
    /// </summary>
    public static class DistanceConstants
    {
        public const double MetresToFeet = 3.28084;
    }

    /// <summary>
    /// Factors between speed units.
    /// </summary>
    public static class SpeedConstants
    {
        public const double KilometresPerHourToMilesPerHour = 0.621371;
    }

    /// <summary>
    /// Factors between acceleration units.
    /// </summary>
    public static class AccelerationConstants
    {
        public const double GToMetresPerSecondSquared = 9.80665;
        public const double GToFeetPerSecondSquared = 32.174;
    }

    /// <summary>
    /// The labels of the units.
    /// </summary>
    public static class UnitExtensions
    {
        public static string LocalisedString(this SpeedUnit unit)
        {
            return unit == SpeedUnit.MilesPerHour ? "mph" : "km/h";
        }

        public static string LocalisedString(this DistanceUnit unit)
        {
            return unit == DistanceUnit.Feet ? "ft" : "m";
        }

        public static string LocalisedString(this AccelerationUnit unit)
        {
            switch (unit)
            {
                case AccelerationUnit.MetresPerSecondSquared:
                    return "m/s²";
                case AccelerationUnit.FeetPerSecondSquared:
                    return "ft/s²";
                default:
                    return "g";
            }
        }
    }
}
