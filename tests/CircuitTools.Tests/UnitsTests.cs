/*
 * Checks how unit values are formatted: speeds, distances, accelerations, lap times and
 * coordinates are converted to the chosen unit and written with the given culture, format and
 * options. A boxed unit value can also be read back as a double.
 */
using System.Globalization;
using Melmevo.DataSource;
using Xunit;

namespace CircuitTools.Tests
{
    public class UnitsTests
    {
        [Fact]
        public void ValuesAreShownInTheChosenUnits()
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            // 100 km/h divided by 1.609344 gives 62.137 mph, which "F2" rounds to 62.14.
            Assert.Equal("62.14", new SpeedKilometresPerHour(100).ToString(culture, SpeedUnit.MPH, ToStringOptions.None, "F2"));
            Assert.Equal("100.00", new SpeedKilometresPerHour(100).ToString(culture, SpeedUnit.Kph, ToStringOptions.None, "F2"));
            Assert.Equal("328.08", new DistanceMetres(100).ToString(culture, DistanceUnit.Feet, ToStringOptions.None, "F2"));
            Assert.Equal("328.08", new DistanceMetres(100).ToString(culture, DistanceUnit.Miles, ToStringOptions.None, "F2"));
            // These overloads take no culture, so the expected text is built with the same
            // current-culture "F2" formatting rather than InvariantCulture.
            Assert.Equal((9.80665 * 1.5).ToString("F2"), new AccelerationG(1.5).ToString(AccelerationUnit.MperS));
            Assert.Equal((32.174 * 1.5).ToString("F2"), new AccelerationG(1.5).ToString(AccelerationUnit.FeetPerSecondSquared));
        }

        [Fact]
        public void LapTimesAreWrittenAsMinutesAndSeconds()
        {
            Assert.Equal(string.Format("1:{0:00.00}", 23.25), new TimeSeconds(83.25).ToString(TimeUnit.MinuteSeconds));
            // 59.999 s rounds to 60.00 under two decimals, and the carry shows as a whole minute,
            // "1:00.00", not "0:60.00".
            Assert.Equal(string.Format("1:{0:00.00}", 0.0), new TimeSeconds(59.999).ToString(TimeUnit.MinuteSeconds));
            Assert.Equal(83.25.ToString("F2"), new TimeSeconds(83.25).ToString(TimeUnit.Seconds));
        }

        [Fact]
        public void SignAndNaNOptionsAreHonoured()
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            Assert.Equal("+1.50", new SpeedKilometresPerHour(1.5).ToString(culture, SpeedUnit.KMH, ToStringOptions.IncludeSign, "F2"));
            Assert.Equal("-1.50", new SpeedKilometresPerHour(-1.5).ToString(culture, SpeedUnit.KMH, ToStringOptions.IncludeSign, "F2"));
            // With WithoutNaNAndInfinity, both NaN and infinity are written as a single dash.
            Assert.Equal("-", new AccelerationG(double.NaN).ToString(AccelerationUnit.G, ToStringOptions.WithoutNaNAndInfinity));
            Assert.Equal("-", new AccelerationG(double.PositiveInfinity).ToString(AccelerationUnit.G, ToStringOptions.WithoutNaNAndInfinity));
            // Without that option, NaN is not replaced by the dash.
            Assert.NotEqual("-", new AccelerationG(double.NaN).ToString(AccelerationUnit.G));
        }

        [Fact]
        public void LatitudeAndLongitudeAreWrittenAsSignedMinutes()
        {
            // Minutes are written with an explicit sign, five integer digits padded with zeros,
            // and five decimals.
            Assert.Equal("+03119.09973", new LatitudeMinutes(3119.09973).ToString(LatLongUnit.Minutes));
            Assert.Equal("-00061.50000", new LongitudeMinutes(-61.5).ToString(LatLongUnit.Minutes));
        }

        [Fact]
        public void BoxedUnitValuesConvertToDouble()
        {
            // The list is filled from a plain double, so the unit type converts implicitly from
            // double; going through the non-generic IList makes the element arrive boxed as
            // object.
            System.Collections.IList channel = new System.Collections.Generic.List<SpeedKilometresPerHour> { 12.5 };
            Assert.Equal(12.5, System.Convert.ToDouble(channel[0]));
        }
    }
}
