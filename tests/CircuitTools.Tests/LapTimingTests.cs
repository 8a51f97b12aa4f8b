using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.LapTiming;
using Xunit;

namespace CircuitTools.Tests
{
    /// <summary>
    /// Lap timing works on process-wide state (Global, BasePoint), so all its tests sit in this one class.
    /// </summary>
    public class LapTimingTests
    {
        /// <summary>
        /// Positions are in minutes: 52 degrees latitude, -60 minutes longitude.
        /// </summary>
        private const double BaseLatitude = 52 * 60;
        private const double BaseLongitude = -60;
        private const double LapMetres = 600;
        private const double MetresPerSecond = 20;

        public LapTimingTests()
        {
            // Runs before every test, so each starts from this base point even after the
            // conversion test moves it.
            BasePoint.Calculate(BaseLatitude, BaseLongitude);
        }

        [Fact]
        public void LapsAndSectorsAreTimedOnACircuit()
        {
            // A circle of 600 m driven anticlockwise at 72 km/h (30 s a lap), sampled at 20 Hz, from 31 degrees before the line.
            Global.Instance.GateWidthMetres = 10;
            SplitPoint startFinish = Gate(0, SplitType.StartFinish, ecef: true);
            SplitPoint sector1 = Gate(120, SplitType.Sector, ecef: false);
            SplitPoint sector2 = Gate(240, SplitType.Sector, ecef: true);
            // Gates are given out of order; crossings come in track order.
            Start(startFinish, sector2, sector1);

            List<SplitResult> crossings = new List<SplitResult>();
            // 1900 samples at 20 Hz is 95 s; at 20 m/s the car turns 20 / 600 * 360 = 12 degrees a
            // second.
            double[] time = Enumerable.Range(0, 1900).Select(i => i / 20.0).ToArray();
            double[] angle = time.Select(t => -31 + t * MetresPerSecond / LapMetres * 360).ToArray();
            for (int i = 1; i < time.Length; i++)
            {
                crossings.AddRange(LapTiming.VirtualGate(
                    0, 5, time[i], MetresPerSecond * 3.6,
                    new DataNowAndThen(OnCircle(angle[i]).Latitude, OnCircle(angle[i - 1]).Latitude),
                    new DataNowAndThen(OnCircle(angle[i]).Longitude, OnCircle(angle[i - 1]).Longitude),
                    new DataNowAndThen(time[i], time[i - 1]),
                    new DataNowAndThen(time[i] * MetresPerSecond, time[i - 1] * MetresPerSecond)));
            }

            // The line is reached after 31 / 12 = 2.58 s and each 120 degree gate 10 s later, so
            // the tenth crossing at 92.58 s falls inside 95 s.
            Assert.Equal(new[] { startFinish, sector1, sector2, startFinish, sector1, sector2, startFinish, sector1, sector2, startFinish }, crossings.Select(c => c.Split));
            for (int i = 0; i < crossings.Count; i++)
            {
                // Each gate 10 s after the one before, the first when the car reaches the line 31 degrees on.
                Assert.Equal(31 / 360.0 * 30 + i * 10, crossings[i].InterpolatedValues[0], 3);
                // InterpolatedValues follow the extra pairs passed: [0] time, [1] distance, so the
                // first crossing is 2.58 s and 51.7 m.
                Assert.Equal((31 / 360.0 * 30 + i * 10) * MetresPerSecond, crossings[i].InterpolatedValues[1], 2);
            }
        }

        [Fact]
        public void CrossingsTooSoonTooSlowBackwardsOrWideAreNotCounted()
        {
            // Two gates across a road heading North, both 2 x 20 m wide: the start at 0 m (plain), the finish 3 m on (made 10 m wide).
            Global.Instance.GateWidthMetres = 20;
            SplitPoint start = new SplitPoint(SplitType.Start, "S", At(0, 0).Longitude, At(0, 0).Latitude, At(0, -10).Longitude, At(0, -10).Latitude, null);
            SplitPoint finish = SplitPoint.GetEcefSplitPoint(At(0, 3).Latitude, At(0, 3).Longitude, At(0, -7).Latitude, At(0, -7).Longitude, 10, SplitType.Finish, "F");
            Start(finish, start);

            // The 5 m pass from -1 m over 9.5 to 10 s meets the start at 0 m a fifth of the way
            // (9.6 s) and the finish at 3 m four fifths of the way (9.9 s).
            SplitResult[] both = Pass(10, 0);
            Assert.Equal(new[] { start, finish }, both.Select(r => r.Split));
            Assert.Equal(new[] { 9.6, 9.9 }, both.Select(r => Math.Round(r.InterpolatedValues[0], 6)));

            // Only 3 s after the last crossing, it does not count; 6 s after, the next one does
            // even 8 m off centre.
            Assert.Empty(Pass(13, 0));
            Assert.Equal(new[] { start, finish }, Pass(16, 8).Select(r => r.Split));
            BasePoint.ResetOldGateTimes();
            // After ResetOldGateTimes a pass 1 s later counts again.
            Assert.Equal(new[] { start, finish }, Pass(17, 0).Select(r => r.Split));
            // Counted neither at 10 km/h nor driven south, nor 21 m off a gate 20 m to each side.
            Assert.Empty(Pass(30, 0, speed: 10));
            Assert.Empty(Pass(40, 0, backwards: true));
            Assert.Empty(Pass(50, 21));
            Global.Instance.GateWidthMetres = 25;
            Start(finish, start);
            // Once the gates are recomputed at 25 m, the 21 m pass counts at both, the finish
            // included though it was built 10 m wide.
            Assert.Equal(new[] { start, finish }, Pass(60, 21).Select(r => r.Split));
        }

        [Fact]
        public void LatLongIsConvertedToMetresAndFeet()
        {
            // At 45 degrees North a minute of latitude is 1852.2 m and a minute of longitude 1314.1 m.
            BasePoint.Calculate(45 * 60, 10 * 60);
            Assert.Equal(1852.2, BasePoint.ConvertLatLongToMetres(45 * 60 + 1, 10 * 60).Y, 0);
            Assert.Equal(0, BasePoint.ConvertLatLongToMetres(45 * 60 + 1, 10 * 60).X, 3);
            Assert.Equal(-1314.1, BasePoint.ConvertLatLongToMetres(45 * 60, 10 * 60 - 1).X, 0);
            Assert.Equal(-1314.1 * 3.28084, BasePoint.ConvertLatLongToFeet(45 * 60, 10 * 60 - 1).X, 0);
            // The ratio is metres per minute of longitude over those of latitude: 1314.1 / 1852.2
            // = 0.709.
            Assert.Equal(1314.1 / 1852.2, BasePoint.Ratio, 3);
        }

        private static void Start(params SplitPoint[] splits)
        {
            // VirtualGate works from Global.Splits, so the gate information is recalculated each
            // time they are replaced.
            Global.Instance.Splits = new ObservableCollection<SplitPoint>(splits);
            LapTiming.CalculateVirtualGateInformation();
        }

        /// <summary>
        /// Drives 5 m North through the gates at the given distance East of them, in half a second ending at the given time.
        /// </summary>
        private static SplitResult[] Pass(double time, double east, double speed = 50, bool backwards = false)
        {
            (LatitudeMinutes Latitude, LongitudeMinutes Longitude) from = At(east, backwards ? 4 : -1);
            (LatitudeMinutes Latitude, LongitudeMinutes Longitude) to = At(east, backwards ? -1 : 4);
            // Only time is passed as an extra pair, so InterpolatedValues[0] is the crossing time.
            return LapTiming.VirtualGate(20, 5, time, speed, new DataNowAndThen(to.Latitude, from.Latitude), new DataNowAndThen(to.Longitude, from.Longitude), new DataNowAndThen(time, time - 0.5));
        }

        /// <summary>
        /// A gate at the given angle on the circle, the point ten samples (10 m) before giving its direction.
        /// </summary>
        private static SplitPoint Gate(double degrees, SplitType type, bool ecef)
        {
            (LatitudeMinutes Latitude, LongitudeMinutes Longitude) point = OnCircle(degrees);
            (LatitudeMinutes Latitude, LongitudeMinutes Longitude) before = OnCircle(degrees - 6);
            return ecef
                ? SplitPoint.GetEcefSplitPoint(point.Latitude, point.Longitude, before.Latitude, before.Longitude, Global.Instance.GateWidthMetres * 2, type, string.Empty)
                : new SplitPoint(type, string.Empty, point.Longitude, point.Latitude, before.Longitude, before.Latitude, null);
        }

        private static (LatitudeMinutes Latitude, LongitudeMinutes Longitude) OnCircle(double degrees)
        {
            double radius = LapMetres / (2 * Math.PI);
            // Angle 0 lies East of the base point and angles grow anticlockwise, towards North.
            return At(radius * Math.Cos(degrees * Math.PI / 180), radius * Math.Sin(degrees * Math.PI / 180));
        }

        /// <summary>
        /// The position the given metres East and North of the base point (near enough: 1852 m to the minute).
        /// </summary>
        private static (LatitudeMinutes Latitude, LongitudeMinutes Longitude) At(double east, double north)
        {
            // A minute of longitude shrinks with the cosine of latitude: at 52 degrees about 1852
            // * 0.616 = 1140 m.
            return (BaseLatitude + north / 1852, BaseLongitude + east / (1852 * Math.Cos(BaseLatitude / 60 * Math.PI / 180)));
        }
    }
}
