using System.Collections.Generic;

namespace CircuitTools
{
    /// <summary>
    /// A copy of a lap that is drawn on the graph, with the slot it is drawn in.
    /// </summary>
    public class LapOnGraph : Lap
    {
        /// <summary>
        /// Copies the lap, its splits cloned.
        /// </summary>
        /// <param name="lap">The lap to copy.</param>
        public LapOnGraph(Lap lap)
            : base(lap.Session, lap.FileData, lap.Time, lap.VMax, lap.Splits ?? new List<Split>(), lap.StartTime, lap.EndTime)
        {
            // A null Splits on the source becomes an empty list in the base call. Index is not
            // copied and stays 0 until it is assigned.
            ShortName = lap.ShortName;
            LongName = lap.LongName;
            Distance = lap.Distance;
            Datum = lap.Datum;
            Colour = lap.Colour;
            Finalised = lap.Finalised;
            isDisplayed = lap.IsDisplayed;
        }

        /// <summary>
        /// The slot of the lap on the graph, from 0 to Constants.MaxRuns - 1.
        /// </summary>
        public int Index { get; set; }
    }
}
