using Melmevo.LapTiming;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Melmevo.DataTypes;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for Session.xaml
    /// </summary>
    public partial class Session : INotifyPropertyChanged, IDisposable
    {
        private const char tabWithFastestLapPrefix = '+';

        private static ApplicationFileData applicationFileData = (ApplicationFileData)Application.Current.Resources["ApplicationFileData"];

        private readonly ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        private readonly ObservableCollection<Lap> sessionSessionData = new ObservableCollection<Lap>();
        private readonly ObservableCollection<Lap> mainSessionData = new ObservableCollection<Lap>();
        private readonly ObservableCollection<Lap> summarySessionData = new ObservableCollection<Lap>();

        /// <summary>
        /// The name of the session
        /// </summary>
        private string sessionName;

        /// <summary>
        /// The shortened name of the session
        /// </summary>
        private string shortSessionName;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            this.PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        protected void OnPropertyChangedUI([CallerMemberName] string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            this.PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        protected void ClearPropertyChanged()
        {
            this.PropertyChanged = null;
        }

        /// <summary>
        /// Public property for the name of the session
        /// </summary>
        public string SessionName
        {
            get
            {
                return this.sessionName;
            }

            set
            {
                this.sessionName = value;
                // Names of 12 characters or fewer are kept whole. Longer names keep 12 characters
                // plus "...", or 13 when they start with the fastest-lap prefix, so the prefix
                // does not take one of the visible characters. A 15-character name keeps its first
                // 12 characters plus "...". The same name with a leading '+' (16 characters) keeps
                // '+' and those 12 characters plus "...".
                this.ShortSessionName = (value == null || value.Length <= 12) ? value : (value.Length > 0 && value[0] == tabWithFastestLapPrefix) ? value.Substring(0, 13) + "..." : value.Substring(0, 12) + "...";
                this.OnPropertyChanged(nameof(this.SessionName));
            }
        }

        /// <summary>
        /// Public property for the shortened name of the session
        /// </summary>
        public string ShortSessionName
        {
            get
            {
                return this.shortSessionName;
            }

            private set
            {
                this.shortSessionName = value;
                this.OnPropertyChanged(nameof(this.ShortSessionName));
            }
        }

        public Globals Globals
        {
            get
            {
                return Globals.Singleton;
            }
        }

        /// <summary>
        /// Boolean for whether or not the races within this data file have any valid laps
        /// </summary>
        private bool hasValidLaps;

        /// <summary>
        /// Boolean for whether or not the races within this data file have any valid laps
        /// </summary>
        public bool HasValidLaps
        {
            get
            {
                return this.hasValidLaps;
            }

            set
            {
                if (this.hasValidLaps != value)
                {
                    this.hasValidLaps = value;
                    //Required as Tabs not created until the SessionDataUserControls have been constructed.
                    this.filedata.HasValidLaps = value;
                    this.OnPropertyChanged(nameof(this.HasValidLaps));
                }
            }
        }

        public ObservableCollection<Lap> SessionSessionData
        {
            get
            {
                return this.sessionSessionData;
            }
        }

        public ObservableCollection<Lap> MainSessionData
        {
            get
            {
                return this.mainSessionData;
            }
        }

        public ObservableCollection<Lap> SummarySessionData
        {
            get
            {
                return this.summarySessionData;
            }
        }

        /// <summary>
        /// The fastest race in the Tab
        /// </summary>
        private Lap fastestLap;

        /// <summary>
        /// The fastest race in the Tab
        /// </summary>
        public Lap FastestLap
        {
            get
            {
                return this.fastestLap;
            }

            set
            {
                if (this.fastestLap != value)
                {
                    this.fastestLap = value;
                    this.OnPropertyChanged(nameof(this.FastestLap));
                }
            }
        }

        /// <summary>
        /// The ideal race in the Tab
        /// </summary>
        private Lap idealLap;

        /// <summary>
        /// The ideal race in the Tab
        /// </summary>
        public Lap IdealLap
        {
            get
            {
                return this.idealLap;
            }

            set
            {
                if (this.idealLap != value)
                {
                    this.idealLap = value;
                    this.OnPropertyChanged(nameof(this.IdealLap));
                }
            }
        }

        /// <summary>
        /// Boolean for whether or not a split column is currently being clicked.
        /// </summary>
        private bool clickingSplitColumns;

        /// <summary>
        /// The data to be displayed within these tabs
        /// </summary>
        private FileData filedata;

        /// <summary>
        /// The colour to show the session in the column
        /// </summary>
        private Brush sessionColour = Brushes.Transparent;

        /// <summary>
        /// Public property for the sessionColour
        /// </summary>
        public Brush SessionColour
        {
            get
            {
                return this.sessionColour;
            }

            set
            {
                if (this.sessionColour != value)
                {
                    this.sessionColour = value;
                    this.OnPropertyChanged(nameof(this.SessionColour));
                }
            }
        }

        /// <summary>
        /// The various Sessions that makes up this Summary tab, used for when you click on laps within multiple sessions
        /// </summary>
        private Session[] sessions;

        /// <summary>
        /// The various Sessions that make up this Summary tab, used for when you click on laps within multiple sessions
        /// </summary>
        public Session[] Sessions
        {
            get
            {
                return this.sessions;
            }

            set
            {
                this.sessions = value;

                // Need to call this to update the Ideal and fastest laps in the Session.
                this.UpdateSummaryData();
                this.OnPropertyChanged(nameof(this.Sessions));
            }
        }

        public Session(FileData fileData, Lap sessionData, List<Lap> lapsData)
        {
            this.InitializeComponent();

            this.filedata = fileData;

            this.FastestLap = null;
            this.IdealLap = null;

            sessionData.Session = this;

            // Gets filename without extension
            this.SessionName = System.IO.Path.GetFileNameWithoutExtension(fileData.Data.Details.TheFile.Name);
            
            // This adds the whole-session lap as the only entry of SessionSessionData, so
            // InitialiseSession can rely on index 0.
            this.InitialiseLap(fileData, sessionData, Application.Current.Resources["Whole Session"], this.SessionSessionData);

            if (lapsData.Count > 0)
            {
                this.HasValidLaps = true;
                foreach (var lap in lapsData)
                {
                    lap.Session = this;
                    // IndexOf + 1 gives a 1-based lap number. If the same lap appears twice in the
                    // list, both copies get the number of the first one.
                    this.InitialiseLap(fileData, lap, lapsData.IndexOf(lap) + 1, this.MainSessionData);
                }
                
                // This must run before the next line, because it creates IdealLap. Until then
                // IdealLap is null. It always gets created here because MainSessionData is
                // non-empty.
                this.UpdateSummaryData();

                // With a null collection the ideal lap gets only the short name as its LongName.
                // It is not added to any grid collection here; UpdateSummaryData places it in
                // SummarySessionData.
                this.InitialiseLap(fileData, this.IdealLap, Application.Current.Resources["Ideal"], null);

                this.InitialiseColumns();
            }
            else
            {
                this.HasValidLaps = false;
            }

            // Loaded removes and re-adds this handler, so it is never attached twice. Unloaded
            // detaches it, and a later Loaded attaches it again.
            this.appSettings.PropertyChanged += this.OnApplicationSettingsPropertyChanged;
            this.Unloaded += this.OnSessionUnloaded;
            this.Loaded += OnSessionLoaded;
        }

        private void OnSessionLoaded(object sender, RoutedEventArgs e)
        {
            this.appSettings.PropertyChanged -= this.OnApplicationSettingsPropertyChanged;
            this.appSettings.PropertyChanged += this.OnApplicationSettingsPropertyChanged;
            // Raising the FontSize change forces the column widths to be recomputed each time the
            // control is shown.
            this.OnApplicationSettingsPropertyChanged(this, new PropertyChangedEventArgs(nameof(this.appSettings.FontSize)));
        }

        private void OnSessionUnloaded(object sender, RoutedEventArgs e)
        {
            this.appSettings.PropertyChanged -= this.OnApplicationSettingsPropertyChanged;
        }

        private void OnApplicationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.appSettings.FontSize) || e.PropertyName == nameof(this.appSettings.Font))
            {
                // This query is lazy and is enumerated twice. Each pass reads the grids' current
                // Columns.
                var columns = this.mainDataGrid.Columns.Concat(this.sessionDataGrid.Columns).Concat(this.summaryDataGrid.Columns);
                foreach (var column in columns)
                {
                    // Set the width to zero, as it will not change if the width is currently Auto and the new content still has Auto width
                    // Width *is* lost when resetting Auto, so it must be set each time (not a problem as these are UI routines).
                    column.Width = 0;
                }

                // A layout pass at zero width is needed before switching back to Auto, otherwise
                // the Auto columns are not remeasured.
                this.mainDataGrid.UpdateLayout();

                foreach (var column in columns)
                {
                    // Width *is* lost when resetting Auto, so it must be set each time (not a problem as these are UI routines).
                    column.Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
                }
            }
        }

        private void OnLapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var source = sender as Lap;
            if (source == null)
            {
                return;
            }

            if (e.PropertyName == nameof(source.IsDisplayed))
            {
                this.UpdateSummaryData();
                this.DisplayedLapsChanged?.Invoke(source, EventArgs.Empty);

                // Only update the runs if the DataControl is in Showing mode (as opposed to Finding) and the Session contains the selected Lap.
                var sessionDataControl = this.FindVisualParent<SessionDataControl>();
                if (sessionDataControl != null && sessionDataControl.ShowSplitIndexRange.Min > 0)
                {
                    this.UpdateRuns(source, sessionDataControl.ShowSplitIndexRange);
                }
            }
            else if (e.PropertyName == nameof(source.Datum))
            {
                if (source.Datum)
                {
                    if (source != this.Globals.GlobalDatumLap)
                    {
                        this.UpdateSummaryData();
                        // This static flag is shared by all sessions. Once a lap is picked as
                        // datum by hand, the datum stops following the fastest lap.
                        IsDatumAlwaysFastestLap = false;
                        this.Globals.GlobalDatumLap = source;
                    }
                }
            }
        }

        private void InitialiseLap(FileData fileData, Lap lap, object shortName, ObservableCollection<Lap> collection)
        {
            lap.FileData = fileData;
            lap.ShortName = shortName;
            // Unsubscribing first means a lap initialised more than once still gets only one
            // handler.
            lap.PropertyChanged -= this.OnLapPropertyChanged;
            lap.PropertyChanged += this.OnLapPropertyChanged;

            string shortNameStr = shortName.ToString();

            if (collection != null)
            {
                collection.Add(lap);

                string fileName = System.IO.Path.GetFileNameWithoutExtension(fileData.Data.Details.TheFile.Name);
                if (shortNameStr == (string)Application.Current.Resources["Whole Session"])
                {
                    lap.LongName = fileName + ", " + shortNameStr;
                }
                else
                {
                    lap.LongName = fileName + ", " + (string)Application.Current.Resources["Lap"] + " " + shortNameStr;
                }
            }
            else
            {
                lap.LongName = shortNameStr;
            }
        }

        public void InitialiseSession()
        {
            // With no valid laps the whole session is shown. Otherwise FastestLap is shown; it is
            // set whenever MainSessionData has laps.
            if (!this.HasValidLaps || this.appSettings.ShowWholeSessions)
            {
                this.SessionSessionData[0].IsDisplayed = true;
            }

            else
            {
                this.FastestLap.SetDisplayingIfPossible();
            }  
        }

        public void Dispose()
        {
            this.Dispose(false);
        }

        public virtual void Dispose(bool clearFileData)
        {
            // This is a snapshot taken before the collections are cleared. It holds only this
            // session's own laps, so the ideal lap and any global fastest lap from another session
            // are not disposed by DestroyOC.
            var lapsToDispose = this.SessionSessionData.Concat(this.MainSessionData).ToArray();
            this.DestroyOC(this.MainSessionData, OCTypes.MainSession, lapsToDispose);
            this.DestroyOC(this.SummarySessionData, OCTypes.SummarySession, lapsToDispose);
            this.DestroyOC(this.SessionSessionData, OCTypes.SessionSession, lapsToDispose);

            if (this.FastestLap != null)
            {
                this.FastestLap.Dispose();
                this.FastestLap = null;
            }

            if (this.IdealLap != null)
            {
                this.IdealLap.Dispose();
                this.IdealLap = null;
            }

            // The global fastest and datum laps are reset only when they belong to this session.
            // Laps owned by other sessions stay set.
            if (this.Globals.GlobalFastestLap != null)
            {
                if (lapsToDispose.Contains(this.Globals.GlobalFastestLap))
                {
                    this.Globals.GlobalFastestLap = null;
                }
            }

            if (this.Globals.GlobalDatumLap != null)
            {
                if (lapsToDispose.Contains(this.Globals.GlobalDatumLap))
                {
                    this.Globals.GlobalDatumLap = null;
                }
            }

            this.appSettings.PropertyChanged -= this.OnApplicationSettingsPropertyChanged;
            // Clearing the events drops every subscriber, so no handler is raised on a disposed
            // session.
            this.DisplayedLapsChanged = null;
            this.PropertyChanged = null;
            this.RunsUpdated = null;
            this.SortDescriptionUpdated = null;
            
            // Only Dispose(true) removes the file from the application-wide list. Dispose() keeps
            // it.
            if (clearFileData)
            {
                if (applicationFileData.FileData.Contains(this.filedata))
                {
                    applicationFileData.FileData.Remove(this.filedata);
                }
            }

            this.filedata = null;
        }

        /// <summary>
        /// Removes each lap from it's respective columns and then nulls the respective lists.
        /// </summary>
        private void DestroyOC(ObservableCollection<Lap> session, OCTypes type, IEnumerable<Lap> lapsToDispose = null)
        {
            if (session != null)
            {
                foreach (var lap in session)
                {
                    lap.PropertyChanged -= this.OnLapPropertyChanged;

                    // Don't dispose of the summaryData Ideal lap as they're a reference to some or all of the mainData laps.
                    if (type != OCTypes.SummarySession || session.IndexOf(lap) != 1)
                    {
                        if (lap != null)
                        {
                            // A null lapsToDispose disposes every lap. Otherwise only laps owned
                            // by this session are disposed.
                            if (lapsToDispose == null || lapsToDispose.Contains(lap))
                            {
                                lap.Dispose();
                            }
                        }
                    }
                }

                session.Clear();
                session = null;
            }
        }

        /// <summary>
        /// Creates the columns based off of the attributes of the datagrid.
        /// </summary>
        private void InitialiseColumns()
        {
            // Index 0 is the mainS1Column template from the markup, so generated columns start at
            // index 1. Index 1 gets header SplitInitial + "2" and sorts by Splits[1].
            for (int index = 1; index < SessionDataControl.MaxSplits; index++)
            {
                this.AddSplitColumn(this.mainDataGrid, index);
                this.AddSplitColumn(this.summaryDataGrid, index);
            }

            // The sort path follows the current time format setting, either split-to-split or
            // cumulative.
            this.mainS1Column.SortMemberPath = string.Format("Splits[0].{0}", this.appSettings.SplitToSplitTimeFormat ? nameof(Split.SplitToSplitTime) : nameof(Split.StartToSplitTime));
        }

        /// <summary>
        /// Adds an identical split column to the dataGrid.
        /// </summary>
        /// <param name="dataGrid">The datagrid to add the column to.</param>
        /// <param name="columnIndex">The new column to add</param>
        private void AddSplitColumn(DataGrid dataGrid, int columnIndex)
        {
            DataGridTextColumn col = new DataGridTextColumn();
            col.Header = (string)Application.Current.Resources["SplitInitial"] + (columnIndex + 1).ToString();
            col.Width = this.mainS1Column.Width;
            col.IsReadOnly = this.mainS1Column.IsReadOnly;
            col.CanUserSort = this.mainS1Column.CanUserSort;
            col.ElementStyle = this.mainS1Column.ElementStyle;
            col.Visibility = this.mainS1Column.Visibility;

            ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

            col.SortMemberPath = string.Format("Splits[{0}].{1}", columnIndex, appSettings.SplitToSplitTimeFormat ? nameof(Split.SplitToSplitTime) : nameof(Split.StartToSplitTime));
            dataGrid.Columns.Add(col);
        }

        /// <summary>
        /// Clears selected cells and selected items.
        /// </summary>
        private void OnSessionPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sessionDataGrid.SelectedCells.Clear();
            sessionDataGrid.SelectedItems.Clear();
            mainDataGrid.SelectedCells.Clear();
            mainDataGrid.SelectedItems.Clear();
            summaryDataGrid.SelectedCells.Clear();
            summaryDataGrid.SelectedItems.Clear();
        }

        /// <summary>
        /// Updates the split sort member path for the clicked column.
        /// </summary>
        private void OnMainDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            if (this.SortDescriptionUpdated != null)
            {
                int splitIndex;
                // Headers are 1-based and the split list is 0-based, so SplitInitial + "3" sorts
                // by Splits[2]. The path is rebuilt on each click so that it reflects the format
                // setting at that time.
                if (e.Column.Header.ToString().StartsWith(Application.Current.Resources["SplitInitial"] as string) && int.TryParse(e.Column.Header.ToString().Remove(0, (Application.Current.Resources["SplitInitial"] as string).Length), out splitIndex))
                {
                    e.Column.SortMemberPath = string.Format("Splits[{0}].{1}", splitIndex - 1, this.appSettings.SplitToSplitTimeFormat ? nameof(Split.SplitToSplitTime) : nameof(Split.StartToSplitTime));
                }

                // SortDirection still holds the state from before this click, so the request is
                // for the opposite direction. A null or Descending direction gives Ascending.
                if (e.Column.SortDirection == ListSortDirection.Ascending)
                {
                    this.SortDescriptionUpdated(this, new UpdateSortDescriptionEventArgs(new SortDescription(e.Column.SortMemberPath, ListSortDirection.Descending)));
                }
                else
                {
                    this.SortDescriptionUpdated(this, new UpdateSortDescriptionEventArgs(new SortDescription(e.Column.SortMemberPath, ListSortDirection.Ascending)));
                }
            }
        }

        /// <summary>
        /// Takes the Sort Description already clicked on Main DataGrid and copies to the Session DataGrids
        /// </summary>
        /// <param name="sortDescription"></param>
        public void UpdateSortDescriptions(SortDescription sortDescription)
        {
            // This replaces any existing sort with this single description. Only the column whose
            // path matches shows a sort arrow.
            this.mainDataGrid.Items.SortDescriptions.Clear();
            this.mainDataGrid.Items.SortDescriptions.Add(sortDescription);

            foreach (var col in this.mainDataGrid.Columns)
            {
                if (col.SortMemberPath == sortDescription.PropertyName)
                {
                    col.SortDirection = sortDescription.Direction;
                }
                else
                {
                    col.SortDirection = null;
                }
            }
        }

        /// <summary>
        /// Changes the colour representing the respective Lap.
        /// </summary>
        private void OnDataGridColourColumnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Lap lap = this.GetLap();
            if (lap != null)
            {
                // The ideal lap's colour cannot be changed from the grid.
                if (lap != this.IdealLap)
                {
                    var colourPicker = new System.Windows.Forms.ColorDialog() { SolidColorOnly = true };
                    Brush oldColour = lap.Colour;
                    if (colourPicker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        lap.Colour = new SolidColorBrush(colourPicker.Color.ToWpfColour());

                        foreach (ColourInUse colour in SessionDataControl.LapColours)
                        {
                            // Palette entries that match the chosen colour are marked as in use.
                            if (colour.Equals(colour, new ColourInUse(lap.Colour)))
                            {
                                colour.InUse = true;
                            }
                        }

                        if (lap.IsDisplayed)
                        {
                            if (lap.Colour != oldColour)
                            {
                                ((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).AutoColor = false;
                                this.UpdateShowRuns(false);
                            }
                        }
                    }
                }
            }
        }

        private void OnDataGridLapColumnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.UpdateRuns(this.GetLap(), Range<int>.Empty);
        }

        private void OnDataGridSplitColumnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            clickingSplitColumns = true;
        }

        private void OnDataGridSplitColumnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.clickingSplitColumns)
            {
                Lap lap = this.GetLap();
                int splitStartIndex;
                int splitEndIndex;
                this.GetSplitIndices(out splitStartIndex, out splitEndIndex);

                // These are the 1-based split numbers from the header range, inclusive. A
                // selection from split 2 to split 4 gives {2, 3, 4}, which are read as Splits[1]
                // to Splits[3].
                int[] splitNumsToCheck = new int[splitEndIndex - splitStartIndex + 1];
                int i = 0;
                for (int k = splitStartIndex; k <= splitEndIndex; k++)
                {
                    splitNumsToCheck[i] = k;
                    i++;
                }

                // The ideal lap is a composite of other laps, so a click on it is mapped to the
                // main lap whose split start time matches the ideal split. Only the inner loop
                // breaks, so the last split number in the range with a match decides the lap. If
                // no split matches, the ideal lap itself is used.
                if (lap == this.IdealLap)
                {
                    foreach (int splitNum in splitNumsToCheck)
                    {
                        foreach (Lap mainDataLap in this.MainSessionData)
                        {
                            if (mainDataLap.Splits[splitNum - 1]?.StartTime == this.IdealLap.Splits[splitNum - 1]?.StartTime)
                            {
                                lap = mainDataLap;
                                break;
                            }
                        }
                    }
                }

                lap.IsDisplayed = true;
                this.UpdateRuns(lap, new Range<int>(splitStartIndex, splitEndIndex));
            }
        }

        /// <summary>
        /// Gets the lap clicked on.
        /// </summary>
        private Lap GetLap()
        {
            Lap lap = null;

            // The grids are checked in this order: main, then summary, then session. The row of
            // the first selected cell is returned, or null when nothing is selected.
            if (this.mainDataGrid.SelectedCells.Count > 0)
            {
                // Get the lap selected
                lap = (Lap)this.mainDataGrid.SelectedCells[0].Item;
            }
            else if (this.summaryDataGrid.SelectedCells.Count > 0)
            {
                lap = (Lap)this.summaryDataGrid.SelectedCells[0].Item;
            }
            else if (this.sessionDataGrid.SelectedCells.Count > 0)
            {
                lap = (Lap)this.sessionDataGrid.SelectedCells[0].Item;
            }

            return lap;
        }

        /// <summary>
        /// Gets the indices for the splits clicked on.
        /// </summary>
        private void GetSplitIndices(out int splitStartIndex, out int splitEndIndex)
        {
            // When only the session grid has a selection, both indices stay 0.
            splitStartIndex = 0;
            splitEndIndex = 0;
            if (this.mainDataGrid.SelectedCells.Count > 0)
            {
                splitStartIndex = this.GetSplitIndex(this.mainDataGrid, true);
                splitEndIndex = this.GetSplitIndex(this.mainDataGrid, false);
            }
            else if (this.summaryDataGrid.SelectedCells.Count > 0)
            {
                splitStartIndex = this.GetSplitIndex(this.summaryDataGrid, true);
                splitEndIndex = this.GetSplitIndex(this.summaryDataGrid, false);
            }
        }

        /// <summary>
        /// Gets the index for the split.
        /// </summary>
        private int GetSplitIndex(DataGrid dataGrid, bool start)
        {
            bool validSplitIndex = false;
            // The start index comes from the first selected cell and the end index from the last.
            int cellIndex = start ? 0 : dataGrid.SelectedCells.Count - 1;
            string cellHeader = (string)dataGrid.SelectedCells[cellIndex].Column.Header;
            int returnValue = 0;
            if (cellHeader.StartsWith(Application.Current.Resources["SplitInitial"] as string))
            {
                validSplitIndex = int.TryParse(cellHeader.Substring((Application.Current.Resources["SplitInitial"] as string).Length), out returnValue);
            }

            if (!validSplitIndex)
            {
                // This throws if a selected cell is not in a split column, or if its header number
                // does not parse.
                throw new Exception("Attempted to get splitIndex for an invalid column. (Session.xaml.cs)");
            }
            else
            {
                return returnValue;
            }
        }

        private void OnSessionPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing is deferred at Input priority so that the bubbling MouseUp handlers on the
            // grid columns still see clickingSplitColumns and the selected cells. GetLap and
            // GetSplitIndices read those cells, and they are only cleared afterwards.
            this.Dispatcher.BeginInvoke(new SimpleDelegate(() =>
            {
                this.clickingSplitColumns = false;
                this.sessionDataGrid.UnselectAllCells();
                this.mainDataGrid.UnselectAllCells();
                this.summaryDataGrid.UnselectAllCells();
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Updates the fastestest lap in the session and updates the ideal lap as well.
        /// </summary>
        public void UpdateSummaryData()
        {
            //Work out whether or not any lap has more splits than MaxSplits and update if so.
            foreach (var lap in this.MainSessionData.Where(l => l.Splits.Count > SessionDataControl.MaxSplits))
            {
                SessionDataControl.MaxSplits = lap.Splits.Count;
            }

            if (this.MainSessionData.Any())
            {
                // The time and distance arrays are built in the same order as MainSessionData, so
                // the returned index maps straight back to a lap.
                int fastestLapIndex = StartFinishWizard.FindFastestValidLap(this.MainSessionData.Select(l => l.Time).ToArray(), this.MainSessionData.Select(l => l.Distance).ToArray());
                this.FastestLap = this.MainSessionData[fastestLapIndex];
            }

            foreach (Lap lap in this.MainSessionData)
            {
                // The ideal lap is created once and kept between calls. Its MaxSplits slots start
                // null, and slots are only ever replaced by faster splits. They are never cleared
                // here.
                if (this.IdealLap == null)
                {
                    List<Split> splits = new List<Split>(SessionDataControl.MaxSplits);
                    while (splits.Count < splits.Capacity)
                    {
                        splits.Add(null);
                    }

                    this.IdealLap = new Lap(this, null, 0, 0, splits, 0, 0);
                }

                foreach (Split lapSplit in lap.Splits.Where(s => s != null))
                {
                    // E.g. lap.Splits.IndexOf(lapSplit) could give '0' as the index of the lap split, we need to check this lap split against the ideal lap
                    // which is all the fastest splits from every lap - see if this lap has a faster split (time) than the current fastest (ideal) lap - 
                    // if this is faster update the Ideal Lap to use this new fastest lap.
                    if (this.IdealLap.Splits[lap.Splits.IndexOf(lapSplit)] == null || lapSplit.SplitToSplitTime < this.IdealLap.Splits[lap.Splits.IndexOf(lapSplit)].SplitToSplitTime)
                    {
                        // Set the slow ideal lap to the fastest one
                        this.IdealLap.Splits[lap.Splits.IndexOf(lapSplit)] = (Split)lapSplit.Clone();
                    }
                }
            }

            if (this.IdealLap != null)
            {
                // Time and cumulative times are rebuilt from the split-to-split times, and null
                // slots count as zero. Splits of 30.1, 29.8 and 31.0 give Time 90.9 and
                // StartToSplitTime values of 30.1, 59.9 and 90.9.
                this.IdealLap.Time = 0;
                foreach (var split in this.IdealLap.Splits.Where(s => s?.SplitToSplitTime != null))
                {
                    this.IdealLap.Time += split.SplitToSplitTime ?? 0;
                }
                if (this.IdealLap.Splits != null)
                {
                    foreach (Split split in this.IdealLap.Splits.Where(t => t != null))
                    {
                        split.StartToSplitTime = this.IdealLap.Splits.Take(this.IdealLap.Splits.IndexOf(split) + 1).Sum(s => s?.SplitToSplitTime ?? 0);
                    }
                }
            }

            // The global fastest lap is replaced only when this session's lap is strictly faster.
            // On a tie the existing lap is kept.
            if (this.Globals.GlobalFastestLap == null || (this.FastestLap != null && this.FastestLap.Time < this.Globals.GlobalFastestLap.Time))
            {
                this.Globals.GlobalFastestLap = this.FastestLap;
            }

            // The summary grid is rebuilt on every call. It holds the ideal lap at index 0 and the
            // global fastest lap after it.
            this.SummarySessionData.Clear();

            if (this.IdealLap != null)
            {
                this.SummarySessionData.Add(this.IdealLap);
            }

            if (this.Globals.GlobalFastestLap != null)
            {
                this.SummarySessionData.Add(this.Globals.GlobalFastestLap);
            }
        }

        /// <summary>
        /// Public event to be raised when the runs on the graphs need updating
        /// </summary>
        public event EventHandler<UpdateShowRunsEventArgs> RunsUpdated;

        /// <summary>
        /// Event to be raised when the sort description of the dataGrids needs updating
        /// </summary>
        public event EventHandler<UpdateSortDescriptionEventArgs> SortDescriptionUpdated;

        /// <summary>
        /// Is the datum lap initially set to the fastest lap.
        /// </summary>
        public static bool IsDatumAlwaysFastestLap = true;

        private int GetShowSplitIndex(bool start)
        {
            SessionDataControl sessionDataControl = this.FindVisualParent<SessionDataControl>();

            if (sessionDataControl == null)
            {
                // This returns 0 when the control is not hosted inside a SessionDataControl.
                return 0;
            }

            if (start)
            {
                return sessionDataControl.ShowSplitIndexRange.Min;
            }
            else
            {
                return sessionDataControl.ShowSplitIndexRange.Max;
            }
        }

        private void SetShowSplitIndex(Range<int> showSplitIndexRange)
        {
            SessionDataControl sessionDataControl = this.FindVisualParent<SessionDataControl>();

            if (sessionDataControl == null)
            {
                return;
            }

            sessionDataControl.ShowSplitIndexRange = showSplitIndexRange;
        }

        /// <summary>
        /// Public event to be raised when a Displayed Lap changes.
        /// </summary>
        public event EventHandler DisplayedLapsChanged;

        private void UpdateRuns(Lap lap, Range<int> showSplitIndexRange)
        {
            // A click with no selected cell gives a null lap, which is ignored.
            if (lap == null)
            {
                return;
            }

            this.SetShowSplitIndex(showSplitIndexRange);

            this.UpdateShowRuns(true);
        }

        public void UpdateShowRuns(bool showSplitIndexChanged)
        {
            this.RunsUpdated?.Invoke(this, new UpdateShowRunsEventArgs(showSplitIndexChanged));
        }

        #region Session summary for other windows

        /// <summary>
        ///  Returns the number of laps in a session
        /// </summary>
        /// <returns></returns>
        internal int GetNumberOfLaps()
        {
            return this.MainSessionData.Count;
        }

        /// <summary>
        /// Returns the fastest lap length
        /// </summary>
        /// <returns></returns>
        internal double GetFastestLapLength()
        {
            // This returns 0 when the session has no laps. Otherwise it returns the fastest lap's
            // time.
            if (this.FastestLap == null)
            {
                return 0;
            }

            return this.FastestLap.Time;
        }

        #endregion

        private delegate void SimpleDelegate();
    }
}
