using System.Windows.Media;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace CircuitTools
{
    /// <summary>
    /// The session data used by the Circuit Tools
    /// </summary>
    public class SessionDataInformation
    {
        /// <summary>
        /// The lap data
        /// </summary>
        public readonly Lap Lap;

        /// <summary>
        /// The file the data is from
        /// </summary>
        public readonly FileData FileInfo;

        /// <summary>
        /// The start index of the data 
        /// </summary>
        public readonly int StartIndex;

        /// <summary>
        /// The end index of the data 
        /// </summary>
        public readonly int EndIndex;

        /// <summary>
        /// The session number of the data 
        /// </summary>
        public int SessionNumber;

        /// <summary>
        /// The colour of the data
        /// </summary>
        public readonly Color Colour;

        /// <summary>
        /// Cursor position in time or distance
        /// </summary>
        public readonly double CursorPos;

        /// <summary>
        /// Initialises a new instance of the <see cref="SessionDataInformation"/> class.
        /// </summary>
        /// <param name="lap">The lap.</param>
        /// <param name="sessionNumber">The session number.</param>
        /// <param name="startIndex">Start index of the lap.</param>
        /// <param name="endIndex">End index of the lap.</param>
        /// <param name="cursorPos">Cursor position in time or distance.</param>
        public SessionDataInformation(Lap lap, int sessionNumber, int startIndex, int endIndex, double cursorPos)
        {
            // This constructor sets CursorPos and leaves Colour at its default value, so callers
            // that draw a colour need the other constructors.
            Lap = lap;
            // FileInfo is null when lap is null, and StartIndex and EndIndex are then stored as
            // given.
            FileInfo = lap?.FileData;
            StartIndex = startIndex;
            EndIndex = endIndex;
            SessionNumber = sessionNumber;
            CursorPos = cursorPos;

        }
        /// <summary>
        /// Initialises a new instance of the <see cref="SessionDataInformation"/> class.
        /// </summary>
        /// <param name="lap">The lap.</param>
        /// <param name="sessionNumber">The session number.</param>
        /// <param name="startIndex">Start index of the lap.</param>
        /// <param name="endIndex">End index of the lap.</param>
        /// <param name="colour">The colour.</param>
        public SessionDataInformation(Lap lap, int sessionNumber, int startIndex, int endIndex, Color colour)
        {
            Lap = lap;
            FileInfo = lap?.FileData;
            StartIndex = startIndex;
            EndIndex = endIndex;
            SessionNumber = sessionNumber;
            // This constructor leaves CursorPos at zero.
            Colour = colour;
        }
        /// <summary>
        /// Initialises a new instance of the <see cref="SessionDataInformation"/> class.
        /// </summary>
        /// <param name="data">The Data file.</param>
        /// <param name="sessionNumber">The Session Number.</param>
        /// <param name="colour">The Colour.</param>
        public SessionDataInformation(FileData data, int sessionNumber, Color colour)
        {
            // Lap stays null here, so code reading Lap must handle sessions built from a whole
            // file.
            this.FileInfo = data;
            this.StartIndex = 0;
            // The whole file is covered and EndIndex is the last line index, inclusive; a file of
            // 500 lines gives 0 to 499. data, its Data and its Details must not be null, or this
            // throws.
            this.EndIndex = FileInfo.Data.Details.LineCount - 1;
            this.SessionNumber = sessionNumber;
            this.Colour = colour;
        }
    }
}
