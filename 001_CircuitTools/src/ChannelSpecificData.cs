using System.Collections.Generic;

namespace CircuitTools
{
    /// <summary>
    /// Class to store all channel specific data stored within an Exe instance
    /// </summary>
    public class ChannelSpecificData
    {
        #region Private Data Members

        // 2.0.32 LatLong properties
        private List<int> latLongPositionCompareIndex;
        private List<float> latLongPositionTimeOffset;

        private const int defaultIndex = -1;
        private const float defaultOffset = 0f;

        private int lineCount;

        #endregion Private Data Members

        #region Public Properties

        // 2.0.32 LatLong properties
        public List<int> LatLongPositionCompareIndex
        {
            get
            {
                return latLongPositionCompareIndex;
            }
        }

        public List<float> LatLongPositionTimeOffset
        {
            get
            {
                return latLongPositionTimeOffset;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Clears the positional data channels
        /// </summary>
        public void ClearLatLongPositionChannels()
        {
            // Both properties return null after this until one of the initialise overloads runs
            // again.
            latLongPositionCompareIndex = null;
            latLongPositionTimeOffset = null;
        }

        /// <summary>
        /// Initialises the positional data channels
        /// </summary>
        public void InitialiseLatLongPositionChannels()
        {
            // Reuses the count from the last initialisation; before any initialisation it is 0, so
            // this builds empty lists rather than leaving them null.
            InitialiseLatLongPositionChannels(lineCount);
        }

        /// <summary>
        /// Initialises the positional data channels with a known number of lines
        /// </summary>
        public void InitialiseLatLongPositionChannels(int lineCount)
        {
            // Pre-populate the channels
            latLongPositionCompareIndex = new List<int>(lineCount);
            latLongPositionTimeOffset = new List<float>(lineCount);
            for (int index = 0; index < lineCount; index++)
            {
                // Each line starts at -1 and 0 so callers can assign by line index. Both lists
                // always end up the same length.
                latLongPositionCompareIndex.Add(defaultIndex);
                latLongPositionTimeOffset.Add(defaultOffset);
            }

            // Set the line count
            this.lineCount = lineCount;
        }
    }
}
