using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Reads and writes the data files (.vbo): text files whose first line is "File created on ..." followed by
    /// [sections], the [data] section holding one sample a line. Load(path, callback) works on a worker thread and
    /// calls back from it; the other reads call back on the caller's thread before they return.
    /// </summary>
    public static partial class MelmevoDataFile
    {
        private static CancellationTokenSource loadCancellation = new CancellationTokenSource();

        /// <summary>
        /// Raised by ReadFileSection(path, sectionName) with the sections read.
        /// </summary>
        public static event EventHandler<ReadFileSectionCompleteEventArgs> ReadFileSectionComplete;

        /// <summary>
        /// The channels a file must hold for Load to accept it.
        /// </summary>
        public enum RequiredChannel
        {
            /// <summary>
            /// Latitude and longitude.
            /// </summary>
            LatLon,
        }

        /// <summary>
        /// The calculated channels a caller needs beyond those Load always calculates.
        /// </summary>
        public enum RequiredCalculatedChannel
        {
            /// <summary>
            /// None beyond elapsed time, distance and the accelerations.
            /// </summary>
            None,
        }

        /// <summary>
        /// Reads every section of the given name (e.g. "[session data]", matched without regard to case) and
        /// calls back with them; the list is empty when the file has none or cannot be read.
        /// </summary>
        public static void ReadFileSection(string path, string sectionName, Action<ReadFileSectionCompleteEventArgs> callback)
        {
            List<File.Section> sections = ReadOrNull(() => DataFileReader.ReadSections(path, sectionName)) ?? new List<File.Section>();
            callback(new ReadFileSectionCompleteEventArgs(new FileInfo(path), sections));
        }

        /// <summary>
        /// Reads every section of the given name and raises ReadFileSectionComplete with them.
        /// </summary>
        public static void ReadFileSection(string path, string sectionName)
        {
            ReadFileSection(path, sectionName, e => ReadFileSectionComplete?.Invoke(null, e));
        }

        /// <summary>
        /// Loads the whole file on a worker thread and calls back from it with the parsed data, or with none when the
        /// file cannot be read or CancelLoad was called meanwhile.
        /// </summary>
        public static void Load(string path, Action<LoadCompleteEventArgs> callback)
        {
            CancellationToken token = loadCancellation.Token;
            Task.Run(() => callback(new LoadCompleteEventArgs(ReadOrNull(() => DataFileReader.Parse(path, true, true, token)))));
        }

        /// <summary>
        /// Loads the whole file and calls back before returning, with no parsed data when the file cannot be read or
        /// lacks the required channels. All calculated channels are calculated.
        /// </summary>
        public static void Load(RequiredChannel channels, RequiredCalculatedChannel calculatedChannels, string path, Action<LoadCompleteEventArgs> callback)
        {
            ParsedData parsedData = ReadOrNull(() => DataFileReader.Parse(path, true, true, CancellationToken.None));
            if (parsedData != null && channels == RequiredChannel.LatLon && (parsedData.Data.LatitudeMinutes == null || parsedData.Data.LongitudeMinutes == null))
            {
                parsedData = null;
            }

            callback(new LoadCompleteEventArgs(parsedData));
        }

        /// <summary>
        /// Reads the file's details (file, sample count, log rate, creation date; and the [avi] details if asked)
        /// without its channels, and calls back before returning; no parsed data when the file cannot be read.
        /// </summary>
        public static void GetFileDetails(string path, Action<LoadCompleteEventArgs> callback, bool loadAviFiles = true)
        {
            callback(new LoadCompleteEventArgs(ReadOrNull(() => DataFileReader.Parse(path, false, loadAviFiles, CancellationToken.None))));
        }

        /// <summary>
        /// Finds the video files of the data file that exist beside it and calls back before returning with their
        /// full paths; TheFile is null when the data file cannot be read.
        /// </summary>
        public static void ReadAviFiles(string path, Action<ReadAviFilesCompleteEventArgs> callback)
        {
            ParsedData parsedData = ReadOrNull(() => DataFileReader.Parse(path, false, true, CancellationToken.None));
            IEnumerable<string> aviFileNames = parsedData?.Data.AviFiles == null
                ? Enumerable.Empty<string>()
                : parsedData.Data.AviFiles.Files.Select(f => Path.Combine(parsedData.Details.TheFile.DirectoryName, f)).Where(System.IO.File.Exists).ToList();
            callback(new ReadAviFilesCompleteEventArgs(parsedData?.Details.TheFile, aviFileNames));
        }

        /// <summary>
        /// Stops the loads under way that Load(path, callback) started; each still calls back, with no parsed data.
        /// </summary>
        public static void CancelLoad()
        {
            Interlocked.Exchange(ref loadCancellation, new CancellationTokenSource()).Cancel();
        }

        /// <summary>
        /// Writes samples to a comma-separated file, one row a sample.
        /// </summary>
        /// <param name="details">The details written above the rows: file name, creation date and time, sample count</param>
        /// <param name="samples">The samples to write</param>
        /// <param name="destinationPath">The file to write; it is replaced if it exists</param>
        /// <param name="includeHeader">True to write the details and a row of column names above the samples</param>
        public static void SaveToCsv(File.Details details, List<Sample> samples, string destinationPath, bool includeHeader)
        {
            using (StreamWriter writer = new StreamWriter(destinationPath, false))
            {
                if (includeHeader)
                {
                    writer.WriteLine("File," + details.TheFile?.Name);
                    writer.WriteLine("Created," + details.CreationDateTime);
                    writer.WriteLine("Samples," + details.LineCount);
                    writer.WriteLine(string.Join(",", samples.FirstOrDefault()?.Names ?? Enumerable.Empty<string>()));
                }

                foreach (Sample sample in samples)
                {
                    writer.WriteLine(string.Join(",", sample.Values.Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                }
            }
        }

        /// <summary>
        /// The result of a read, or null when the file cannot be read or the read was cancelled.
        /// </summary>
        internal static T ReadOrNull<T>(Func<T> read) where T : class
        {
            try
            {
                return read();
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        /// <summary>
        /// The contents of a data file.
        /// </summary>
        public class ParsedData
        {
            /// <summary>
            /// The channels, one value a sample.
            /// </summary>
            public File.Data Data { get; internal set; } = new File.Data();

            /// <summary>
            /// The file, its sample count, log rate and creation date.
            /// </summary>
            public File.Details Details { get; internal set; } = new File.Details();

            /// <summary>
            /// The channels calculated from the logged ones, one value a sample; null until the file is loaded.
            /// </summary>
            public File.CalculatedData CalculatedData { get; internal set; }

            /// <summary>
            /// Every sample with all its channels, in file order; null until the file is loaded.
            /// </summary>
            public List<Sample> Samples { get; internal set; }
        }

        /// <summary>
        /// The sections that ReadFileSection found.
        /// </summary>
        public class ReadFileSectionCompleteEventArgs : EventArgs
        {
            public ReadFileSectionCompleteEventArgs(FileInfo theFile, List<File.Section> fileSections)
            {
                this.TheFile = theFile;
                this.FileSections = fileSections;
            }

            /// <summary>
            /// The file that was read.
            /// </summary>
            public FileInfo TheFile { get; }

            /// <summary>
            /// Every section of the name asked for, in file order; empty when there is none.
            /// </summary>
            public List<File.Section> FileSections { get; }
        }

        /// <summary>
        /// The result of Load or GetFileDetails.
        /// </summary>
        public class LoadCompleteEventArgs : EventArgs
        {
            public LoadCompleteEventArgs(ParsedData parsedData)
            {
                this.ParsedData = parsedData;
            }

            /// <summary>
            /// The file's contents; null when it could not be read or the load was cancelled.
            /// </summary>
            public ParsedData ParsedData { get; }
        }

        /// <summary>
        /// The video files that ReadAviFiles found.
        /// </summary>
        public class ReadAviFilesCompleteEventArgs : EventArgs
        {
            public ReadAviFilesCompleteEventArgs(FileInfo theFile, IEnumerable<string> aviFileNames)
            {
                this.TheFile = theFile;
                this.AviFileNames = aviFileNames;
            }

            /// <summary>
            /// The data file; null when it could not be read.
            /// </summary>
            public FileInfo TheFile { get; }

            /// <summary>
            /// The full paths of the data file's video files that exist; empty when there are none.
            /// </summary>
            public IEnumerable<string> AviFileNames { get; }
        }
    }
}
