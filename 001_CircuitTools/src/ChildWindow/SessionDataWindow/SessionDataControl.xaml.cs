/*
 * Shows one tab per loaded data file, each holding a Session with a whole-session row, timed laps
 * and summary rows, and keeps the laps drawn on the graph in step with what the user selects.
 * UpdateLapInformation checks each new file for required channels. ScanForLapTimes feeds
 * consecutive sample pairs through LapTiming.VirtualGate to build laps and splits, and LoadData
 * adds the resulting tab on the UI dispatcher. When displayed laps, the datum lap or the channels
 * change, OnRunsUpdated rebuilds LapsOnGraph through CalculateAlignmentChannels and compares the
 * result with the runs sent last time before raising SessionDataChanged and RunsUpdated. State is
 * shared with Globals.Singleton, the ApplicationFileData and ApplicationSettings resources and
 * static colour and count fields, and the updatingRuns flag blocks re-entrant refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.LapTiming;
using Melmevo.TrackDatabaseControls;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;

namespace CircuitTools
{
    public partial class SessionDataControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by OnRunsUpdated and UpdateShowChannels with the runs to draw, whether every run
        /// must be redrawn, and the current ShowSplitIndexRange.
        /// </summary>
        public event EventHandler<SessionDataChangedEventArgs> SessionDataChanged;

        /// <summary>
        /// Raised by UpdateShowChannels when only channel visibility changes; it reuses the run
        /// list from the last full update rather than recomputing laps.
        /// </summary>
        public event EventHandler<ChannelsDataChangedExtraEventArgs> ChannelsDataChanged;

        /// <summary>
        /// Raised at the end of OnRunsUpdated with the freshly built LapOnGraph list, after
        /// SessionDataChanged.
        /// </summary>
        public event EventHandler<RunsUpdatedEventArgs> RunsUpdated;

        /// <summary>
        /// Raised by LoadDataUiThread once a new session tab has been added, selected and had its
        /// columns set.
        /// </summary>
        public event EventHandler LoadingFinished;

        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        /// <summary>
        /// Called when [property changed UI].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="invokeMode">The invoke mode.</param>
        protected void OnPropertyChangedUI([CallerMemberName]string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Clears the property changed.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            // Removes every subscriber at once, including any added by data bindings, so nothing
            // further is notified until handlers subscribe again.
            PropertyChanged = null;
        }

        /// <summary>
        /// Range&lt;int&gt;.Empty means whole laps are shown. When Min is above zero, Min and Max
        /// are 1-based split numbers: GetDisplayingLaps and GetStartIndices read Splits[Min - 1]
        /// and Splits[Max - 1], so a range of 2 to 3 spans from the start of Splits[1] to the end
        /// of Splits[2].
        /// </summary>
        private Range<int> showSplitIndexRange;

        public Range<int> ShowSplitIndexRange
        {
            get
            {
                return this.showSplitIndexRange;
            }

            set
            {
                // Only a real change raises PropertyChanged, so setting the same range repeatedly
                // causes no extra notifications.
                if (this.showSplitIndexRange != value)
                {
                    this.showSplitIndexRange = value;
                    this.OnPropertyChanged(nameof(this.ShowSplitIndexRange));
                }
            }
        }

        /// <summary>
        /// Shared, static palette used by AutoColorLaps. With twelve entries, at most twelve laps
        /// receive a colour in one pass. The InUse flags are cleared by
        /// ResetLapColoursAndSplitIndices and AutoColorLaps.
        /// </summary>
        public static ColourInUse[] LapColours =
        {
            new ColourInUse("#DD1010"), new ColourInUse("#0752F3"), new ColourInUse("#83F082"), new ColourInUse("#800080"),
            new ColourInUse("#702B00"), new ColourInUse("#949494"), new ColourInUse("#EFEF00"), new ColourInUse("#F9C63B"),
            new ColourInUse("#07B132"), new ColourInUse("#FF7F55"), new ColourInUse("#D500FF"), new ColourInUse("#AF85DA")
        };

        /// <summary>
        /// Read once from the Constants application resource when the type is first used, so that
        /// resource must already be loaded by then; it sizes LapsOnGraph and the array returned by
        /// GetStartIndices.
        /// </summary>
        private static readonly int maxRuns = ((Constants)Application.Current.Resources["Constants"]).MaxRuns;
        /// <summary>
        /// Static and so shared by every instance; ClearSessionTabs sets it back to zero.
        /// </summary>
        public static int MaxSplits;
        /// <summary>
        /// Recomputed by CountShowRuns whenever displayed laps change or a tab closes.
        /// </summary>
        public static int ShowRunsCount;
        /// <summary>
        /// Slot n holds the graphed lap whose Index is n. CalculateAlignmentChannels empties and
        /// refills every slot, and empty slots stay null.
        /// </summary>
        public LapOnGraph[] LapsOnGraph = new LapOnGraph[maxRuns];
        /// <summary>
        /// Assumes every tab item is a SessionTab; Cast throws InvalidCastException on any other
        /// item.
        /// </summary>
        private IEnumerable<SessionTab> SessionTabs => this.tabControl.Items.Cast<SessionTab>();
        /// <summary>
        /// Yields null for a tab whose Content is not a Session.
        /// </summary>
        internal IEnumerable<Session> Sessions => this.SessionTabs.Select(t => t.Content as Session);

        /// <summary>
        /// Last GlobalFastestLap and GlobalDatumLap this control acted on, kept so the '+' name
        /// prefix and the Datum flag can be taken off the previous lap when either changes.
        /// </summary>
        private Lap oldGlobalFastestLap;
        private Lap oldGlobalDatumLap;


        /// <summary>
        /// Put in front of the session name of the tab that owns the global fastest lap.
        /// </summary>
        private const char tabWithFastestLapPrefix = '+';


        /// <summary>
        /// Runs sent in the most recent full update. OnRunsUpdated compares against it to find new,
        /// recoloured and removed runs, and UpdateShowChannels resends it for channel-only changes.
        /// </summary>
        private List<SessionDataInformation> oldSelectedLapsAsNSDI = new List<SessionDataInformation>();
        /// <summary>
        /// Lets UpdateShowChannels notice the displayed channel list going from empty to non-empty,
        /// which needs a full recompute.
        /// </summary>
        private int oldDisplayedChannelsCount;
        /// <summary>
        /// Added to negative time differences so that a session crossing midnight still yields
        /// positive times.
        /// </summary>
        private const int SECONDS_IN_DAY = 86400;

        /// <summary>
        /// Localised name of the delta-time channel, compared with displayed channel names to
        /// decide whether alignment must be calculated.
        /// </summary>
        private static readonly string deltaTByLatLong = (string)Application.Current.Resources["ΔT (By Lat/Long)"];

        public SessionDataControl()
        {
            this.InitializeComponent();

            // Removing before adding leaves exactly one subscription on the singleton, however
            // many times this runs.
            Globals.Singleton.PropertyChanged -= this.OnGlobalsSingletonPropertyChanged;
            Globals.Singleton.PropertyChanged += this.OnGlobalsSingletonPropertyChanged;

            this.Unloaded += this.OnSessionDataControlUnloaded;
            this.Loaded += this.OnSessionDataControlLoaded;
        }

        private void OnSessionDataControlLoaded(object sender, RoutedEventArgs e)
        {
            // Unloaded removes the handler, so it is attached again here; removing it first avoids
            // a second subscription when the constructor has already attached one.
            Globals.Singleton.PropertyChanged -= this.OnGlobalsSingletonPropertyChanged;
            Globals.Singleton.PropertyChanged += this.OnGlobalsSingletonPropertyChanged;

            // Replays both global properties so that changes made while the control was unloaded
            // are applied now; the handler returns at once when nothing differs.
            this.OnGlobalsSingletonPropertyChanged(this, new PropertyChangedEventArgs(nameof(Globals.GlobalFastestLap)));
            this.OnGlobalsSingletonPropertyChanged(this, new PropertyChangedEventArgs(nameof(Globals.GlobalDatumLap)));
        }

        private void OnSessionDataControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Stops the long-lived singleton from calling into a control that is no longer loaded.
            Globals.Singleton.PropertyChanged -= this.OnGlobalsSingletonPropertyChanged;
        }

        private void OnGlobalsSingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Globals.GlobalFastestLap))
            {
                // Each event carries a single property name, so this early return only skips
                // fastest-lap work that would change nothing.
                if (Globals.Singleton.GlobalFastestLap == this.oldGlobalFastestLap)
                {
                    return;
                }

                // TrimStart removes every leading '+', so the previous fastest session regains its
                // plain name.
                if (this.oldGlobalFastestLap?.Session != null)
                {
                    this.oldGlobalFastestLap.Session.SessionName = this.oldGlobalFastestLap.Session.SessionName.TrimStart(tabWithFastestLapPrefix);
                }

                // The name is trimmed before the prefix is added, so it never doubles: "+Run"
                // stays "+Run" rather than becoming "++Run".
                if (Globals.Singleton.GlobalFastestLap != null)
                {
                    // Add a + to the Session name of its session
                    Globals.Singleton.GlobalFastestLap.Session.SessionName = tabWithFastestLapPrefix + Globals.Singleton.GlobalFastestLap.Session.SessionName.TrimStart(tabWithFastestLapPrefix);
                }

                this.oldGlobalFastestLap = Globals.Singleton.GlobalFastestLap;
            }

            if (e.PropertyName == nameof(Globals.GlobalDatumLap))
            {
                if (Globals.Singleton.GlobalDatumLap == this.oldGlobalDatumLap)
                {
                    return;
                }

                // Only one lap carries the Datum flag at a time: the old one is cleared before the
                // new one is set.
                if (this.oldGlobalDatumLap != null)
                {
                    this.oldGlobalDatumLap.Datum = false;
                }

                if (Globals.Singleton.GlobalDatumLap != null)
                {
                    Globals.Singleton.GlobalDatumLap.Datum = true;
                }

                // A new datum changes the alignment of every run, so all runs are redrawn.
                // oldGlobalDatumLap is saved only after this call and is read again from Globals,
                // so a datum chosen during the refresh is the one remembered. The nested event
                // raised by that choice enters OnRunsUpdated while updatingRuns is set and returns
                // at once.
                this.OnRunsUpdated(this, new UpdateShowRunsEventArgs(true));
                this.oldGlobalDatumLap = Globals.Singleton.GlobalDatumLap;
            }
        }

        /// <summary>
        /// Converts a cursor position into sample indices for each graphed lap. A slot with no lap
        /// or no file data adds nothing, so list positions do not follow slot numbers. A slot whose
        /// lookup fails twice adds null.
        /// </summary>
        public DataInUse GetFilesInUse(double cursorPos)
        {
            DataInUse dataInUse = new DataInUse();
            for (int index = 0; index < maxRuns; index++)
            {
                if (this.LapsOnGraph[index] != null)
                {
                    LapOnGraph lapOnGraph = this.LapsOnGraph[index];

                    if (lapOnGraph.FileData != null)
                    {
                        // Increase accuracy
                        double iGoto = cursorPos;
                        // On failure, the position is moved by 0.041 and the lookup tried once
                        // more before the slot is given up.
                        if (!Helper.GetArrayIndex(lapOnGraph.FileData, lapOnGraph.StartTime.Value, lapOnGraph.EndTime.Value, ref iGoto, out IndexNowAndThen iNowAndThen, index))
                        {
                            iGoto += 0.041;
                            if (!Helper.GetArrayIndex(lapOnGraph.FileData, lapOnGraph.StartTime.Value, lapOnGraph.EndTime.Value, ref iGoto, out iNowAndThen, index))
                            {
                                dataInUse.Sessions.Add(null);
                                continue;
                            }
                        }

                        // Records the previous and current sample indices and the refined cursor
                        // value that GetArrayIndex wrote back into iGoto.
                        dataInUse.Sessions.Add(new SessionDataInformation(lapOnGraph, lapOnGraph.Index, iNowAndThen.Old, iNowAndThen.Now, iGoto));
                    }
                }
            }

            return dataInUse;
        }

        /// <summary>
        /// Exports laps of the selected tab. Timed laps are used when the session has any,
        /// otherwise the whole-session row. The first lap's file directory is the dialog's default
        /// folder, and nothing happens when there is no tab, no lap or no directory.
        /// </summary>
        public void ExportLapsToCsv()
        {
            if (this.SessionTabs == null || !this.SessionTabs.Any())
            {
                return;
            }

            Session session = this.SessionTabs.First(t => t.IsSelected)?.Session;
            if (session == null)
            {
                return;
            }

            List<Lap> laps = session.MainSessionData.ToList();
            if (!laps.Any())
            {
                laps = session.SessionSessionData.ToList();
            }

            if (!laps.Any())
            {
                return;
            }

            DirectoryInfo defaultFolder = laps.First().FileData.Data.Details.TheFile.Directory;
            if (defaultFolder == null)
            {
                return;
            }

            ExportCsv dialog = new ExportCsv(laps.Select(l => new LapAdapter(l)).ToList(), defaultFolder.FullName)
            {
                Owner = Application.Current.MainWindow
            };
            bool? result = dialog.ShowDialog();

            if (result.HasValue && result.Value)
            {
                dialog.Laps.Where(d => d.Selected).ToList().ForEach(d =>
                {
                    // dialog.Laps was built from laps with Select in the same order, so IndexOf
                    // maps each dialog entry back to its Lap. Every file is written on a
                    // thread-pool thread, so this method returns before the exports finish.
                    ThreadPool.QueueUserWorkItem(x => { this.ExportLapToCsv(laps[dialog.Laps.IndexOf(d)], dialog.DestinationFolder); });
                });
            }

            dialog.Close();
        }

        /// <summary>
        /// Writes one lap to "&lt;LongName&gt;.csv" under path. The directory is created if it is
        /// missing, and the method returns without writing when the directory cannot be confirmed.
        /// </summary>
        public void ExportLapToCsv(Lap lap, string path)
        {
            string destinationFile = Path.Combine(path, lap.LongName + ".csv");
            string destinationDirectory = Path.GetDirectoryName(destinationFile);
            bool success = Directory.Exists(destinationDirectory);
            if (!success && !string.IsNullOrEmpty(destinationDirectory))
            {
                success = Directory.CreateDirectory(destinationDirectory).Exists;
            }

            if (!success)
            {
                return;
            }

            // Picks the lap's samples from the file, with a null start or end treated as 1. For
            // example, StartTime 100 and EndTime 250 skip 99 samples and take 150, giving
            // zero-based samples 99 to 248.
            List<Sample> samples = lap.FileData.Data.Samples.Skip((lap.StartTime ?? 1) - 1).Take((lap.EndTime ?? 1) - (lap.StartTime ?? 1)).ToList();
            // Header for the CSV: creation time in UTC round-trip ("O") format, the bare file name
            // and the number of samples written.
            MelmevoDataFile.File.Details details = new MelmevoDataFile.File.Details
            {
                CreationDateTime = DateTime.UtcNow.ToString("O"),
                TheFile = new FileInfo(Path.GetFileName(destinationFile)),
                LineCount = samples.Count
            };

            MelmevoDataFile.SaveToCsv(details, samples, destinationFile, true);
        }

        private void ResetLapColoursAndSplitIndices()
        {
            // Goes back to whole laps and frees every palette colour; used when tabs are cleared
            // and when whole sessions are shown.
            this.ShowSplitIndexRange = Range<int>.Empty;

            foreach (ColourInUse c in LapColours)
            {
                c.InUse = false;
            }
        }

        /// <summary>
        /// Each CloseTabItem call removes one tab, so the loop ends. With clearFileData the
        /// "ClearAll" marker makes CloseTabItem take the first tab and also drop its file data;
        /// otherwise the first tab is closed and the file data kept.
        /// </summary>
        public void ClearSessionTabs(bool clearFileData)
        {
            while (this.tabControl.Items.Count > 0)
            {
                if (clearFileData)
                {
                    this.CloseTabItem("ClearAll", clearFileData);
                }
                else
                {
                    this.CloseTabItem(this.tabControl.Items[0], clearFileData);
                }
            }

            this.ResetLapColoursAndSplitIndices();
            MaxSplits = 0;
        }

        public void OnShowWholeSessions()
        {
            // Colours and split range are reset first. Column visibility is then updated while the
            // control is collapsed before it is shown again, and ClearDisplayingRuns leaves one
            // run per session displayed.
            this.ResetLapColoursAndSplitIndices();

            this.Visibility = Visibility.Collapsed;
            this.UpdateColumnVisibility();
            this.Visibility = Visibility.Visible;
            this.ClearDisplayingRuns();
        }

        /// <summary>
        /// Returns the file data of the graphed lap whose Index equals controller. If several
        /// match, the last one wins, and the result is null when none matches or controller is
        /// outside the array.
        /// </summary>
        public FileData GetControllingFileData(int controller)
        {
            FileData controllingFileData = null;

            if (controller >= 0 && controller < this.LapsOnGraph.Length)
            {
                foreach (LapOnGraph l in this.LapsOnGraph.Where(l => l != null && l.Index == controller))
                {
                    controllingFileData = l.FileData;
                }
            }

            return controllingFileData;
        }

        /// <summary>
        /// Set while ClearDisplayingRuns or OnRunsUpdated is running. OnRunsUpdated and
        /// ClearDisplayingRuns return at once while it is set, and AutoColorLaps then skips
        /// refreshing the sessions.
        /// </summary>
        private bool updatingRuns;

        /// <summary>
        /// Resets the display to one run per session: the first whole-session row when
        /// ShowWholeSessions is on, otherwise the session's fastest lap. All other rows are hidden.
        /// The flag is held during the IsDisplayed changes, so refreshes they trigger are ignored
        /// and one refresh is raised at the end.
        /// </summary>
        private void ClearDisplayingRuns()
        {
            if (this.updatingRuns)
            {
                return;
            }

            this.updatingRuns = true;

            bool showWholeSessions = ((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).ShowWholeSessions;
            List<Lap> lapsToDisplay = new List<Lap>();
            List<Lap> allRunsToClear = new List<Lap>();
            foreach (Session s in this.Sessions)
            {
                if (showWholeSessions)
                {
                    // Needs at least one whole-session row per session; indexing [0] throws on an
                    // empty collection.
                    lapsToDisplay.Add(s.SessionSessionData[0]);
                }
                else if (s.FastestLap != null)
                {
                    lapsToDisplay.Add(s.FastestLap);
                }

                allRunsToClear.AddRange(s.SessionSessionData);
                allRunsToClear.AddRange(s.MainSessionData);
                allRunsToClear.AddRange(s.SummarySessionData);
            }

            foreach (Lap l in allRunsToClear.Where(l => l != null && !lapsToDisplay.Contains(l)))
            {
                l.IsDisplayed = false;
            }

            foreach (Lap l in lapsToDisplay.Where(l => l != null))
            {
                l.IsDisplayed = true;
            }

            this.updatingRuns = false;

            this.OnRunsUpdated(null, new UpdateShowRunsEventArgs(false));
        }

        /// <summary>
        /// Hides every lap in the collection except lapToDisplay; a null lapToDisplay hides them
        /// all.
        /// </summary>
        private void ClearDisplayingRuns(ObservableCollection<Lap> sessionData, Lap lapToDisplay)
        {
            foreach (Lap l in sessionData.Where(l => l != null && (lapToDisplay == null || l != lapToDisplay)))
            {
                l.IsDisplayed = false;
            }
        }

        /// <summary>
        /// Handles file entries that do not yet have a tab. Each pass either adds a tab, so the tab
        /// count grows, or removes the file entry, so the file count shrinks, and the loop
        /// therefore ends. Returns false when any file was rejected.
        /// </summary>
        public bool UpdateLapInformation()
        {
            bool allSuccess = true;
            StringBuilder stringBuilder = new StringBuilder();

            while (this.tabControl.Items.Count < this.ApplicationFileData.FileData.Count)
            {
                int index = this.tabControl.Items.Count;
                FileData fileData = this.ApplicationFileData.FileData[index];
                stringBuilder.Clear();
                stringBuilder.Append(MissingChannelText(fileData.Data.Data.UtcTime, "UTC Time"));
                stringBuilder.Append(MissingChannelText(fileData.Data.Data.Satellites, "Satellites"));
                stringBuilder.Append(MissingChannelText(fileData.Data.Data.LatitudeMinutes, "Latitude"));
                stringBuilder.Append(MissingChannelText(fileData.Data.Data.LongitudeMinutes, "Longitude"));
                stringBuilder.Append(MissingChannelText(fileData.Data.Data.SpeedKilometresPerHour, "Speed"));
                stringBuilder.Append(MissingChannelText(fileData.Calculated.ElapsedTimeSeconds, "Elapsed Time"));

                // An empty builder means all six required channels are present and non-empty.
                if (string.Equals(stringBuilder.ToString(), string.Empty))
                {
                    this.ScanForLapTimes(this.ApplicationFileData.FileData[index], out Lap sessionData, out List<Lap> lapsData);
                    this.LoadData(this.ApplicationFileData.FileData[index], sessionData, lapsData);
                }
                else
                {
                    // The localised heading is prepended to the list of missing channels. The file
                    // entry is then removed, so the same index holds the next file on the
                    // following pass.
                    stringBuilder.Insert(0, Application.Current.Resources["Unable to analyse file because it lacks the following required channels:"] + Environment.NewLine);
                    MessageBox.Show(stringBuilder.ToString(), "Can't process file", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.ApplicationFileData.FileData.RemoveAt(index);
                    allSuccess = false;
                }
            }

            return allSuccess;
        }

        /// <summary>
        /// Returns an empty string for a non-null, non-empty list; otherwise the localised channel
        /// name followed by a newline, ready to be appended to the error text.
        /// </summary>
        internal static string MissingChannelText<T>(IReadOnlyCollection<T> list, string resourceKey)
        {
            return list != null && list.Any() ? string.Empty : Application.Current.Resources[resourceKey] + Environment.NewLine;
        }

        /// <summary>
        /// Two entries are the same run when directory and file name match ignoring case (a null
        /// directory matches only a null directory), start and end indices match, and session
        /// numbers match. Colour is not compared, so OnRunsUpdated checks it separately.
        /// </summary>
        internal static bool IsSameRun(SessionDataInformation sessionA, SessionDataInformation sessionB)
        {
            return string.Equals(sessionA.FileInfo.Data.Details.TheFile.Directory?.FullName, sessionB.FileInfo.Data.Details.TheFile.Directory?.FullName, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(sessionA.FileInfo.Data.Details.TheFile.Name, sessionB.FileInfo.Data.Details.TheFile.Name, StringComparison.InvariantCultureIgnoreCase)
                && sessionA.StartIndex == sessionB.StartIndex
                && sessionA.EndIndex == sessionB.EndIndex
                && sessionA.SessionNumber == sessionB.SessionNumber;
        }

        /// <summary>
        /// Builds the timed laps and the whole-session row for one file. Each pair of consecutive
        /// samples goes to LapTiming.VirtualGate, which reports gate crossings with interpolated
        /// time and distance. A Start crossing closes the open lap and opens a new one, a Finish
        /// crossing closes the lap, and a Normal crossing closes the current split and opens the
        /// next. Laps are then filtered before the whole-session figures are filled in.
        /// </summary>
        private void ScanForLapTimes(FileData fileData, out Lap sessionData, out List<Lap> lapsData)
        {
            sessionData = new Lap();
            lapsData = new List<Lap>();
            Lap lapData = null;

            double startToFinishStartTime = 0;
            double startToFinishStartDistance = 0;
            // One slot per non-finish gate, holding the time at which the current split segment
            // began.
            double[] splitTo1LapStartTime = new double[this.ApplicationFileData.Splits.Count(s => s.Type != SplitType.Finish)];

            int splitNumber = 0;
            int oldSplitNumber = 0;

            // Turns a gate's position in ApplicationFileData.Splits into an index into lap.Splits.
            // With gates Start, S1, S2, crossing S1 (position 1) gives 0, so split 0 (Start to S1)
            // is closed and split 1 opened.
            int indexOffset = -1;

            // Update the Splits with virtual gate information
            this.ApplicationFileData.Splits = new ObservableCollection<SplitPoint>(
                this.ApplicationFileData.Splits.Select(s => SplitPoint.GetEcefSplitPoint(s.LatitudeMinutes, s.LongitudeMinutes, s.LatitudeMinutesMinus10, s.LongitudeMinutesMinus10, (double)Global.Instance.GateWidthMetres * 2, s.Type, s.Name)));

            Global.Instance.Splits = new ObservableCollection<SplitPoint>(this.ApplicationFileData.Splits);

            LapTiming.CalculateVirtualGateInformation();

            // Minimum speed and minimum time between crossings of the same gate, passed to
            // VirtualGate with every sample pair.
            SpeedKilometresPerHour minimumSplitSpeedKMH = ((Constants)Application.Current.Resources["Constants"]).MinimumSplitSpeedkmh;
            TimeSeconds minimumTimeForSameSplit = ((Constants)Application.Current.Resources["Constants"]).MinimumTimeForSameSplit;

            // Shortcuts
            MelmevoDataFile.File.Data fileDataData = fileData.Data.Data;
            List<TimeSeconds> fileDataCalculatedElapsedTimeSeconds = fileData.Calculated.ElapsedTimeSeconds;
            List<DistanceMetres> fileDataCalculatedDistanceMetres = fileData.Calculated.DistanceMetres;

            TimeSeconds currentTime = default(TimeSeconds);
            DistanceMetres currentDistance = default(DistanceMetres);

            // The loop is bounded by the header's LineCount, so every channel array must hold at
            // least that many samples.
            int samplesCount = fileData.Data.Details.LineCount;
            // The first UTC time is the zero point; times are taken relative to it so that
            // midnight can be handled.
            double startTime = (double)fileData.Data.Data.UtcTime[0];

            int i;
            // Starts at 1 because each step compares sample i with sample i - 1.
            for (i = 1; i < samplesCount; i++)
            {
                // Calculate current as NowAndThen
                DataNowAndThen latitudeMinutesNowAndThen = new DataNowAndThen((double)fileDataData.LatitudeMinutes[i], (double)fileDataData.LatitudeMinutes[i - 1]);
                DataNowAndThen longitudeMinutesNowAndThen = new DataNowAndThen((double)fileDataData.LongitudeMinutes[i], (double)fileDataData.LongitudeMinutes[i - 1]);
                SpeedKilometresPerHour speedKilometresPerHour = new SpeedKilometresPerHour((double)fileDataData.SpeedKilometresPerHour[i]);

                // Top speed is tracked only while a lap is open, and the sample on which a Start
                // crossing opens a lap is not counted.
                if (lapData != null)
                {
                    if (lapData.VMax == null || (double)speedKilometresPerHour > (double)lapData.VMax)
                    {
                        lapData.VMax = (double)speedKilometresPerHour;
                    }
                }

                //Subtract startTime from fileDataCalculatedUtcTime to allow crossing midnight
                TimeSeconds currentUtcTime = (TimeSeconds)((double)fileData.Data.Data.UtcTime[i] - startTime);
                TimeSeconds previousUtcTime = (TimeSeconds)((double)fileData.Data.Data.UtcTime[i - 1] - startTime);

                // A negative relative time means the clock passed midnight. For example, a start
                // of 86390 and a sample at 5 give -86385, and adding 86400 gives 15 seconds.
                if ((double)currentUtcTime < 0)
                {
                    currentUtcTime = (TimeSeconds)((double)currentUtcTime + SECONDS_IN_DAY);
                }

                if ((double)previousUtcTime < 0)
                {
                    previousUtcTime = (TimeSeconds)((double)previousUtcTime + SECONDS_IN_DAY);
                }

                double currentDistanceDouble = (double)fileDataCalculatedDistanceMetres[i];
                DataNowAndThen utcTimeNowAndThen = new DataNowAndThen((double)currentUtcTime, (double)previousUtcTime);
                DataNowAndThen totalDistanceTravelledNowAndThen = new DataNowAndThen(currentDistanceDouble, (double)fileDataCalculatedDistanceMetres[i - 1]);

                // The interpolated values come back in the order the channels are passed: index 0
                // is time and index 1 is distance.
                SplitResult[] splitResults = LapTiming.VirtualGate(minimumSplitSpeedKMH, minimumTimeForSameSplit, currentUtcTime, speedKilometresPerHour, latitudeMinutesNowAndThen, longitudeMinutesNowAndThen, new[] { utcTimeNowAndThen, totalDistanceTravelledNowAndThen });
                // With no lap open, crossings are handled in the order returned; with a lap open
                // they are handled in reverse.
                IEnumerable<SplitResult> results = lapData == null
                    ? splitResults
                    : splitResults.Reverse();

                foreach (SplitResult splitResult in results.ToList())
                {
                    // currentTime and currentDistance keep the last crossing's values between
                    // samples and are the basis for every lap and split time below.
                    currentTime = (TimeSeconds)splitResult.InterpolatedValues[0];
                    currentDistance = (DistanceMetres)splitResult.InterpolatedValues[1];

                    switch (splitResult.Split.Type)
                    {
                        case SplitType.Start:
                            {
                                // An open lap is closed with the time and distance since its Start
                                // crossing.
                                if (lapData != null)
                                {
                                    this.FinaliseLap(fileData, lapData, i, (double)currentTime - startToFinishStartTime, (double)currentDistance - startToFinishStartDistance);

                                    // Splits.Count + indexOffset is the index of the last
                                    // non-finish split. With Start, S1, S2 that is 2, the segment
                                    // S2 to Start, which is closed here because the lap ends at
                                    // the Start gate.
                                    if (splitNumber == this.ApplicationFileData.Splits.Count + indexOffset)
                                    {
                                        this.FinaliseSplit(lapData.Splits[splitNumber], i, (double)currentTime - splitTo1LapStartTime[splitNumber], (double)currentTime - startToFinishStartTime);
                                    }

                                    lapsData.Add(lapData);
                                }

                                {
                                    // Every Start crossing opens a new lap at sample i with split
                                    // 0 starting at the crossing time.
                                    lapData = new Lap();
                                    this.InitialiseLap(lapData, i);

                                    startToFinishStartTime = (double)currentTime;
                                    startToFinishStartDistance = (double)currentDistance;
                                    splitNumber = 0;
                                    this.InitialiseSplit(lapData.Splits[splitNumber], i);
                                    splitTo1LapStartTime[splitNumber] = (double)currentTime;
                                }
                            }

                            break;
                        case SplitType.Finish:
                            // A Finish crossing closes the lap and its current split. lapData
                            // becomes null, so later gates are ignored until the next Start.
                            if (lapData != null)
                            {
                                this.FinaliseLap(fileData, lapData, i, (double)currentTime - startToFinishStartTime, (double)currentDistance - startToFinishStartDistance);
                                this.FinaliseSplit(lapData.Splits[splitNumber], i, (double)currentTime - splitTo1LapStartTime[splitNumber], (double)currentTime - startToFinishStartTime);
                                lapsData.Add(lapData);
                            }

                            lapData = null;
                            break;
                        case SplitType.Normal:
                            if (lapData != null)
                            {
                                SplitPoint split = null;

                                // For a gate with a reference point, the configured gate is looked
                                // up by coordinates within 1e-11: latitude and longitude for an
                                // unnamed gate, gate start East and North for a named one.
                                // Otherwise the reported gate is used as is.
                                if (splitResult.Split.ReferenceEcef != null)
                                {
                                    if (string.IsNullOrEmpty(splitResult.Split.Name))
                                    {
                                        split = this.ApplicationFileData.Splits.ToList().Find(s => Maths.Compare((double)s.LatitudeMinutes, (double)splitResult.Split.LatitudeMinutes, 0.00000000001) == ValueIs.Equal && Maths.Compare((double)s.LongitudeMinutes, (double)splitResult.Split.LongitudeMinutes, 0.00000000001) == ValueIs.Equal);
                                    }
                                    else
                                    {
                                        split = this.ApplicationFileData.Splits.ToList().Find(s => Maths.Compare(s.GateStartPoint.East, splitResult.Split.GateStartPoint.East, 0.00000000001) == ValueIs.Equal && Maths.Compare(s.GateStartPoint.North, splitResult.Split.GateStartPoint.North, 0.00000000001) == ValueIs.Equal);
                                    }
                                }
                                else
                                {
                                    split = splitResult.Split;
                                }

                                // IndexOf returns -1 when no gate is found, giving -2, which
                                // becomes -1 after the increment and is skipped. Crossing the
                                // Start gate gives 0 and is skipped the same way; continue also
                                // bypasses the oldSplitNumber update.
                                splitNumber = this.ApplicationFileData.Splits.IndexOf(split) + indexOffset;

                                // The running split is closed only when this crossing is the gate
                                // expected next. A gate crossed out of order leaves the previous
                                // split unfinalised, and the next split is opened either way.
                                if (splitNumber == oldSplitNumber)
                                {
                                    this.FinaliseSplit(lapData.Splits[splitNumber], i, (double)currentTime - splitTo1LapStartTime[splitNumber], (double)currentTime - startToFinishStartTime);
                                }

                                splitNumber++;
                                if (splitNumber < 1)
                                {
                                    continue;
                                }
                                else
                                {
                                    this.InitialiseSplit(lapData.Splits[splitNumber], i);
                                    splitTo1LapStartTime[splitNumber] = (double)currentTime;
                                }
                            }

                            break;
                        default:
                            break;
                    }

                    oldSplitNumber = splitNumber;
                }
            }

            // With ShowUnfinishedLaps, an open lap is closed at the last sample; i is stepped back
            // because the loop left it at samplesCount. Elapsed time and distance at that sample
            // are used, and the current split is closed with null times.
            if (this.ApplicationSettings.ShowUnfinishedLaps && lapData != null && !lapData.Finalised)
            {
                i--;
                this.FinaliseLap(fileData, lapData, i, (double)fileDataCalculatedElapsedTimeSeconds[i] - startToFinishStartTime, (double)fileDataCalculatedDistanceMetres[i] - startToFinishStartDistance);
                this.FinaliseSplit(lapData.Splits[splitNumber], i, null, null);
                lapsData.Add(lapData);
            }

            //Remove laps that are unfinalised or dont match the median lap distance.
            List<Lap> toRemove = new List<Lap>();

            foreach (Lap lap in lapsData)
            {
                // A lap counts only when it was finalised and has both start and end sample
                // indices.
                if (lap == null || !lap.Finalised || !lap.StartTime.HasValue || !lap.EndTime.HasValue)
                {
                    toRemove.Add(lap);
                    continue;
                }

                { //Remove unfinalised splits.
                    // A split that has both indices but was never finalised is replaced by null.
                    if (lap.Splits != null)
                    {
                        for (int splitIndex = 0; splitIndex < lap.Splits.Count(); splitIndex++)
                        {
                            Split split = lap.Splits[splitIndex];

                            if (split != null)
                            {
                                if (!split.Finalised && split.StartTime.HasValue && split.EndTime.HasValue)
                                {
                                    lap.Splits[splitIndex] = null;
                                }
                            }
                        }
                    }
                }
            }

            //Removing laps that don't match the median lap distance.
            if (this.ApplicationSettings.IgnoreShortLaps && lapsData.Count >= 3)
            {
                double medianLapDistance = lapsData.Select(l => l.Distance).Median();
                Range<double> distanceRange = new Range<double>(medianLapDistance / 1.15, medianLapDistance * 1.15);
                toRemove.AddRange(lapsData.Where(l => !distanceRange.Contains(l.Distance)));
            }

            // A lap may be listed twice in toRemove; the second Remove finds nothing and has no
            // effect.
            foreach (Lap l in toRemove)
            {
                lapsData.Remove(l);
            }

            // The whole-session row covers the entire file: time from first to last sample
            // (wrapped past midnight), total distance, top speed, sample range 0 to samplesCount -
            // 1 and no splits.
            sessionData.Time = (double)fileDataCalculatedElapsedTimeSeconds[samplesCount - 1] - (double)fileDataCalculatedElapsedTimeSeconds[0];

            if (sessionData.Time < 0)
            {
                sessionData.Time += SECONDS_IN_DAY;
            }

            sessionData.Distance = (double)fileDataCalculatedDistanceMetres[samplesCount - 1] - (double)fileDataCalculatedDistanceMetres[0];
            sessionData.VMax = (double)fileData.Data.Data.SpeedKilometresPerHour.Max();
            sessionData.FileData = fileData;
            sessionData.Splits = new List<Split>();
            sessionData.StartTime = 0;
            sessionData.EndTime = samplesCount - 1;
        }

        /// <summary>
        /// Sets the coordinate base point to the first sample with at least four satellites when
        /// the satellite channel covers every sample, otherwise to the first sample. If the channel
        /// is complete but no sample reaches four, the base point is left unchanged. Gate
        /// information is then recalculated from the ApplicationFileData splits before
        /// BasePoint.Ratio is returned.
        /// </summary>
        private double CalculateRatio(MelmevoDataFile.ParsedData data)
        {
            if (data.Data.Satellites != null && data.Data.Satellites.Count == data.Details.LineCount)
            {

                for (int i = 0; i < data.Details.LineCount; i++)
                {
                    if ((int)data.Data.Satellites[i] >= 4)
                    {
                        BasePoint.Calculate((double)data.Data.LatitudeMinutes[i], (double)data.Data.LongitudeMinutes[i]);
                        break;
                    }
                }
            }
            else if (data.Details.LineCount > 0)
            {
                BasePoint.Calculate((double)data.Data.LatitudeMinutes[0], (double)data.Data.LongitudeMinutes[0]);
            }

            Global.Instance.Splits = ((ApplicationFileData)Application.Current.Resources["ApplicationFileData"]).Splits;
            LapTiming.CalculateVirtualGateInformation();

            return BasePoint.Ratio;
        }

        /// <summary>
        /// Uses +=, so calling this twice with the same handlers subscribes each one twice.
        /// </summary>
        public void AddEvents(EventHandler<SessionDataChangedEventArgs> sessionDataChanged, EventHandler<RunsUpdatedEventArgs> runsUpdated, EventHandler<ChannelsDataChangedExtraEventArgs> channelsDataChanged, EventHandler loadingFinished)
        {
            this.SessionDataChanged += sessionDataChanged;
            this.ChannelsDataChanged += channelsDataChanged;
            this.RunsUpdated += runsUpdated;
            this.LoadingFinished += loadingFinished;
        }

        /// <summary>
        /// Clearing the global fastest lap makes the Globals handler strip the '+' prefix. The
        /// datum is dropped when its session is gone or has no valid laps. Each remaining valid
        /// session then rebuilds its summary data.
        /// </summary>
        private void UpdateGlobalFastestAndDatumLap()
        {
            Globals.Singleton.GlobalFastestLap = null;

            Session[] sessions = this.tabControl.Items.Cast<SessionTab>().Select(st => (Session)st.Content).Where(s => s.HasValidLaps).ToArray();
            if (Globals.Singleton.GlobalDatumLap != null)
            {
                if (!sessions.Any() || !sessions.Contains(Globals.Singleton.GlobalDatumLap.Session))
                {
                    Globals.Singleton.GlobalDatumLap = null;
                }
            }

            foreach (Session s in sessions)
            {
                s.UpdateSummaryData();
            }
        }

        /// <summary>
        /// Recounts displayed runs and redraws every run.
        /// </summary>
        public void OnDisplayedLapsChanged(object sender, EventArgs e)
        {
            ShowRunsCount = this.CountShowRuns();
            this.OnRunsUpdated(sender, new UpdateShowRunsEventArgs(true));
        }

        /// <summary>
        /// Counts displayed whole-session rows and timed laps across all tabs, including the global
        /// fastest lap; summary rows are not counted.
        /// </summary>
        private int CountShowRuns()
        {
            int count = 0;

            foreach (Session s in this.tabControl.Items.Cast<SessionTab>().Select(st => (Session)st.Content))
            {
                this.GetDisplayingLaps(s.SessionSessionData, true, ref count);
                this.GetDisplayingLaps(s.MainSessionData, true, ref count);
            }

            return count;
        }

        /// <summary>
        /// Passing true returns to whole laps before the columns are refreshed; the refresh that
        /// follows only sends changed runs.
        /// </summary>
        public void UpdateColumnVisibility(bool showLaps)
        {
            if (showLaps)
            {
                this.ShowSplitIndexRange = Range<int>.Empty;
            }

            this.UpdateColumnVisibility();
            this.OnRunsUpdated(this, new UpdateShowRunsEventArgs(false));
        }

        public void UpdateColumnVisibility()
        {
            foreach (Session session in this.tabControl.Items.Cast<SessionTab>().Select(st => (Session)st.Content))
            {
                this.UpdateColumnVisibility(session);
            }
        }

        private void UpdateColumnVisibility(Session session)
        {
            this.SetColumnVisibility(session.sessionDataGrid);
            this.SetColumnVisibility(session.mainDataGrid);
            this.SetColumnVisibility(session.summaryDataGrid);
        }

        /// <summary>
        /// Matches each header against localised resource strings and applies the matching
        /// visibility setting. Split columns are recognised as the SplitInitial text followed by an
        /// integer. Other headers are left alone, and the cast throws when a header is not a
        /// string.
        /// </summary>
        private void SetColumnVisibility(DataGrid dataGrid)
        {
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                string header = (string)column.Header;
                if (Application.Current.Resources != null)
                {
                    if (header == (string)Application.Current.Resources["Show"])
                    {
                        column.Visibility = this.ApplicationSettings.ShowColumnVisibility;
                    }
                    else if (header == (string)Application.Current.Resources["Colour"])
                    {
                        column.Visibility = this.ApplicationSettings.ColourColumnVisibility;
                    }
                    else if (header == (string)Application.Current.Resources["Name"])
                    {
                        column.Visibility = this.ApplicationSettings.NameColumnVisibility;
                    }
                    else if (header == (string)Application.Current.Resources["Time"])
                    {
                        column.Visibility = this.ApplicationSettings.TimeColumnVisibility;
                    }
                    else if (header == (string)Application.Current.Resources["Delta"])
                    {
                        column.Visibility = this.ApplicationSettings.DeltaColumnVisibility;
                    }
                    else if (header == (string)Application.Current.Resources["VMax"])
                    {
                        column.Visibility = this.ApplicationSettings.VMaxColumnVisibility;
                    }
                    else if (header == (string)Application.Current.Resources["Datum"])
                    {
                        column.Visibility = this.ApplicationSettings.DatumColumnVisibility;
                    }
                    else if (header.StartsWith((string)Application.Current.Resources["SplitInitial"]) && int.TryParse(header.Substring(((string)Application.Current.Resources["SplitInitial"]).Length), out int x))
                    {
                        column.Visibility = this.ApplicationSettings.SplitColumnVisibility;
                    }
                }
            }
        }

        private void LoadData(FileData fileData, Lap sessionData, List<Lap> lapsData)
        {
            // Dispatcher.Invoke is synchronous, so the tab exists when it returns.
            // UpdateLapInformation's loop depends on that, because it compares the tab count with
            // the file count.
            this.ApplicationSettings.Dispatcher.Invoke(new Action<FileData, Lap, List<Lap>>(this.LoadDataUiThread), fileData, sessionData, lapsData);
        }

        private void LoadDataUiThread(FileData fileData, Lap sessionData, List<Lap> lapsData)
        {
            // A tinted background is used while tabs exist; CloseTabItem sets it back to white
            // when the last tab closes.
            this.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#DFE9F5");

            SessionTab sessionTab = new SessionTab(fileData, sessionData, lapsData)
            {
                Template = this.ti.Template
            };

            Session session = (Session)sessionTab.Content;
            // Removing before adding keeps exactly one subscription per session handler.
            session.DisplayedLapsChanged -= this.OnDisplayedLapsChanged;
            session.DisplayedLapsChanged += this.OnDisplayedLapsChanged;
            session.RunsUpdated -= this.OnRunsUpdated;
            session.RunsUpdated += this.OnRunsUpdated;
            session.SortDescriptionUpdated -= this.OnSortDescriptionUpdated;
            session.SortDescriptionUpdated += this.OnSortDescriptionUpdated;

            sessionData.FileData = fileData;

            // Only a session with valid laps takes the stored sort order.
            if (session.HasValidLaps)
            {
                session.UpdateSortDescriptions(new SortDescription(this.ApplicationSettings.SortDescriptionPropertyName, this.ApplicationSettings.SortDescriptionDirection));
            }

            this.tabControl.Items.Add(sessionTab);
            // Runs before InitialiseSession, so every session's Sessions array already includes
            // the new one at that point.
            this.UpdateSessions();

            session.InitialiseSession();

            this.tabControl.SelectedItem = sessionTab;
            this.UpdateColumnVisibility();

            this.LoadingFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives every session one shared array of all sessions in tab order; it is rerun whenever
        /// a tab is added or closed.
        /// </summary>
        private void UpdateSessions()
        {
            Session[] sessions = this.tabControl.Items.Cast<object>().Select(o => o as SessionTab).Where(st => st != null).Select(st => st.Session).ToArray();
            foreach (Session s in sessions)
            {
                s.Sessions = sessions;
            }
        }

        /// <summary>
        /// StartTime is a sample index, not seconds. One empty Split is added per non-finish gate,
        /// matching the slots of splitTo1LapStartTime.
        /// </summary>
        private void InitialiseLap(Lap lap, int i)
        {
            if (lap == null)
            {
                return;
            }

            lap.StartTime = i;
            lap.Splits = new List<Split>();
            while (lap.Splits.Count < this.ApplicationFileData.Splits.Count(s => s.Type != SplitType.Finish))
            {
                lap.Splits.Add(new Split());
            }
        }

        private void InitialiseSplit(Split split, int i)
        {
            if (split == null)
            {
                return;
            }

            split.StartTime = i;
        }

        /// <summary>
        /// Stores the end sample, time and distance and marks the lap finalised. A negative time is
        /// raised by whole days until it is not negative.
        /// </summary>
        private void FinaliseLap(FileData fileData, Lap lap, int endTime, double time, double distance)
        {
            if (lap == null)
            {
                return;
            }

            lap.FileData = fileData;
            lap.EndTime = endTime;
            lap.Time = time;

            while (lap.Time < 0)
            {
                lap.Time += SECONDS_IN_DAY;
            }

            lap.Distance = distance;
            lap.Finalised = true;
        }

        /// <summary>
        /// With null times the comparisons against zero are false, so the loops are skipped and the
        /// times stay null while the split is still marked finalised.
        /// </summary>
        private void FinaliseSplit(Split split, int i, double? splitToSplitTime, double? startToSplitTime)
        {
            if (split == null)
            {
                return;
            }

            split.EndTime = i;
            split.SplitToSplitTime = splitToSplitTime;
            while (split.SplitToSplitTime < 0)
            {
                split.SplitToSplitTime += SECONDS_IN_DAY;
            }

            split.StartToSplitTime = startToSplitTime;
            while (split.StartToSplitTime < 0)
            {
                split.StartToSplitTime += SECONDS_IN_DAY;
            }

            split.Finalised = true;
        }

        /// <summary>
        /// The sort order is saved in settings and applied to every other session with valid laps;
        /// the sender is skipped because it has already sorted.
        /// </summary>
        private void OnSortDescriptionUpdated(object sender, UpdateSortDescriptionEventArgs e)
        {
            this.ApplicationSettings.SortDescriptionPropertyName = e.SortDescription.PropertyName;
            this.ApplicationSettings.SortDescriptionDirection = e.SortDescription.Direction;
            Session senderSession = (Session)sender;

            foreach (Session session in this.Sessions.Where(s => s != senderSession && s.HasValidLaps))
            {
                session.UpdateSortDescriptions(new SortDescription(this.ApplicationSettings.SortDescriptionPropertyName, this.ApplicationSettings.SortDescriptionDirection));
            }
        }

        public void TabItemClosableCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The count is taken before closing. If this was the only session, the track database
            // list is cleared and the video stopped and reset.
            bool isLastSession = this.sessionDataControl.Sessions.Count() == 1;

            this.CloseTabItem(sender, true);

            if (isLastSession && Application.Current.MainWindow is MainWindow mainWindow)
            {
                // Clear the circuit tools database control
                mainWindow.RibbonTrackDatabaseControl.SetListItems(null);
                // Clear the videos
                mainWindow.VideoWindow.Stop(true);
                mainWindow.VideoWindow.ResetPosition();
            }
        }

        /// <summary>
        /// The tab is the button's templated parent or, otherwise, the selected tab. index is its
        /// position in the tab control, and callers use it to index ApplicationFileData.FileData.
        /// It stays -1 with a null session when the tab is not a SessionTab.
        /// </summary>
        private Session GetSession(object sender, out int index)
        {
            Session session = null;
            index = -1;
            TabItem tabItem = null;

            if (sender is Button)
            {
                tabItem = (TabItem)((Button)sender).TemplatedParent;
            }
            else
            {
                tabItem = (TabItem)this.tabControl.SelectedItem;
            }

            if (tabItem != null && tabItem is SessionTab)
            {
                index = ((TabControl)tabItem.Parent).Items.IndexOf(tabItem);
                session = (Session)tabItem.Content;
            }

            return session;
        }

        public void ExportVideoTabItem(object sender)
        {
            Session session = this.GetSession(sender, out int index);

            if (session != null)
            {
                // The export dialog opens only for a file with at least one video and at least one
                // valid lap; otherwise a message explains why.
                if (this.ApplicationFileData.FileData[index].Data.Data.AviFiles == null || this.ApplicationFileData.FileData[index].Data.Data.AviFiles.Files == null || this.ApplicationFileData.FileData[index].Data.Data.AviFiles.Files.Count == 0)
                {
                    MessageBox.Show((string)Application.Current.Resources["There are no videos associated with this data file."], (string)Application.Current.Resources["Information"], MessageBoxButton.OK, MessageBoxImage.Information);

                    return;
                }

                if (session.GetNumberOfLaps() == 0)
                {
                    MessageBox.Show((string)Application.Current.Resources["There are no valid laps associated with this data file."], (string)Application.Current.Resources["Information"], MessageBoxButton.OK, MessageBoxImage.Information);

                    return;
                }

                ExportVideo dialog = new ExportVideo(session, index)
                {
                    Owner = Application.Current.MainWindow
                };
                dialog.ShowDialog();
            }
        }

        public void FileNameChanged(FileNameChangedEventArgs e)
        {
            string oldFileName = Path.GetFileName(e.OldFileName);
            string newFileName = Path.GetFileName(e.NewFileName);

            // Tab headers hold at most twelve characters of the file name followed by "...". For
            // example, "abcdefghijklmnop.csv" becomes "abcdefghijkl...", so the old name is
            // shortened the same way before comparing.
            string fileName = oldFileName.Length <= 12 ? oldFileName : oldFileName.Substring(0, 12) + "...";
            string newName = newFileName.Length <= 12 ? newFileName : newFileName.Substring(0, 12) + "...";

            foreach (SessionTab sessionTab in this.SessionTabs)
            {
                if ((string)sessionTab.Header == fileName)
                {
                    sessionTab.Header = newName;
                }

                Session session = (Session)sessionTab.Content;

                // Lap names that begin with the old file name are renamed in every grid collection
                // and in the graphed laps.
                ReplaceName(session.SessionSessionData, oldFileName, newFileName);
                ReplaceName(session.MainSessionData, oldFileName, newFileName);
                ReplaceName(session.SummarySessionData, oldFileName, newFileName);
            }

            ReplaceName(this.LapsOnGraph, oldFileName, newFileName);
        }

        private static void ReplaceName(IEnumerable<Lap> laps, string oldName, string newName)
        {
            // Only names starting with oldName are changed, but Replace then changes every
            // occurrence within the name.
            foreach (Lap lap in laps.Where(l => l != null && l.LongName.StartsWith(oldName)))
            {
                lap.LongName = lap.LongName.Replace(oldName, newName);
            }
        }

        /// <summary>
        /// sender may be the "ClearAll" marker (first tab), a TabItem or a close button inside a
        /// tab's template. The tab is removed along with the file entry at the same index when
        /// clearFileData is set, and circuit details are cleared when no files remain. The session
        /// is then detached and disposed, siblings and global laps are recomputed, and one refresh
        /// is raised.
        /// </summary>
        private void CloseTabItem(object sender, bool clearFileData)
        {
            TabItem tabItem = null;
            if (string.Equals(sender as string, "ClearAll"))
            {
                tabItem = (TabItem)this.tabControl.Items[0];
            }
            else if (sender is TabItem item)
            {
                tabItem = item;
            }
            else if (sender is Button button)
            {
                tabItem = button.TemplatedParent as TabItem;
            }

            if (tabItem != null)
            {
                TabControl tabControl = (TabControl)tabItem.Parent;
                int index = tabControl.Items.IndexOf(tabItem);
                tabControl.Items.Remove(tabItem);

                // Tab order and file order are assumed to match, so the tab's position selects its
                // file entry.
                if (clearFileData && index >= 0 && index < this.ApplicationFileData.FileData.Count)
                {
                    this.ApplicationFileData.FileData[index] = null;
                    this.ApplicationFileData.FileData.RemoveAt(index);
                }

                if (this.ApplicationFileData.FileData.Count == 0)
                {
                    this.ApplicationFileData.CountryName = string.Empty;
                    this.ApplicationFileData.CircuitName = string.Empty;
                }

                if (tabItem is SessionTab sessionTab)
                {
                    Session session = (Session)sessionTab.Content;
                    session.DisplayedLapsChanged -= this.OnDisplayedLapsChanged;
                    session.RunsUpdated -= this.OnRunsUpdated;
                    session.SortDescriptionUpdated -= this.OnSortDescriptionUpdated;

                    sessionTab.Dispose(clearFileData);

                    this.UpdateSessions();
                    this.UpdateGlobalFastestAndDatumLap();
                }

                ShowRunsCount = this.CountShowRuns();

                this.OnRunsUpdated(this, new UpdateShowRunsEventArgs(false));

                if (!tabControl.HasItems)
                {
                    this.Background = Brushes.White;
                }
            }
        }

        /// <summary>
        /// Needs a full recompute when the change shows ΔT as its first channel, or when channels
        /// appear after none were displayed. Any other change only resends the previous runs with
        /// the changed channels.
        /// </summary>
        public void UpdateShowChannels(ChannelsDataChangedEventArgs e)
        {
            if ((e.Channels != null && e.Channels.Any() && e.Channels.First() == deltaTByLatLong && e.Show) || (this.oldDisplayedChannelsCount == 0 && this.ApplicationSettings.DisplayedChannels.Count > 0))
            { //Channels are being hidden or shown (Needs delta time calculation)
                List<LapOnGraph> selectedLaps = new List<LapOnGraph>();
                int i = 0;

                List<SessionDataInformation> selectedLapsAsNSDI = this.CalculateAlignmentChannels(ref selectedLaps, ref i);
                // The saved list is replaced entry by entry with the recomputed runs, so later
                // channel-only updates use them.
                this.oldSelectedLapsAsNSDI.Clear();

                foreach (SessionDataInformation nsdi in selectedLapsAsNSDI)
                {
                    this.oldSelectedLapsAsNSDI.Add(nsdi);
                }

                this.SessionDataChanged?.Invoke(this, new SessionDataChangedEventArgs(selectedLapsAsNSDI, false, this.ShowSplitIndexRange));
            }
            else
            {
                this.ChannelsDataChanged?.Invoke(this, new ChannelsDataChangedExtraEventArgs(this.oldSelectedLapsAsNSDI, e.Channels, e.Show, false));
            }

            // Updated on both paths so the next call can spot the empty to non-empty change.
            this.oldDisplayedChannelsCount = this.ApplicationSettings.DisplayedChannels.Count;
        }

        /// <summary>
        /// Collects clones of every displayed lap and numbers them in reverse order of collection.
        /// For laps collected as A, B, C, C gets Index 0, B 1 and A 2, and the returned list
        /// follows that order. Alignment is computed when needed, then LapsOnGraph is rebuilt from
        /// the new indices.
        /// </summary>
        private List<SessionDataInformation> CalculateAlignmentChannels(ref List<LapOnGraph> selectedLaps, ref int i)
        {
            List<SessionDataInformation> selectedLapsAsNSDI = new List<SessionDataInformation>();

            foreach (Session s in this.Sessions)
            {
                this.GetDisplayingLaps(s.SessionSessionData, true, selectedLaps, ref i);
                this.GetDisplayingLaps(s.MainSessionData, true, selectedLaps, ref i);
            }

            if (selectedLaps.Any())
            {
                i = selectedLaps.Count - 1;

                while (i >= 0)
                {
                    LapOnGraph l = selectedLaps[i];
                    l.Index = selectedLaps.Count - 1 - i;
                    // Missing indices become -1. The colour comes from parsing the lap colour's
                    // text form, with black used when parsing yields null.
                    selectedLapsAsNSDI.Add(new SessionDataInformation(l, l.Index, l.StartTime ?? -1, l.EndTime ?? -1, ((Color?)ColorConverter.ConvertFromString(l.Colour.ToString())) ?? Color.FromRgb(0, 0, 0)));
                    i--;
                }
            }

            XAxis xAxis = this.ApplicationSettings.GraphXAxis;
            foreach (string channelToDisplay in this.ApplicationSettings.DisplayedChannels)
            {
                // Alignment runs once, when any displayed channel is ΔT or the X axis is Position.
                // With no displayed channels it never runs, even on the Position axis.
                if ((channelToDisplay != deltaTByLatLong) && (xAxis != XAxis.Position))
                {
                    continue;
                }

                // The global datum lap is used when set; otherwise the first collected lap becomes
                // the reference.
                Lap globalDatumLap = Globals.Singleton.GlobalDatumLap ?? (selectedLaps.Any() ? selectedLaps[0] : null);

                RunAlignment.Instance.GetAlignmentIndices(ref selectedLaps, globalDatumLap, this.ShowSplitIndexRange);
                break;
            }

            i = 0;
            while (i < this.LapsOnGraph.Length)
            {
                this.LapsOnGraph[i] = null;
                i++;
            }

            foreach (LapOnGraph l in selectedLaps)
            {
                this.LapsOnGraph[l.Index] = l;
            }

            return selectedLapsAsNSDI;
        }

        /// <summary>
        /// Rebuilds the graphed runs and tells listeners what changed. With RedrawAllRuns, every
        /// current run is sent along with placeholders for sessions that disappeared. Otherwise
        /// only runs that are new or recoloured are sent, plus placeholders for removed runs.
        /// Re-entry is ignored while the flag is set.
        /// </summary>
        public void OnRunsUpdated(object sender, UpdateShowRunsEventArgs e)
        {
            if (this.updatingRuns)
            {
                return;
            }

            this.updatingRuns = true;
            // With IsDatumAlwaysFastestLap, the datum becomes the quickest displayed timed lap
            // whose distance lies in the median band (unbounded with fewer than three laps).
            // Setting it fires the Globals handler, whose nested refresh returns at once because
            // of the flag.
            if (Session.IsDatumAlwaysFastestLap)
            {
                List<Lap> allLaps = this.Sessions.SelectMany(s => s.MainSessionData).ToList();

                Range<double> lapDistanceRange;
                if (allLaps.Count() >= 3)
                {
                    double medianLapDistance = allLaps.Select(l => l.Distance).Median();
                    lapDistanceRange = new Range<double>(medianLapDistance / 1.15, medianLapDistance * 1.15);
                }
                else
                {
                    lapDistanceRange = new Range<double>(double.MinValue, double.MaxValue);
                }

                Globals.Singleton.GlobalDatumLap = allLaps.Where(l => l.IsDisplayed && lapDistanceRange.Contains(l.Distance)).OrderBy(l => l.Time).FirstOrDefault();
            }
            else if (!this.SessionTabs.Any())
            {
                Globals.Singleton.GlobalDatumLap = null;
                Globals.Singleton.GlobalFastestLap = null;
            }

            if (((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).AutoColor)
            {
                this.AutoColorLaps();
            }

            List<LapOnGraph> lapsOnGraph = new List<LapOnGraph>();
            List<SessionDataInformation> selectedLapsAsNsdi = new List<SessionDataInformation>();

            // Retrieve the new SessionDataInformation
            int i = 0;
            List<SessionDataInformation> tempSelectedLapsAsNsdi = this.CalculateAlignmentChannels(ref lapsOnGraph, ref i);

            if (e.RedrawAllRuns)
            {
                // A full redraw sends all new runs. Any old session number no longer present is
                // added as a null-lap black entry with indices 0, which listeners can take as
                // removal.
                tempSelectedLapsAsNsdi.ForEach(x => selectedLapsAsNsdi.Add(x));

                foreach (SessionDataInformation oldsi in this.oldSelectedLapsAsNSDI)
                {
                    bool inUse = false;

                    foreach (SessionDataInformation newsi in selectedLapsAsNsdi)
                    {
                        if (oldsi.SessionNumber == newsi.SessionNumber)
                        {
                            inUse = true;
                            break;
                        }
                    }

                    if (!inUse)
                    {
                        selectedLapsAsNsdi.Add(new SessionDataInformation(null, oldsi.SessionNumber, 0, 0, Colors.Black));
                    }
                }
            }
            else
            {
                foreach (SessionDataInformation newsi in tempSelectedLapsAsNsdi)
                {
                    bool inUse = false;

                    foreach (SessionDataInformation oldsi in this.oldSelectedLapsAsNSDI.Where(oldsi => SessionDataControl.IsSameRun(newsi, oldsi)))
                    {
                        inUse = true;

                        // A run that was already sent is resent only when its colour changed, as a
                        // null-lap entry with indices -1 carrying the new colour; an unchanged run
                        // is not sent.
                        if (newsi.Colour != oldsi.Colour)
                        {
                            selectedLapsAsNsdi.Add(new SessionDataInformation(null, newsi.SessionNumber, -1, -1, newsi.Colour));
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (!inUse)
                    {
                        selectedLapsAsNsdi.Add(newsi);
                    }
                }

                List<SessionDataInformation> sessionDataInformation = new List<SessionDataInformation>();

                // An old run is treated as removed when no new run matches it with the same colour
                // and its session number is not already in the outgoing list. Each such session
                // number gets one placeholder, inserted at the front of the list.
                foreach (SessionDataInformation oldsi in this.oldSelectedLapsAsNSDI.Where(oldsi =>
                    !tempSelectedLapsAsNsdi.Any(newsi => SessionDataControl.IsSameRun(oldsi, newsi) && oldsi.Colour == newsi.Colour)
                    && selectedLapsAsNsdi.All(l => l.SessionNumber != oldsi.SessionNumber)
                    && sessionDataInformation.All(l => l.SessionNumber != oldsi.SessionNumber)))
                {
                    sessionDataInformation.Add(new SessionDataInformation(null, oldsi.SessionNumber, 0, 0, Colors.Black));
                }

                foreach (SessionDataInformation removedRun in sessionDataInformation)
                {
                    selectedLapsAsNsdi.Insert(0, removedRun);
                }
            }

            // The complete new list is remembered, not the list of changes, so the next comparison
            // sees every run now shown.
            this.oldSelectedLapsAsNSDI = tempSelectedLapsAsNsdi;
            this.oldDisplayedChannelsCount = this.ApplicationSettings.DisplayedChannels.Count;

            this.SessionDataChanged?.Invoke(this, new SessionDataChangedEventArgs(selectedLapsAsNsdi, e.RedrawAllRuns, this.ShowSplitIndexRange));
            this.RunsUpdated?.Invoke(this, new RunsUpdatedEventArgs(lapsOnGraph));
            // Cleared only after both events, so handlers that call back into this method during
            // them are ignored.
            this.updatingRuns = false;
        }

        /// <summary>
        /// Clears every lap colour, then hands palette entries out in order: displayed timed laps
        /// from fastest to slowest, then displayed whole-session rows. For example, three displayed
        /// laps and two session rows take entries 0 to 2 and 3 to 4; anything beyond twelve stays
        /// transparent. Sessions are refreshed only outside an OnRunsUpdated pass.
        /// </summary>
        internal void AutoColorLaps()
        {
            IEnumerable<Session> sessions = this.tabControl.Items.Cast<SessionTab>().Select(st => (Session)st.Content).ToArray();

            foreach (Lap l in sessions.SelectMany(s => s.MainSessionData.Concat(s.SessionSessionData)))
            {
                l.Colour = Brushes.Transparent;
            }

            foreach (ColourInUse c in LapColours)
            {
                c.InUse = false;
            }

            Lap[] fastestLaps = sessions.SelectMany(s => s.MainSessionData.Where(l => l.IsDisplayed)).OrderBy(ll => ll.Time).ToArray();
            for (int i = 0; (i < LapColours.Length) && (i < fastestLaps.Length); i++)
            {
                ColourInUse c = SessionDataControl.LapColours[i];
                fastestLaps[i].Colour = c.Colour;
                c.InUse = true;
            }

            Lap[] lapZeros = sessions.SelectMany(s => s.SessionSessionData.Where(l => l.IsDisplayed)).ToArray();
            for (int i = fastestLaps.Length; (i < fastestLaps.Length + lapZeros.Length) && (i < SessionDataControl.LapColours.Length); i++)
            {
                ColourInUse c = SessionDataControl.LapColours[i];
                lapZeros[i - fastestLaps.Length].Colour = c.Colour;
                c.InUse = true;
            }

            if (this.updatingRuns)
            {
                return;
            }

            foreach (Session session in sessions)
            {
                session.UpdateShowRuns(false);
            }
        }

        /// <summary>
        /// Counting-only form: with a null list, laps are counted but nothing is built.
        /// </summary>
        private void GetDisplayingLaps(ObservableCollection<Lap> sessionData, bool includeGlobalFastestLap, ref int count)
        {
            List<LapOnGraph> lapsOnGraph = null;

            this.GetDisplayingLaps(sessionData, includeGlobalFastestLap, lapsOnGraph, ref count);
        }

        /// <summary>
        /// Walks the collection in reverse and counts every displayed lap; with
        /// includeGlobalFastestLap true the global fastest lap is included too. When a split range
        /// is active, each clone is narrowed to run from the start of split Min to the end of split
        /// Max. A clone without those splits is disposed and not added, but its lap is still
        /// counted.
        /// </summary>
        private void GetDisplayingLaps(ObservableCollection<Lap> sessionData, bool includeGlobalFastestLap, List<LapOnGraph> lapsOnGraph, ref int count)
        {
            foreach (Lap l in sessionData.Reverse().Where(l => l != null && l.IsDisplayed && (l != Globals.Singleton.GlobalFastestLap | includeGlobalFastestLap)))
            {
                if (lapsOnGraph != null)
                {
                    LapOnGraph item = new LapOnGraph((Lap)l.Clone());
                    if (this.ShowSplitIndexRange.Min > 0)
                    {
                        bool splitRangeFound = false;
                        if (item.Splits != null && item.Splits.Count > 0)
                        {
                            Split start = item.Splits[this.ShowSplitIndexRange.Min - 1];
                            Split end = item.Splits[this.ShowSplitIndexRange.Max - 1];

                            if (start != null && end != null)
                            {
                                item.StartTime = start.StartTime;
                                item.EndTime = end.EndTime;
                                splitRangeFound = true;
                            }
                        }

                        if (!splitRangeFound)
                        {
                            item.Dispose();
                            item = null;
                        }
                    }

                    if (item != null)
                    {
                        lapsOnGraph.Add(item);
                    }
                }

                count++;
            }
        }

        /// <summary>
        /// For each graphed slot, gives the lap's first sample, or with a split range the first
        /// sample of split Min when both boundary splits have their indices. Empty slots and
        /// incomplete ranges give 0.
        /// </summary>
        internal int[] GetStartIndices()
        {
            int[] startIndices = new int[maxRuns];
            for (int id = 0; id < this.LapsOnGraph.Length; id++)
            {
                if (this.LapsOnGraph[id] != null && this.LapsOnGraph[id] != null)
                {
                    if (this.ShowSplitIndexRange.Min == 0)
                    {
                        startIndices[id] = this.LapsOnGraph[id].StartTime ?? 0;
                    }
                    else if (this.LapsOnGraph[id].Splits != null)
                    {
                        if ((this.LapsOnGraph[id].Splits[this.ShowSplitIndexRange.Min - 1] != null)
                            && (this.LapsOnGraph[id].Splits[this.ShowSplitIndexRange.Min - 1].StartTime != null)
                            && (this.LapsOnGraph[id].Splits[this.ShowSplitIndexRange.Max - 1] != null)
                            && (this.LapsOnGraph[id].Splits[this.ShowSplitIndexRange.Max - 1].EndTime != null))
                        {
                            startIndices[id] = this.LapsOnGraph[id].Splits[this.ShowSplitIndexRange.Min - 1].StartTime ?? 0;
                        }
                    }
                }
            }

            return startIndices;
        }

        /// <summary>
        /// Both are fetched from application resources when the control is created and are the same
        /// objects used elsewhere through those resources.
        /// </summary>
        public ApplicationFileData ApplicationFileData = (ApplicationFileData)Application.Current.Resources["ApplicationFileData"];
        public ApplicationSettings ApplicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
    }
}
