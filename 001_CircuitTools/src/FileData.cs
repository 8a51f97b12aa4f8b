using System;
using System.Collections.Generic;
using System.Linq;
using static Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Utilities;

namespace CircuitTools
{
    /// <summary>
    /// Class to store parsed data file.
    /// </summary>
    public class FileData : BasePropertyChanged
    {
        private ExtraCalculatedData calculated;
        private ParsedData data = new ParsedData();
        /// <summary>
        /// This 0.05 s default is used until loaded data supplies a non-zero interval.
        /// </summary>
        private double samplingInterval = 0.05;
        private IEnumerable<string> aviFilePaths;
        private IEnumerable<double> aviFileStartPositions;
        private List<int> aviFileIndexes;
        private bool acceptingNewAviFiles;
        /// <summary>
        /// The array is sized from the MaxRuns constant when the object is created, so construction
        /// needs the Constants application resource.
        /// </summary>
        private readonly ChannelSpecificData[] channelSpecificData = new ChannelSpecificData[((Constants)System.Windows.Application.Current.Resources["Constants"]).MaxRuns];

        public FileData()
        {
            // Populate the amount of channel specific data classes to the number of maximum runs supported by the application
            for (int index = 0; index < ChannelSpecificData.Length; index++)
            {
                ChannelSpecificData[index] = new ChannelSpecificData();
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the laps have been validated
        /// </summary>
        public bool HasValidLaps { get; set; }

        public IEnumerable<int> AviFileIndexes
        {
            get
            {
                return aviFileIndexes;
            }
        }

        public double SamplingInterval
        {
            get
            {
                return samplingInterval;
            }
        }

        public ExtraCalculatedData Calculated
        {
            get
            {
                // Creates an empty instance on first read, so this getter never returns null.
                return calculated ?? (calculated = new ExtraCalculatedData());
            }
            set
            {
                if (calculated != value)
                {
                    calculated = value;

                    #region Initialise the channel specific data classes

                    // Clear any old data
                    for (int index = 0; index < ChannelSpecificData.Length; index++)
                    {
                        ChannelSpecificData[index].ClearLatLongPositionChannels();
                    }

                    // Setup V2.0.32 LatLong Properties for the files - do it before the circuit tools data is setup
                    for (int index = 0; index < ChannelSpecificData.Length; index++)
                    {
                        // This uses data.Details.LineCount, so Data should be assigned before
                        // Calculated.
                        ChannelSpecificData[index].InitialiseLatLongPositionChannels(data.Details.LineCount);
                    }

                    #endregion Initialise the channel specific data classes

                    // AcceptNewAviFiles can assign Calculated again through
                    // GetAviFileStartPositions. The acceptingNewAviFiles flag stops that from
                    // recursing.
                    AcceptNewAviFiles();
                    samplingInterval = GetSamplingInterval(data);
                    OnPropertyChanged("Calculated");
                }
            }
        }

        /// <summary>
        /// Gets or sets the data stored
        /// </summary>
        public ParsedData Data
        {
            get
            {
                return data;
            }
            set
            {
                if (data != value)
                {
                    data = value;
                    AcceptNewAviFiles();
                    samplingInterval = GetSamplingInterval(value);
                    OnPropertyChanged("Data");
                }
            }
        }

        public ChannelSpecificData[] ChannelSpecificData
        {
            get
            {
                return channelSpecificData;
            }
        }

        public IEnumerable<string> AviFilePaths
        {
            get
            {
                return aviFilePaths;
            }
        }

        public IEnumerable<double> AviFileStartPositions
        {
            get
            {
                return aviFileStartPositions;
            }
        }

        private void AcceptNewAviFiles()
        {
            if (acceptingNewAviFiles)
            {
                return;
            }
            acceptingNewAviFiles = true;
            aviFilePaths = GetAviFilePaths();
            // ToArray runs the lazy iterator now. That is when SyncTime is wiped, aviFileIndexes
            // is rebuilt and Calculated may be replaced.
            aviFileStartPositions = GetAviFileStartPositions().ToArray();
            acceptingNewAviFiles = false;
        }

        private IEnumerable<string> GetAviFilePaths()
        {
            if (Data.Data.AviFiles == null || ((Data.Data.AviFiles.Files == null) || Data.Data.AviFiles.Files.Count == 0))
            {
                return new string[0];
            }
            return (from f in Data.Data.AviFiles.Files
                    select System.IO.Path.Combine(Data.Details.TheFile.Directory.FullName, f)).ToArray();
        }

        /// <summary>
        /// Gets the distance along the track that each AVI file corresponds to
        /// </summary>
        private IEnumerable<double> GetAviFileStartPositions()
        {
            if (Data.Data == null
                || Data.Data.AviFiles == null
                || ((Data.Data.AviFiles.Files == null) || !Data.Data.AviFiles.Files.Any())
                || Data.Details.LineCount <= 0
                || Data.CalculatedData.ElapsedTimeSeconds == null
                || !Data.CalculatedData.ElapsedTimeSeconds.Any())
            {
                yield break;
            }

            File.AviDetails aviFiles = Data.Data.AviFiles;

            // Wipe implausible frame codes within the first 5 seconds of the log
            int maxLoopCount = (int)(Data.Details.LogRateHz > 0d ? Data.Details.LogRateHz : 10d);
            // This covers the first five seconds of samples. At 20 Hz that is 100 values; an
            // unknown log rate is treated as 10 Hz, giving 50.
            int loopCount = Math.Min(5 * maxLoopCount, aviFiles.SyncTime.Count);
            for (int loopIndex = 0; loopIndex < loopCount; loopIndex++)
            {
                int syncTimeValue = aviFiles.SyncTime[loopIndex];

                // This is quite possible due to the code that fixes frame codes in LabVIEW
                // This may yield poor results, so leave in place for now but wipe anyway in case the stars align negatively...
                if (syncTimeValue > 10000)
                {
                    // Sync times are milliseconds, so anything over 10 s becomes -1. The later
                    // syncTime >= 0 test then skips it. This writes into the loaded data, so every
                    // later reader sees the wiped value.
                    aviFiles.SyncTime[loopIndex] = new Melmevo.DataSource.AviData(-1);
                }
            }

            // Extract the AVI file indices from the file names
            int aviFileBaseNameLength = aviFiles.BaseName.Length;
            int aviFileExtensionLength = aviFiles.FileExtension.Length;
            // The index is the text between the base name and the extension. With a 4-character
            // base and ".avi", "base0003.avi" gives "0003" and so 3. Names that do not parse
            // become -1.
            Func<string, string> getAviFileIndex = (f => f.Substring(aviFileBaseNameLength, f.Length - (aviFileExtensionLength + aviFileBaseNameLength)));
            Func<string, int> getAviFileIndexInt = (s => { int result; return int.TryParse(s, out result) ? result : -1; });
            // The list is sorted ascending, so a position in aviFileIndexes is the file's rank,
            // not its position in Files.
            aviFileIndexes = new List<int>(from f in aviFiles.Files select getAviFileIndex(f) into s select getAviFileIndexInt(s) into d orderby d select d);

            var previousFileIndex = -1;
            var lastReturnedAviIndexIndex = -1;

            // Make sure we have some timing data calculated before we try and work this out
            if (Calculated == null || Calculated.ElapsedTimeSeconds == null)
            {
                Calculated = new ExtraCalculatedData(Data.CalculatedData);
            }

            // Start positions are seconds relative to the first logged time.
            double originTime = Calculated.ElapsedTimeSeconds.First();

            // Return the start time of each AVI file when its index changes and a sync time is present
            // Return a NaN for each missing file, so that we can provide a 1:1 mapping
            for (int count = Data.Details.LineCount, i = 0; i < count; i++)
            {
                int aviFileIndex = aviFiles.FileIndex[i];
                // A line whose file index is not in the list gives -1 and is skipped.
                int aviIndex = aviFileIndexes.IndexOf(aviFileIndex);
                if (aviIndex != lastReturnedAviIndexIndex && aviIndex >= 0)
                {
                    // NaNs pad only when the file index has moved forward. They keep one result
                    // per entry of aviFileIndexes.
                    if (aviFileIndex > previousFileIndex)
                    {
                        // Add NaNs for missing files...
                        for (int ii = lastReturnedAviIndexIndex + 1; ii < aviIndex; ii++)
                        {
                            yield return double.NaN;
                        }
                    }

                    int syncTime = aviFiles.SyncTime[i];
                    // With no usable sync time nothing is returned and lastReturnedAviIndexIndex
                    // stays unchanged, so a later line of the same file can still provide it.
                    if (syncTime >= 0)
                    {
                        // Apparently there is a LabVIEW limitation that causes the integers that it can be quite off...
                        // So as well as checking this, we should do an extra boundary check above as well
                        double fileStartPositionDistanceSeconds = Calculated.ElapsedTimeSeconds[i] - originTime - 0.001 * syncTime;
                        lastReturnedAviIndexIndex = aviIndex;
                        yield return fileStartPositionDistanceSeconds;
                    }
                }

                previousFileIndex = aviFileIndex;
            }
        }

        /// <summary>
        /// Uses the first non-zero gap between consecutive time samples. For 0.00, 0.00, 0.10 the
        /// result is 0.10. With fewer than two samples or all gaps zero, it falls back to 0.05 s.
        /// </summary>
        private static double GetSamplingInterval(ParsedData data)
        {
            if (data == null || data.CalculatedData == null)
            {
                return 0.05;
            }

            double samplingInterval = 0d;
            List<Melmevo.DataSource.TimeSeconds> timeChannel = data.CalculatedData.ElapsedTimeSeconds;

            for (int count = timeChannel.Count, ii = 1; samplingInterval == 0d && ii < count; ii++)
            {
                samplingInterval = timeChannel.ElementAt(ii) - timeChannel.ElementAt(ii - 1);
            }
            if (samplingInterval == 0d)
            {
                samplingInterval = 0.05;
            }
            return samplingInterval;
        }
    }
}
