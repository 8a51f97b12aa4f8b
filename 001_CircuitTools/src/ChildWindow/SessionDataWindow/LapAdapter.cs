using Melmevo.DataSource;

namespace CircuitTools
{
    /// <summary>
    /// A lap as offered for export, with whether it is chosen.
    /// </summary>
    public class LapAdapter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="lap">The lap.</param>
        public LapAdapter(Lap lap)
        {
            Lap = lap;
            // Every lap starts chosen, so the export dialog lists all laps already ticked.
            Selected = true;
        }

        /// <summary>
        /// The lap.
        /// </summary>
        public Lap Lap { get; }

        /// <summary>
        /// The lap's name and time, e.g. "Session 1 - Lap 3 - 1:23.45".
        /// </summary>
        public string Name => $"{Lap.LongName} - {new TimeSeconds(Lap.Time).ToString(TimeUnit.MinuteSeconds)}";

        /// <summary>
        /// Whether the lap is to be exported.
        /// </summary>
        public bool Selected { get; set; }
    }
}
