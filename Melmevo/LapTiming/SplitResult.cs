using Melmevo.DataSource;

namespace Melmevo.LapTiming
{
    /// <summary>
    /// One gate crossing found by LapTiming.VirtualGate.
    /// </summary>
    public class SplitResult
    {
        internal SplitResult(SplitPoint split, double[] interpolatedValues)
        {
            this.Split = split;
            this.InterpolatedValues = interpolatedValues;
        }

        /// <summary>
        /// The gate crossed.
        /// </summary>
        public SplitPoint Split { get; }

        /// <summary>
        /// The channels given to VirtualGate, each at the moment of the crossing.
        /// </summary>
        public double[] InterpolatedValues { get; }
    }
}
