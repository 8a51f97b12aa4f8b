using System.Collections.Generic;
using System.IO;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    public static partial class MelmevoDataFile
    {
        /// <summary>
        /// The parts of a data file.
        /// </summary>
        public static class File
        {
            /// <summary>
            /// One [section] of a file: the lines after its [name] line up to the next [name] line.
            /// </summary>
            public class Section
            {
                internal Section(string name)
                {
                    this.Name = name;
                }

                /// <summary>
                /// The section's [name] line, trimmed; empty for the lines before the first section.
                /// </summary>
                internal string Name { get; }

                /// <summary>
                /// The section's lines as written, blank ones included.
                /// </summary>
                public List<string> Lines { get; } = new List<string>();
            }

            /// <summary>
            /// The logged channels, one value a sample. A channel that the file does not hold is null.
            /// </summary>
            public class Data
            {
                public List<Satellites> Satellites { get; internal set; }

                /// <summary>
                /// UTC time of day, in seconds (written hhmmss.ss in the file).
                /// </summary>
                public List<TimeSeconds> UtcTime { get; internal set; }

                public List<LatitudeMinutes> LatitudeMinutes { get; internal set; }

                /// <summary>
                /// Longitude, East positive (West positive in the file).
                /// </summary>
                public List<LongitudeMinutes> LongitudeMinutes { get; internal set; }

                public List<SpeedKilometresPerHour> SpeedKilometresPerHour { get; internal set; }

                /// <summary>
                /// Heading in degrees.
                /// </summary>
                public List<double> Heading { get; internal set; }

                public List<DistanceMetres> HeightMetres { get; internal set; }

                public List<TimeSeconds> TriggerEventTimeSeconds { get; internal set; }

                public List<SpeedKilometresPerHour> VerticalVelocityKilometresPerHour { get; internal set; }

                public List<SpeedKilometresPerHour> SpeedQualityKilometresPerHour { get; internal set; }

                public List<AccelerationG> GpsLateralAcceleration { get; internal set; }

                public List<AccelerationG> GpsLongitudinalAcceleration { get; internal set; }

                public List<Satellites> GlonassSatellites { get; internal set; }

                public List<Satellites> GpsSatellites { get; internal set; }

                /// <summary>
                /// The video files and the position in them of each sample; null when the file has no [avi] section.
                /// </summary>
                public AviDetails AviFiles { get; internal set; }

                /// <summary>
                /// The other channels (e.g. from the CAN bus), in file order; null when there are none.
                /// </summary>
                public List<CanData> Can { get; internal set; }
            }

            /// <summary>
            /// What a file is: its path, sample count, log rate and creation date.
            /// </summary>
            public class Details
            {
                public FileInfo TheFile { get; set; }

                /// <summary>
                /// The number of samples.
                /// </summary>
                public int LineCount { get; set; }

                /// <summary>
                /// The date and time the file was created, as written after "File created on".
                /// </summary>
                public string CreationDateTime { get; set; }

                /// <summary>
                /// Samples a second; 0 when unknown.
                /// </summary>
                public double LogRateHz { get; set; }
            }

            /// <summary>
            /// The video files of a data file, from its [avi] section and its video channels.
            /// </summary>
            public class AviDetails
            {
                /// <summary>
                /// The start of each video file's name, before its four-digit index.
                /// </summary>
                public string BaseName { get; set; }

                /// <summary>
                /// The video files' extension, with its dot.
                /// </summary>
                public string FileExtension { get; internal set; }

                /// <summary>
                /// The names (without folder) of the video files that samples refer to: BaseName, index, FileExtension.
                /// </summary>
                public List<string> Files { get; internal set; } = new List<string>();

                /// <summary>
                /// For each sample, the index of its video file (-1 where the file has no such channel).
                /// </summary>
                public List<AviData> FileIndex { get; } = new List<AviData>();

                /// <summary>
                /// For each sample, the time into its video file in milliseconds (negative: none).
                /// </summary>
                public List<AviData> SyncTime { get; } = new List<AviData>();
            }

            /// <summary>
            /// The name and units of a channel.
            /// </summary>
            public class CanChannel
            {
                public string Name { get; set; }

                public string Units { get; set; }
            }

            /// <summary>
            /// A channel other than the GPS ones, with its values.
            /// </summary>
            public class CanData : CanChannel
            {
                public List<Melmevo.DataSource.CanData> Data { get; } = new List<Melmevo.DataSource.CanData>();
            }

            /// <summary>
            /// The channels calculated from the logged ones, one value a sample.
            /// </summary>
            public class CalculatedData
            {
                /// <summary>
                /// Seconds since the first sample, continuing across midnight.
                /// </summary>
                public List<TimeSeconds> ElapsedTimeSeconds { get; set; }

                /// <summary>
                /// Distance travelled since the first sample.
                /// </summary>
                public List<DistanceMetres> DistanceMetres { get; set; }

                /// <summary>
                /// Sideways acceleration from the speed and the rate of turn, positive when turning right.
                /// </summary>
                public List<AccelerationG> LateralAcceleration { get; set; }

                /// <summary>
                /// Acceleration along the direction of travel, from the change of speed.
                /// </summary>
                public List<AccelerationG> LongitudinalAcceleration { get; set; }

                /// <summary>
                /// The size of the lateral and longitudinal accelerations together.
                /// </summary>
                public List<AccelerationG> CombinedAcceleration { get; set; }

                /// <summary>
                /// Upward acceleration from the vertical velocity, or from the height; null when the file has neither.
                /// </summary>
                public List<AccelerationG> VerticalAcceleration { get; set; }
            }
        }
    }
}
