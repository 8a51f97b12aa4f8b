/*
 * Holds fixed limits and timing values, set in the constructor so every instance carries the same
 * numbers. The readonly fields cannot change afterwards, and the two repeat-button values can be
 * set only inside this class.
 */
using Melmevo.DataSource;

namespace CircuitTools
{
    public class Constants
    {
        public readonly int MaxRuns;
        public readonly int MaxChannels;
        public readonly int MaxVideos;
        public int RepeatButtonDelay { get; private set; }
        public int RepeatButtonInterval { get; private set; }

        public readonly SpeedKilometresPerHour MinimumSplitSpeedkmh;

        public readonly TimeSeconds MinimumTimeForSameSplit;

        public readonly int MaxSplits;

        public Constants()
        {
            MaxRuns = 6;
            MaxChannels = 12;
            MaxVideos = 6;
            RepeatButtonDelay = 250;
            RepeatButtonInterval = 100;
            MinimumSplitSpeedkmh = 0.0;
            MinimumTimeForSameSplit = 5;
            MaxSplits = 20;
        }
    }
}
