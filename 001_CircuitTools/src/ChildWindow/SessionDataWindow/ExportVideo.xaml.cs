/*
 * Exports the chosen laps of a session as video files by cutting and joining the recorded camera
 * files with ffmpeg. The window lists one check box per lap. On OK, each checked lap's sample
 * range is padded by two seconds and mapped through the logged file-index and sync-time channels
 * to a run of numbered video files and second offsets, which are handed to CutAndMergeVideoFiles.
 * That method either starts ffmpeg directly for a single file, or writes a concat list and a batch
 * file that cuts the ends, merges, and deletes its temporary files. The confirmed destination
 * folder is kept in a static field so later windows open on it.
 */
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Melmevo.WPF.Controls;
using Melmevo.FileRoutines;
using Melmevo.WPF.Video;
using Melmevo.DataSource;
using System.Windows.Threading;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for ExportVideo.xaml
    /// </summary>
    public partial class ExportVideo : INotifyPropertyChanged
    {
        /// <summary>
        /// Read once in the constructor; both the check-box list and the OK loop count up to it, so
        /// check box N always belongs to lap N.
        /// </summary>
        private readonly int lapCount;
        private readonly Session session;
        private readonly int sessionIndex;
        private readonly ApplicationFileData applicationFileData;
        private string destinationFolder;
        /// <summary>
        /// Prefix for the concat list, cut clips and batch file written into the output folder; the
        /// batch file deletes them all after the merge.
        /// </summary>
        private const string tempPrefix = "~temp ";
        private const string blackVideo720p1sFileName = "Black720p1s.mp4";
        private const string blackVideoFolder = "Video";
        /// <summary>
        /// Shared by every instance for the life of the process, so the next export window starts
        /// in the folder last confirmed with OK.
        /// </summary>
        private static string lastDestinationFolder;
        /// <summary>
        /// Folder of the entry assembly; ffmpeg.exe and the Video folder holding the black clip are
        /// looked up beside it.
        /// </summary>
        private static readonly string applicationFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        public ExportVideo(Session session, int sessionIndex)
        {
            this.session = session;
            this.sessionIndex = sessionIndex;
            InitializeComponent();
            this.lapCount = session.GetNumberOfLaps();
            // The session index selects this session's file details, log rate and video channels
            // from this shared resource.
            this.applicationFileData = (ApplicationFileData)Application.Current.Resources["ApplicationFileData"];
            // A folder confirmed in an earlier export takes precedence over the folder holding the
            // session's data file.
            if (lastDestinationFolder != null)
            {
                this.DestinationFolder = lastDestinationFolder;
            }
            else
            {
                this.DestinationFolder = this.applicationFileData.FileData[sessionIndex].Data.Details.TheFile.Directory.FullName;
            }
            var lapText = (string)Application.Current.Resources["Lap"];
            // Check boxes are added in lap order, so LapsSelector.Children[lap] in OnOkButtonClick
            // is the box for that lap; each label shows the lap number counting from 1 and the lap
            // time in minutes and seconds.
            for (int lap = 0; lap < lapCount; lap++)
            {
                var checkBox = new System.Windows.Controls.CheckBox();
                checkBox.Margin = new Thickness(10, 5, 20, 5);
                checkBox.Content = $"{lapText} {lap + 1} - {new TimeSeconds(session.MainSessionData[lap].Time).ToString(TimeUnit.MinuteSeconds)}";
                this.LapsSelector.Children.Add(checkBox);
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged, named through CallerMemberName, so the displayed path
        /// follows changes made by the folder dialog.
        /// </summary>
        public string DestinationFolder
        {
            get { return this.destinationFolder; }
            set
            {
                this.destinationFolder = value;
                this.OnPropertyChanged();
            }
        }

        private void OnDestinationButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens on the current folder; cancelling leaves DestinationFolder
            // unchanged.
            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.InitialDirectory = DestinationFolder;
            if (folderBrowserDialog.ShowDialog() == true)
            {
                DestinationFolder = folderBrowserDialog.FileName;
            }
        }

        public void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // The window is hidden and disabled while the laps are processed; message boxes from
            // the loop still appear, and the window is closed at the end or when the destination
            // can't be created.
            this.IsEnabled = false;
            this.Visibility = Visibility.Hidden;
            this.WindowStyle = WindowStyle.None;
            lastDestinationFolder = DestinationFolder;

            for (int lap = 0; lap < lapCount; lap++)
            {
                if (((System.Windows.Controls.CheckBox)this.LapsSelector.Children[lap]).IsChecked.Value)
                {
                    var data = this.applicationFileData.FileData[this.sessionIndex].Data;
                    var extension = data.Data.AviFiles.FileExtension;
                    // For example, a 10 Hz log gives 20 samples of padding on each side of the
                    // lap.
                    var samplesPerSecond = (int)Math.Round(data.Details.LogRateHz);
                    var paddingSeconds = 2;
                    var paddingSamples = paddingSeconds * samplesPerSecond;

                    // Cut off the last avi file from the preceding lap.
                    int startTime = session.MainSessionData[lap].StartTime.Value;
                    // Clamped to the first sample so the padded start stays a valid index into the
                    // per-sample FileIndex and SyncTime arrays.
                    startTime -= paddingSamples;
                    if (startTime < 0)
                    {
                        startTime = 0;
                    }

                    // Assume the end of the lap happens after the end of the final avi file.
                    // Later, we'll check if this is true and adjust the index if necessary.
                    int endTime = session.MainSessionData[lap].EndTime.Value;
                    endTime += paddingSamples;
                    // Clamped to the last sample, LineCount - 1, for the same indexing reason.
                    if (endTime >= data.Details.LineCount)
                    {
                        endTime = data.Details.LineCount - 1;
                    }

                    var dateFolder = data.Details.TheFile.Directory.FullName;
                    // FileIndex maps each log sample to the number of the video file recording at
                    // that moment; every file from the first number to the last is needed.
                    int firstFileIndex = (int)data.Data.AviFiles.FileIndex[startTime];
                    int lastFileIndex = (int)data.Data.AviFiles.FileIndex[endTime];

                    var aviFileNames = new List<string>(lastFileIndex - firstFileIndex + 1);
                    bool allFilesFound = true;
                    for (int fileIndex = firstFileIndex; fileIndex <= lastFileIndex; fileIndex++)   
                    {
                        // File numbers are padded to four digits, so index 7 gives the base name
                        // followed by 0007 and the extension.
                        var aviFileName = $"{data.Data.AviFiles.BaseName}{fileIndex:0000}{data.Data.AviFiles.FileExtension}";
                        var aviFilePath = Path.Combine(dateFolder, aviFileName);
                        if (File.Exists(aviFilePath))
                        {
                            aviFileNames.Add(aviFileName);
                        }
                        else
                        {
                            var resources = Application.Current.Resources;
                            // One message is shown for each missing file, and the lap is then
                            // skipped; later checked laps are still processed.
                            MessageBox.Show((string)resources["Unable to locate avi file:"] + Environment.NewLine + Environment.NewLine + aviFilePath, (string)resources["Information"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            allFilesFound = false;
                        }
                    }

                    if (allFilesFound && aviFileNames.Count > 0)
                    {
                        // SyncTime holds milliseconds into the current video file, so 37400
                        // becomes 37 seconds.
                        int firstFileStartTimeSeconds = (int)Math.Round((int)data.Data.AviFiles.SyncTime[startTime] * 0.001);
                        if (extension == ".avi")
                        {
                            // For .avi files, integer halving followed by doubling rounds down to
                            // an even count: 37 becomes 18 and then 36.
                            firstFileStartTimeSeconds /= 2;
                            firstFileStartTimeSeconds += firstFileStartTimeSeconds;
                        }
                        // A negative offset means the start lies before the file's own timeline,
                        // so cutting starts at the file's beginning.
                        if (firstFileStartTimeSeconds < 0)
                        {
                            firstFileStartTimeSeconds = 0;
                        }
                        else
                        {
                            // If the offset exceeds the first file's Duration, the padded start
                            // fell in a file that ends before the lap begins.
                            var firstVideoInfo = new Discoverer(Path.Combine(dateFolder, aviFileNames.First()));
                            if (firstFileStartTimeSeconds > firstVideoInfo.Duration)
                            {
                                // We padded back, but the preceding lap is in a previous avi file, so get rid of the first file unless it is the only one.
                                if (aviFileNames.Count > 1)
                                {
                                    aviFileNames.RemoveAt(0);
                                }
                                firstFileStartTimeSeconds = 0;
                            }
                        }

                        // Uses the same millisecond-to-second conversion and .avi rounding as the
                        // start offset.
                        int lastFileEndTimeSeconds = (int)Math.Round((int)data.Data.AviFiles.SyncTime[endTime] * 0.001);
                        if (extension == ".avi")
                        {
                            lastFileEndTimeSeconds /= 2;
                            lastFileEndTimeSeconds += lastFileEndTimeSeconds;
                        }
                        // The last name in the list is probed after the first name may have been
                        // removed.
                        var lastVideoInfo = new Discoverer(Path.Combine(dateFolder, aviFileNames.Last()));
                        // Int32.MaxValue, set below, marks "to the end of the file";
                        // CutAndMergeVideoFiles then skips the end cut.
                        if (lastFileEndTimeSeconds >= lastVideoInfo.Duration)
                        {
                            // We padded forward, so now we've gone past the end of the last lap. We should just use a to value corresponding to the length of the last avi file.
                            lastFileEndTimeSeconds = Int32.MaxValue;
                        }

                        // Height stays 0 when the file has no video stream, which keeps the black
                        // separator clip out of the merge.
                        uint videoHeight = 0;
                        if (lastVideoInfo.VideoStreams.Any())
                        {
                            videoHeight = lastVideoInfo.VideoStreams[0].Height;
                        }
                        else
                        {
                            Logger.LogMessage($"Warning: video file contains no video streams {lastVideoInfo.FileName}");
                        }

                        // Creation is attempted only when the folder is missing; any of the four
                        // caught exceptions shows an error and closes the window, so all remaining
                        // laps are abandoned.
                        if (!Directory.Exists(this.DestinationFolder))
                        {
                            bool directoryCreated = true;
                            try
                            {
                                Directory.CreateDirectory(this.DestinationFolder);
                            }
                            catch (IOException)
                            {
                                directoryCreated = false;
                            }
                            catch (UnauthorizedAccessException)
                            {
                                directoryCreated = false;
                            }
                            catch (ArgumentException)
                            {
                                directoryCreated = false;
                            }
                            catch (NotSupportedException)
                            {
                                directoryCreated = false;
                            }

                            if (!directoryCreated)
                            {
                                var resources = Application.Current.Resources;
                                MessageBox.Show((string)resources["Can't write to destination folder:"] + Environment.NewLine + Environment.NewLine + this.DestinationFolder, (string)resources["Error"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                this.Close();
                                return;
                            }
                        }

                        // The lap's long name becomes the output file name, keeping the source
                        // extension.
                        var fullLapName = session.MainSessionData[lap].LongName;
                        CutAndMergeVideoFiles(firstFileStartTimeSeconds, lastFileEndTimeSeconds, aviFileNames, dateFolder, fullLapName, extension, this.DestinationFolder, videoHeight);
                    }
                }
            }

            // Closing does not wait for the started ffmpeg processes or batch files, which keep
            // running after the window is gone.
            this.Close();
        }

        /// <summary>
        /// Starts the external work for one lap and returns without waiting. startTime is seconds
        /// into the first file, where 0 means from its beginning, and endTime is seconds into the
        /// last file, where Int32.MaxValue means to its end. With one file, ffmpeg is started
        /// directly. With more, a concat list and a batch file are written to the output folder and
        /// the batch file is run.
        /// </summary>
        private static void CutAndMergeVideoFiles(int startTime, int endTime, List<string> videoFileNames, string sourceFolder, string fullLapName, string extension, string outputFolder, uint videoHeight = 0) 
        {
            var ffmpegPath = System.IO.Path.Combine(applicationFolder, "ffmpeg.exe");
            var outputFilePath = System.IO.Path.Combine(outputFolder, fullLapName + extension);
            // A single file needs only one cut covering both offsets, so no temporary files are
            // written.
            if (videoFileNames.Count == 1)
            {
                var inputFilePath = Path.Combine(sourceFolder, videoFileNames[0]);
                var ffmpegArguments = GetFFmpegCutArguments(startTime, endTime, inputFilePath, outputFilePath);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ffmpegPath) {UseShellExecute = true, Arguments = ffmpegArguments});
                return;
            }

            // The one-second black clip is put between segments only when the last file is 720
            // pixels high; for any other height the segments are joined directly.
            var blackVideoFilePath = videoHeight == 720 ? System.IO.Path.Combine(applicationFolder, blackVideoFolder, blackVideo720p1sFileName) : null;

            // We have some merging to do.
            var tempName = tempPrefix + fullLapName;
            // A start cut is needed only when there is an offset into the first file, and an end
            // cut only when the lap ends before the last file does.
            var tempCut1Filename = startTime > 0 ? tempName + ", Cut1" + extension : null;
            var tempCut2Filename = endTime != Int32.MaxValue ? tempName + ", Cut2" + extension : null;
            var fileListName = tempName + ".txt";
            var outputFileListPath = Path.Combine(outputFolder, fileListName);
            using (TextWriter outputFileList = new StreamWriter(File.Open(outputFileListPath, FileMode.Create, FileAccess.Write)))
            {
                // first is the index of the first source file used unchanged; when Cut1 replaces
                // file 0, the loop starts at 1.
                int first;
                if (tempCut1Filename != null)
                {
                    first = 1;
                    outputFileList.WriteLine(GetConcatFileLine(Path.Combine(outputFolder, tempCut1Filename)));
                    if (blackVideoFilePath != null)
                    {
                        outputFileList.WriteLine(GetConcatFileLine(blackVideoFilePath));
                    }
                }
                else
                {
                    first = 0;
                }

                // When Cut2 replaces the last file, the loop stops one file earlier. With three
                // files and both cuts the list is Cut1, black, file 1, black, Cut2. With two files
                // and both cuts the loop is empty and the list is Cut1, black, Cut2.
                int last = (tempCut2Filename != null ? videoFileNames.Count - 2 : videoFileNames.Count - 1);
                for (int i = first; i <= last; i++)
                {
                    outputFileList.WriteLine(GetConcatFileLine(Path.Combine(sourceFolder, videoFileNames[i])));
                    if (blackVideoFilePath != null)
                    {
                        // A black clip follows every entry except the final one in the list, so it
                        // only ever separates two segments.
                        if (tempCut2Filename != null || i != last)
                        {
                            outputFileList.WriteLine(GetConcatFileLine(blackVideoFilePath));
                        }
                    }
                }

                if (tempCut2Filename != null)
                {
                    outputFileList.WriteLine(GetConcatFileLine(Path.Combine(outputFolder, tempCut2Filename)));
                }
            }

            var innerBat = tempName + ".bat";
            var innerBatPath = Path.Combine(outputFolder, innerBat);
            using (TextWriter writer = new StreamWriter(File.Open(innerBatPath, FileMode.Create, FileAccess.Write)))
            {
                // Commands run in order: first the cuts, because the concat list names the cut
                // clips, then the merge, then deletion of the list and the cut clips.
                writer.WriteLine("@echo off");
                var ffmpegPathArgument = "\"" + ffmpegPath + "\"";
                var tempFileList = new List<string>(3);
                tempFileList.Add(outputFileListPath);
                if (tempCut1Filename != null)
                {
                    var inputFile = Path.Combine(sourceFolder, videoFileNames.First());
                    var outputFile = Path.Combine(outputFolder, tempCut1Filename);
                    // Passing Int32.MinValue as the end leaves out -to, so this cut runs from
                    // startTime to the end of the first file.
                    var ffmpegArguments = GetFFmpegCutArguments(startTime, Int32.MinValue, inputFile, outputFile);
                    // Doubling % stops the batch interpreter from expanding percent signs that
                    // appear in paths.
                    writer.WriteLine(EscapeForBatch(ffmpegPathArgument + " " + ffmpegArguments));
                    tempFileList.Add(outputFile);
                }

                if (tempCut2Filename != null)
                {
                    var inputFile = Path.Combine(sourceFolder, videoFileNames.Last());
                    var outputFile = Path.Combine(outputFolder, tempCut2Filename);
                    // Passing Int32.MinValue as the start leaves out -ss, so this cut runs from
                    // the beginning of the last file to endTime.
                    var ffmpegArguments = GetFFmpegCutArguments(Int32.MinValue, endTime, inputFile, outputFile);
                    writer.WriteLine(EscapeForBatch(ffmpegPathArgument + " " + ffmpegArguments));
                    tempFileList.Add(outputFile);
                }

                var ffmpegMergeArguments = GetFFmpegMergeArguments(outputFileListPath, outputFilePath);
                writer.WriteLine(EscapeForBatch(ffmpegPathArgument + " " + ffmpegMergeArguments));

                foreach (var file in tempFileList)
                {
                    writer.WriteLine(EscapeForBatch("del \"" + file + "\""));
                }

                // Uses the well-known self-deleting batch idiom; this line skips EscapeForBatch
                // because %~f0 must expand to the batch file's own path.
                writer.WriteLine("(goto) 2>nul & del \"%~f0\""); // Delete this batch file
            }

            // Shell execution runs the batch file on its own, and the method returns while it is
            // still running.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(innerBatPath) {UseShellExecute = true});
        }

        private static string GetConcatFileLine(string filePath)
        {
            // Each path is wrapped in single quotes; an embedded quote closes the quote, adds an
            // escaped quote and reopens it, so a'b becomes 'a'\''b'.
            return string.Format("file '{0}'", filePath.Replace("'", @"'\''"));
        }

        private static string EscapeForBatch(string line)
        {
            // Only percent signs are escaped; all other characters pass through unchanged.
            return line.Replace("%", "%%");
        }

        private static string GetFFmpegCutArguments(int firstFileStartTime, int lastFileEndTime, string inputFilePath, string outputFilePath)
        {
            // Times are whole seconds formatted as TimeSpan "c", so 75 gives 00:01:15. When both
            // ends are positive, -to receives the length end minus start: start 75 and end 200
            // give -ss 00:01:15 and -to 00:02:05. With no positive start, -to receives the end
            // itself. A value of 0 or less on either side leaves that option out.
            var firstFileStartTimeArgument = firstFileStartTime > 0 ? TimeSpan.FromSeconds(firstFileStartTime).ToString("c") : null;
            var durationArgument = firstFileStartTime > 0 && lastFileEndTime > 0 ? TimeSpan.FromSeconds(lastFileEndTime - firstFileStartTime).ToString("c") : null;
            var lastFileEndTimeArgument = firstFileStartTime <= 0 && lastFileEndTime > 0 ? TimeSpan.FromSeconds(lastFileEndTime).ToString("c") : null;

            var builder = new StringBuilder();
            builder.Append("-y");
            if (firstFileStartTimeArgument != null)
            {
                builder.Append(" -ss ");
                builder.Append(firstFileStartTimeArgument);
            }

            builder.Append(" -i \"");
            builder.Append(inputFilePath);
            builder.Append("\"");
            if (durationArgument != null)
            {
                builder.Append(" -to ");
                builder.Append(durationArgument);
            }

            if (lastFileEndTimeArgument != null)
            {
                builder.Append(" -to ");
                builder.Append(lastFileEndTimeArgument);
            }
            // -c copy copies the streams without re-encoding, -avoid_negative_ts shifts timestamps
            // so none are negative, and -y overwrites an existing output file.
            builder.Append(" -c copy -avoid_negative_ts 1 \"");
            builder.Append(outputFilePath);
            builder.Append("\"");
            return builder.ToString();
        }

        private static string GetFFmpegMergeArguments(string fileListFilePath, string outputFilePath)
        {
            // Reads the list file with ffmpeg's concat demuxer and copies the streams without
            // re-encoding.
            var builder = new StringBuilder();
            builder.Append("-y");
            builder.Append(" -safe 0");// Needed for the path names to work.
            builder.Append(" -f concat");
            builder.Append(" -i \"");
            builder.Append(fileListFilePath);
            builder.Append("\"");
            builder.Append(" -c copy \"");
            builder.Append(outputFilePath);
            builder.Append("\"");
            return builder.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed CE event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="beginInvoke">if set to <c>true</c> [begin invoke].</param>
        protected void OnPropertyChanged(
            [CallerMemberName] string propertyName = null,
            bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        /// <summary>
        /// Raises the property changed on UI.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="invokeMode">The invoke mode.</param>
        protected void OnPropertyChangedUI(
            [CallerMemberName] string propertyName = null,
            InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Clears the property changed.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            // Drops every subscriber at once.
            this.PropertyChanged = null;
        }
    }
}
