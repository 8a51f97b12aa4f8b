using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Reads and writes the timing gates of the [laptiming] section of a data or split file. A gate is one line:
    /// its kind (Start, Split or Finish), the longitude and latitude of its point and of the point ten samples
    /// before it, in signed minutes with the longitude West positive, then "¬" and its name.
    /// </summary>
    public static class SplitFile
    {
        private const string SectionName = "[laptiming]";

        /// <summary>
        /// The words for the gate kinds, indexed by SplitType Start, Split and Finish.
        /// </summary>
        private static readonly string[] GateWords = { "Start", "Split", "Finish" };

        /// <summary>
        /// Raised through OnLoadComplete once a split file chosen by the user has been read.
        /// </summary>
        public static event EventHandler<LoadCompleteEventArgs> LoadComplete;

        /// <summary>
        /// Raised through OnSaveComplete once a split file chosen by the user has been written.
        /// </summary>
        public static event EventHandler<Events.SaveCompleteEventArgs> SaveComplete;

        /// <summary>
        /// Reads the gates of the file's [laptiming] section and calls back before returning; the gates are null
        /// when the file has none or cannot be read.
        /// </summary>
        public static void Load(string vboPath, Action<LoadCompleteEventArgs> callback)
        {
            List<SplitPoint> splits = MelmevoDataFile.ReadOrNull(() => DataFileReader.ReadSections(vboPath, SectionName))?
                .SelectMany(s => s.Lines).Select(ParseGate).Where(s => s != null).ToList();
            callback(new LoadCompleteEventArgs(splits != null && splits.Any() ? splits : null));
        }

        /// <summary>
        /// Writes a split file holding the Start, Split and Finish gates in a [laptiming] section.
        /// </summary>
        public static void Save(string path, IEnumerable<SplitPoint> splits)
        {
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "File created on {0:dd/MM/yyyy} at {0:HH:mm:ss}", DateTime.Now));
                writer.WriteLine();
                writer.WriteLine(SectionName);
                foreach (SplitPoint split in splits.Where(s => (int)s.Type < GateWords.Length))
                {
                    writer.WriteLine(
                        "{0}   {1} {2} {3} {4} ¬ {5}",
                        GateWords[(int)split.Type],
                        new LongitudeMinutes(-split.LongitudeMinutes).ToString(LatLongUnit.Minutes),
                        split.LatitudeMinutes.ToString(LatLongUnit.Minutes),
                        new LongitudeMinutes(-split.LongitudeMinutesMinus10).ToString(LatLongUnit.Minutes),
                        split.LatitudeMinutesMinus10.ToString(LatLongUnit.Minutes),
                        split.Name);
                }

                writer.WriteLine();
            }
        }

        /// <summary>
        /// Raises LoadComplete.
        /// </summary>
        public static void OnLoadComplete(LoadCompleteEventArgs e)
        {
            LoadComplete?.Invoke(null, e);
        }

        /// <summary>
        /// Raises SaveComplete.
        /// </summary>
        public static void OnSaveComplete(Events.SaveCompleteEventArgs e)
        {
            SaveComplete?.Invoke(null, e);
        }

        /// <summary>
        /// The gate written on a [laptiming] line; null for a line that is not a gate.
        /// </summary>
        private static SplitPoint ParseGate(string line)
        {
            string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int type = fields.Length < 5 ? -1 : Array.FindIndex(GateWords, w => string.Equals(w, fields[0], StringComparison.OrdinalIgnoreCase));
            double[] values = new double[4];
            for (int v = 0; type >= 0 && v < values.Length; v++)
            {
                if (!double.TryParse(fields[v + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[v]))
                {
                    return null;
                }
            }

            return type < 0 ? null : new SplitPoint((SplitType)type, string.Join(" ", fields.Skip(6)), -values[0], values[1], -values[2], values[3], null);
        }

        /// <summary>
        /// The gates read from a file.
        /// </summary>
        public class LoadCompleteEventArgs : EventArgs
        {
            public LoadCompleteEventArgs(IEnumerable<SplitPoint> splitPoints)
            {
                this.SplitPoints = splitPoints;
            }

            /// <summary>
            /// The gates in file order; null when there are none.
            /// </summary>
            public IEnumerable<SplitPoint> SplitPoints { get; }
        }
    }
}
