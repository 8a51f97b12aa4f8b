using System;

namespace CircuitTools
{
    /// <summary>
    /// An event args class for the GraphLimitsChanged event.
    /// </summary>
    public class GraphLimitsEventArgs : EventArgs
    {
        /// <summary>
        /// The x of the graph
        /// </summary>
        public readonly double MinimumX;

        /// <summary>
        /// The max x of the graph
        /// </summary>
        public readonly double MaximumX;

        /// <summary>
        /// Whether to force update the graph even if the cursor positions are the same
        /// I.e - moving the graph rather than zooming
        /// </summary>
        public readonly bool ForceUpdate;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="minimumX">The new minimum X value</param>
        /// <param name="maximumX">The new maximum X value</param>
        /// <param name="forceUpdate">Force the graph to update, even if the cursor positions are the same (Graph scrolling has occured)</param>
        public GraphLimitsEventArgs(double minimumX, double maximumX, bool forceUpdate = true)
        {
            // The limits are stored as given; nothing orders them or rejects equal or reversed
            // values.
            MinimumX = minimumX;
            MaximumX = maximumX;
            // forceUpdate defaults to true, so a caller must pass false explicitly to signal a
            // zoom rather than a scroll.
            ForceUpdate = forceUpdate;
        }
    }
}
