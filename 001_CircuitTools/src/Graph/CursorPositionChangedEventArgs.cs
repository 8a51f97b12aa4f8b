using System;

namespace CircuitTools
{
    /// <summary>
    /// An event args class for the CursorPositionChanged event.
    /// </summary>
    public class CursorPositionChangedEventArgs : EventArgs
    {
        public readonly double CursorXValue;
        public readonly double PositionPercentage;
        /// <summary>
        /// Unlike the other two fields, Scrubbing is writable, so a handler can change it after
        /// construction; it is false when omitted.
        /// </summary>
        public bool Scrubbing;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cursorXValue">Where the new position of the cursor should appear.</param>
        /// <param name="positionPercentage">Used as the location of the track map cursor.</param>
        public CursorPositionChangedEventArgs(double cursorXValue, double positionPercentage, bool scrubbing = false)
        {
            CursorXValue = cursorXValue;
            PositionPercentage = positionPercentage;
            Scrubbing = scrubbing;
        }
    }
}
