using System;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.LapTiming;
using Melmevo.Maths;
using Melmevo.Utilities;

using System.Printing;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using Microsoft.Win32;

using Point = Melmevo.Maths.Point;

namespace CircuitTools
{
    public static class Helper
    {
        /// <summary>
        /// Read from application resources when Helper is first used, so the "ApplicationSettings"
        /// resource must exist by then; a later replacement of that resource is not seen here.
        /// </summary>
        private static readonly ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        private static readonly string timeStringHoursMinutesSeconds = @"HH:mm:ss.ff";
        private static readonly string timeStringMinutesSeconds = @"mm:ss.ff";
        private static readonly string timeStringSeconds = @"ss.ff";
        private static readonly string speedString = "0.0";

        /// <summary>
        /// Running totals shared by RenameFile and CopyAviFile, so progress is reported against the
        /// size of all videos in the transfer, not one file.
        /// </summary>
        static long totalBytes = 0;
        static long bytesDone = 0;

        public static FileFormat GetFileFormat(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return FileFormat.None;
            }

            FileFormat retValue;
            // The uppercased extension without its dot must match an enum member name exactly,
            // case-sensitively. An unknown extension leaves the enum's default value.
            // Enum.TryParse also accepts numeric text, so an extension such as ".2" parses to that
            // number.
            Enum.TryParse<FileFormat>(Path.GetExtension(fileName).ToUpper().TrimStart('.'), out retValue);
            return retValue;
        }

        public enum TransferFileOptions {Move, Copy};
        /// <summary>
        /// Name of the video file currently being written; it is set to empty before and after each
        /// rename.
        /// </summary>
        static string newVideoFile = string.Empty;

        public static event EventHandler<RenameProgressEventArgs> RenameProgress;
        public static void RenameFile(FileInfo file, string newName, string newNameExtraText, TransferFileOptions transferType)
        {
            RenameFile(file, file.DirectoryName, newName, newNameExtraText, transferType);
        }

        /// <summary>
        /// Copies or moves a data file into newDirectory under a new name. It rewrites the [avi]
        /// section to name the new videos, then copies or moves the numbered video files to match.
        /// It returns only after the section read has finished, by pumping the dispatcher.
        /// </summary>
        public static void RenameFile(FileInfo file, string newDirectory, string newName, string newNameExtraText, TransferFileOptions transferType)
        {
            bool renamingFile = true;
            string oldAviName = string.Empty;
            int channelCount = 0;
            int aviDataIndex = 0;
            string originalDirectory = file.DirectoryName;
            List<int> aviFileIndex = new List<int>();

            StringBuilder newFile = new StringBuilder();
            // An empty new name keeps the current one, e.g. "run.dat" gives "run", and the extra
            // text is dropped.
            if (newName == string.Empty)
            {
                // If there isn't a file extension, the whole name goes to the new name!
                if (file.Extension == string.Empty)
                {
                    newName = file.Name;
                }
                else
                {
                    // if the new name is empty, then the new name equals the file name without its extension
                    newName = file.Name.Substring(0, file.Name.IndexOf(file.Extension));
                }
                newNameExtraText = string.Empty;
            }

            newFile.Append(newDirectory + "\\");
            newFile.Append(newName);
            newFile.Append(newNameExtraText);

            // The extension is appended unless newName already ends with it, in any case. In that
            // case the extension is removed from newName so the video names built from it do not
            // carry it. Example: "lap.dat" gives the path "…\lap.dat" and newName "lap".
            if (!newName.ToUpper().EndsWith(file.Extension.ToUpper()))
            {
                newFile.Append(file.Extension);
            }
            else
            {
                newName = newName.Remove(newName.Length - file.Extension.Length);
            }

            newVideoFile = string.Empty;
            // Every path through this callback must set renamingFile to false; otherwise the wait
            // loop at the end never exits.
            MelmevoDataFile.ReadFileSection(file.FullName, "[avi]", (fsargs) =>
            {
                if (fsargs.FileSections != null
                    && fsargs.FileSections.Count > 0
                    && fsargs.FileSections[0].Lines != null
                    && fsargs.FileSections[0].Lines.Count > 0)
                {
                    // Set oldAviName & new newName
                    string aviFileExtension;
                    // The first [avi] line is the base name of the video files. The optional
                    // second line is their extension, "AVI" when absent or empty.
                    oldAviName = fsargs.FileSections[0].Lines[0];
                    if (oldAviName.EndsWith("_"))
                    {
                        // old avi name ends in underscore add to the new name end
                        newName += "_";
                    }

                    if (fsargs.FileSections[0].Lines.Count > 1 && !string.IsNullOrEmpty(fsargs.FileSections[0].Lines[1]))
                    {
                        aviFileExtension = fsargs.FileSections[0].Lines[1];
                    }
                    else
                        aviFileExtension = "AVI";

                    // PART 1 Copy text data into newFile
                    using (StreamReader reader = file.OpenText())
                    {
                        long fileSize = file.Length;
                        double byteCounter = 0;
                        double percentComplete = 0;
                        int lastIntPercent = 0;
                        string newFilePath = newFile.ToString();
                        try
                        {
                            using (StreamWriter writer = new StreamWriter(newFilePath, false))
                            {
                                string line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    // Check for [avi] section!
                                    if (line.ToUpperInvariant() == "[AVI]")
                                    {
                                        // Write the section, and two lines, but with the changed file name
                                        writer.WriteLine(line);
                                        writer.WriteLine(newName);
                                        writer.WriteLine(aviFileExtension);

                                        // The old name line, and the extension line when the
                                        // original had one, are consumed here so they are replaced
                                        // rather than copied.
                                        reader.ReadLine();
                                        if (fsargs.FileSections[0].Lines.Count > 1 && !string.IsNullOrEmpty(fsargs.FileSections[0].Lines[1]))
                                        {
                                            reader.ReadLine();
                                        }
                                    }
                                    else
                                    {
                                        writer.WriteLine(line);
                                        // Two bytes are added per line for CRLF, so the percentage
                                        // only approximates the position in the file, and [avi]
                                        // lines are not counted. An event is raised only when the
                                        // whole-number percentage rises.
                                        byteCounter += line.Length + 2;
                                        // Update Progress
                                        percentComplete = byteCounter / fileSize * 100;
                                        if ((int)percentComplete > lastIntPercent)
                                        {
                                            lastIntPercent = (int)percentComplete;
                                            RenameProgress?.Invoke(null, new RenameProgressEventArgs(percentComplete));
                                        }
                                    }
                                }
                            }
                        }

                        // If there are any issues in transferring the data (i.e. file in use) inform user and return without renaming file
                        catch (Exception ex)
                        {
                            string format = (string)Application.Current.Resources["FileRenameErrorFormat"];
                            string caption = (string)Application.Current.Resources["Error"];
                            MessageBox.Show(string.Format(format, Path.GetFileName(file.FullName), ex.Message), caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                            // A partly written copy is removed, so a failed transfer leaves only
                            // the original file.
                            if (File.Exists(newFilePath))
                            {
                                File.Delete(newFilePath);
                            }
                            renamingFile = false;
                            return;
                        }
                        // A final 0 % event marks the end of the text copy.
                        RenameProgress?.Invoke(null, new RenameProgressEventArgs(0));
                    }

                    // The original data file is deleted only after the copy has been written
                    // completely.
                    if (transferType == TransferFileOptions.Move)
                    {
                        File.Delete(file.FullName);
                    }
                    // From here on, file refers to the new data file.
                    file = new FileInfo(newFile.ToString());

                    // PART 2.1. Get avi file names.
                    MelmevoDataFile.ReadFileSection(file.FullName, "[header]", (fsargs1) =>
                    {
                        if (fsargs1.FileSections != null
                            && fsargs1.FileSections.Count > 0
                            && fsargs1.FileSections[0].Lines != null
                            && fsargs1.FileSections[0].Lines.Count > 0)
                        {
                            // find position of aviindex and number of channels!
                            int columnIndex = 0;
                            // The [header] lines are channel names. The position of "avifileindex"
                            // among them is the column holding each sample's video file number,
                            // and channelCount is the number of fields a data row must have.
                            foreach (string channelName in fsargs1.FileSections[0].Lines)
                            {
                                if (channelName == "avifileindex")
                                {
                                    aviDataIndex = columnIndex;
                                }
                                else
                                    columnIndex++;
                                if (channelName == string.Empty)
                                {
                                    // empty line is the beginning of the [data] section - therefore exit!
                                    break;
                                }
                                ++channelCount;
                            }
                            // PART 2.2. Get avi file indexes - where each video file begins
                            MelmevoDataFile.ReadFileSection(file.FullName, "[data]", (fsargs2) =>
                            {
                                if (fsargs2.FileSections != null
                                    && fsargs2.FileSections.Count > 0
                                    && fsargs2.FileSections[0].Lines != null
                                    && fsargs2.FileSections[0].Lines.Count > 0)
                                {
                                    int currentAviFileIndex = 0;
                                    // find first value in AviDataIndex
                                    foreach (var line in fsargs2.FileSections[0].Lines)
                                    {
                                        string[] sections = line.Split(' ');
                                        // Only rows with exactly channelCount space-separated
                                        // fields and a positive video number count. The first such
                                        // row gives the first video number; the last such row,
                                        // searched from the end, gives the last.
                                        if (sections.Length == channelCount && int.TryParse(sections[aviDataIndex], out currentAviFileIndex) && currentAviFileIndex > 0)
                                        {
                                            aviFileIndex.Add(currentAviFileIndex);
                                            break;
                                        }
                                    }
                                    // find last value in Avidataindex
                                    for (int i = fsargs2.FileSections[0].Lines.Count - 1; i >= 0; i--)
                                    {
                                        string[] sections = fsargs2.FileSections[0].Lines[i].Split(' ');
                                        if (sections.Length == channelCount && int.TryParse(sections[aviDataIndex], out currentAviFileIndex) && currentAviFileIndex > 0)
                                        {
                                            // avi files next to each other -> only need to rename first and last avi file.
                                            aviFileIndex.Add(currentAviFileIndex);
                                            string newAviName = file.DirectoryName + "\\" + newName;

                                            // The totals are reset so progress from an earlier
                                            // rename does not carry over into this one.
                                            totalBytes = 0;
                                            bytesDone = 0;
                                            // get size of video files to report progress as % of total video file size (in bytes)
                                            for (int currentAvi = aviFileIndex[0]; currentAvi <= aviFileIndex[aviFileIndex.Count - 1]; currentAvi++)
                                            {
                                                // Video file names are the base name, a four-digit
                                                // number, "." and the extension: base "run_", number
                                                // 3 and "AVI" give "run_0003.AVI". Numbers in the
                                                // range with no file on disk are skipped.
                                                if (File.Exists(originalDirectory + "\\" + oldAviName + currentAvi.ToString("0000") + "." + aviFileExtension))
                                                {
                                                    FileInfo tempFile = new FileInfo(originalDirectory + "\\" + oldAviName + currentAvi.ToString("0000") + "." + aviFileExtension);
                                                    totalBytes += tempFile.Length;
                                                }
                                            }

                                            // PART 2.3. Rename Avi Files!
                                            for (int currentAvi = aviFileIndex[0]; currentAvi <= aviFileIndex[aviFileIndex.Count - 1]; currentAvi++)
                                            {
                                                if (File.Exists(originalDirectory + "\\" + oldAviName + currentAvi.ToString("0000") + "." + aviFileExtension))
                                                {
                                                    // An existing file with the target name is deleted
                                                    // first. File.Move throws when the destination
                                                    // exists, and File.OpenWrite in CopyAviFile would
                                                    // leave trailing bytes of a longer old file.
                                                    if (File.Exists(newAviName + currentAvi.ToString("0000") + "." + aviFileExtension))
                                                    {
                                                        File.Delete(newAviName + currentAvi.ToString("0000") + "." + aviFileExtension);
                                                    }
                                                    newVideoFile = newAviName + currentAvi.ToString("0000") + "." + aviFileExtension;
                                                    if (transferType == TransferFileOptions.Move)
                                                    {
                                                        File.Move(originalDirectory + "\\" + oldAviName + currentAvi.ToString("0000") + "." + aviFileExtension, newAviName + currentAvi.ToString("0000") + "." + aviFileExtension);
                                                    }
                                                    else
                                                    {
                                                        CopyAviFile(originalDirectory + "\\" + oldAviName + currentAvi.ToString("0000") + "." + aviFileExtension, newAviName + currentAvi.ToString("0000") + "." + aviFileExtension, false);
                                                    }
                                                }
                                                // Each finished video's size is added to bytesDone
                                                // so the next copy reports progress from there.
                                                if (File.Exists(newVideoFile))
                                                {
                                                    FileInfo vf = new FileInfo(newVideoFile);
                                                    bytesDone += vf.Length;
                                                }
                                            }
                                            // end Part 2.3
                                            break;
                                        }
                                    }
                                }
                                renamingFile = false;
                            });
                        }
                    });  // end Part 2.1
                    renamingFile = false;
                }
                else
                {
                    if (transferType == TransferFileOptions.Move)
                    {
                        // Without an [avi] section the file is moved or copied as it is.
                        // File.Move, and File.Copy without overwrite, throw if the target already
                        // exists.
                        File.Move(file.FullName, newFile.ToString());
                    }
                    else
                    {
                        File.Copy(file.FullName, newFile.ToString());
                    }
                    renamingFile = false;
                }
            });

            // Runs queued dispatcher work down to Background priority until the callback clears
            // the flag, so the UI keeps responding while waiting.
            while (renamingFile)
            {
                WaitForPriority(DispatcherPriority.Background);
            }
            newVideoFile = string.Empty;
        }

        /// <summary>
        /// Copies a video in 16 KB blocks. Progress is reported as a share of totalBytes, with
        /// bytesDone counted as already finished. Example: 40 MB done of 100 MB, plus 10 MB of this
        /// file copied, gives 50 %. The source is deleted afterwards only when deleteSource is
        /// true.
        /// </summary>
        private static void CopyAviFile(string sourcePath, string destinationPath, bool deleteSource)
        {
            double percentComplete = 0;
            int lastIntPercent = 0;            

            // Open the source file
            using (Stream source = File.OpenRead(sourcePath))
            {
                // Open the destination file
                using (Stream destination = File.OpenWrite(destinationPath))
                {
                    using (BufferedStream bSource = new BufferedStream(source))
                    {
                        using (BufferedStream bDestination = new BufferedStream(destination))
                        {
                            //copy 16k at a time and allow control operations midway through
                            byte[] buffer = new byte[16384];
                            int read;
                            long bytesCopied = 0;
                            while ((read = bSource.Read(buffer, 0, 16384)) > 0)
                            {
                                bytesCopied += read;
                                bDestination.Write(buffer, 0, read);

                                // Update Progress
                                percentComplete = ((double)(bytesDone +  bytesCopied) / totalBytes) * 100;
                                if ((int)percentComplete > lastIntPercent)
                                {
                                    RenameProgress?.Invoke(null, new RenameProgressEventArgs(percentComplete));
                                    lastIntPercent = (int)percentComplete;
                                }
                            }
                            bDestination.Flush();
                        }
                    }
                }
            }
            if (deleteSource)
            {
                File.Delete(sourcePath);
            }
        }

        /// <summary>
        /// Fills SessionData from the lines of a [session data] section. Each recognised line is a
        /// keyword and a space followed by the value; other lines, such as "laps" and "fastest",
        /// are ignored.
        /// </summary>
        public static void ReadSessionData(SessionData data, MelmevoDataFile.File.Section sessionDataSection)
        {
            if (sessionDataSection == null || !sessionDataSection.Lines.Any())
                return;

            // their is a session data section to read....
            List<string> lines = sessionDataSection.Lines; 
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith("name "))
                {
                    // An empty or blank name leaves the existing user circuit name unchanged.
                    var circuitName = lines[i].Substring(5);
                    if (!string.IsNullOrWhiteSpace(circuitName))
                    {
                        data.UserCircuitName = circuitName;
                    }
                }
                else if (lines[i].StartsWith("driver "))
                    data.DriverName = lines[i].Substring(7);
                else if (lines[i].StartsWith("vehicle "))
                    data.VehicleName = lines[i].Substring(8);
                else if (lines[i].StartsWith("weather "))
                {
                    WeatherTypes weather;
                    // A weather value that is not a WeatherTypes name becomes Undefined.
                    if (Enum.TryParse(lines[i].Substring(8), out weather))
                        data.Weather = weather;
                    else
                        data.Weather = WeatherTypes.Undefined;
                }
                else if (lines[i].StartsWith("notes "))
                {
                    // Everything from the "notes " line to the end of the section is taken as
                    // notes, so notes must be the last entry.
                    StringBuilder notes = new StringBuilder();
                    notes.AppendLine(lines[i].Substring(6));
                    for (int j = i + 1; j < lines.Count; j++)
                        notes.AppendLine(lines[j]);
                    data.Notes = notes.ToString().Trim();
                    break;
                }
            }
        }

        /// <summary>
        /// Load the 'circuit details' section from the circuit file.
        /// This will set the CircuitName and CountryName members of the SessionData object.
        /// </summary>
        /// <param name="circuitDetailsSection">The circuit details section from the circuit file.</param>
        public static void ReadCircuitDetails(SessionData data, MelmevoDataFile.File.Section circuitDetailsSection)
        {
            // Only the first "circuit " line is used; a blank value leaves CircuitName unchanged.
            if (circuitDetailsSection == null || !circuitDetailsSection.Lines.Any())
                return;

            // their is a session data section to read....
            List<string> lines = circuitDetailsSection.Lines;
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith("circuit "))
                {
                    var circuitName = lines[i].Substring(8);
                    if (string.IsNullOrWhiteSpace(circuitName))
                        break;
                    data.CircuitName = circuitName;
                    break;
                }
            }
            for (int i = 0; i < lines.Count; i++)
            {
                // The country is read only when SessionData has none yet, so a country already set
                // takes precedence over the file.
                if (lines[i].StartsWith("country ") && string.IsNullOrWhiteSpace(data.CountryName))
                {
                    var countryName = lines[i].Substring(8);
                    if (string.IsNullOrWhiteSpace(countryName))
                        break;
                    data.CountryName = countryName;
                    break;
                }
            }
        }

        /// <summary>
        /// Rewrites the data file with the current circuit details and session data. Output goes to
        /// a ".~tmp" file beside it ("run.dat" gives "run.~tmp"), which then replaces the original.
        /// A failure while writing therefore leaves the original unchanged.
        /// </summary>
        public static void SaveSessionData(string vboFileName, SessionData data)
        {
            var vbo2OutputFileName = vboFileName.Remove(vboFileName.IndexOf(Path.GetExtension(vboFileName))) + ".~tmp";
            using (TextWriter writer = new StreamWriter(File.Open(vbo2OutputFileName, FileMode.Create, FileAccess.Write)))
            {
                using (TextReader reader = new StreamReader(vboFileName))
                {
                    string l;
                    bool skipCircuitDetails = false;
                    bool writtenCircuit = false;
                    bool skipSessionData = false;
                    bool writtenSession = false;

                    while ((l = reader.ReadLine()) != null)
                    {
                        // Lines of a replaced section are dropped until the next bracketed header
                        // line. That header then falls through to the checks below.
                        if (skipCircuitDetails)
                        {
                            string line = l.Trim();
                            if (!line.StartsWith("[") || !line.EndsWith("]"))
                                continue;
                            else
                                skipCircuitDetails = false;
                        }

                        if (skipSessionData)
                        {
                            string line = l.Trim();
                            if (!line.StartsWith("[") || !line.EndsWith("]"))
                                continue;
                            else
                                skipSessionData = false;
                        }

                        // Headers are matched regardless of case, and an existing section is
                        // replaced in place. WriteCircuitDetails writes nothing when either name
                        // is empty, so the old section is then dropped.
                        if (l.ToLower().StartsWith("[circuit details]"))
                        {
                            skipCircuitDetails = true;
                            WriteCircuitDetails(writer, data.CountryName, data.CircuitName);
                            writtenCircuit = true;
                        }
                        else if (l.ToLower().StartsWith("[session data]"))
                        {
                            skipSessionData = true;
                            WriteSessionDataSection(writer, data);
                            writtenSession = true;
                        }
                        else if ((!writtenCircuit || !writtenSession) && (l.ToLower().StartsWith("[column names]") || l.ToLower().StartsWith("[data]")))
                        {
                            // A section missing from the file is written just before the first
                            // [column names] or [data] header, whichever comes first.
                            if (!writtenCircuit)
                            {
                                WriteCircuitDetails(writer, data.CountryName, data.CircuitName);
                                writtenCircuit = true;
                            }
                            if (!writtenSession)
                            {
                                WriteSessionDataSection(writer, data);
                                writtenSession = true;
                            }

                            writer.WriteLine(l);
                        }
                        else
                        {
                            writer.WriteLine(l);
                        }
                    }
                }
            }

            // The original is overwritten only after the temporary file is complete and closed.
            File.Copy(vbo2OutputFileName, vboFileName, true);
            File.Delete(vbo2OutputFileName);
        }

        /// <summary>
        /// Write the session data section to file.
        /// </summary>
        /// <param name="writer">The writer to write to</param>
        /// <param name="data">The session data</param>
        public static void WriteSessionDataSection(TextWriter writer, SessionData data)
        {
            // Lines are written in the form ReadSessionData parses. Notes go last because the
            // reader takes every remaining line as notes.
            writer.WriteLine("[session data]");
            writer.WriteLine(string.Format("laps {0}", data.LapCount.ToString()));
            if (data.BestLapTime > 0)
            {
                // Example: 95.437 s gives "fastest 1m 35.44s".
                int mins = (int)(data.BestLapTime / 60);
                double secs = data.BestLapTime - (mins * 60);
                writer.WriteLine(string.Format("fastest {0}m {1}s", mins, secs.ToString("00.00")));
            }
            if (!string.IsNullOrWhiteSpace(data.UserCircuitName))
            {
                writer.WriteLine(string.Format("name {0}", data.UserCircuitName));
            }
            if (!string.IsNullOrWhiteSpace(data.DriverName))
            {
                writer.WriteLine(string.Format("driver {0}", data.DriverName));
            }
            if (!string.IsNullOrWhiteSpace(data.VehicleName))
            {
                writer.WriteLine(string.Format("vehicle {0}", data.VehicleName));
            }
            if (data.Weather != WeatherTypes.Undefined)
            {
                writer.WriteLine(string.Format("weather {0}", data.Weather.ToString()));
            }
            if (!string.IsNullOrWhiteSpace(data.Notes))
            {
                // Notes may span several lines; all of them follow the "notes " keyword.
                writer.WriteLine(string.Format("notes {0}", data.Notes.Trim()));
            }
            writer.WriteLine();
        }


        /// <summary>
        /// Save file containing Circuit Details, Lap Timing & Session Data.
        /// </summary>
        /// <param name="filePath">The file to update</param>
        /// <param name="splits">A list of splits</param>
        /// <param name="countryName">The name of the country that the circuit is in</param>
        /// <param name="circuitName">The name of the circuit</param>
        /// <param name="numberOfLaps">The number of laps</param>
        /// <param name="fastestLapTime">The time of the fastest lap</param>
        public static void SaveCircuitDetails(string filePath, IEnumerable<SplitPoint> splits, string countryName, string circuitName, int numberOfLaps, double fastestLapTime)
        {
            // Replaces the [circuit details], [laptiming] and [session data] sections in place and
            // adds any that are missing before the first [column names] or [data] header. Like
            // SaveSessionData, it writes a ".~tmp" file first.
            var vbo2OutputFileName = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath)) + ".~tmp";
            using (TextWriter writer = new StreamWriter(File.Open(vbo2OutputFileName, FileMode.Create, FileAccess.Write)))
            {
                using (TextReader reader = new StreamReader(filePath))
                {
                    string l;
                    // While write is false, the lines of a replaced section are dropped. Any other
                    // bracketed header, or a "File created on " line, turns copying back on.
                    bool write = true;
                    bool writtenSession = false;
                    bool writtenTiming = false;
                    bool writtenCircuit = false;
                    while ((l = reader.ReadLine()) != null)
                    {
                        if (l.StartsWith("File created on "))
                        {
                            write = true;
                            writer.WriteLine(l);
                        }
                        else if (l.ToLower().StartsWith("[circuit details]"))
                        {
                            write = false;
                            WriteCircuitDetails(writer, countryName, circuitName);
                            writtenCircuit = true;
                        }
                        else if (l.ToLower().StartsWith("[laptiming]"))
                        {
                            write = false;
                            WriteLaptiming(writer, splits);
                            writtenTiming = true;
                        }
                        else if (l.ToLower().StartsWith("[session data]"))
                        {
                            write = false;
                            WriteSessionData(writer, numberOfLaps, fastestLapTime);
                            writtenSession = true;
                        }
                        else if (l.ToLower().StartsWith("[column names]") || l.ToLower().StartsWith("[data]"))
                        {
                            // This can be reached more than once, e.g. for [column names] and then
                            // [data]; the written flags keep each section from being added twice.
                            write = true;
                            if (!writtenCircuit)
                            {
                                WriteCircuitDetails(writer, countryName, circuitName);
                                writtenCircuit = true;
                            }
                            if (!writtenTiming)
                            {
                                WriteLaptiming(writer, splits);
                                writtenTiming = true;
                            }
                            if (!writtenSession)
                            {
                                WriteSessionData(writer, numberOfLaps, fastestLapTime);
                                writtenSession = true;
                            }

                            writer.WriteLine(l);
                        }
                        else if (l.Length > 0 && l[0] == '[' && l[l.Length - 1] == ']')
                        {
                            write = true;
                            writer.WriteLine(l);
                        }
                        else if (write)
                        {
                            writer.WriteLine(l);
                        }
                    }
                }
            }

            File.Copy(vbo2OutputFileName, filePath, true);
            File.Delete(vbo2OutputFileName);
        }

        /// <summary>
        /// Write the circuit details section to file.
        /// </summary>
        /// <param name="writer">The writer to write to</param>
        /// <param name="countryName">The name of the country that the circuit is in</param>
        /// <param name="circuitName">The name of the circuit</param>
        private static void WriteCircuitDetails(TextWriter writer, string countryName, string circuitName)
        {
            if (!string.IsNullOrEmpty(countryName) && !string.IsNullOrEmpty(circuitName))
            {
                writer.WriteLine("[circuit details]");
                writer.WriteLine("country " + countryName);
                writer.WriteLine("circuit " + circuitName);
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Write the laptiming section to the file.
        /// </summary>
        /// <param name="writer">The writer to write to</param>
        /// <param name="splits">A list of splits</param>
        private static void WriteLaptiming(TextWriter writer, IEnumerable<SplitPoint> splits)
        {
            // Null or empty splits write no [laptiming] section, so an existing one is removed
            // from the file.
            if (splits == null || splits.Count() <= 0)
                return;

            writer.WriteLine("[laptiming]");
            bool skip;
            foreach (SplitPoint split in splits)
            {
                skip = false;
                switch (split.Type)
                {
                    case SplitType.Start:
                        writer.Write("Start   ");
                        break;
                    case SplitType.Split:
                        writer.Write("Split   ");
                        break;
                    case SplitType.Finish:
                        writer.Write("Finish   ");
                        break;
                    default:
                        skip = true;
                        break;
                }
                if (!skip)
                {
                    // Longitudes are written with their sign flipped, so a reader of this section
                    // has to negate them back.
                    LongitudeMinutes flippedLong = (LongitudeMinutes)(-(double)split.LongitudeMinutes);
                    LongitudeMinutes flippedLongMinusTen = (LongitudeMinutes)(-(double)split.LongitudeMinutesMinus10);
                    // Each line holds the type, longitude, latitude, the same pair for the Minus10
                    // point, "¬" and the split name. Types other than Start, Split and Finish are
                    // left out.
                    writer.WriteLine(string.Format("{0} {1} {2} {3} ¬ {4}", flippedLong.ToString(LatLongUnit.Minutes), split.LatitudeMinutes.ToString(LatLongUnit.Minutes), flippedLongMinusTen.ToString(LatLongUnit.Minutes), split.LatitudeMinutesMinus10.ToString(LatLongUnit.Minutes), split.Name));
                }
            }

            writer.WriteLine();
        }

        /// <summary>
        /// Write the number of laps and fastest lap time to the file.
        /// </summary>
        /// <param name="writer">The writer to write to</param>
        /// <param name="numberOfLaps">The number of laps</param>
        /// <param name="fastestLapTime">The time of the fastest lap</param>
        private static void WriteSessionData(TextWriter writer, int numberOfLaps, double fastestLapTime)
        {
            writer.WriteLine("[session data]");
            writer.WriteLine(string.Format("laps {0}", numberOfLaps));
            if (fastestLapTime > 0)
            {
                // Omitted when the time is zero or negative. Example: 125.5 s is written as
                // "fastest 2m 05.50s".
                int mins = (int)(fastestLapTime / 60);
                double secs = fastestLapTime - (mins * 60);
                writer.WriteLine(string.Format("fastest {0}m {1}s", mins, secs.ToString("00.00")));
            }

            writer.WriteLine();
        }

        /// <summary>
        /// Takes a time in seconds and returns it as a string with hours, minutes and seconds
        /// </summary>
        /// <param name="time">Time in seconds</param>
        /// <param name="signed">If true, then positive and negative times are signed</param>
        /// <param name="showZero">If true then zero time is shown, if false then it is displayed as '-'</param>
        /// <returns>Time in string: ss.ff, mm:ss.ff or hh:mm:ss.ff</returns>
        public static string GetTimeString(double time, bool signed, bool showZero)
        {
            // The sign is kept apart from the magnitude; null means exactly zero.
            bool? positive = null;

            double absTime = time;
            if (absTime > 0)
            {
                positive = true;
            }
            else if (absTime < 0)
            {
                positive = false;
                absTime = -absTime;
            }

            string timeString;
            // Under a minute only seconds and hundredths are shown. "ff" truncates, so 12.349 s
            // gives "12.34".
            if (absTime < 60)
            {
                timeString = timeStringSeconds;
            }
            else
            {
                // From a minute up the value is rounded to hundredths first. Example: 75.456 s
                // becomes 75.46 and shows as "01:15.46". Hours are added from 3600 s.
                absTime = Math.Round(100 * absTime) * 0.01;
                timeString = absTime < 3600 ? timeStringMinutesSeconds : timeStringHoursMinutesSeconds;
            }

            string retValString;
            // Infinity gives an empty time instead of reaching DateTime.AddSeconds, which would
            // throw.
            if (!double.IsPositiveInfinity(absTime))
            {
                DateTime dt = new DateTime();
                dt = dt.AddSeconds(absTime);
                retValString = dt.ToString(timeString);
            }
            else
            {
                retValString = string.Empty;
            }

            if (!positive.HasValue)
            {
                // With showZero false, zero is shown as the culture's negative sign as a
                // placeholder.
                if (!showZero)
                {
                    retValString = CultureInfo.CurrentCulture.NumberFormat.NegativeSign;
                }
            }
            else if (signed)
            {
                // Signed output prefixes the culture's plus or minus sign; zero never gets one.
                retValString = positive.Value == true ? CultureInfo.CurrentCulture.NumberFormat.PositiveSign + retValString : CultureInfo.CurrentCulture.NumberFormat.NegativeSign + retValString;
            }

            return retValString;
        }

        /// <summary>
        /// Takes a time in seconds and returns it as a human readable string with hours, minutes and seconds
        /// </summary>
        /// <param name="time">Time in seconds</param>
        /// <returns>Time in string: 3h 1m 5.63s, 4m 8.32s or 73.33s</returns>
        public static string GetTimeStringWithUnits(double time, bool returnEmptyForZero = true)
        {
            // Units come from the localised "d", "h", "m" and "s" resources. Each larger unit
            // present forces all smaller ones out. Example: 3665.634 s gives 1 hour, 1 minute and
            // 05.63 seconds. Zero gives an empty string unless returnEmptyForZero is false.
            StringBuilder timeString = new StringBuilder();
            TimeSpan timeSpan = TimeSpan.FromSeconds(time);

            if (timeSpan.Days > 0)
            {
                string days = (string)Application.Current.Resources["d"];
                if (timeString.Length > 0)
                {
                    timeString.Append(" ");
                }

                timeString.AppendFormat("{0}" + days, timeSpan.Days);
            }

            if (timeSpan.Days > 0 || timeSpan.Hours > 0)
            {
                string hours = (string)Application.Current.Resources["h"];
                if (timeString.Length > 0)
                {
                    timeString.Append(" ");
                }

                timeString.AppendFormat("{0}" + hours, timeSpan.Hours);
            }

            if (timeSpan.Days > 0 || timeSpan.Hours > 0 || timeSpan.Minutes > 0)
            {
                string minutes = (string)Application.Current.Resources["m"];
                if (timeString.Length > 0)
                {
                    timeString.Append(" ");
                }

                timeString.AppendFormat("{0}" + minutes, timeSpan.Minutes);
            }

            // always show seconds unless returnEmptyForZero is set,
            // in which case we don't show if we hit zero (for lap splits for example)
            if (!returnEmptyForZero || timeSpan.Days > 0 || timeSpan.Hours > 0 || timeSpan.Minutes > 0 || timeSpan.Seconds > 0 || timeSpan.Milliseconds > 0)
            {
                double seconds = timeSpan.Seconds + 0.001 * timeSpan.Milliseconds;
                // Seconds are rounded to hundredths and padded to two digits, so 5.634 prints as
                // "05.63".
                seconds = Math.Round(100 * seconds) * 0.01;
                string secs = (string)Application.Current.Resources["s"];
                if (timeString.Length > 0)
                {
                    timeString.Append(" ");
                }

                timeString.AppendFormat("{0}" + secs, seconds.ToString("00.00"));
            }
            return timeString.ToString();
        }

        /// <summary>
        /// Gets speed to be displayed in Peak Speed, Top Lap Speed and Cursor Data.
        /// </summary>
        /// <returns>Speed.</returns>
        public static string GetSpeedString()
        {
             return speedString;
        }

        /// <summary>
        /// Method to wait for remaining application events to be processed.
        /// </summary>
        public static void WaitForPriority()
        {
            // ContextIdle lets all queued work of higher priority, including Background, run
            // first.
            WaitForPriority(DispatcherPriority.ContextIdle);
        }

        public static void WaitForPriority(DispatcherPriority priority)
        {
            // Runs a nested message loop that ends when the callback queued at the given priority
            // executes, so all work queued at higher priorities is processed first. This must be
            // called on a thread that has a dispatcher.
            DispatcherFrame frame = new DispatcherFrame();
            var waiter = Dispatcher.CurrentDispatcher.BeginInvoke(priority, new DispatcherOperationCallback(ExitFrameOperation), frame);
            Dispatcher.PushFrame(frame);
            // If the frame ended some other way, the pending callback is aborted so it does not
            // stay queued.
            if (waiter.Status != DispatcherOperationStatus.Completed)
            {
                waiter.Abort();
            }
        }

        private static object ExitFrameOperation(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }

        /// <summary>
        /// Returns the value of an object as a double
        /// </summary>
        /// <param name="input">Value to convert to double</param>
        /// <returns>Double representation of the input</returns>
        public static double GetValueAsDouble(System.Collections.IList input, int index)
        {
            dynamic value = input[index];
            // A bool becomes 1 or 0. Any other element must be explicitly convertible to double at
            // run time; otherwise the dynamic cast throws a RuntimeBinderException.
            return value is bool ? Convert.ToDouble(value) : (double)value;
        }

        /// <summary>
        /// Copies the contents of a data grid
        /// </summary>
        /// <param name="dataGrid">The dataGridd to copy</param>
        /// <param name="data">The resultant list of data grid contents</param>
        public static void CopyDataGrid(DataGrid dataGrid, List<string[]> data)
        {
            // Hidden grids add nothing. The output is a header row, one row per item, then a
            // one-element empty row as a separator. Only visible columns with a non-empty header
            // are included.
            if (dataGrid.Visibility == Visibility.Visible)
            {
                int numberOfColumns = 0;
                foreach (DataGridColumn column in dataGrid.Columns)
                {
                    if (UseColumn(column))
                    {
                        numberOfColumns++;
                    }
                }
                int col;
                int usedCol;
                string[] headings = new string[numberOfColumns];
                // col counts every grid column and is used to find the cell; usedCol counts only
                // included columns and indexes the output row.
                col = 0;
                usedCol = 0;
                foreach (DataGridColumn column in dataGrid.Columns)
                {
                    if (UseColumn(column))
                    {
                        headings[usedCol] = column.Header.ToString().Replace(Environment.NewLine, " ");
                        usedCol++;
                    }
                    col++;
                }
                data.Add(headings);
                for (int row = 0; row < dataGrid.Items.Count; row++)
                {
                    col = 0;
                    usedCol = 0;
                    string[] rowItems = new string[numberOfColumns];
                    foreach (DataGridColumn column in dataGrid.Columns)
                    {
                        if (UseColumn(column))
                        {
                            rowItems[usedCol] = GetCellValueAsString(dataGrid, col, row).Replace(Environment.NewLine, " ");
                            usedCol++;
                        }
                        col++;
                    }
                    data.Add(rowItems);
                }
                data.Add(new string[] { string.Empty });
            }
        }

        private static string GetCellValueAsString(DataGrid dataGrid, int col, int row)
        {
            string retVal = string.Empty;
            DataGridCell cell = GetCell(dataGrid, col, row);
            if (cell != null)
            {
                if (cell.Content is TextBlock)
                {
                    retVal = ((TextBlock)cell.Content).Text;
                }
                else if (cell.Content is ContentPresenter)
                {
                    // A check-box cell is copied as "True" when checked and as empty otherwise,
                    // including the indeterminate state.
                    bool? value = GetVisualChild<CheckBox>((ContentPresenter)cell.Content).IsChecked;
                    retVal = value == true ? "True" : string.Empty;
                }
            }
            else
            {
                // virtualisation, need to cause the grid to scroll
                dataGrid.ScrollIntoView(dataGrid.Items[row], dataGrid.Columns[col]);
                // Rows and cells outside the view are virtualised and have no container. Scrolling
                // the cell into view and forcing layout creates it, and the retry recurses only
                // when the cell now exists.
                dataGrid.UpdateLayout();
                cell = GetCell(dataGrid, col, row);
                if (cell != null)
                {
                    retVal = GetCellValueAsString(dataGrid, col, row);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the cell at a given index in a data grid
        /// </summary>
        /// <param name="dataGrid">The data grid</param>
        /// <param name="col">The column index</param>
        /// <param name="row">The row index</param>
        /// <returns>The cell at the index</returns>
        private static DataGridCell GetCell(DataGrid dataGrid, int col, int row)
        {
            DataGridCell retVal = null;
            DataGridRow rowContainer = GetRow(dataGrid, row);
            if (rowContainer != null)
            {
                var presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                // A missing presenter or an unrealised cell leaves the result null, so the caller
                // scrolls to realise the cell.
                try
                {
                    // try to get the cell but it may possibly be virtualized
                    retVal = (DataGridCell) presenter.ItemContainerGenerator.ContainerFromIndex(col);
                }
                catch (Exception)
                {
                    // don't do anything!
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets a row at a given index in a data grid
        /// </summary>
        /// <param name="dataGrid">The data grid</param>
        /// <param name="index">The row index</param>
        /// <returns>The row at the index</returns>
        private static DataGridRow GetRow(DataGrid dataGrid, int index)
        {
            // Null when the row is virtualised or not generated yet.
            return dataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// Searches for a child visual 
        /// </summary>
        /// <typeparam name="T">The type of the visual</typeparam>
        /// <param name="parent">The visual parent</param>
        /// <returns>The visual</returns>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            // Depth-first search returning the first descendant of type T, or null when there is
            // none.
            T child = null;
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Calculates the widths of the columns of data - by looking at the max text width in the column and using 
        /// this to set the column width.  Tried to use a data grid but set number of characters interfered with 
        /// starting at position xx
        /// </summary>
        /// <param name="data">Data contents of data grid in string[] format. Assumes all rows have the same number of columns</param>
        /// <returns>An int[] with the width for each column</returns>
        public static int[] MeasureColumnWidths(List<string[]> data)
        {
            // The column count is that of the widest row. Each width is the longest text in the
            // column plus one, and single-item rows, such as the separator rows, are ignored.
            // Example: rows {"Lap","Time"} and {"12","1:35.44"} give widths 4 and 8.
            int numberOfColumns = 0;
            foreach (string[] rowItems in data)
            {
                if (rowItems.Length > numberOfColumns)
                {
                    numberOfColumns = rowItems.Length;
                }
            }
            int[] columnWidths = new int[numberOfColumns];
            int length;
            foreach (string[] rowItems in data)
            {
                int col = 0;
                foreach (string rowItem in rowItems)
                {
                    length = rowItem.Length + 1;
                    if (rowItems.Length > 1 && col >= 0 && col < columnWidths.Length && length > columnWidths[col])
                    {
                        columnWidths[col] = length;
                    }

                    col++;
                }
            }
            return columnWidths;
        }

        public static void ExportDataGridData(List<string[]> data)
        {
            SaveFileDialog dialogue = new SaveFileDialog();
            dialogue.Filter = (string)Application.Current.Resources["DataGridFileFilter"];
            dialogue.FilterIndex = 0;

            string extension = string.Empty;
            List<string> okExtensions = new List<string>() { ".txt", ".csv" };
            // The dialog is shown again until a .txt or .csv name is chosen or the user cancels.
            // Other extensions show a message and repeat.
            while (!okExtensions.Contains(extension) && (dialogue.ShowDialog() == true))
            {
                FileInfo info = new FileInfo(dialogue.FileName);
                extension = info.Extension.ToLower();
                switch (extension)
                {
                    case ".txt":
                        int[] columnWidths = MeasureColumnWidths(data);
                        WriteDataGridData(dialogue.FileName, data, columnWidths);
                        break;
                    case ".csv":
                        WriteDataGridData(dialogue.FileName, data, ",");
                        break;
                    default:
                        MessageBox.Show((string)Application.Current.Resources["FileFormatNotAvailable"]);
                        break;
                }
            }
        }

        /// <summary>
        /// param picks the layout. A string is a delimiter appended after every item, including the
        /// last; an int[] gives fixed column widths, with single-item rows written as they are.
        /// </summary>
        private static void WriteDataGridData(string filename, List<string[]> data, object param)
        {
            string strLine;
            string delimiter = null;
            int[] colWidths = null;
            if (param is string)
            {
                delimiter = (string)param;
            }
            if (param is int[])
            {
                colWidths = (int[])param;
            }
            using (StreamWriter strmWriter = new StreamWriter(filename, false, Encoding.Default))
            {
                foreach (string[] rowItems in data)
                {
                    strLine = string.Empty;
                    int col = 0;
                    foreach (string rowItem in rowItems)
                    {
                        if (delimiter != null)
                        {
                            strLine += rowItem + delimiter;
                        }
                        else if (colWidths != null)
                        {
                            if (rowItems.Length > 1)
                            {
                                if (col >= 0 && col < colWidths.Length)
                                {
                                    strLine += rowItem.PadRight(colWidths[col]);
                                }
                            }
                            else
                            {
                                strLine += rowItem;
                            }
                        }
                        col++;
                    }
                    strmWriter.WriteLine(strLine);
                }
            }
        }

        /// <summary>
        /// Print data.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="alignText">If true, align text in columns.</param>
        public static void PrintDataGridData(List<string[]> data, bool alignText = false)
        {
            // The shared font size is set to 12 for printing and restored at the end, whether or
            // not the user prints.
            double tempFontSize = appSettings.FontSize;
            appSettings.FontSize = 12;
            PrintDialog pd = new PrintDialog();
            if (pd.ShowDialog() == true)
            {
                Window window = Application.Current.MainWindow;
                window.Cursor = Cursors.Wait;
                window.Dispatcher.Invoke(() =>
                    {
                        PrintDataGridPaginator paginator = new PrintDataGridPaginator(data, new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight), alignText);
                        using (MemoryStream stream = new MemoryStream())
                        {
                            Package p = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
                            Uri inMemoryUri = new Uri("memorystream://CircuitTools.xps");
                            // Any package left under this URI is removed first, because
                            // PackageStore.AddPackage throws for a URI already in use.
                            PackageStore.RemovePackage(inMemoryUri);
                            PackageStore.AddPackage(inMemoryUri, p);
                            XpsDocument doc = new XpsDocument(p);
                            doc.Uri = inMemoryUri;
                            XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(doc);
                            // The in-memory XPS output is discarded; the check below reads
                            // appSettings.FontSize after this layout pass.
                            xpsdw.Write(paginator);
                            PackageStore.RemovePackage(inMemoryUri);
                            p.Close();
                        }

                        // If font is less than 10 and portrait change to landscape and re-print.
                        if ((appSettings.FontSize < 10) && (pd.PrintTicket.PageOrientation == PageOrientation.Portrait))
                        {
                            // Below 10 points in portrait, the page is switched to landscape and
                            // paginated again at 12 points.
                            appSettings.FontSize = 12;
                            pd.PrintTicket.PageOrientation = PageOrientation.Landscape;
                            paginator = new PrintDataGridPaginator(data, new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight), alignText);
                        }

                        pd.PrintDocument(paginator, window.Title);
                    }, DispatcherPriority.Input);
                window.Cursor = Cursors.Arrow;
            }
            appSettings.FontSize = tempFontSize;
        }

        /// <summary>
        /// Determines if a column is to be used in the data copy or printing operations - i.e. visible and not empty
        /// </summary>
        /// <param name="col">The column to test</param>
        /// <returns>True if the column is visible and not empty, false otherwise</returns>
        private static bool UseColumn(DataGridColumn col)
        {
            return col.Visibility == Visibility.Visible && col.Header.ToString() != string.Empty;
        }
        
        /// <summary>
        /// Gets the array index.
        /// </summary>
        /// <param name="fd">Filedata containing channels.</param>
        /// <param name="startIndex">Index to start checking</param>
        /// <param name="endIndex">Index to stop checking</param>
        /// <param name="cursorPos">The cursor position.</param>
        /// <param name="outIndices">The out array index.</param>
        /// <param name="sessionNumber">The session number of the data (NOT index, add 1).</param>
        /// <returns>
        /// <c>true</c> if item is in array, <c>false</c> otherwise
        /// </returns>
        public static bool GetArrayIndex(FileData fd, int startIndex, int endIndex, ref double cursorPos, out IndexNowAndThen outIndices, int sessionNumber)
        {
            // On the Position axis the search uses the lat/long compare index of
            // ChannelSpecificData[sessionNumber], or distance when the file has no valid laps.
            // Time and distance axes search the calculated channels.
            bool retVal = true;
            switch (appSettings.GraphXAxis)
            {
                case XAxis.Time:
                    retVal = Helper.GetArrayIndex(fd.Calculated.ElapsedTimeSeconds, startIndex, endIndex, ref cursorPos, out outIndices);
                    break;
                case XAxis.Distance:
                    retVal = Helper.GetArrayIndex(fd.Calculated.DistanceMetres, startIndex, endIndex, ref cursorPos, out outIndices);
                    break;
                case XAxis.Position:
                    if (fd.HasValidLaps)
                    {
                        retVal = Helper.GetArrayIndex(fd.ChannelSpecificData[sessionNumber].LatLongPositionCompareIndex, startIndex, endIndex, ref cursorPos, out outIndices);
                    }
                    else
                    {
                        retVal = Helper.GetArrayIndex(fd.Calculated.DistanceMetres, startIndex, endIndex, ref cursorPos, out outIndices);
                    }
                    break;
                default:
                    throw new Exception("Unhandled GraphAxis type, Helper.cs");
             }
            return retVal;
        }
        
        /// <summary>
        /// Obtains the array index for a given Distance/Time axis point from the corresponding data channel. 
        /// </summary>
        /// <param name="channel">Input channel data.</param>
        /// <param name="startIndex">Minimum index to use in the search: used when only checking small sections of arrays</param>
        /// <param name="endIndex">Maximum index to use in the search: used when only checking small sections of arrays</param>
        /// <param name="cursorPos">Cursor Position. Passed as refrence to allow for odd maths in laps.</param>
        /// <param name="outIndices">Output integers corresponding to 2 indices whose value bounds the input value.</param>
        /// <returns>
        /// <c>true</c> if value falls within the input channel, otherwise <c>false</c>.
        /// </returns>
        private static bool GetArrayIndex(System.Collections.IList channel, int startIndex, int endIndex, ref double cursorPos, out IndexNowAndThen outIndices)
        {
            bool retval = false;
            // Values between startIndex and endIndex must be ascending, because the search takes
            // the first value at or above the cursor.
            outIndices = new IndexNowAndThen(0, 0);

            // Check if our test list is null - then exit
            if (channel != null)
            {
                switch (appSettings.GraphXAxis)
                {
                    case XAxis.Distance:
                    case XAxis.Time:
                        // On time and distance axes the cursor is relative to the value at
                        // startIndex and is made absolute here; the caller also receives the new
                        // value through ref. Example: a start at 120.0 s and a cursor of 5.0 give
                        // 125.0. Position values are already absolute.
                        cursorPos = cursorPos + System.Convert.ToDouble(channel[startIndex]);
                        break;
                    case XAxis.Position:
                        break;
                    default:
                        throw new Exception("Unhandled GraphAxis type, Helper.cs");
                }
                // Find the out index values corresponding to the input value.
                if (Melmevo.Core.Maths.Compare(cursorPos + 1, System.Convert.ToDouble(channel[startIndex]), 1E-11) == ValueIs.Bigger)
                {
                    // Not possible to have above max value - NOT IN RANGE!
                    retval = false;
                }
                else if (Melmevo.Core.Maths.Compare(cursorPos, System.Convert.ToDouble(channel[endIndex]), 1E-11) == ValueIs.Smaller)
                {
                    // Not possible to have below min value - NOT IN RANGE!
                    retval = false;
                }
                else
                {
                    //Find value of next lowest index: 0 returned if lowest index
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        // The first value at or above the cursor gives (i, i − 1): that sample and
                        // the one before it. A match at startIndex gives (i, i), as there is no
                        // earlier sample in range.
                        if (System.Convert.ToDouble(channel[i]) >= cursorPos)
                        {
                            if (i == startIndex)
                            {
                                outIndices = new IndexNowAndThen(i, i);
                                break;
                            }
                            else
                            {
                                outIndices = new IndexNowAndThen(i, i - 1);
                                break;
                            }
                        }
                    }

                    retval = true;
                }
            }
            return retval;
        }

         /// <summary>
        /// Gets a geographic Point given a latitude and longitude.
        /// </summary>
        /// <param name="latitude">Latitude.</param>
        /// <param name="longitude">Longitude.</param>
        /// <returns>Coordinates as a point.</returns>
        public static Point? GetLatLongPoint(LatitudeMinutes latitude, LongitudeMinutes longitude, DistanceUnit distanceUnit)
        {
            Point? retVal;
            // Only DistanceUnit.Metres gives metres; every other unit gives feet.
            switch (distanceUnit)
            {
                case DistanceUnit.Metres:
                    retVal = BasePoint.ConvertLatLongToMetres((double)latitude, (double)longitude);
                    break;
                default:
                    retVal = BasePoint.ConvertLatLongToFeet((double)latitude, (double)longitude);
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Gets the heading between two positions.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns>Heading between two positions.</returns>
        public static double? GetHeading(Point? from, Point? to)
        {
            double? retVal;
            if (from == null || to == null)
            {
                return null;
            }

            // The heading is measured clockwise from +Y towards +X and lies in [0, 360); equal
            // points give null. Example: from (0,0), (1,1) gives 45, (1,−1) gives 135 and (−1,1)
            // gives 315.
            if (from.Value.Y == to.Value.Y)
            {
                if (from.Value.X < to.Value.X)
                {
                    retVal = 90;
                }
                else if (from.Value.X > to.Value.X)
                {
                    retVal = 270;
                }
                else
                {
                    retVal = null;
                }
            }
            else
            { 
                retVal = Math.Atan((to.Value.X - from.Value.X) / (to.Value.Y - from.Value.Y)) * (180 / Math.PI);
                if (from.Value.Y > to.Value.Y)
                {
                    retVal += 180;
                }
                else if (from.Value.X > to.Value.X)
                {
                    retVal += 360;
                }
            }        
            return retVal;
        }

        /// <summary>
        /// Gets the angle of the vehicle between two headings
        /// </summary>
        /// <param name="from">Beginning Heading</param>
        /// <param name="to">Finishing Heading</param>
        /// <returns>Change in Degrees</returns>
        public static double? GetAngleBetweenHeadings(double? from, double? to)
        {
            double? retVal;
            if (from == null || to == null)
            {
                return null;
            }

            // The difference is wrapped into −180..180 so its sign gives the turn direction.
            // Example: 350 to 10 gives −340, wrapped to 20.
            retVal = to - from;
            if (retVal > 180)
            {
                retVal -= 360;
            }
            else if (retVal < -180)
            {
                retVal += 360;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the heading in degrees between two data samples - use this for vbox type samples i.e. whole number.
        /// </summary>
        /// <param name="data1">Data one.</param>
        /// <param name="index1">Index one.</param>
        /// <param name="data2">Data two.</param>
        /// <param name="index2">Index two.</param>
        /// <param name="unit">Metres or Feet for VBizz (Metres for VBO).</param>
        /// <returns>Heading in degrees.</returns>
        public static double? GetHeadingBetweenSamples(MelmevoDataFile.File.Data data1, int index1, MelmevoDataFile.File.Data data2, int index2, DistanceUnit unit)
        {
            Point? point1 = GetLatLongPoint(data1.LatitudeMinutes[index1], data1.LongitudeMinutes[index1], unit);
            Point? point2 = GetLatLongPoint(data2.LatitudeMinutes[index2], data2.LongitudeMinutes[index2], unit);
            return GetHeading(point1, point2);
        }

        /// <summary>
        /// Gets the time and sample that corresponds to a given video timeline time.
        /// </summary>
        /// <param name="fileData">The file data.</param>
        /// <param name="videoTimelineTime">The video timeline time.</param>
        /// <param name="sampleIndex">The sample index.</param>
        /// <returns>The time equivalent of the given video timeline time.</returns>
        public static double GetSampleForVideoTime(FileData fileData, double videoTimelineTime, out int sampleIndex)
        {
            // Gives time 0 and sampleIndex 0 when there are no calculated times or the sampling
            // interval is zero. The check also keeps the division below from dividing by zero.
            sampleIndex = 0;
            if (fileData.Calculated == null || !fileData.Calculated.ElapsedTimeSeconds.Any() || fileData.SamplingInterval == 0)
            {
                return 0;
            }

            MelmevoDataFile.File.AviDetails avi = fileData.Data.Data.AviFiles;
            List<TimeSeconds> time = fileData.Calculated.ElapsedTimeSeconds;
            int numSamples = time.Count - 1;

            // find which avi file start position we are currently located in
            double aviFileStartPosition = double.MaxValue;
            int currentAviFileIndex;
            // Start positions are scanned from the last video backwards until one starts at or
            // before the video time (with a 1e-6 tolerance) or a NaN start is met. The loop
            // decrements once past the match, hence the increment after it. Example: starts 0, 300
            // and 600 s with video time 450 stop on 300, giving video 1 and 150 000 ms into it.
            for (currentAviFileIndex = fileData.AviFileStartPositions.Count() - 1; 
                currentAviFileIndex >= 0 && aviFileStartPosition - 0.000001 > videoTimelineTime; 
                currentAviFileIndex--)
            {
                double startPosition = fileData.AviFileStartPositions.ElementAt(currentAviFileIndex);
                if (double.IsNaN(startPosition))
                    break;
                aviFileStartPosition = startPosition;
            }
            currentAviFileIndex++;

            // Avi Start is the time the avi file started in seconds
            int aviTimeMilliseconds = (int)(1000 * (videoTimelineTime - aviFileStartPosition));
            // The file number recorded in the samples for the chosen video. It is compared with
            // avi.FileIndex below.
            int aviFileIndex = fileData.AviFileIndexes.ElementAtOrDefault(currentAviFileIndex);

            // perform initial estimate based on sampling interval
            sampleIndex = (int)Math.Round(videoTimelineTime / fileData.SamplingInterval);
            // The first guess assumes evenly spaced samples from zero, e.g. 450 s at 0.1 s gives
            // sample 4500. The guess is clamped to the last sample.
            if (sampleIndex > numSamples)
            {
                sampleIndex = numSamples;
            }
            // assume an accurate fileIndex number in the vbox file
            int currentFileIndex = (int)avi.FileIndex[sampleIndex];
            // check sync time information
            int currentTimeMilliseconds = (int)avi.SyncTime[sampleIndex];

            // are we close enough? if so return
            if (currentFileIndex == aviFileIndex && currentTimeMilliseconds == aviTimeMilliseconds)
            {
                return time[sampleIndex];
            }
            else
            {
                if (currentFileIndex != aviFileIndex)
                {
                    // OK- We have obtained a frame which is in another video file  
                    // Either we're in the wrong video file, or we have taken a frame serious amount of frames away

                    // Either way - the first thing we must do is get a frame within the correct video pair.
                    
                    while( currentFileIndex > aviFileIndex && sampleIndex > 0)
                    {
                        currentFileIndex = (int)avi.FileIndex[sampleIndex];
                        sampleIndex--;
                    }
                    while (currentFileIndex < aviFileIndex  && sampleIndex < numSamples)
                    {
                        currentFileIndex = (int)avi.FileIndex[sampleIndex];
                        sampleIndex++;
                    }

                    currentTimeMilliseconds = (int)avi.SyncTime[sampleIndex];
                }
            }

            // From here the sync time, in milliseconds within the video, decides whether to search
            // forward or back.
            if (currentTimeMilliseconds < aviTimeMilliseconds)
            {
                // time is less than the desired time: search forwards
               return SearchVideoForward(fileData, aviTimeMilliseconds, aviFileIndex, ref sampleIndex);
            }
            else if (currentTimeMilliseconds > aviTimeMilliseconds)
            {
                // time is greater than the desired time: search back
                return SearchVideoBackward(fileData, aviTimeMilliseconds, aviFileIndex, ref sampleIndex);
            }
            else
            {
                // Time is equal
                return time[sampleIndex];
            }
        }

        /// <summary>
        /// Searches forwards in the avi files for the correct frame
        /// </summary>
        /// <param name="fileData">The file data</param>
        /// <param name="localAviTimeMilliseconds">The time in milliseconds to find</param>
        /// <param name="fileIndex">The index of the Avi file</param>
        /// <param name="sampleIndex">The index of the current sample</param>
        /// <returns>The elapsed time for the given video</returns>
        private static double SearchVideoForward(FileData fileData, int localAviTimeMilliseconds, int fileIndex, ref int sampleIndex)
        {
            // A negative target is treated as the start of the video. The loop steps forward while
            // the sync time is below the target, the sample is not past the wanted file or at the
            // last sample, and the sync time does not repeat. Negative sync times never count as
            // repeats.
            if (localAviTimeMilliseconds < 0)
                localAviTimeMilliseconds = 0;

            MelmevoDataFile.File.AviDetails avi = fileData.Data.Data.AviFiles;
            List<TimeSeconds> time = fileData.Calculated.ElapsedTimeSeconds;
            int numSamples = time.Count;

            int currentTimeMilliseconds = (int)avi.SyncTime[sampleIndex];
            int currentFileIndex = (int)avi.FileIndex[sampleIndex];
            // Seeded one interval before the current sync time so the first check never sees a
            // repeat, e.g. 2500 ms at 0.1 s gives 2400.
            int previousTimeMilliseconds = currentTimeMilliseconds - (int)(1000 * fileData.SamplingInterval);
            int previousFileIndex = currentFileIndex;

            while (currentTimeMilliseconds < localAviTimeMilliseconds && currentFileIndex <= fileIndex && 
                sampleIndex < (numSamples - 1) && (currentTimeMilliseconds < 0 || currentTimeMilliseconds != previousTimeMilliseconds))
            {
                previousTimeMilliseconds = currentTimeMilliseconds;
                previousFileIndex = currentFileIndex;

                // Increment pointer to next data element
                sampleIndex++;

                // Get data elments
                currentTimeMilliseconds = (int)avi.SyncTime[sampleIndex];
                currentFileIndex = (int)avi.FileIndex[sampleIndex];
            }

            // Check if our video was repeated
            // Check to ensure previous value is not current
            // Repeated value found, either at edge of file, or fps incorrect so need to do some maths!
            if (currentTimeMilliseconds > 0 && currentTimeMilliseconds == previousTimeMilliseconds && currentFileIndex == previousFileIndex && currentFileIndex == fileIndex)
            {
                // Back up pointer by one
                sampleIndex--;

                // Set vbo time from the elapsed time at previous index
                int timeDifferenceThisIndex = localAviTimeMilliseconds - (int)avi.SyncTime[sampleIndex];
                // A repeated sync time means the video held a frame, so the time is interpolated
                // from the sample before the repeat. Example: a sample at 450.0 s with sync 150
                // 000 ms and target 150 040 ms gives 450.04 s.
                double vboTime = time[sampleIndex] + 0.001 * timeDifferenceThisIndex;

                // Go forward until VBO time is bigger than our calculated, repeated value
                sampleIndex++;

                while (sampleIndex < numSamples && time[sampleIndex] < vboTime)
                {
                    sampleIndex++;
                }

                // sampleIndex ends on the last sample whose time is below the interpolated time.
                sampleIndex--;

                return vboTime;
            }

            else if (currentTimeMilliseconds > localAviTimeMilliseconds)
            {
                // We have an overshot.  Now go back until our value is equal
                // i.e. we skipped that frame because fps was too low or time of capture had low resolution 
                double aviActualTime = 0.001 * (currentTimeMilliseconds - localAviTimeMilliseconds);
                // The target falls between samples, so the excess is taken off this sample's time.
                // Example: sync 150 040 ms, target 150 000 ms and time 450.20 s give 450.16 s.
                // sampleIndex then steps back to a sample at or before that time.
                double vboTime = time[sampleIndex] - aviActualTime;

                sampleIndex--;

                while (time[sampleIndex] > vboTime && sampleIndex > 0)
                {
                    sampleIndex--;
                }

                return vboTime;
            }
            else if (currentTimeMilliseconds < 0)
            {
                // So go back to where we actually are - This only happens at the end of file where 
                // We have a lot of negative frames!
                return SearchVideoBackward(fileData, localAviTimeMilliseconds, fileIndex, ref sampleIndex); 
            }
            else
            {
                // Fix time differences
                int timeDifference = (currentFileIndex == fileIndex) ? localAviTimeMilliseconds - currentTimeMilliseconds : 0;

                // The millisecond offset is added only when the sample is in the wanted video;
                // otherwise the sample's own time is returned.
                return 0 + time[sampleIndex] + 0.001 * timeDifference;
            }
        }

        /// <summary>
        /// Searches backwards in the avi files for the correct frame
        /// </summary>
        /// <param name="fileData">The file data</param>
        /// <param name="localAviTimeMilliseconds">The time in milliseconds to find</param>
        /// <param name="fileIndex">The index of the Avi file</param>
        /// <param name="sampleIndex">The index of the current sample</param>
        /// <returns></returns>
        private static double SearchVideoBackward(FileData fileData, int localAviTimeMilliseconds, int fileIndex, ref int sampleIndex)
        {
            // The loop steps back while the sync time is past the target or negative, without
            // leaving files numbered at or above the wanted one.
            if (localAviTimeMilliseconds < 0)
                localAviTimeMilliseconds = 0;

            MelmevoDataFile.File.AviDetails avi = fileData.Data.Data.AviFiles;
            List<TimeSeconds> time = fileData.Calculated.ElapsedTimeSeconds;
            int numSamples = time.Count;

            int currentTimeMilliseconds = (int)avi.SyncTime[sampleIndex];
            int currentFileIndex = (int)avi.FileIndex[sampleIndex];

            while ((currentTimeMilliseconds > localAviTimeMilliseconds || currentTimeMilliseconds < 0) && 
                currentFileIndex >= fileIndex && sampleIndex > 0)
            {
                sampleIndex--;
                currentTimeMilliseconds = (int)avi.SyncTime[sampleIndex];
                currentFileIndex = (int)avi.FileIndex[sampleIndex];
            }

            // Back up index to the start of our latest iteration
            int currSampleIndex = sampleIndex - 1;
            // Finds the first sample of the run that shares the current sync time. A run longer
            // than one sample is treated as a held frame and interpolated from its first sample.
            while (currSampleIndex > 0 && (int)avi.SyncTime[currSampleIndex] == currentTimeMilliseconds)
            {
                // Handles - if at start or if there's only one frame at a given time!.
                currSampleIndex--;
            }
            currSampleIndex++;

            // Check we've found our repeated value
            if (currSampleIndex < sampleIndex)
            {
                sampleIndex = currSampleIndex;

                // Set out our time variables to our new desired values
                currentTimeMilliseconds = (int)avi.SyncTime[sampleIndex];

                // Obtain our empirical change in vbo time
                double vboTime = 0.001 * (localAviTimeMilliseconds - currentTimeMilliseconds);

                // Obtain the actual vbo time
                vboTime += time[sampleIndex];

                // Fast forward our sampleIndex past the vbo time
                sampleIndex++;
                // sampleIndex ends on the last sample at or before the interpolated time.
                while (sampleIndex < numSamples && time[sampleIndex] <= vboTime)
                {
                    sampleIndex++;
                }

                sampleIndex--;

                // Return our VBO time
                return vboTime;
            }
            else
            {
                // We haven't found the right value
                // Go forwards!
                if (currentFileIndex >= fileIndex || sampleIndex == 0)
                {
                    // Still in or after the wanted file, or at the first sample: move forward to
                    // the wanted file and hand over to SearchVideoForward.
                    while (currentFileIndex < fileIndex && sampleIndex < numSamples - 1)
                    {
                        sampleIndex++;
                        currentTimeMilliseconds = (int)avi.SyncTime[sampleIndex];
                        currentFileIndex = (int)avi.FileIndex[sampleIndex];
                    }

                    return SearchVideoForward(fileData, localAviTimeMilliseconds, fileIndex, ref sampleIndex); 
                }
                else // We've hit the end of our vbo
                {
                    // Otherwise the result is this sample's time plus the millisecond offset from
                    // its sync time.
                    return 0 + time[sampleIndex] + 0.001 * (localAviTimeMilliseconds - currentTimeMilliseconds);
                }
            }
        }
        /// <summary>
        /// Checks if file is writable by trying to open read/write.
        /// </summary>
        /// <param name="vboFilePath">VBO filepath.</param>
        /// <returns>True - if all files are able to be renamed, False if not</returns>
        public static bool CheckIfWritable(string vboFilePath, bool displayErrorMessage = false)
        {
            string errorMessage;
            // The data file is checked first; the video files it lists are checked only when it is
            // writable.
            if (DiskUtils.CanWriteToFile(vboFilePath, out errorMessage) == false)
            {
                if (displayErrorMessage)
                {
                    string format = (string)Application.Current.Resources["FileRenameErrorFormat"];
                    string caption = (string)Application.Current.Resources["Error"];
                    MessageBox.Show(string.Format(format, Path.GetFileName(vboFilePath), errorMessage), caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return false;
            }

            IEnumerable<string> aviFileNames = null;
            bool readingAviFiles = true;
            MelmevoDataFile.ReadAviFiles(vboFilePath, (fargs) =>
            {
                aviFileNames = fargs.AviFileNames;
                readingAviFiles = false;
            });
            // ReadAviFiles reports through a callback, so the dispatcher is pumped until the
            // callback has run.
            while (readingAviFiles)
            {
                WaitForPriority();
            }

            // Stops at the first video that cannot be written, and only that file is named in the
            // message.
            string blocked = aviFileNames.FirstOrDefault(f => DiskUtils.CanWriteToFile(f) == false);
            if (!string.IsNullOrWhiteSpace(blocked))
            {
                if (displayErrorMessage)
                {
                    string format = (string)Application.Current.Resources["AviFileRenameErrorFormat"];
                    string caption = (string)Application.Current.Resources["Error"];
                    MessageBox.Show(string.Format(format, Path.GetFileName(blocked)), caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return false;
            }

            return true;
        }
    }
}
