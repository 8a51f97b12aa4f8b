/*
 * Derives the per-sample channels a data file lacks from the ones it logs. Calculate turns UTC
 * time of day into elapsed seconds and uses that time axis in Rates, a centred difference, to get
 * longitudinal acceleration from speed, turn rate from heading, and vertical acceleration from
 * vertical velocity or from height differenced twice. Distance is summed separately from latitude
 * and longitude. ToG converts the results to g.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Calculates the channels that a data file does not log: elapsed time, distance and accelerations.
    /// </summary>
    internal static class DataCalculations
    {
        private const double EarthRadiusMetres = 6371000;
        private const double SecondsPerDay = 86400;
        private const double KilometresPerHourToMetresPerSecond = 1 / 3.6;

        /// <summary>
        /// The calculated channels of the first count samples. Missing speed or heading count as zero.
        /// </summary>
        public static File.CalculatedData Calculate(File.Data data, int count)
        {
            // This time axis is what every rate is taken against; with no UTC channel it is all
            // zeros, so every Rates result becomes 0.
            double[] time = ElapsedTimes(data.UtcTime, count);
            // A missing speed or heading becomes a zero array of count entries, so the lambdas
            // below can index it for every sample.
            double[] speed = data.SpeedKilometresPerHour?.Select(v => v * KilometresPerHourToMetresPerSecond).ToArray() ?? new double[count];
            double[] heading = data.Heading?.ToArray() ?? new double[count];
            double[] longitudinal = Rates(time, (after, before) => speed[after] - speed[before]);
            // IEEERemainder folds the heading change into -180..180 degrees, so a turn from 359 to
            // 1 counts as +2, not -358, before it becomes radians.
            double[] turnRate = Rates(time, (after, before) => Math.IEEERemainder(heading[after] - heading[before], 360) * Math.PI / 180);
            // Centripetal acceleration is rate of turn times speed: 0.1 rad/s at 20 m/s gives 2
            // m/s².
            double[] lateral = turnRate.Select((rate, i) => rate * speed[i]).ToArray();

            double[] verticalVelocity = data.VerticalVelocityKilometresPerHour?.Select(v => v * KilometresPerHourToMetresPerSecond).ToArray();
            // Height is the fallback: differencing it gives a vertical velocity, which is
            // differenced again below; with neither channel, VerticalAcceleration stays null.
            if (verticalVelocity == null && data.HeightMetres != null)
            {
                double[] height = data.HeightMetres.Select(h => (double)h).ToArray();
                verticalVelocity = Rates(time, (after, before) => height[after] - height[before]);
            }

            return new File.CalculatedData
            {
                ElapsedTimeSeconds = time.Select(t => new TimeSeconds(t)).ToList(),
                DistanceMetres = Distances(data.LatitudeMinutes, data.LongitudeMinutes, count),
                LongitudinalAcceleration = ToG(longitudinal),
                LateralAcceleration = ToG(lateral),
                CombinedAcceleration = ToG(lateral.Select((a, i) => Math.Sqrt(a * a + longitudinal[i] * longitudinal[i]))),
                VerticalAcceleration = verticalVelocity == null ? null : ToG(Rates(time, (after, before) => verticalVelocity[after] - verticalVelocity[before])),
            };
        }

        /// <summary>
        /// Seconds from the first sample, to the microsecond, from the UTC time of day: a step back of more than half a
        /// day is midnight.
        /// </summary>
        private static double[] ElapsedTimes(List<TimeSeconds> utc, int count)
        {
            double[] elapsed = new double[count];
            double dayOffset = 0;
            for (int i = 1; i < count && utc != null; i++)
            {
                // A drop of more than half a day means the clock passed midnight: 86399.5 followed
                // by 0.5 is below 86399.5 - 43200, so 86400 is added to this and every later
                // sample.
                if (utc[i] < utc[i - 1] - SecondsPerDay / 2)
                {
                    dayOffset += SecondsPerDay;
                }

                // Rounding to six decimals removes floating-point noise from the subtraction;
                // elapsed[0] stays 0.
                elapsed[i] = Math.Round(utc[i] + dayOffset - utc[0], 6);
            }

            return elapsed;
        }

        /// <summary>
        /// The distance travelled up to each sample along the great circles between fixes; a sample at 0,0 has no fix.
        /// </summary>
        private static List<DistanceMetres> Distances(List<LatitudeMinutes> latitudes, List<LongitudeMinutes> longitudes, int count)
        {
            List<DistanceMetres> distances = new List<DistanceMetres>(count);
            double total = 0;
            for (int i = 0; i < count; i++)
            {
                // A segment adds distance only when both of its ends have a fix, so a gap leaves
                // the total flat instead of jumping to or from 0,0.
                if (i > 0 && latitudes != null && longitudes != null && HasFix(latitudes[i], longitudes[i]) && HasFix(latitudes[i - 1], longitudes[i - 1]))
                {
                    double lat1 = Radians(latitudes[i - 1]);
                    double lat2 = Radians(latitudes[i]);
                    double sinHalfLat = Math.Sin((lat2 - lat1) / 2);
                    double sinHalfLong = Math.Sin((Radians(longitudes[i]) - Radians(longitudes[i - 1])) / 2);
                    double a = sinHalfLat * sinHalfLat + Math.Cos(lat1) * Math.Cos(lat2) * sinHalfLong * sinHalfLong;
                    // Haversine step; Math.Min stops rounding from pushing the Asin argument above
                    // 1, which would give NaN.
                    total += 2 * EarthRadiusMetres * Math.Asin(Math.Min(1, Math.Sqrt(a)));
                }

                distances.Add(total);
            }

            return distances;
        }

        private static bool HasFix(double latitude, double longitude)
        {
            return latitude != 0 || longitude != 0;
        }

        private static double Radians(double minutes)
        {
            // Positions are held in minutes of arc: dividing by 60 gives degrees, which are then
            // converted to radians.
            return minutes / 60 * Math.PI / 180;
        }

        /// <summary>
        /// The rate of change at each sample: the difference between its neighbours over the time between them.
        /// </summary>
        private static double[] Rates(double[] time, Func<int, int, double> difference)
        {
            double[] rates = new double[time.Length];
            for (int i = 0; i < time.Length; i++)
            {
                // Centred inside the array, one-sided at the ends: with times 0, 0.1, 0.2 and
                // speeds 10, 11, 13, sample 1 gets (13-10)/0.2 = 15 and sample 0 gets (11-10)/0.1
                // = 10.
                int before = Math.Max(i - 1, 0);
                int after = Math.Min(i + 1, time.Length - 1);
                double interval = time[after] - time[before];
                // A single sample, or times that repeat or step back, give an interval of zero or
                // less and a rate of 0.
                rates[i] = interval > 0 ? difference(after, before) / interval : 0;
            }

            return rates;
        }

        private static List<AccelerationG> ToG(IEnumerable<double> metresPerSecondSquared)
        {
            return metresPerSecondSquared.Select(a => new AccelerationG(a / AccelerationConstants.GToMetresPerSecondSquared)).ToList();
        }
    }
}
