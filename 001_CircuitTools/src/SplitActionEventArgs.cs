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
        /// <param name="Action">The action.</param>
        /// <param name="SplitType">Type of the split.</param>
        /// <param name="CursorValue">The cursor value.</param>
        /// <param name="Data">The data.</param>
        public SplitActionEventArgs(SplitActions Action, SplitType SplitType, double CursorValue, params object[] Data)
        {
            this.Action = Action;
            this.SplitType = SplitType;
            this.CursorValue = CursorValue;
            this.Data = Data;
        }
    }
}
