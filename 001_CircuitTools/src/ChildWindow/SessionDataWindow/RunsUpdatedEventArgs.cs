using System;
using System.Collections.Generic;

namespace CircuitTools
{
    /// <summary>
    /// An event args class for the RunsUpdated event: the laps drawn on the graph.
    /// </summary>
    public class RunsUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// The laps drawn on the graph.
        /// </summary>
        public readonly IEnumerable<LapOnGraph> DisplayedLaps;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="displayedLaps">The laps drawn on the graph.</param>
        public RunsUpdatedEventArgs(List<LapOnGraph> displayedLaps)
        {
            // The list is stored by reference, so later changes the sender makes to it show
            // through here.
            DisplayedLaps = displayedLaps;
        }
    }
}
