using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A speed in kilometres per hour.
    /// </summary>
    public struct SpeedKilometresPerHour : IUnitValue
    {
        private readonly double value;

        public SpeedKilometresPerHour(double value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator double(SpeedKilometresPerHour value) => value.value;

        public static implicit operator SpeedKilometresPerHour(double value) => new SpeedKilometresPerHour(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The speed in the given unit, with two decimals.
        /// </summary>
        public string ToString(SpeedUnit unit)
        {
            return this.ToString(CultureInfo.CurrentCulture, unit, ToStringOptions.None, "F2");
        }

        /// <summary>
        /// The speed in the given unit and format.
        /// </summary>
        public string ToString(IFormatProvider provider, SpeedUnit unit, ToStringOptions options, string format)
        {
            double speed = unit == SpeedUnit.MilesPerHour ? this.value * SpeedConstants.KilometresPerHourToMilesPerHour : this.value;
            return UnitFormat.Format(speed, provider, options, format);
        }
    }

    /// <summary>
    /// A distance in metres.
    /// </summary>
    public struct DistanceMetres : IUnitValue
    {
        private readonly double value;

        public DistanceMetres(double value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator double(DistanceMetres value) => value.value;

        public static implicit operator DistanceMetres(double value) => new DistanceMetres(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The distance in the given unit and format.
        /// </summary>
        public string ToString(IFormatProvider provider, DistanceUnit unit, ToStringOptions options, string format)
        {
            double distance = unit == DistanceUnit.Feet ? this.value * DistanceConstants.MetresToFeet : this.value;
            return UnitFormat.Format(distance, provider, options, format);
        }
    }

    /// <summary>
    /// An acceleration in g.
    /// </summary>
    public struct AccelerationG : IUnitValue
    {
        private readonly double value;

        public AccelerationG(double value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator double(AccelerationG value) => value.value;

        public static implicit operator AccelerationG(double value) => new AccelerationG(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The acceleration in the given unit, with two decimals.
        /// </summary>
        public string ToString(AccelerationUnit unit)
        {
            return this.ToString(unit, ToStringOptions.None);
        }

        /// <summary>
        /// The acceleration in the given unit, with two decimals, honouring the options.
        /// </summary>
        public string ToString(AccelerationUnit unit, ToStringOptions options)
        {
            double acceleration = this.value;
            switch (unit)
            {
                case AccelerationUnit.MetresPerSecondSquared:
                    acceleration *= AccelerationConstants.GToMetresPerSecondSquared;
                    break;
                case AccelerationUnit.FeetPerSecondSquared:
                    acceleration *= AccelerationConstants.GToFeetPerSecondSquared;
                    break;
            }

            return UnitFormat.Format(acceleration, options);
        }
    }

    /// <summary>
    /// A time in seconds.
    /// </summary>
    public struct TimeSeconds : IUnitValue
    {
        private readonly double value;

        public TimeSeconds(double value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator double(TimeSeconds value) => value.value;

        public static implicit operator TimeSeconds(double value) => new TimeSeconds(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The time as seconds ("83.25") or as minutes and seconds ("1:23.25").
        /// </summary>
        public string ToString(TimeUnit unit)
        {
            if (unit == TimeUnit.Seconds || double.IsNaN(this.value) || double.IsInfinity(this.value))
                return UnitFormat.Format(this.value);

            double hundredths = Math.Round(Math.Abs(this.value) * 100);
            long minutes = (long)(hundredths / 6000);
            double seconds = (hundredths - minutes * 6000) / 100;
            string sign = this.value < 0 && hundredths > 0 ? "-" : string.Empty;
            return string.Format(CultureInfo.CurrentCulture, "{0}{1}:{2:00.00}", sign, minutes, seconds);
        }
    }

    /// <summary>
    /// A latitude in minutes of arc, North positive.
    /// </summary>
    public struct LatitudeMinutes : IUnitValue
    {
        private readonly double value;

        public LatitudeMinutes(double value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator double(LatitudeMinutes value) => value.value;

        public static implicit operator LatitudeMinutes(double value) => new LatitudeMinutes(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The latitude as written in the data files: signed minutes, e.g. +03119.09973.
        /// </summary>
        public string ToString(LatLongUnit unit)
        {
            return this.value.ToString("+00000.00000;-00000.00000", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A longitude in minutes of arc, East positive.
    /// </summary>
    public struct LongitudeMinutes : IUnitValue
    {
        private readonly double value;

        public LongitudeMinutes(double value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator double(LongitudeMinutes value) => value.value;

        public static implicit operator LongitudeMinutes(double value) => new LongitudeMinutes(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The longitude as written in the data files: signed minutes, e.g. +03119.09973.
        /// </summary>
        public string ToString(LatLongUnit unit)
        {
            return this.value.ToString("+00000.00000;-00000.00000", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A number of satellites in view.
    /// </summary>
    public struct Satellites : IUnitValue
    {
        private readonly double value;

        public Satellites(double value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator double(Satellites value) => value.value;

        public static implicit operator Satellites(double value) => new Satellites(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// One sample of a CAN channel.
    /// </summary>
    public struct CanData : IUnitValue
    {
        private readonly double value;

        public CanData(double value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator double(CanData value) => value.value;

        public static implicit operator CanData(double value) => new CanData(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// One sample of the video channels: a video file index or a time into a video file, in milliseconds.
    /// </summary>
    public struct AviData : IUnitValue
    {
        private readonly int value;

        public AviData(int value)
        {
            this.value = value;
        }

        double IUnitValue.Value => this.value;

        public static implicit operator int(AviData value) => value.value;

        public static implicit operator AviData(int value) => new AviData(value);

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
