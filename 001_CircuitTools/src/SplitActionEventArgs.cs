using System;
using Melmevo.DataSource;

namespace CircuitTools
{
    /// <summary>
    /// Event Args when a split is created, moved or deleted
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class SplitActionEventArgs : EventArgs
    {
        /// <summary>
        /// Type of action performed on the split
        /// </summary>
        public readonly SplitActions Action;

        /// <summary>
        /// Split type: Lap, Time or Distance.
        /// </summary>
        public readonly SplitType SplitType;

        /// <summary>
        /// Value of the split point
        /// </summary>
        public readonly double CursorValue;

        /// <summary>
        /// Sundry data which is passed back, such as the section colour
        /// </summary>
        public readonly object[] Data;

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitActionEventArgs" /> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="splitType">Type of the split.</param>
        /// <param name="cursorValue">The cursor value.</param>
        /// <param name="data">The data.</param>
        public SplitActionEventArgs(SplitActions action, SplitType splitType, double cursorValue, params object[] data)
        {
            // The values are fixed at construction, so handlers all see the same data.
            this.Action = action;
            this.SplitType = splitType;
            // Whether this is a time or a distance depends on SplitType.
            this.CursorValue = cursorValue;
            // When the caller passes no extra values, Data is an empty array, not null. A passed
            // array is stored as is, not copied.
            this.Data = data;
        }
    }
}
