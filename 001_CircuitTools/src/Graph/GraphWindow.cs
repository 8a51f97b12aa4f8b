using Melmevo.DataTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Control = System.Windows.Forms.Control;
using Font = System.Drawing.Font;
using Steema.TeeChart.Styles;
using WinChart = Steema.TeeChart.TChart;
using ChartPage = Steema.TeeChart.Printing.ChartPage;
using Steema.TeeChart;
using Steema.TeeChart.Themes;
using System.Runtime.InteropServices;
using Application = System.Windows.Application;
using WinControlForm = System.Windows.Forms.Form;
using Melmevo.DataSource;

namespace CircuitTools
{
    /// <summary>
    /// Graph window control. A class for encapsulating a Windows Forms dll within a WPF child window.
    /// </summary>
	internal class GraphWindow : ChildWindow, IDisposable
	{
        /// <summary>
        /// An event fired when the user requests a stop playback event (e.g. by pressing the window's active close box).
        /// </summary>
        [field: NonSerialized]
        public event EventHandler StopPlaybackRequested;

        /// <summary>
        /// Source of samples for SetCursorPositionOnVideoMove. While it is null, the video cursor
        /// always goes to zero.
        /// </summary>
        public FileData ControllingFileData = null;
        public LapOnGraph[] LapsOnGraph;
        /// <summary>
        /// Selects the entry of the start index array and of ChannelSpecificData used for the video
        /// cursor.
        /// </summary>
        public int ControllingVideoIndex;

        /// <summary>
        /// Passed as the sender of CursorPositionChanged so listeners can tell who started a cursor
        /// move. It is this window except while SetCursorPositionPercentage,
        /// SetCursorPositionOnVideoMove or ChartScroll set it.
        /// </summary>
        private object cursorPositionSender;
        private bool forceScrubbing;

        private GraphControl chartControl = new GraphControl(ChartTypes.Graph);
        private readonly System.Windows.Controls.Label sectorLabel = new System.Windows.Controls.Label();
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public GraphWindow(Fluent.RibbonTabItem ribbon)
            : base(ribbon)
        {
            Title = (string)Application.Current.Resources["Graph"];
            chartControl.DataContext = this;
            chartControl.StopPlaybackRequested += (a, b) => StopPlaybackRequested?.Invoke(this, EventArgs.Empty);

            chartControl.GraphMouseDown += (a, b) => 
            {
                chartControl.chart.Focus();
                ChildWindowMouseDown?.Invoke(this, EventArgs.Empty);
            };

            chartControl.MouseEnterChart += (a, b) => 
            {
                chartControl.chart.Focus();
                MouseEnterChart?.Invoke(this, EventArgs.Empty);
            };

            chartControl.MouseLeaveChart += (a, b) => MouseLeaveChart?.Invoke(this, EventArgs.Empty);
            chartControl.MouseLeftButtonUpChart += (a, b) => MouseLeftButtonUpChart?.Invoke(this, EventArgs.Empty);

            // Focus is passed on to the chart so key presses reach CheckKeyPressed.
            this.GotFocus += (a, b) => chartControl.chart.Focus();

            InitialiseGraphWindow(chartControl);

            cursorPositionSender = this;

            // Every application setting change re-runs RefreshSession on the chart. Dispose
            // removes this handler.
            AppSettings.PropertyChanged += OnApplicationSettingsPropertyChanged;
        }
        private void OnApplicationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            chartControl.RefreshSession();
        }

        /// <summary>
        /// Initializes the chart control, hooks up its events and adds the window buttons
        /// </summary>
        /// <param name="theChart">chart control</param>
        private void InitialiseGraphWindow(GraphControl theChart)
        {
            theContent.Children.Add(theChart);
            ChildContent = theChart;

            chartControl.CursorMoved += chartControl_CursorMoved;
            chartControl.GraphLimitsChanged += ChartControl_GraphLimitsChanged;

            AddWindowButtons();

            KeyDown += (sender, e) => chartControl.CheckKeyPressed(ref e);
            // Limits are recomputed once the key is released, after any navigation done on
            // KeyDown.
            KeyUp += (sender, e) => chartControl.LimitsChanged();
        }

        #endregion

        #region Public member functions

        /// <summary>
        /// Update the graph limits
        /// </summary>
        public void LimitsChanged()
        {
            chartControl.LimitsChanged();
        }

        #endregion

        /// <summary>
        /// Sets the cursor's position in a percentage.
        /// </summary>
        /// <param name="sender">Object from which the cursor has been moved. We need to pass this 
        /// in order to prevent print cursor movements being reflected on screen.</param>
        /// <param name="positionPercentage">The position (percentage).</param>
        public void SetCursorPositionPercentage(object sender, double positionPercentage, bool scrubbing = false)
        {
            // The sender and the scrubbing flag are held only while CursorXValue is assigned. Any
            // CursorPositionChanged raised during that assignment carries them; afterwards this
            // window is the sender again and scrubbing is off.
            cursorPositionSender = sender;
            forceScrubbing = scrubbing;
            // Maps a percentage of the visible x range to an axis value. Example: minimum 100,
            // maximum 300 and 25 % give 100 + 0.25 × 200 = 150.
            chartControl.CursorXValue = chartControl.XAxisMinimum + (positionPercentage * 0.01 * (chartControl.XAxisMaximum - chartControl.XAxisMinimum));
            forceScrubbing = false;
            cursorPositionSender = this;
        }

        /// <summary>
        /// Moves the cursor to the sample that matches a video position. The x value is measured
        /// from startIndices[ControllingVideoIndex], so that start shows at zero, and negative
        /// results are clamped to zero.
        /// </summary>
        public void SetCursorPositionOnVideoMove(object sender, double videoPosition, double videoStartPosition, int[] startIndices, bool scrubbing)
        {
            double cursorPosition = 0;
            int sampleIndex = int.MinValue;
            if (ControllingFileData != null)
            {
                double time = Helper.GetSampleForVideoTime(ControllingFileData, videoPosition, out sampleIndex);
                var calc = ControllingFileData.Calculated;
                // Interpolation needs a previous sample, so a match at sample 0, or no match, puts
                // the cursor at zero.
                if (sampleIndex <= 0)
                    cursorPosition = 0;
                else
                {
                    int startIndex = startIndices[ControllingVideoIndex];
                    int previousIndex = sampleIndex - 1;
                    switch (AppSettings.GraphXAxis)
                    {
                        case XAxis.Time:
                            double startTime = calc.ElapsedTimeSeconds[startIndex];
                            cursorPosition = time - startTime;
                            break;
                        case XAxis.Distance:
                            var dist = calc.DistanceMetres;
                            double distance0 = dist[sampleIndex];
                            double distanceP = dist[previousIndex];
                            double distStart = dist[startIndex];

                            var times = calc.ElapsedTimeSeconds;
                            double time0 = times[sampleIndex];
                            double timeP = times[previousIndex];
                            double delta = time0 - timeP;
                            // Distance is interpolated linearly in time between the previous and
                            // the matched sample. Example: 1000 and 1010 m at 50.0 and 50.1 s,
                            // video time 50.04 s and a start at 200 m give 10 × 0.04 / 0.1 + 1000
                            // − 200 = 804.
                            cursorPosition = (distance0 - distanceP) * (time - timeP) / delta + distanceP - distStart;
                            break;
                        case XAxis.Position:
                            var pos = ControllingFileData.ChannelSpecificData[ControllingVideoIndex].LatLongPositionCompareIndex;
                            double position0 = pos[sampleIndex];
                            double positionP = pos[previousIndex];
                            double positionStart = pos[startIndex];

                            var timesP = calc.ElapsedTimeSeconds;
                            double time0P = timesP[sampleIndex];
                            double timeP0 = timesP[previousIndex];
                            double deltaP = time0P - timeP0;
                            // Same interpolation as the distance case, applied to the lat/long
                            // position compare index of the controlling video's channel data.
                            cursorPosition = (position0 - positionP) * (time - timeP0) / deltaP + positionP - positionStart;
                            break;
                        default:
                            throw new System.Exception("Unhandled GraphXAxis type, GraphWindow.cs");
                    }
                }
            }
            if (cursorPosition < 0)
                cursorPosition = 0;
            cursorPositionSender = sender;
            forceScrubbing = scrubbing;
            chartControl.CursorXValue = cursorPosition;
            forceScrubbing = false;
            cursorPositionSender = this;
            // sampleIndex is still int.MinValue here when there is no controlling file data.
            DisplayCurrentSector(cursorPosition, sampleIndex);
        }

        private int lastSectorId = int.MinValue;
        private void DisplayCurrentSector(double cursorValue, int sampleIndex = int.MinValue)
		{
            // In whole-session view the label is queued to be cleared and lastSectorId is reset,
            // so the next sector found is shown again even if it has not changed.
            if (AppSettings.ShowWholeSessions)
            {
                this.Dispatcher.BeginInvoke(new Action(() => DisplaySectorLabel()), System.Windows.Threading.DispatcherPriority.DataBind);
                lastSectorId = int.MinValue;
            }

            if (LapsOnGraph is null || LapsOnGraph.All(l => l is null))
                return;

            // The datum lap decides the sector. With no datum lap, the lowest positive sector
            // among all shown laps is used, or 0 when none has one.
            var displayLapIndex = Array.FindIndex(LapsOnGraph, l => l is not null && l.Datum);
            var displayLap = displayLapIndex >= 0 ? LapsOnGraph[displayLapIndex] : null;
            int sectorId = GetSectorId(displayLap, ref cursorValue);

            if (displayLapIndex < 0)
            {
                var sectors = LapsOnGraph.Where(l => l is not null)
                    .Select(x => GetSectorId(x, ref cursorValue))
                    .Where(r => r > 0).ToList();
                sectorId = sectors.Any() ? sectors.Min() : 0;
            }

            // The label is queued only when the sector changes, at DataBind priority on this
            // window's dispatcher, so repeated cursor moves within one sector do no UI work.
            if (sectorId > 0 && sectorId != lastSectorId)
            {
                lastSectorId = sectorId;
                this.Dispatcher.BeginInvoke(new Action(() => DisplaySectorLabel(sectorId)), System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Returns the 1-based sector of the lap at the cursor: the index of the last split whose
        /// StartTime is at or before the sample index, plus one. Example: split starts 0, 500 and
        /// 1200 with sample 800 give 2. No split at or before the sample gives 0, and a lap without
        /// splits gives int.MinValue. On time and distance axes cursorValue comes back from
        /// GetArrayIndex shifted by the lap's start value.
        /// </summary>
        private int GetSectorId(LapOnGraph lapOnGraph, ref double cursorValue)
        {
            int sampleIndex = int.MinValue;
            int sectorId = int.MinValue;

            if (lapOnGraph?.Splits?.Any() == true)
            {
                if (sampleIndex < 0)
                {
                    if (Helper.GetArrayIndex(lapOnGraph.FileData, lapOnGraph.StartTime ?? int.MaxValue, lapOnGraph.EndTime ?? int.MinValue,
                        ref cursorValue, out IndexNowAndThen index, lapOnGraph.Index))
                        sampleIndex = index.Now;

                }
                sectorId = lapOnGraph.Splits.FindLastIndex(s => s?.StartTime <= sampleIndex) + 1;
            }
            return sectorId;
        }

        private void DisplaySectorLabel(int? sectorId = null)
        {
            // Called without a value it clears the label. Otherwise it shows, for example,
            // "Sector: S2", using the localised "Sector" resource.
            var showSector = sectorId.HasValue && sectorId >= 0;

            if (showSector)
            {
                var s = (string)Application.Current.Resources["Sector"];
                sectorLabel.Content = $"{s}: S{sectorId.Value}";
            }
            else
                sectorLabel.Content = null;
        }

        private void AddWindowButtons()
        {
            var btnPanLeft = CreateRepeatButton("panLeft",
              "ScrollLeft");
            ButtonPanel.Children.Add(btnPanLeft);
            btnPanLeft.Click += (a, b) => ChartScroll(ChartScrollDirections.Left, ModifierKeys.Control); // Ok, it's a bit of a hack.

            var btnPanRight = CreateRepeatButton("panRight",
             "ScrollRight",
             new Thickness(0, 0, 0, 2));
            ButtonPanel.Children.Add(btnPanRight);
            btnPanRight.Click += (a, b) => ChartScroll(ChartScrollDirections.Right, ModifierKeys.Control); // Ok, it's a bit of a hack.

            var btnZoomIn = CreateButton("zoomIn",
             "ZoomIn",
             "GraphWindow");
            ButtonPanel.Children.Add(btnZoomIn);
            btnZoomIn.Click += (a, b) => ChartZoom(ChartZoomDirections.In);

            var btnZoomOut = CreateButton("zoomOut",
             "ZoomOut",
             "GraphWindow");
            ButtonPanel.Children.Add(btnZoomOut);
            btnZoomOut.Click += (a, b) => ChartZoom(ChartZoomDirections.Out);

            var btnZoomFull = CreateButton("Fullzoom",
              "ZoomFull",
              "GraphWindow");
            ButtonPanel.Children.Add(btnZoomFull);
            btnZoomFull.Click += (a, b) => ChartZoom(ChartZoomDirections.Full);

            sectorLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            sectorLabel.VerticalAlignment = VerticalAlignment.Center;

            sectorLabel.Margin = new System.Windows.Thickness(8, 4, 0, 0);
            sectorLabel.Padding = new System.Windows.Thickness(0);

            ButtonPanel.Children.Add(sectorLabel);
        }

        #region Chart functions

        /// <summary>
        /// Zooms the chart in/out/"full".
        /// </summary>
        /// <param name="direction">Direction to zoom the chart.</param>
        public void ChartZoom(ChartZoomDirections direction)
        {
            chartControl.ChartZoom(direction, ModifierKeys.None);
        }

        /// <summary>
        /// Pans the chart left/right.
        /// </summary>
        /// <param name="direction">Direction to pan the chart.</param>
        /// <param name="modifiers">Modifier Keys</param>
        public void ChartScroll(ChartScrollDirections direction, ModifierKeys modifiers)
        {
            // Scrolls always report this window as the sender and are never scrubbing.
            cursorPositionSender = this;
            forceScrubbing = false;
            chartControl.ChartScroll(direction, modifiers);
        }
        #endregion


        /// <summary>
        /// Updates the graph cursor as the GraphCursorPosition.
        /// </summary>
        /// <param name="e">The event args.</param>
        public void UpdateCursorPosition(MoveGraphCursorEventArgs e)
        {
            chartControl.ChartScroll(e.Direction, e.Modifiers);
        }


        /// <summary>
        /// Gets the position of the cursor in percent.
        /// </summary> 
        private double PositionPercentage => 100 * (chartControl.CursorXValue - chartControl.XAxisMinimum) / (chartControl.XAxisMaximum - chartControl.XAxisMinimum);


        /// <summary>
        /// Event handler method for the CursorMoved event.
        /// We handle the event by invoking the  CursorPositionChanged one.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">The event args.</param>
        private void chartControl_CursorMoved(object sender, CursorMovedEventArgs e)
        {
            SendCursorPosition(e.CursorPosition, PositionPercentage, e.Scrubbing);

            // MainWindow is read through the application dispatcher, so this works on whatever
            // thread raised CursorMoved. The result is null unless the main window is a
            // MainWindow.
            var mainWindow = System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.MainWindow as MainWindow);
            // During playback the sector label is driven by SetCursorPositionOnVideoMove instead.
            if (mainWindow != null && mainWindow.PlaybackState != PlaybackStates.Playing)
                DisplayCurrentSector(chartControl.CursorXValue);
        }

        internal void SetMouseZoomBoth()
        {
            chartControl.SetMouseZoomBoth();
        }

        public void SendCursorPosition()
        {
            SendCursorPosition(chartControl.CursorXValue, PositionPercentage, false);
        }

        public void SendCursorPosition(double cursorPosition, double positionPercentage, bool scrubbing = false)
        {
            // Scrubbing is reported when either the caller or the flag set by the current cursor
            // assignment asks for it.
            CursorPositionChanged?.Invoke(cursorPositionSender, new CursorPositionChangedEventArgs(cursorPosition, positionPercentage, forceScrubbing || scrubbing));

        }

        private void SendGraphLimits(GraphLimitsEventArgs e)
        {
            // The cursor is sent again after new limits because its percentage depends on them.
            // With no limit listeners nothing is sent.
            if (GraphLimitsChanged != null)
            {
                GraphLimitsChanged(this, e);
                SendCursorPosition();
            }
        }
        public void SendGraphLimits()
        {
            double minX = chartControl.XAxisMinimum;
            double maxX = chartControl.XAxisMaximum;
            SendGraphLimits(new GraphLimitsEventArgs(minX, maxX));
        }

        private void ChartControl_GraphLimitsChanged(object sender, GraphLimitsEventArgs e)
        {
            SendGraphLimits(e);
        }

        /// <summary>
        /// An event fired when this graph window requests a new cursor position be issued to all graph windows
        /// </summary>
        public event EventHandler<CursorPositionChangedEventArgs> CursorPositionChanged;

        /// <summary>
        /// An event fired when this graph window requests new limits be issued to all graph windows
        /// </summary>
        public event EventHandler<GraphLimitsEventArgs> GraphLimitsChanged;

        /// <summary>
        /// A reimplemented event denoting the mouse has entered the child window client area.
        /// </summary>
        public event EventHandler MouseEnterChart;

        /// <summary>
        /// A reimplemented event denoting the mouse has exited the child window client area.
        /// </summary>
        public event EventHandler MouseLeaveChart;

        /// <summary>
        /// A reimplemented event denoting the client graph has been clicked.
        /// </summary>
        public override event EventHandler ChildWindowMouseDown;

        /// <summary>
        /// A reimplemented event denoting the left mouse button has been released over the client graph.
        /// </summary>
        public event EventHandler MouseLeftButtonUpChart;

        #region ChildWindow Implemented/Overridden Methods

        /// <summary>
        /// Passes new data to the graph window.
        /// </summary>
        /// <param name="newSessionInfos">The new set of data</param>
        /// <param name="updateAll">whether all the graph should be updated (i.e. any offset).</param>
        public override void SessionDataChanged(List<SessionDataInformation> newSessionInfos, bool updateAll, Range<int> showSplitIndexRange)
        {
            chartControl.SessionDataChanged(newSessionInfos, updateAll, showSplitIndexRange);
        }

        /// <summary>
        /// Updates plotted data based on event changes in the channel display.
        /// </summary>
        /// <param name="e">The ChannelsDataChangedExtraEventArgs that contains event data.</param>
        public void ChannelsDataChanged(ChannelsDataChangedExtraEventArgs e)
        {
            chartControl.ChannelsDataChanged(e);
        }

        public override void FileNameChanged(FileNameChangedEventArgs e)
        {
            // inherited thus fine here.
        }

        public override void NoRunsDisplaying()
        {
            chartControl.NoRunsDisplaying();
        }

        public override void GraphCursorChanged(DataInUse data, bool scrubbing)
        {
        }

        public override void Print(bool all)
        {
            chartControl.Print();
        }

        public override void Export(bool all)
        {
            chartControl.Export();
        }
        #endregion

		#region IDisposable Support
		private bool disposedValue = false;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
                    // Removes the settings handler so changes no longer reach a disposed chart.
                    // The chart is disposed here because this window created it.
                    AppSettings.PropertyChanged -= OnApplicationSettingsPropertyChanged;
                    chartControl?.Dispose();
                }
                disposedValue = true;
			}
		}
		#endregion
	}

}
