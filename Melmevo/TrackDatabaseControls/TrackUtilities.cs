using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.TrackDatabaseControls
{
    /// <summary>
    /// Reads the circuit database shipped with the program (TrackDatabase/Circuits.txt next to it; its header describes
    /// the format) and finds the circuits near a position.
    /// </summary>
    public static class TrackUtilities
    {
        /// <summary>
        /// Metres in a minute of arc of latitude (one nautical mile).
        /// </summary>
        private const double MetresPerMinute = 1852;

        /// <summary>
        /// How far beyond half its lap length (the farthest a point of the lap can be from its pit lane) a circuit still
        /// counts as near, in metres.
        /// </summary>
        private const double NearMarginMetres = 1000;

        /// <summary>
        /// The folder of the circuit database and of the circuits' track outlines.
        /// </summary>
        public static string DatabaseFolder => Path.Combine(AppContext.BaseDirectory, "TrackDatabase");

        /// <summary>
        /// The circuit database file.
        /// </summary>
        public static string DatabaseFile => Path.Combine(DatabaseFolder, "Circuits.txt");

        /// <summary>
        /// The version line of the circuit database; 0.0 when the database or its version line is missing.
        /// </summary>
        public static Version DatabaseVersion
        {
            get
            {
                ReadDatabase(out Version version);
                return version;
            }
        }

        /// <summary>
        /// The database circuits near a position, nearest first; never null. A circuit is near when the position is
        /// within half its lap length (plus a margin) of it, since no point of a lap is farther than that from the pit lane.
        /// </summary>
        /// <param name="latitudeMinutes">The latitude of the position</param>
        /// <param name="longitudeMinutes">The longitude of the position, East positive</param>
        /// <param name="allCircuits">True for every circuit of the database, nearest first, however far</param>
        public static List<Circuit> GetCircuitsNear(double latitudeMinutes, double longitudeMinutes, bool allCircuits)
        {
            return ReadDatabase(out Version version)
                .Select(c => new { Circuit = c, Distance = DistanceMetres(latitudeMinutes, longitudeMinutes, c.LatitudeMinutes, c.LongitudeMinutes) })
                .Where(c => allCircuits || c.Distance <= c.Circuit.Length / 2 + NearMarginMetres)
                .OrderBy(c => c.Distance)
                .Select(c => c.Circuit)
                .ToList();
        }

        /// <summary>
        /// The path of a circuit's data file (a .vbo file holding its track outline) in the database folder; the file
        /// may not exist.
        /// </summary>
        public static string CircuitFile(string country, string circuit)
        {
            return Path.Combine(DatabaseFolder, country, circuit + ".vbo");
        }

        /// <summary>
        /// The straight-line distance between two positions in metres (flat earth, which is close enough over a few
        /// kilometres).
        /// </summary>
        private static double DistanceMetres(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double north = (latitude2 - latitude1) * MetresPerMinute;
            double east = (longitude2 - longitude1) * MetresPerMinute * Math.Cos((latitude1 + latitude2) / 2 / 60 * Math.PI / 180);
            return Math.Sqrt(north * north + east * east);
        }

        /// <summary>
        /// Reads every circuit of the database; none when the database is missing.
        /// </summary>
        private static List<Circuit> ReadDatabase(out Version version)
        {
            version = new Version(0, 0);
            List<Circuit> circuits = new List<Circuit>();
            if (!File.Exists(DatabaseFile))
            {
                return circuits;
            }

            foreach (string line in File.ReadAllLines(DatabaseFile))
            {
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }

                string[] fields = line.Split('|').Select(f => f.Trim()).ToArray();
                switch (fields[0])
                {
                    case "Version":
                        version = Version.Parse(fields[1]);
                        break;
                    case "Circuit":
                        circuits.Add(new Circuit(fields[1], fields[2], Number(fields[3]), Number(fields[4]), Number(fields[5])));
                        break;
                    default:
                        SplitType type = Enum.Parse<SplitType>(fields[0]);
                        circuits.Last().Splits.Add(new SplitPoint(type, fields[1], Number(fields[2]), Number(fields[3]), Number(fields[4]), Number(fields[5]), null));
                        break;
                }
            }

            return circuits;
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
