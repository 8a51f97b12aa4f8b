using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.Maths;

namespace Melmevo.LapTiming
{
    /// <summary>
    /// Virtual timing gates. A gate is a line of its width through its point, square to the direction of travel there
    /// (from the point ten samples before to the point); it counts only when crossed in that direction.
    /// </summary>
    public static class LapTiming
    {
        private static Gate[] gates = new Gate[0];

        /// <summary>
        /// Builds the gates of Global.Instance.Splits about the base point, each twice Global.Instance.GateWidthMetres wide.
        /// No gate has been crossed yet.
        /// </summary>
        public static void CalculateVirtualGateInformation()
        {
            double width = Global.Instance.GateWidthMetres * 2;
            gates = Global.Instance.Splits.Select(s => new Gate(s, width)).ToArray();
        }

        /// <summary>
        /// The gates crossed between the previous sample and the current one, in the order they were crossed.
        /// </summary>
        /// <param name="minimumSpeed">Below this speed no gate counts</param>
        /// <param name="minimumTimeForSameSplit">A gate crossed again within this time of its last crossing does not count</param>
        /// <param name="time">The time of the current sample</param>
        /// <param name="speed">The speed at the current sample</param>
        /// <param name="latitude">The latitudes of the current and previous samples</param>
        /// <param name="longitude">The longitudes of the current and previous samples</param>
        /// <param name="interpolate">Channels to read at each crossing</param>
        /// <returns>Each crossing with its gate and the channels at the crossing; empty when there is none</returns>
        public static SplitResult[] VirtualGate(SpeedKilometresPerHour minimumSpeed, TimeSeconds minimumTimeForSameSplit, TimeSeconds time, SpeedKilometresPerHour speed, DataNowAndThen latitude, DataNowAndThen longitude, params DataNowAndThen[] interpolate)
        {
            if ((double)speed < minimumSpeed)
            {
                return new SplitResult[0];
            }

            Point then = BasePoint.ConvertLatLongToMetres(latitude.Then, longitude.Then);
            Point now = BasePoint.ConvertLatLongToMetres(latitude.Now, longitude.Now);
            List<KeyValuePair<double, SplitPoint>> crossings = new List<KeyValuePair<double, SplitPoint>>();

            foreach (Gate gate in gates)
            {
                double fraction = gate.Crossing(then, now);

                // OldTime is NaN until the gate is first crossed, and a comparison with NaN is false.
                if (!double.IsNaN(fraction) && !(Math.Abs(time - gate.OldTime) < minimumTimeForSameSplit))
                {
                    gate.OldTime = time;
                    crossings.Add(new KeyValuePair<double, SplitPoint>(fraction, gate.Split));
                }
            }

            return crossings
                .OrderBy(c => c.Key)
                .Select(c => new SplitResult(c.Value, interpolate.Select(channel => channel.At(c.Key)).ToArray()))
                .ToArray();
        }

        internal static void ResetOldGateTimes()
        {
            foreach (Gate gate in gates)
            {
                gate.OldTime = double.NaN;
            }
        }

        /// <summary>
        /// One gate on the base point's grid.
        /// </summary>
        private class Gate
        {
            private readonly Point centre;
            private readonly Point direction;
            private readonly double halfWidth;

            public Gate(SplitPoint split, double width)
            {
                this.Split = split;
                this.OldTime = double.NaN;
                this.halfWidth = width / 2;
                this.centre = split.ReferenceEcef != null
                    ? BasePoint.ConvertEcefToMetres(split.ReferenceEcef)
                    : BasePoint.ConvertLatLongToMetres(split.LatitudeMinutes, split.LongitudeMinutes);

                // A gate whose two points are one has no direction: NaN, and it is never crossed.
                Point before = BasePoint.ConvertLatLongToMetres(split.LatitudeMinutesMinus10, split.LongitudeMinutesMinus10);
                double length = Math.Sqrt(Math.Pow(this.centre.X - before.X, 2) + Math.Pow(this.centre.Y - before.Y, 2));
                this.direction = new Point((this.centre.X - before.X) / length, (this.centre.Y - before.Y) / length);

                split.GateStartPoint = new EastNorthPoint(this.centre.X - this.direction.Y * this.halfWidth, this.centre.Y + this.direction.X * this.halfWidth);
            }

            public SplitPoint Split { get; }

            /// <summary>
            /// The time of the last crossing that counted, or NaN.
            /// </summary>
            public double OldTime { get; set; }

            /// <summary>
            /// The fraction of the way from then to now at which the track crosses the gate forwards, or NaN.
            /// A sample right on the line counts as past it.
            /// </summary>
            public double Crossing(Point then, Point now)
            {
                double alongThen = this.Along(then);
                double alongNow = this.Along(now);
                if (!(alongThen < 0 && alongNow >= 0))
                {
                    return double.NaN;
                }

                double fraction = alongThen / (alongThen - alongNow);
                double across = this.Across(then) + (this.Across(now) - this.Across(then)) * fraction;
                return Math.Abs(across) <= this.halfWidth ? fraction : double.NaN;
            }

            private double Along(Point p)
            {
                return (p.X - this.centre.X) * this.direction.X + (p.Y - this.centre.Y) * this.direction.Y;
            }

            private double Across(Point p)
            {
                return (p.Y - this.centre.Y) * this.direction.X - (p.X - this.centre.X) * this.direction.Y;
            }
        }
    }
}
