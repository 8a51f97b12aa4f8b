using System;
using System.Collections.Generic;
using Melmevo.DataTypes;

namespace CircuitTools
{
    /// <summary>
    /// An event args class for the SessionDataChanged event: the laps to show have changed.
    /// </summary>
    public class SessionDataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The laps to show.
        /// </summary>
        public readonly List<SessionDataInformation> Info;

        /// <summary>
        /// Whether every window should redraw all its runs.
        /// </summary>
        public readonly bool UpdateAll;

        /// <summary>
        /// The range of split indices to show; empty when the whole laps are shown.
        /// </summary>
        public readonly Range<int> ShowSplits;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="info">The laps to show.</param>
        /// <param name="updateAll">Whether every window should redraw all its runs.</param>
        /// <param name="showSplits">The range of split indices to show.</param>
        public SessionDataChangedEventArgs(List<SessionDataInformation> info, bool updateAll, Range<int> showSplits)
        {
            // Info is stored by reference, so the receiver sees the sender's list itself.
            Info = info;
            UpdateAll = updateAll;
            // ShowSplits holds 1-based split numbers; SessionDataControl treats a Min of 0 as
            // whole laps.
            ShowSplits = showSplits;
        }
    }
}
