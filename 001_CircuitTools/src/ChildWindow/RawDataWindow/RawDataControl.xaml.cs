/*
 * Shows a channel-by-run grid of recorded values. Each row is a channel: the fixed GPS and
 * acceleration rows plus any CAN channels. Each of the last maxRuns grid columns is one run slot.
 * The host calls the public entry points in turn. SessionDataChanged records each session's start
 * index. GraphLimitsChanged fills each row's per-run values over the graph range.
 * GraphCursorChanged fills each row's Current value at the cursor. UpdateCANChannelList rebuilds
 * the CAN rows from the newest loaded file. Which rows are visible follows the names in
 * appSettings.DisplayedChannels, and ShowHideChannels writes checkbox changes back there and
 * raises ChannelsUpdated. Row contents are changed under rawDataRowsLock.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using static Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for RawDataControl.xaml
    /// </summary>
    public partial class RawDataControl : UserControl, INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Sets the length of every per-run array here and the number of value columns expected at
        /// the end of the grid.
        /// </summary>
        private static readonly int maxRuns = ((Constants)Application.Current.Resources["Constants"]).MaxRuns;
        /// <summary>
        /// Upper limit on the number of displayed channels, enforced in ShowHideChannels.
        /// </summary>
        private static readonly int maxChannels = ((Constants)Application.Current.Resources["Constants"]).MaxChannels;

        /// <summary>
        /// The loaded files. UpdateCANChannelList reads only the last entry, and UpdateCurrentValue
        /// checks the count and the first entry on the Position axis.
        /// </summary>
        private static readonly ApplicationFileData applicationFileData = (ApplicationFileData)Application.Current.Resources["ApplicationFileData"];
        private static readonly ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

        #endregion

        #region Variables

        /// <summary>
        /// Start index per session, written by SessionDataChanged. It is the baseline for the
        /// distance and elapsed-time readings, and the offset for one-run channels. The field is
        /// static, so every instance of the control shares it. SessionDataChanged and
        /// GraphCursorChanged index it by session number, while UpdateValues indexes it by run
        /// slot.
        /// </summary>
        private static readonly int[] startIndices = new int[maxRuns];
        /// <summary>
        /// Per run slot: the index into LatLongPositionTimeOffset whose value is subtracted as the
        /// ΔT baseline. GraphLimitsChanged sets it from each run's StartIndex, or 0 for an empty
        /// slot.
        /// </summary>
        private static readonly int[] deltaTStartIndices = new int[maxRuns];

        /// <summary>
        /// Every channel row in grid order, fixed rows first and CAN rows appended after them. Rows
        /// are matched to per-run values by position in this list, so the order matters when cached
        /// values are restored.
        /// </summary>
        private ObservableCollection<RawDataRow> allRows = new ObservableCollection<RawDataRow>();
        /// <summary>
        /// The subset of allRows whose names appear in appSettings.DisplayedChannels.
        /// UpdateRowVisibility rebuilds it.
        /// </summary>
        private ObservableCollection<RawDataRow> visibleRows = new ObservableCollection<RawDataRow>();
        /// <summary>
        /// Rows created for CAN channels. They are also held in allRows so they can be removed from
        /// it again when the CAN list is rebuilt.
        /// </summary>
        private ObservableCollection<RawDataRow> canRows = new ObservableCollection<RawDataRow>();

        private DataInUse lastDataInUse;
        /// <summary>
        /// The global datum lap that was in effect when UpdateValues last ran. A change triggers a
        /// ΔT recalculation even for runs whose values are reused.
        /// </summary>
        private Lap oldGlobalDatumLap;

        /// <summary>
        /// The run infos from the last UpdateValues call. Runs are matched by RunName to reuse
        /// their values, and FileNameChanged renames them in place.
        /// </summary>
        private GraphRunInfo[] storedGraphRunInfoArray = new GraphRunInfo[maxRuns];

        /// <summary>
        /// Axis captured once per GraphCursorChanged call, so every UpdateCurrentValue call in that
        /// pass interpolates against the same axis even if the setting changes meanwhile.
        /// </summary>
        private XAxis updateCurrentValueCachedGraphXAxis;

        /// <summary>
        /// When set, the next ShowHideChannels call hides and then re-shows every displayed
        /// channel, and clears the flag.
        /// </summary>
        private bool unitsBeingUpdated;

        // channels
        private static readonly RawDataRow sats = new RawDataRow((string)Application.Current.Resources["Sats"], typeof(byte));
        private static readonly RawDataRow utcTime = new RawDataRow((string)Application.Current.Resources["UTC Time"], typeof(TimeSeconds));
        private static readonly RawDataRow latitude = new RawDataRow((string)Application.Current.Resources["Latitude"], typeof(LatitudeMinutes));
        private static readonly RawDataRow longitude = new RawDataRow((string)Application.Current.Resources["Longitude"], typeof(LongitudeMinutes));
        private static readonly RawDataRow speed = new RawDataRow((string)Application.Current.Resources["Speed"], typeof(SpeedKilometresPerHour));
        private static readonly RawDataRow heading = new RawDataRow((string)Application.Current.Resources["Heading"], typeof(double));
        private static readonly RawDataRow height = new RawDataRow((string)Application.Current.Resources["Height"], typeof(DistanceMetres));
        private static readonly RawDataRow triggerEventTime = new RawDataRow((string)Application.Current.Resources["Trigger Event Time"], typeof(TimeSeconds));
        private static readonly RawDataRow verticalVelocity = new RawDataRow((string)Application.Current.Resources["Vertical Velocity"], typeof(SpeedKilometresPerHour));
        private static readonly RawDataRow speedQuality = new RawDataRow((string)Application.Current.Resources["Speed Quality"], typeof(SpeedKilometresPerHour));
        private static readonly RawDataRow gpsLatAcc = new RawDataRow((string)Application.Current.Resources["GPS LatAcc"], typeof(AccelerationG));
        private static readonly RawDataRow gpsLongAcc = new RawDataRow((string)Application.Current.Resources["GPS LongAcc"], typeof(AccelerationG));
        private static readonly RawDataRow glonassSats = new RawDataRow((string)Application.Current.Resources["Glonass Sats"], typeof(byte));
        private static readonly RawDataRow gpsSats = new RawDataRow((string)Application.Current.Resources["GPS Sats"], typeof(byte));
        private static readonly RawDataRow distance = new RawDataRow((string)Application.Current.Resources["Distance Travelled"], typeof(DistanceMetres));
        private static readonly RawDataRow elapsedTime = new RawDataRow((string)Application.Current.Resources["Elapsed Time"], typeof(TimeSeconds));
        private static readonly RawDataRow latAcc = new RawDataRow((string)Application.Current.Resources["LatAcc"], typeof(AccelerationG));
        private static readonly RawDataRow longAcc = new RawDataRow((string)Application.Current.Resources["LongAcc"], typeof(AccelerationG));
        private static readonly RawDataRow combinedG = new RawDataRow((string)Application.Current.Resources["CombinedG"], typeof(AccelerationG));
        private static readonly RawDataRow vertAcc = new RawDataRow((string)Application.Current.Resources["VertAcc"], typeof(AccelerationG));
        /// <summary>
        /// Holds time offsets taken from the per-run LatLongPositionTimeOffset series. UpdateValues
        /// uses the value at deltaTStartIndices as the baseline, and GraphCursorChanged uses the
        /// row's Start value.
        /// </summary>
        private static readonly RawDataRow timeDiffByLatLongPosition = new RawDataRow((string)Application.Current.Resources["ΔT (By Lat/Long)"], typeof(TimeSeconds));

        #endregion

        #region Properties 

        /// <summary>
        /// Raised through UpdateChannels with the affected channel names and whether they are being
        /// shown or hidden.
        /// </summary>
        public event EventHandler<ChannelsDataChangedEventArgs> ChannelsUpdated;

        public ObservableCollection<RawDataRow> AllRows
        {
            get { return allRows; }
            set
            {
                if (allRows != value)
                {
                    allRows = value;
                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<RawDataRow> VisibleRows
        {
            get { return visibleRows; }
            set
            {
                if (visibleRows != value)
                {
                    visibleRows = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Replacing this collection raises no PropertyChanged, unlike the other collection
        /// properties.
        /// </summary>
        public ObservableCollection<RawDataRow> CANRows
        {
            get { return canRows; }
            set
            {
                if (canRows != value)
                {
                    canRows = value;
                }
            }
        }

        /// <summary>
        /// Setting a different array raises PropertyChanged. UpdateValues sets it after each update
        /// so that the next call can match runs by name.
        /// </summary>
        public GraphRunInfo[] StoredGraphRunInfoArray
        {
            get { return storedGraphRunInfoArray; }
            set
            {
                if (storedGraphRunInfoArray != value)
                {
                    storedGraphRunInfoArray = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Exposes the lock so outside code can take it around work on the row collections.
        /// </summary>
        internal SyncedLock RawDataRowsLock { get { return rawDataRowsLock; } }

        /// <summary>
        /// Taken by GraphCursorChanged, UpdateCANChannelList, UpdateValues, UpdateRowVisibility and
        /// ShowHideChannels around their reads and writes of the rows.
        /// </summary>
        private readonly SyncedLock rawDataRowsLock = new SyncedLock("RawDataRowsLock", 8000);

        #endregion Properties

        #region Constructor

        public RawDataControl()
        {
            InitializeComponent();
            // Rows must exist before anything else reads AllRows; this also prunes saved display
            // names that have no row.
            CreateAllRows();

            // startIndices is static, so constructing a new control resets the start indices seen
            // by every instance.
            for (int i = 0; i < startIndices.Length; i++)
            {
                startIndices[i] = 0;
            }

            OnViewFormat();

            // The settings object lives for the whole application. The Loaded and Unloaded
            // handlers below keep this subscription to at most one while the control is in the
            // visual tree.
            appSettings.PropertyChanged += OnApplicationSettingsPropertyChanged;
            Unloaded += OnRawDataControlUnloaded;
            Loaded += OnRawDataControlLoaded;
        }

        private void OnRawDataControlLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps a single subscription, because the constructor already
            // subscribed and Loaded can fire again after each reload.
            appSettings.PropertyChanged -= OnApplicationSettingsPropertyChanged;
            appSettings.PropertyChanged += OnApplicationSettingsPropertyChanged;
        }

        private void OnRawDataControlUnloaded(object sender, RoutedEventArgs e)
        {
            appSettings.PropertyChanged -= OnApplicationSettingsPropertyChanged;
        }

        /// <summary>
        /// After a font change, every column is collapsed to zero width and a layout pass is forced
        /// before switching back to Auto. This makes the Auto sizing measure from scratch for the
        /// new font instead of starting from the old widths.
        /// </summary>
        private void OnApplicationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FontSize" || e.PropertyName == "Font")
            {
                foreach (DataGridColumn dataGridColumn in rawDataDG.Columns)
                {
                    dataGridColumn.Width = 0;
                }

                rawDataDG.UpdateLayout();

                foreach (DataGridColumn dataGridColumn in rawDataDG.Columns)
                {
                    dataGridColumn.Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills AllRows with the fixed rows in display order. At this point no CAN rows exist yet.
        /// So the prune at the end removes any saved CAN channel names from DisplayedChannels, and
        /// marks the matching fixed rows as displayed.
        /// </summary>
        private void CreateAllRows()
        {
            AllRows.Clear();

            AllRows.Add(speed);
            AllRows.Add(latAcc);
            AllRows.Add(longAcc);
            AllRows.Add(combinedG);
            AllRows.Add(vertAcc);
            AllRows.Add(timeDiffByLatLongPosition);
            AllRows.Add(sats);
            AllRows.Add(utcTime);
            AllRows.Add(latitude);
            AllRows.Add(longitude);
            AllRows.Add(heading);
            AllRows.Add(height);
            AllRows.Add(verticalVelocity);
            AllRows.Add(distance);
            AllRows.Add(elapsedTime);

            ClearNonExistingDisplayedChannels();
        }

        /// <summary>
        /// Only sessions with both StartIndex and EndIndex set (not -1) update their slot, and the
        /// others keep their previous value. SessionNumber must be below maxRuns.
        /// </summary>
        public void SessionDataChanged(List<SessionDataInformation> NewSessionInformationList)
        {
            for (int i = 0; i < NewSessionInformationList.Count; i++)
            {
                if (NewSessionInformationList[i].StartIndex != -1 && NewSessionInformationList[i].EndIndex != -1)
                {
                    startIndices[NewSessionInformationList[i].SessionNumber] = NewSessionInformationList[i].StartIndex;
                }
            }
        }

        public void NoRunsDisplaying()
        {
        }

        /// <summary>
        /// Run names that begin with the old file name get every occurrence of it replaced, and the
        /// column headers are then refreshed. Only the file-name part of each path is compared. For
        /// example, "a.dat, Lap 3" with old name "C:\x\a.dat" and new name "b.dat" becomes "b.dat,
        /// Lap 3".
        /// </summary>
        public void FileNameChanged(FileNameChangedEventArgs e)
        {
            for (int i = 0; i < storedGraphRunInfoArray.Length; i++)
            {
                if ((storedGraphRunInfoArray[i] != null) && (storedGraphRunInfoArray[i].RunName.StartsWith(Path.GetFileName(e.OldFileName))))
                {
                    storedGraphRunInfoArray[i].RunName = storedGraphRunInfoArray[i].RunName.Replace(Path.GetFileName(e.OldFileName), Path.GetFileName(e.NewFileName));
                }
            }

            UpdateColumnVisibilityAndNames(storedGraphRunInfoArray);
        }

        /// <summary>
        /// Rebuilds the visible rows and then raises a VisibleRows notification explicitly, since
        /// the collection instance itself is not replaced.
        /// </summary>
        public void ChannelsDataChanged()
        {
            UpdateRowVisibility();
            OnPropertyChanged("VisibleRows");
        }

        /// <summary>
        /// e.GraphRunInfos must hold at least maxRuns entries. The ΔT start indices are written
        /// before UpdateValues runs because it reads them for every recalculated run.
        /// </summary>
        public void GraphLimitsChanged(object sender, GraphInfoEventArgs e)
        {
            for (var i = 0; i < maxRuns; i++)
            {
                var gri = e.GraphRunInfos[i];
                deltaTStartIndices[i] = gri != null ? gri.StartIndex : 0;
            }

            UpdateValues(e.GraphRunInfos, e.ForceUpdate);
            UpdateRowVisibility();
        }

        /// <summary>
        /// For each session, reads every channel at the cursor position and stores it as that row's
        /// Current value for the session's slot, all under the rows lock. RaiseValuesChanged is
        /// called on every row after each session, so it runs once per session rather than once per
        /// call.
        /// </summary>
        public void GraphCursorChanged(DataInUse data)
        {
            lastDataInUse = data;
            updateCurrentValueCachedGraphXAxis = appSettings.GraphXAxis;

            using (rawDataRowsLock.Lock())
            {
                for (int graphRunCounter = 0; graphRunCounter < data.Sessions.Count; graphRunCounter++)
                {
                    // A null entry marks an empty slot. Its values are cleared in the else branch
                    // using the loop counter as the slot index.
                    SessionDataInformation sessionDataInfo = data.Sessions[graphRunCounter];

                    if (sessionDataInfo != null)
                    {
                        Melmevo.FileRoutines.MelmevoDataFile.File.Data dataSource = sessionDataInfo.FileInfo.Data.Data;
                        ExtraCalculatedData dataCalculated = sessionDataInfo.FileInfo.Calculated;

                        int sessionNb = sessionDataInfo.SessionNumber;

                        sats.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.Satellites);
                        utcTime.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.UtcTime);
                        latitude.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.LatitudeMinutes);
                        longitude.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.LongitudeMinutes);
                        speed.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.SpeedKilometresPerHour);
                        heading.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.Heading);
                        height.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.HeightMetres);
                        triggerEventTime.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.TriggerEventTimeSeconds);
                        verticalVelocity.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.VerticalVelocityKilometresPerHour);
                        speedQuality.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.SpeedQualityKilometresPerHour);
                        gpsLatAcc.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.GpsLateralAcceleration);
                        gpsLongAcc.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.GpsLongitudinalAcceleration);
                        glonassSats.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.GlonassSatellites);
                        gpsSats.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.GpsSatellites);
                        // The value at the session's start index is subtracted, so the result is
                        // distance since the session start. For example, with 1200 m at the start
                        // index and 1450 m at the cursor, the row shows 250.
                        distance.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataCalculated.DistanceMetres, (double)dataCalculated.DistanceMetres[startIndices[sessionNb]]);
                        // Elapsed time here is the UTC time at the cursor minus the UTC time at
                        // the session's start index.
                        elapsedTime.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataSource.UtcTime, (double)dataSource.UtcTime[startIndices[sessionNb]]);
                        latAcc.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataCalculated.LateralAcceleration);
                        longAcc.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataCalculated.LongitudinalAcceleration);
                        combinedG.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataCalculated.CombinedAcceleration);

                        // Vertical acceleration is read only when that series has data. Otherwise
                        // the previous Current value for this slot is left as it was.
                        if (dataCalculated != null && dataCalculated.VerticalAcceleration?.Count > 0)
                        {
                            vertAcc.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, dataCalculated.VerticalAcceleration);
                        }

                        Melmevo.FileRoutines.MelmevoDataFile.File.CanData sourceCANData;
                        bool foundMatch;
                        // The baseline is this row's Start value for the session. A null Start
                        // becomes 0, and subtracting 0 leaves the value unchanged.
                        timeDiffByLatLongPosition.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, sessionDataInfo.FileInfo.ChannelSpecificData[sessionNb].LatLongPositionTimeOffset, timeDiffByLatLongPosition.Values[sessionNb].Start ?? 0);

                        // CAN rows are matched to the file's CAN channels by name with all spaces
                        // removed. If the channel is missing, or its data is null, the Current
                        // value is cleared.
                        foreach (RawDataRow canDataValue in CANRows)
                        {
                            sourceCANData = null;
                            foundMatch = false;

                            if (dataSource.Can != null)
                            {
                                string strippedChannelName = canDataValue.Name.Replace(" ", "");
                                sourceCANData = dataSource.Can.Find(delegate (Melmevo.FileRoutines.MelmevoDataFile.File.CanData parsedCANData)
                                {
                                    return parsedCANData.Name.Replace(" ", "") == strippedChannelName;
                                });

                                if ((sourceCANData != null) && (sourceCANData.Data != null))
                                {
                                    foundMatch = true;
                                }
                            }

                            if (foundMatch)
                            {
                                // The literal -1 is an int, so it binds to the compareIndex
                                // overload, and -1 there disables the comparison. The result is
                                // the same as the two-argument call.
                                canDataValue.Values[sessionNb].Current = UpdateCurrentValue(sessionDataInfo, sourceCANData.Data, -1);
                            }
                            else
                            {
                                canDataValue.Values[graphRunCounter].Current = null;
                            }
                        }
                    }
                    else
                    {
                        foreach (RawDataRow x in AllRows)
                        {
                            x.Values[graphRunCounter].Current = null;
                        }
                    }

                    foreach (RawDataRow x in AllRows)
                    {
                        x.RaiseValuesChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the previous CAN rows from AllRows and builds new ones from the CAN channels of
        /// the last loaded file only, all under the rows lock. Saved display choices are then
        /// reapplied and stale names pruned.
        /// </summary>
        public void UpdateCANChannelList()
        {
            using (rawDataRowsLock.Lock())
            {
                foreach (RawDataRow canChannel in CANRows)
                {
                    AllRows.Remove(canChannel);
                }

                CANRows.Clear();

                if (applicationFileData.FileData.Count > 0)
                {
                    if (applicationFileData.FileData[applicationFileData.FileData.Count - 1].Data.Data.Can != null)
                    {
                        bool isNewChannel;

                        foreach (Melmevo.FileRoutines.MelmevoDataFile.File.CanData canChannelFromFile in applicationFileData.FileData[applicationFileData.FileData.Count - 1].Data.Data.Can)
                        {
                            // A channel whose name matches an existing CAN row's name is skipped
                            // instead of getting a second row.
                            isNewChannel = true;

                            foreach (RawDataRow existingCANChannel in CANRows)
                            {
                                if (existingCANChannel.Name == canChannelFromFile.Name)
                                {
                                    isNewChannel = false;
                                    break;
                                }
                            }

                            if (isNewChannel)
                            {
                                RawDataRow row = new RawDataRow(canChannelFromFile.Name, typeof(Melmevo.DataSource.CanData));

                                // A name that is already in use by any row is given a numeric
                                // suffix starting at 2. For example, a CAN channel named "Speed"
                                // becomes "Speed 2", and then "Speed 3" if "Speed 2" is also
                                // taken.
                                string searchName = canChannelFromFile.Name;
                                int index = 2;
                                while (AllRows.Select(r => r.Name).Contains(searchName))
                                {
                                    searchName = canChannelFromFile.Name + " " + index;
                                    index++;
                                }

                                // The new name is written back into the file's channel as well.
                                // This lets the name lookups in GraphCursorChanged and
                                // UpdateValues find this row's data later.
                                canChannelFromFile.Name = searchName;
                                row.Name = searchName;

                                // Restores the checkbox state from the saved list of displayed
                                // channel names.
                                if (appSettings.DisplayedChannels.Contains(searchName))
                                {
                                    row.IsDisplayed = true;
                                }

                                CANRows.Add(row);
                                AllRows.Add(row);
                            }
                        }
                    }
                }

                ClearNonExistingDisplayedChannels();
            }
        }

        /// <summary>
        /// For each saved display name, the first row whose name matches it exactly is marked
        /// displayed, and names with no matching row are removed from the settings. The names are
        /// collected first and removed afterwards because a collection cannot be changed while a
        /// foreach loop runs over it.
        /// </summary>
        private void ClearNonExistingDisplayedChannels()
        {
            List<string> toBeRemoved = new List<string>();
            foreach (string displayedChannel in appSettings.DisplayedChannels)
            {
                bool shouldBeRemoved = true;

                foreach (RawDataRow channel in AllRows)
                {
                    if (channel.Name == displayedChannel)
                    {
                        channel.IsDisplayed = true;
                        shouldBeRemoved = false;
                        break;
                    }
                }

                if (shouldBeRemoved)
                {
                    toBeRemoved.Add(displayedChannel);
                }
            }

            foreach (string removeChannel in toBeRemoved)
            {
                appSettings.DisplayedChannels.Remove(removeChannel);
            }
        }

        /// <summary>
        /// Sets the channel column header to the localized "Channel" text with the localized name
        /// of the current view format in brackets on a second line.
        /// </summary>
        public void OnViewFormat()
        {
            channelNameCol.Header = (string)Application.Current.Resources["Channel"] + Environment.NewLine + "(" + Enumeration.Localization.ResourceEnumConverter.ConvertToString(appSettings.RawDataViewFormat) + ")";
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The overloads below pass -1 for an unused startValue or compareIndex, and false for the
        /// one-run flag.
        /// </summary>
        private double? UpdateCurrentValue(SessionDataInformation sessionDataInfo, System.Collections.IList channel)
        {
            return UpdateCurrentValue(sessionDataInfo, channel, -1, -1, false);
        }

        private double? UpdateCurrentValue(SessionDataInformation sessionDataInfo, System.Collections.IList channel, double startValue)
        {
            return UpdateCurrentValue(sessionDataInfo, channel, startValue, -1, false);
        }

        private double? UpdateCurrentValue(SessionDataInformation sessionDataInfo, System.Collections.IList channel, int compareIndex)
        {
            return UpdateCurrentValue(sessionDataInfo, channel, -1, compareIndex, false);
        }

        private double? UpdateCurrentValue(SessionDataInformation sessionDataInfo, System.Collections.IList channel, bool isOutputChannelForOneRunOnly)
        {
            return UpdateCurrentValue(sessionDataInfo, channel, -1, -1, isOutputChannelForOneRunOnly);
        }

        /// <summary>
        /// Gets the x-axis values at the session's start and end indices and the channel values at
        /// the same indices, then passes them to Maths.FindExactValue with the session's cursor
        /// position. A null channel returns null. The x-axis values are elapsed time, distance, or
        /// the position compare index, depending on the cached axis.
        /// </summary>
        private double? UpdateCurrentValue(SessionDataInformation sessionDataInfo, System.Collections.IList channel, double startValue, int compareIndex, bool isOutputChannelForOneRunOnly)
        {
            if (channel == null)
            {
                return null;
            }

            double? total = null;
            double endGraphDistance = 0, startGraphDistance = 0, value1 = 0, value2 = 0;
            System.Collections.IList innerChannel = channel;

            ExtraCalculatedData dataCalculated = sessionDataInfo.FileInfo.Calculated;
            int startIndex = sessionDataInfo.StartIndex;
            int endIndex = sessionDataInfo.EndIndex;
            int sessionNb = sessionDataInfo.SessionNumber;

            switch (updateCurrentValueCachedGraphXAxis)
            {
                case XAxis.Time:
                    endGraphDistance = dataCalculated.ElapsedTimeSeconds[endIndex];
                    startGraphDistance = dataCalculated.ElapsedTimeSeconds[startIndex];
                    break;
                case XAxis.Distance:
                    endGraphDistance = dataCalculated.DistanceMetres[endIndex];
                    startGraphDistance = dataCalculated.DistanceMetres[startIndex];
                    break;
                case XAxis.Position:
                    // The Position axis uses distance only when there is a single file without
                    // valid laps. In every other case it uses the per-session
                    // LatLongPositionCompareIndex.
                    if (applicationFileData.FileData.Count < 2 && !applicationFileData.FileData[0].HasValidLaps)
                    {
                        endGraphDistance = dataCalculated.DistanceMetres[endIndex];
                        startGraphDistance = dataCalculated.DistanceMetres[startIndex];
                    }
                    else
                    {
                        endGraphDistance = sessionDataInfo.FileInfo.ChannelSpecificData[sessionNb].LatLongPositionCompareIndex[endIndex];
                        startGraphDistance = sessionDataInfo.FileInfo.ChannelSpecificData[sessionNb].LatLongPositionCompareIndex[startIndex];
                    }
                    break;
                default:
                    // Any axis value not listed above throws, so adding a new XAxis member
                    // requires a case here.
                    throw new Exception("Unhandled GraphXAxis type, RawDataControl.xaml.cs");
            }

            // One-run channels are indexed relative to the session's start index. Any exception
            // here is swallowed and the result is left null.
            if (isOutputChannelForOneRunOnly)
            {
                try
                {
                    value1 = Helper.GetValueAsDouble(innerChannel, endIndex - startIndices[sessionNb]);
                    value2 = Helper.GetValueAsDouble(innerChannel, startIndex - startIndices[sessionNb]);
                    total = Maths.FindExactValue(endGraphDistance, startGraphDistance, sessionDataInfo.CursorPos, value1, value2);
                }
                catch
                { }
            }
            else
            {
                value1 = Helper.GetValueAsDouble(innerChannel, endIndex);
                value2 = Helper.GetValueAsDouble(innerChannel, startIndex);
                total = Maths.FindExactValue(endGraphDistance, startGraphDistance, sessionDataInfo.CursorPos, value1, value2);

                // The sample at compareIndex is passed as both end values, and the FindExactValue
                // result from it is subtracted from the total.
                if (compareIndex != -1)
                {
                    value1 = Helper.GetValueAsDouble(innerChannel, compareIndex);
                    value2 = Helper.GetValueAsDouble(innerChannel, compareIndex);
                    total = total - Maths.FindExactValue(endGraphDistance, startGraphDistance, sessionDataInfo.CursorPos, value1, value2);
                }

                // The value -1 means that no baseline is applied, so a real baseline of exactly -1
                // would also be ignored.
                if (Maths.Compare(startValue, -1) != ValueIs.Equal)
                {
                    total = total - startValue;
                }
            }

            return total;
        }

        /// <summary>
        /// Without forceUpdate, runs whose RunName matches a stored run take copies of that run's
        /// row values, even when the run has moved to a different slot; all other runs are
        /// recalculated from their file data. Empty slots are reset. The copies are cloned before
        /// the lock is taken and before any slot is overwritten, so a run that moves, say, from
        /// slot 1 to slot 0 still gets its old values after slot 1 is reset.
        /// </summary>
        private void UpdateValues(GraphRunInfo[] graphRunInfos, bool forceUpdate = true)
        {
            RawDataChannel[][] storedRowValues = null;

            if (!forceUpdate)
            {
                storedRowValues = new RawDataChannel[maxRuns][];

                for (int graphRunInfoCounter = 0; graphRunInfoCounter < maxRuns; graphRunInfoCounter++)
                {
                    GraphRunInfo gri = graphRunInfos[graphRunInfoCounter];
                    if (gri != null)
                    {
                        for (int dataInUseCounter = 0; dataInUseCounter < storedGraphRunInfoArray.Length; dataInUseCounter++)
                        {
                            GraphRunInfo storedGri = storedGraphRunInfoArray[dataInUseCounter];
                            if (storedGri != null && storedGri.RunName == gri.RunName)
                            {
                                RawDataChannel[] storedChannelValues = new RawDataChannel[allRows.Count];
                                for (int rowCounter = 0; rowCounter < allRows.Count; rowCounter++)
                                {
                                    storedChannelValues[rowCounter] = (RawDataChannel)allRows[rowCounter].Values[dataInUseCounter].Clone();
                                }
                                storedRowValues[graphRunInfoCounter] = storedChannelValues;
                                break;
                            }
                        }
                    }
                }
            }

            using (rawDataRowsLock.Lock())
            {
                for (int graphRunInfoCounter = 0; graphRunInfoCounter < maxRuns; graphRunInfoCounter++)
                {
                    GraphRunInfo gri = graphRunInfos[graphRunInfoCounter];

                    if (gri != null)
                    {
                        bool recalculateAllValues = true;

                        if (storedRowValues != null)
                        {
                            RawDataChannel[] storedRowValue = storedRowValues[graphRunInfoCounter];
                            if (storedRowValue != null)
                            {
                                // Only as many values as both the current and the copied row
                                // counts allow are restored, because CAN rows may have been added
                                // or removed since the copy was made.
                                for (int rowCounter = 0; rowCounter < allRows.Count && rowCounter < storedRowValue.Length; rowCounter++)
                                {
                                    allRows[rowCounter].Values[graphRunInfoCounter] = storedRowValue[rowCounter];
                                }

                                // ΔT depends on the global datum lap, so when the lap has changed
                                // it is recalculated even for restored runs.
                                if (Globals.Singleton.GlobalDatumLap != oldGlobalDatumLap)
                                {
                                    int startIndex = gri.StartIndex;
                                    int endIndex = gri.EndIndex;
                                    timeDiffByLatLongPosition.Values[graphRunInfoCounter].CalculateValues(gri.FileData.ChannelSpecificData[graphRunInfoCounter].LatLongPositionTimeOffset, startIndex, endIndex, gri.FileData.ChannelSpecificData[graphRunInfoCounter].LatLongPositionTimeOffset[deltaTStartIndices[graphRunInfoCounter]]);
                                }

                                recalculateAllValues = false;
                            }
                        }

                        if (recalculateAllValues)
                        {
                            int startIndex = gri.StartIndex;
                            int endIndex = gri.EndIndex;
                            // The value -1 tells CalculateValues that there is no baseline to
                            // subtract.
                            double noStartValue = -1;
                            Melmevo.FileRoutines.MelmevoDataFile.File.Data data = gri.FileData.Data.Data;

                            sats.Values[graphRunInfoCounter].CalculateValues(data.Satellites, startIndex, endIndex, noStartValue);
                            utcTime.Values[graphRunInfoCounter].CalculateValues(data.UtcTime, startIndex, endIndex, noStartValue);
                            latitude.Values[graphRunInfoCounter].CalculateValues(data.LatitudeMinutes, startIndex, endIndex, noStartValue);
                            longitude.Values[graphRunInfoCounter].CalculateValues(data.LongitudeMinutes, startIndex, endIndex, noStartValue);
                            speed.Values[graphRunInfoCounter].CalculateValues(data.SpeedKilometresPerHour, startIndex, endIndex, noStartValue);
                            heading.Values[graphRunInfoCounter].CalculateValues(data.Heading, startIndex, endIndex, noStartValue);
                            height.Values[graphRunInfoCounter].CalculateValues(data.HeightMetres, startIndex, endIndex, noStartValue);
                            triggerEventTime.Values[graphRunInfoCounter].CalculateValues(data.TriggerEventTimeSeconds, startIndex, endIndex, noStartValue);

                            // Vertical velocity is recalculated only when that series has samples,
                            // and the previous values are kept otherwise.
                            if (data?.VerticalVelocityKilometresPerHour?.Count() > 0)
                            {
                                verticalVelocity.Values[graphRunInfoCounter].CalculateValues(data.VerticalVelocityKilometresPerHour, startIndex, endIndex, noStartValue);
                            }

                            speedQuality.Values[graphRunInfoCounter].CalculateValues(data.SpeedQualityKilometresPerHour, startIndex, endIndex, noStartValue);
                            gpsLatAcc.Values[graphRunInfoCounter].CalculateValues(data.GpsLateralAcceleration, startIndex, endIndex, noStartValue);
                            gpsLongAcc.Values[graphRunInfoCounter].CalculateValues(data.GpsLongitudinalAcceleration, startIndex, endIndex, noStartValue);
                            glonassSats.Values[graphRunInfoCounter].CalculateValues(data.GlonassSatellites, startIndex, endIndex, noStartValue);
                            gpsSats.Values[graphRunInfoCounter].CalculateValues(data.GpsSatellites, startIndex, endIndex, noStartValue);

                            ExtraCalculatedData dataCalculated = gri.FileData.Calculated;
                            // Distance and elapsed time are measured from the start index recorded
                            // for this slot.
                            int graphStart = startIndices[graphRunInfoCounter];

                            distance.Values[graphRunInfoCounter].CalculateValues(dataCalculated.DistanceMetres, startIndex, endIndex, (double)dataCalculated.DistanceMetres[graphStart]);
                            elapsedTime.Values[graphRunInfoCounter].CalculateValues(dataCalculated.ElapsedTimeSeconds, startIndex, endIndex, (double)dataCalculated.ElapsedTimeSeconds[graphStart]);
                            latAcc.Values[graphRunInfoCounter].CalculateValues(dataCalculated.LateralAcceleration, startIndex, endIndex, noStartValue);
                            longAcc.Values[graphRunInfoCounter].CalculateValues(dataCalculated.LongitudinalAcceleration, startIndex, endIndex, noStartValue);
                            combinedG.Values[graphRunInfoCounter].CalculateValues(dataCalculated.CombinedAcceleration, startIndex, endIndex, noStartValue);

                            if (dataCalculated?.VerticalAcceleration?.Count() > 0)
                            {
                                vertAcc.Values[graphRunInfoCounter].CalculateValues(dataCalculated.VerticalAcceleration, startIndex, endIndex, noStartValue);
                            }

                            timeDiffByLatLongPosition.Values[graphRunInfoCounter].CalculateValues(gri.FileData.ChannelSpecificData[graphRunInfoCounter].LatLongPositionTimeOffset, startIndex, endIndex, gri.FileData.ChannelSpecificData[graphRunInfoCounter].LatLongPositionTimeOffset[deltaTStartIndices[graphRunInfoCounter]]);

                            foreach (RawDataRow canDataValue in CANRows)
                            {
                                List<Melmevo.DataSource.CanData> sourceCANData = null;

                                if (gri.FileData.Data.Data.Can != null)
                                {
                                    string strippedChannelName = canDataValue.Name.Replace(" ", "");
                                    Melmevo.FileRoutines.MelmevoDataFile.File.CanData foundChannel = gri.FileData.Data.Data.Can.Find(parsedCANData => parsedCANData.Name.Replace(" ", "") == strippedChannelName);

                                    if (foundChannel != null)
                                    {
                                        sourceCANData = foundChannel.Data;
                                    }
                                }

                                // A CAN channel missing from this run's file passes null data to
                                // CalculateValues.
                                canDataValue.Values[graphRunInfoCounter].CalculateValues(sourceCANData, startIndex, endIndex, noStartValue);
                            }
                        }
                    }
                    else
                    {
                        foreach (RawDataRow rawDataRow in AllRows)
                        {
                            // An empty slot gets a fresh value holder in every row, which clears
                            // whatever the slot showed before.
                            rawDataRow.Values[graphRunInfoCounter] = new RawDataChannel();
                        }
                    }
                }
            }

            // Set after the lock is released. Storing the array here also makes it the reference
            // for name matching in the next call.
            StoredGraphRunInfoArray = graphRunInfos;
            UpdateColumnVisibilityAndNames(graphRunInfos);
            oldGlobalDatumLap = Globals.Singleton.GlobalDatumLap;
        }

        /// <summary>
        /// Rebuilds VisibleRows in AllRows order. A row is visible when its name matches a saved
        /// display name with all spaces removed, and every other row's IsDisplayed flag is reset to
        /// false.
        /// </summary>
        private void UpdateRowVisibility()
        {
            VisibleRows.Clear();

            using (rawDataRowsLock.Lock())
            {
                foreach (RawDataRow r in AllRows)
                {
                    r.IsDisplayed = false;
                    foreach (string channelName in appSettings.DisplayedChannels)
                    {
                        string name = channelName.Replace(" ", "");
                        if (r.Name.Replace(" ", "") == name)
                        {
                            r.IsDisplayed = true;
                            VisibleRows.Add(r);
                            break;
                        }
                    }
                }
            }
        }

        private void UpdateColumnVisibilityAndNames(GraphRunInfo[] gri)
        {
            // The value columns are assumed to be the last maxRuns grid columns, so gri must not
            // hold more entries than maxRuns.
            int startOfValueColumns = rawDataDG.Columns.Count - maxRuns;
            for (int rdCounter = 0; rdCounter < gri.Length; rdCounter++)
            {
                int columnNumber = rdCounter + startOfValueColumns;
                if (gri[rdCounter] != null)
                {
                    rawDataDG.Columns[columnNumber].Visibility = Visibility.Visible;
                    // Each ", " in the run name starts a new header line, so "a.dat, Lap 3" is
                    // shown as two lines.
                    rawDataDG.Columns[columnNumber].Header = gri[rdCounter].RunName.Replace(", ", Environment.NewLine);
                }
                else
                {
                    rawDataDG.Columns[columnNumber].Visibility = Visibility.Collapsed;
                    rawDataDG.Columns[columnNumber].Header = string.Empty;
                }
            }
        }

        #endregion Private Methods

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        protected void OnPropertyChangedUI([CallerMemberName]string propertyName = null, InvokeMode invokeMode = InvokeMode.DependOnAvailability)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        protected void ClearPropertyChanged()
        {
            // Drops every subscriber to PropertyChanged at once.
            this.PropertyChanged = null;
        }

        #endregion

        #region EventHandlers
        /// <summary>
        /// Keeps DisplayedChannels in step with the rows' IsDisplayed flags after a checkbox
        /// change. Hides are announced before shows. Checking a box when maxChannels names are
        /// already saved undoes the check, shows a message and raises an empty hide. For example,
        /// with maxChannels at 8 and 8 channels shown, checking a ninth channel is reverted.
        /// </summary>
        internal void ShowHideChannels(CheckBox sender)
        {
            if ((sender != null) && (appSettings.DisplayedChannels.Count > maxChannels - 1) && (sender.IsChecked == true))
            {
                sender.IsChecked = false;
                string message = (string)Application.Current.Resources["Too many channels"];
                MessageBox.Show(string.Format((string)Application.Current.Resources["YouCanOnlyShowChannelsFormat"], maxChannels), message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                UpdateChannels(new string[] { }, false);
                return;
            }

            List<string> addChannelNames = new List<string>();
            List<string> removeChannelNames = new List<string>();

            // Under the lock, rows are compared by exact name. Displayed rows missing from the
            // settings are added to them, and hidden rows still listed are removed from them.
            using (rawDataRowsLock.Lock())
            {
                foreach (RawDataRow r in AllRows)
                {
                    if (r.IsDisplayed)
                    {
                        if (appSettings.DisplayedChannels.IndexOf(r.Name) == -1)
                        {
                            addChannelNames.Add(r.Name);
                        }
                    }
                    else
                    {
                        if (appSettings.DisplayedChannels.IndexOf(r.Name) != -1)
                        {
                            removeChannelNames.Add(r.Name);
                        }
                    }
                }

                foreach (string s in addChannelNames)
                {
                    appSettings.DisplayedChannels.Add(s);
                }

                foreach (string s in removeChannelNames)
                {
                    appSettings.DisplayedChannels.Remove(s);
                }
            }

            if (removeChannelNames.Any())
            {
                UpdateChannels(removeChannelNames.ToArray(), false);
            }

            if (addChannelNames.Any())
            {
                UpdateChannels(addChannelNames.ToArray(), true);
            }

            // Hiding and then re-showing every displayed channel makes listeners rebuild those
            // channels after a change of units.
            if (unitsBeingUpdated)
            {
                unitsBeingUpdated = false;
                string[] channelNames = AllRows.Where(r => r.IsDisplayed).Select(r => r.Name).ToArray();
                UpdateChannels(channelNames, false);
                UpdateChannels(channelNames, true);
            }
        }

        internal void UpdateChannels(string[] channels, bool show)
        {
            ChannelsUpdated?.Invoke(this, new ChannelsDataChangedEventArgs(channels, show));
        }

        private void ShowCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ShowHideChannels((CheckBox)sender);
        }

        private void RawDataControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Queued rather than run at once, so it runs after the current mouse-up handling,
            // including the grid's own selection change, has finished.
            Dispatcher.BeginInvoke(new SimpleDelegate(() =>
            {
                rawDataDG.UnselectAllCells();
            }), DispatcherPriority.Input);
        }
        #endregion EventHandlers

        private delegate void SimpleDelegate();
    }
}
