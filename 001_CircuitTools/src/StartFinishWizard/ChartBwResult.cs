namespace CircuitTools
{
    /// <summary>
    /// The track points worked out in the background for the start/finish wizard's map.
    /// </summary>
    class ChartBwResult
    {
        internal readonly double[] x;
        internal readonly double[] y;

        /// <summary>
        /// The arrays are stored as passed, without copying.
        /// </summary>
        internal ChartBwResult(double[] x, double[] y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
