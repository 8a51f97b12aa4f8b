/*
 * Displays logged run data in a TeeChart chart hosted in a WPF user control, in one of three modes
 * fixed at construction. Graph mode plots each displayed channel of each run in its own stacked
 * vertical band against distance, time or position index. Track mode draws latitude/longitude
 * paths with per-run position markers, an outline and split points. GPlot mode scatters lateral
 * against longitudinal acceleration. Callers push data through SessionDataChanged or
 * ChannelsDataChanged, which fill series, lay out axes and then run LimitsChanged to clamp the
 * view and raise GraphLimitsChanged, while CursorXValue and the mouse and keyboard handlers move
 * the cursor and raise CursorMoved. X positions are exchanged in standard units (metres or
 * seconds) and converted to the chart's feet-based axis only at the chart boundary.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;

using Melmevo.Maths;
using Melmevo.Utilities;
using Melmevo.LapTiming;
using Melmevo.Core;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile;
using static Melmevo.FileRoutines.MelmevoDataFile.File;
using CanData = Melmevo.FileRoutines.MelmevoDataFile.File.CanData;
using Melmevo.DataTypes;

using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using Steema.TeeChart.Export;

namespace CircuitTools
{
    using Microsoft.Win32;

    public partial class GraphControl : UserControl, IDisposable
    {
        /// <summary>
        /// Max number of runs displayed at any given time
        /// </summary>
        private static readonly int maxRuns = ((Constants)Application.Current.Resources["Constants"]).MaxRuns;

        /// <summary>
        /// Max number of channels displayed at any given time
        /// </summary>
        private static readonly int maxChannels = ((Constants)Application.Current.Resources["Constants"]).MaxChannels;

        /// <summary>
        /// Application settings
        /// </summary>
        private ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

        /// <summary>
        /// Application file data
        /// </summary>
        private ApplicationFileData applicationFileData = (ApplicationFileData)Application.Current.Resources["ApplicationFileData"];

        /// <summary>
        /// Tick count of the last accepted key press or zoom-driven LimitsChanged; ChartZoom and
        /// CheckKeyPressed compare against it so that held keys act at most once every 0.2 s.
        /// </summary>
        private long oldTimeStamp;

        /// <summary>
        /// Distance unit that the currently plotted track, split and axis values are in. It is
        /// compared with appSettings.DistanceUnits to decide whether existing values must be
        /// rescaled, and is updated after each rescale so the same conversion is never applied
        /// twice.
        /// </summary>
        private DistanceUnit trackDistanceUnits;

        /// <summary>
        /// Local values of channel names
        /// </summary>
        private static readonly string sats = (string)Application.Current.Resources["Sats"];
        private static readonly string utcTime = (string)Application.Current.Resources["UTC Time"];
        private static readonly string latitude = (string)Application.Current.Resources["Latitude"];
        private static readonly string longitude = (string)Application.Current.Resources["Longitude"];
        private static readonly string speed = (string)Application.Current.Resources["Speed"];
        private static readonly string heading = (string)Application.Current.Resources["Heading"];
        private static readonly string height = (string)Application.Current.Resources["Height"];
        private static readonly string triggerEventTime = (string)Application.Current.Resources["Trigger Event Time"];
        private static readonly string verticalVelocity = (string)Application.Current.Resources["Vertical Velocity"];
        private static readonly string speedQuality = (string)Application.Current.Resources["Speed Quality"];
        private static readonly string gpsLatAcc = (string)Application.Current.Resources["GPS LatAcc"];
        private static readonly string gpsLongAcc = (string)Application.Current.Resources["GPS LongAcc"];
        private static readonly string glonassSats = (string)Application.Current.Resources["Glonass Sats"];
        private static readonly string gpsSats = (string)Application.Current.Resources["GPS Sats"];
        private static readonly string distanceTravelled = (string)Application.Current.Resources["Distance Travelled"];
        private static readonly string elapsedTime = (string)Application.Current.Resources["Elapsed Time"];
        private static readonly string latAcc = (string)Application.Current.Resources["LatAcc"];
        private static readonly string longAcc = (string)Application.Current.Resources["LongAcc"];
        private static readonly string combinedG = (string)Application.Current.Resources["CombinedG"];
        private static readonly string vertAcc = (string)Application.Current.Resources["VertAcc"];
        /// <summary>
        /// The two ΔT channels get special handling. ConfigureYAxesRange sizes their axis from the
        /// visible X window only, and OffsetDeltaTChannel re-zeroes the lat/long one at the left
        /// edge of the view.
        /// </summary>
        private static readonly string deltaTByLatLong = (string)Application.Current.Resources["ΔT (By Lat/Long)"];
        private static readonly string deltaTByDistance = (string)Application.Current.Resources["ΔT (By Distance)"];
        private static readonly string latAccFromYaw = (string)Application.Current.Resources["LatAcc From Yaw"];
        private static readonly string yawRate = (string)Application.Current.Resources["Yaw Rate"];

        /// <summary>
        /// Chart mode
        /// </summary>
        private readonly ChartTypes chartType;

        /// <summary>
        /// Main cursor for graph
        /// </summary>
        private CursorTool cursor;

        /// <summary>
        /// Axes of graph
        /// </summary>
        private double[] axesMin = new double[maxChannels];
        /// <summary>
        /// Together with axesMin, this holds the Y range last computed for each channel slot by
        /// ConfigureYAxesRange, including its 2.5% margin. ZoomOutAllAxes restores these values
        /// when the user undoes a zoom.
        /// </summary>
        private double[] axesMax = new double[maxChannels];

        /// <summary>
        /// Line positions for GPS track view
        /// </summary>
        private CursorTool[] trackPosition;

        /// <summary>
        /// Graph Controls
        /// </summary>
        private GraphRun[] graphRuns;

        /// <summary>
        /// Arrays of displayed channels
        /// </summary>
        /// <remarks>
        /// A "channel" is a measurement such as GPS Speed, that was sent to the GraphControl as displayable
        /// </remarks>
        private string[] displayedChannels = new string[maxChannels];

        /// <summary>
        /// Series objects for GPS track mode
        /// </summary>
        private HorizLine[] trackSeries;
        /// <summary>
        /// Outline drawn from TrackMapLoaded (session number -2) in black. It is kept apart from
        /// trackSeries, but SquareChart still includes it when computing the track extents.
        /// </summary>
        private HorizLine trackOutlineSeries;

        // Ptrack and G plot
        private Points[] ptsSeries;

        // Track splits display
        private Points splitSeries;

        // Axis titles
        private Annotation[] titles;
        private DrawLine startLine;

        // Do we update the cursour position? Use with the MouseDown, MouseMove and MouseUp events
        private bool moveCursor;

        // Have the limits of the graph changed
        private bool limitsHaveChanged;

        // Zooming in and out, registering start and end indices of axis selection box
        private int zoomStartAxis;
        /// <summary>
        /// Indices of the channel axes under the pointer at mouse down and mouse up, or -1 when the
        /// pointer was not over any channel band; Chart_MouseUp uses them to decide whether a drag
        /// zoomed a single axis.
        /// </summary>
        private int zoomEndAxis;
        /// <summary>
        /// Start and end of a mouse drag, stored as bottom-axis X and channel-axis Y values rather
        /// than pixels.
        /// </summary>
        private Melmevo.Maths.Point zoomStartValue = new Melmevo.Maths.Point();
        private Melmevo.Maths.Point zoomEndValue = new Melmevo.Maths.Point();

        // Use to store and compare the zoom start Y value in pixels
        private int zoomStartYValueInPixels;

        // keep track of number of session lines currently plotted for improved graph rescaling 
        private int oldGraphRunCount;
        /// <summary>
        /// Run counts from the previous GraphWindowSessionDataChanged. When either count was or
        /// becomes zero, the X range is recomputed; otherwise the user's current zoom is kept.
        /// </summary>
        private int oldRunCount;

        // Keep track of start indices in case we should have not plotted a trace
        private int[] startIndices = new int[maxRuns];

        // Keep track of X Axis setting in case lap alignment should be recalculated
        private XAxis oldXAxis;

        // Flags when the cursor is being moved by scrubbing, as opposed to playback
        private bool scrubbing;

        // Only used during playback, decimates updates to the graph
        private int playbackSetCursorCount;
        /// <summary>
        /// Playback call counters. The CursorXValue setter redraws the cursor on every second call
        /// and raises CursorMoved on every third, so fewer repaints and notifications happen while
        /// playing.
        /// </summary>
        private int playbackTriggerCursorMovedCount;

        // Flags that the cursor X value is currently being set
        private bool settingCursorXValue;

        // Flags that the mouse button is held down over the chart
        private bool mouseDown;

        // Unit conversion multipliers
        private double speedMultiplier;
        private double distanceMultiplier;
        private double accelerationMultiplier;

        // Session information last displayed in track or G plot mode
        private List<SessionDataInformation> oldSessionInformationList;

        // Flags that the track has been centred on the vehicle
        private bool hasCentred;

        #region Properties

        // Flags if the track image should be recentred on the cursor
        private bool centreOnVehicle;
        /// <summary>
        /// When set, CentreOnCursor keeps the datum lap's marker in the middle of the track view.
        /// The setter re-squares the chart from the full data extents, so turning the option off
        /// returns to the whole-track view. The getter is private because only CentreOnCursor reads
        /// it.
        /// </summary>
        public bool CentreOnVehicle
        {
            private get
            {
                return this.centreOnVehicle;
            }
            set
            {
                this.centreOnVehicle = value;
                this.SquareChart(true);
            }
        }

        /// <summary>
        /// Hold the range of displayed split indices, null when all splits are visible
        /// </summary>
        private Range<int> oldSplitIndexRange;

        /// <summary>
        /// The X value of the graph cursor in terms of the appropriate units (metres, feet, seconds, or arbitrary index)
        /// </summary>
        private double cursorXValue;
        /// <summary>
        /// Cursor position in standard units. The setter clamps the value to the visible window
        /// through CheckExtents and, in graph mode, redraws the cursor line before raising
        /// CursorMoved. Other modes have no cursor line, so they only raise the event.
        /// </summary>
        public double CursorXValue
        {
            get
            {
                return this.cursorXValue;
            }
            set
            {
                // Keeps this flag set for the whole setter, so that the Change event fired when
                // cursor.XValue is assigned does not call back into this setter through
                // Cursor_Change.
                settingCursorXValue = true;
                // An equal value (within 1e-11) is ignored only while scrubbing, which avoids
                // repeated work during a mouse drag. Outside scrubbing, setting the same value
                // still redraws the cursor and re-raises CursorMoved.
                if (Maths.Compare(this.cursorXValue, value, 1e-11) != ValueIs.Equal || !this.scrubbing)
                {
                    this.cursorXValue = value;
                    // CheckExtents returns false when the value lies outside the view. In that
                    // case it has already re-entered this setter with the clamped edge position,
                    // so the outer call must not draw or notify again.
                    if (CheckExtents(CheckExtentsActions.CursorPosition, true) == true)
                    {
                        if (chartType == ChartTypes.Graph)
                        {
                            double graphCursorValue = ConvertXPositionToCurrentUnits(this.CursorXValue);
                            if (appSettings.IsPlaying)
                            {
                                // Example during playback: across six consecutive sets, the cursor
                                // line is drawn on sets 2, 4 and 6, and CursorMoved fires on sets
                                // 3 and 6.
                                if (++playbackSetCursorCount >= 2)
                                {
                                    playbackSetCursorCount = 0;
                                    SetGraphCursorXValue(graphCursorValue);
                                }
                                if (++playbackTriggerCursorMovedCount >= 3)
                                {
                                    playbackTriggerCursorMovedCount = 0;
                                    TriggerCursorMoved();
                                }
                            }
                            else
                            {
                                SetGraphCursorXValue(graphCursorValue);
                                TriggerCursorMoved();
                            }
                        }
                        else
                        {
                            TriggerCursorMoved();
                        }
                    }
                }

                settingCursorXValue = false;
            }
        }


        /// <summary>
        /// The X and Y values of the graph cursor in terms of latitude and longitude
        /// </summary>
        private Melmevo.Maths.Point?[] cursorXYValue;
        /// <summary>
        /// One optional point per run, in the track's projected distance units. In track mode the
        /// setter moves the matching trackPosition marker to each point. Slots beyond the end of
        /// the array are hidden, and null entries leave their marker where it was.
        /// </summary>
        public Melmevo.Maths.Point?[] CursorXYValue
        {
            get
            {
                return this.cursorXYValue;
            }
            set
            {
                this.cursorXYValue = value;
                if (this.chartType == ChartTypes.Track)
                {
                    for (int i = 0; i < this.trackPosition.Length; i++)
                    {
                        if (i < this.cursorXYValue.Length)
                        {
                            if (this.cursorXYValue[i].HasValue == true)
                            {
                                // Repaint is turned off while X and Y are assigned, so the marker
                                // is never drawn at a half-updated position. The Invalidate calls
                                // before and after erase the old marker and draw the new one.
                                this.chart.AutoRepaint = false;
                                this.trackPosition[i].Invalidate();

                                this.trackPosition[i].XValue = this.cursorXYValue[i].Value.X;
                                this.trackPosition[i].YValue = this.cursorXYValue[i].Value.Y;
                                this.trackPosition[i].Active = true;

                                this.chart.AutoRepaint = true;
                                this.trackPosition[i].Invalidate();
                            }
                        }
                        else
                        {
                            this.trackPosition[i].Active = false;
                        }
                    }
                }
            }
        }

        // Stores cached values for XAxis min and max for performance reasons
        private double? xAxisMinimum;
        /// <summary>
        /// Left edge of the X view in standard units, cached for speed. While Progress reports a
        /// status, each read refreshes the cache from the chart, because the axis may be changing
        /// underneath. The setter stores the value and writes its converted form to the chart.
        /// </summary>
        public double XAxisMinimum
        {
            get
            {
                if (!string.IsNullOrEmpty(Progress.CurrentStatus))
                {
                    this.xAxisMinimum = this.ConvertXPositionToStandardUnits(this.chart.Axes.Bottom.Minimum);
                }

                return this.xAxisMinimum ?? this.ConvertXPositionToStandardUnits(this.chart.Axes.Bottom.Minimum);
            }
            set
            {
                this.xAxisMinimum = value;
                this.chart.Axes.Bottom.Minimum = this.ConvertXPositionToCurrentUnits(value);
            }
        }

        private double? xAxisMaximum;
        public double XAxisMaximum
        {
            get
            {
                if (!string.IsNullOrEmpty(Progress.CurrentStatus))
                {
                    this.xAxisMaximum = this.ConvertXPositionToStandardUnits(this.chart.Axes.Bottom.Maximum);
                }

                return this.xAxisMaximum ?? this.ConvertXPositionToStandardUnits(this.chart.Axes.Bottom.Maximum);
            }

            set
            {
                this.xAxisMaximum = value;
                this.chart.Axes.Bottom.Maximum = this.ConvertXPositionToCurrentUnits(value);
            }
        }

        // Keep tract of last known absolute limits of the graph
        private double xAxisAbsoluteMinimum;
        /// <summary>
        /// Outer X limits in standard units, set only when SetXAxisMinMax is called with
        /// isWholeRange. CheckExtents clamps zooming and scrolling to these limits.
        /// </summary>
        private double xAxisAbsoluteMaximum;

        /// <summary>
        /// Narrowest and widest bottom-axis span allowed in Track and GPlot mode, in chart units.
        /// Both are null until data is drawn, and comparisons against null are false, so no zoom
        /// clamping happens before then.
        /// </summary>
        private double? zoomInLimit;
        private double? zoomOutLimit;
        #endregion

        #region Events
        /// <summary>
        /// Event for when playback should be stopped
        /// </summary>
        public event System.EventHandler StopPlaybackRequested;

        /// <summary>
        /// Event for the graph cursor being moved
        /// </summary>
        public event EventHandler<CursorMovedEventArgs> CursorMoved;

        /// <summary>
        /// Event for when the graph X limits have changed
        /// </summary>
        public event EventHandler<GraphLimitsEventArgs> GraphLimitsChanged;

        /// <summary>
        /// Event for when a split is created, moved or deleted
        /// </summary>
        public event EventHandler<SplitActionEventArgs> SplitsChanged;

        /// <summary>
        /// Event for when the cursor on the graph is moved through the use of the keyboard arrow keys
        /// </summary>
        public event EventHandler<MoveGraphCursorEventArgs> MoveGraphCursor;

        /// <summary>
        /// Event for when the mouse is pressed over the chart
        /// </summary>
        public event EventHandler GraphMouseDown;

        /// <summary>
        /// Event for when the mouse enters the chart
        /// </summary>
        public event EventHandler MouseEnterChart;

        /// <summary>
        /// Event for when the mouse leaves the chart
        /// </summary>
        public event EventHandler MouseLeaveChart;

        /// <summary>
        /// Event for when the left mouse button is released from the chart
        /// </summary>
        public event EventHandler MouseLeftButtonUpChart;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor - default set to go in Graph mode
        /// </summary>
        public GraphControl()
        {
            // This constructor neither runs InitializeChart nor subscribes to settings changes, so
            // series, axes, cursor and titles stay null and chartType keeps its default value.
            this.InitializeComponent();
            this.chart.SuspendLayout();
            for (int i = 0; i < this.startIndices.Length; i++)
            {
                this.startIndices[i] = 0;
            }

            // Pairs with SuspendLayout above, so the chart performs one layout pass once the
            // control is loaded into the visual tree.
            this.Loaded += (s,e) => this.chart.ResumeLayout();
        }

        /// <summary>
        /// Responds to the property changed event fired from the Application Settings
        /// </summary>
        /// <param name="sender">Object that triggered the event</param>
        /// <param name="e">Any information as part of the event</param>
        private void OnApplicationSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // For a unit change, recomputes the multipliers and rebuilds the Y axis titles so they
            // show the new unit suffix. Only a distance change in graph mode also rescales the X
            // axis. Already plotted Y values are not recalculated here.
            if (string.Equals(e.PropertyName, "SpeedUnits") || string.Equals(e.PropertyName, "DistanceUnits") || string.Equals(e.PropertyName, "AccelerationUnits"))
            {   // Change of units
                this.GetMultipliers();
                if (this.chartType == ChartTypes.Graph && string.Equals(e.PropertyName, "DistanceUnits"))
                {
                    this.UpdateXAxis();
                }

                this.ConfigureYAxes();
            }
        }

        /// <summary>
        /// Scale the x axis if distance units changed
        /// </summary>
        private void UpdateXAxis()
        {
            // Starts from the largest X value currently plotted. When the X axis is distance and
            // the unit differs from trackDistanceUnits, it converts that value. For example, 1000
            // plotted in metres becomes 1000 × MetresToFeet after switching to feet, and the
            // reverse switch divides.
            double max = chart.Axes.Bottom.MaxXValue;

            // Check if we need to update the axes based on distance units change
            if (appSettings.GraphXAxis == XAxis.Distance && appSettings.DistanceUnits != trackDistanceUnits)
            {
                max *= appSettings.DistanceUnits == DistanceUnit.Metres ? 1d/DistanceConstants.MetresToFeet : DistanceConstants.MetresToFeet;
            }
            // Records the new unit so a second call with the same setting does not convert again.
            trackDistanceUnits = appSettings.DistanceUnits;

            this.chart.Axes.Bottom.Maximum = max;
            this.chart.Axes.Bottom.SetMinMax(0, max);

            // Listeners are told the cursor position again, because the axis they scale against
            // has changed.
            TriggerCursorMoved();
        }

        /// <summary>
        /// Constructor that can go in to multiple modes
        /// </summary>
        /// <param name="chartType">When in any mode (other than graph), only one channel can be passed to the object</param>
        public GraphControl(ChartTypes chartType)
        {
            // Builds the series, axes and tools for the chosen mode before the margins are set.
            // Graph mode gets 50 px side margins because ConfigureYAxes alternates the channel
            // axis labels between the left and right sides.
            this.InitializeComponent();
            this.chart.SuspendLayout();
            this.chartType = chartType;
            this.InitializeChart();
            this.chart.Panel.MarginBottom = 6;
            this.chart.Panel.MarginLeft = 6;
            this.chart.Panel.MarginTop = 10;
            this.chart.Panel.MarginRight = 10;
            if (chartType == ChartTypes.Graph)
            {
                this.chart.Panel.MarginLeft = 50;
                this.chart.Panel.MarginRight = 50;
            }

            this.Loaded += (s,e) => this.chart.ResumeLayout();

            // This subscription is removed in Dispose; without that, ApplicationSettings would
            // keep the control alive.
            appSettings.PropertyChanged += OnApplicationSettingsPropertyChanged;
            // Starts from the current unit, so later unit changes are measured against what is
            // actually plotted.
            trackDistanceUnits = appSettings.DistanceUnits;
        }
        #endregion

        #region Chart Specific Functions
        /// <summary>
        /// Initialize the chart properties
        /// </summary>
        private void InitializeChart()
        {
            // Sets a flat, white, 2D look with no legend or header and pixel-based margins, which
            // is shared by all three modes.
            chart.Panel.Bevel.Width = 0;
            chart.Aspect.View3D = false;
            chart.Legend.Visible = false;
            chart.Panel.Gradient.Visible = false;
            chart.Chart.Walls.Back.Gradient.Visible = false;
            chart.Header.Visible = false;
            chart.Panel.Color = System.Drawing.Color.White;
            chart.Chart.Walls.Back.Color = System.Drawing.Color.White;
            chart.Panel.MarginUnits = Steema.TeeChart.PanelMarginUnits.Pixels;
            if (chartType == ChartTypes.Graph)
            {
                SetMouseZoomBoth();
                // In graph mode, mouse zoom is horizontal or both directions depending on the
                // setting, and panning is vertical only, because the X range is controlled by
                // CheckExtents and the scroll keys.
                chart.Panning.Allow = Steema.TeeChart.ScrollModes.Vertical; 

                // Go into "Graph" mode
                chart.Axes.Bottom.MinorTickCount = 4;

                // Before any channels are displayed, make sure that TeeChart is set to display the X axis or no channels will show on the graph!
                chart.Axes.Bottom.Automatic = true;
                chart.Axes.Bottom.AxisPen.Visible = false;

                // Initialise the GraphRun objects that will be drawn
                this.graphRuns = new GraphRun[maxRuns];
                // Creates one GraphRun per run slot, each holding a FastLine per channel slot. The
                // lines are added to chart.Series in run-major order, and a run's data is
                // addressed as graphRuns[run].Channels[slot].
                for (int i = 0; i < graphRuns.Length; i++)
                {
                    graphRuns[i] = new GraphRun();
                    for (int j = 0; j < graphRuns[i].Channels.Length; j++)
                    {
                        graphRuns[i].Channels[j] = new FastLine();
                        // Removing the handler before adding it guarantees exactly one
                        // subscription per line. The handlers clip each line to its own axis band.
                        graphRuns[i].Channels[j].BeforeDrawValues -= GraphControl_BeforeDrawValues;
                        graphRuns[i].Channels[j].BeforeDrawValues += GraphControl_BeforeDrawValues;
                        graphRuns[i].Channels[j].AfterDrawValues -= GraphControl_AfterDrawValues;
                        graphRuns[i].Channels[j].AfterDrawValues += GraphControl_AfterDrawValues;
                        this.chart.Series.Add(graphRuns[i].Channels[j]);
                    }
                }

                // Creates three blocks of maxChannels custom axes. Block one holds the vertical
                // channel axes. Blocks two and three hold horizontal helper axes at the top and
                // bottom of each band, which ConfigureYAxes positions at maxChannels + i and 2 ×
                // maxChannels + i.
                for (int i = 0; i < maxChannels * 3; i++)
                {
                    chart.Axes.Custom.Add(new Steema.TeeChart.Axis(this.chart.Chart));
                    chart.Axes.Custom[i].MinorTicks.Visible = false;
                    chart.Axes.Custom[i].Labels.Angle = 0;
                    chart.Axes.Custom[i].Labels.OnAxis = true;
                    chart.Axes.Custom[i].Labels.CustomSize = 0;
                    chart.Axes.Custom[i].AxisPen.Width = 1;

                    // Only bind series to the first set of axes
                    if (i < maxChannels)
                    {
                        // Only the first block is bound to series. Channel slot i of every run
                        // shares vertical axis i, so the same channel from different runs is drawn
                        // on one scale.
                        foreach (GraphRun run in this.graphRuns)
                        {
                            run.Channels[i].CustomVertAxis = chart.Axes.Custom[i];
                        }
                    }
                }

                // Titles
                titles = new Steema.TeeChart.Tools.Annotation[maxChannels];
                for (int i = 0; i < titles.Length; i++)
                {
                    titles[i] = new Steema.TeeChart.Tools.Annotation(this.chart.Chart);
                    titles[i].Left = 51;
                    titles[i].Shape.Transparency = 100;
                    // The AND keeps the colour's RGB and lowers its alpha byte. An opaque title
                    // font, with alpha 0xFF, ends up with alpha 0x99, which is 153 of 255.
                    uint value = (uint)titles[i].Shape.Font.Color.ToArgb();
                    value &= 0x99FFFFFF;
                    titles[i].Shape.Font.Color = System.Drawing.Color.FromArgb((int)value);
                    titles[i].Shape.Shadow.Visible = false;
                    // Titles stay hidden until ConfigureYAxes assigns them a channel.
                    titles[i].Active = false; // Hide the annotation for now
                }

                this.InitializeCursor();

                // Draw a line that shows the start index position
                this.startLine = new DrawLine(this.chart.Chart) { EnableDraw = false, EnableSelect = false, Pen = { Color = System.Drawing.Color.Lime } };
            }
            else
            {
                // Go into "Track" or "GPlot" mode
                this.chart.Zoom.Direction = Steema.TeeChart.ZoomDirections.Both;
                chart.Panning.Allow = Steema.TeeChart.ScrollModes.Both;
                if (this.chartType == ChartTypes.Track)
                {
                    // One line per run slot for the track paths, followed by the split markers and
                    // the outline, in that order in chart.Series.
                    this.trackSeries = new HorizLine[maxRuns];
                    for (int i = 0; i < trackSeries.Length; i++)
                    {
                        this.trackSeries[i] = new HorizLine();
                        this.chart.Series.Add(this.trackSeries[i]);
                    }

                    this.splitSeries = new Points();
                    this.splitSeries.Pointer.HorizSize = 3;
                    this.splitSeries.Pointer.VertSize = 3;
                    this.chart.Series.Add(this.splitSeries);

                    this.trackOutlineSeries = new HorizLine { Color = System.Drawing.Color.Black };
                    this.chart.Series.Add(this.trackOutlineSeries);

                    this.InitializeTrackCursor();
                }
                else
                {
                    // One point series per run slot. GPlot uses small dots; any other non-track
                    // mode uses 5 px circles.
                    this.ptsSeries = new Points[maxRuns];
                    for (int i = 0; i < ptsSeries.Length; i++)
                    {
                        this.ptsSeries[i] = new Points();
                        if (this.chartType == ChartTypes.GPlot)
                        {
                            this.ptsSeries[i].Pointer.Style = PointerStyles.SmallDot;
                            this.ptsSeries[i].Pointer.Pen.Width = 2;
                        }
                        else
                        {
                            this.ptsSeries[i].Pointer.Style = PointerStyles.Circle;
                            this.ptsSeries[i].Pointer.HorizSize = 5;
                            this.ptsSeries[i].Pointer.VertSize = 5;
                        }

                        this.chart.Series.Add(this.ptsSeries[i]);
                    }
                }
            }

            // Sets the style of the zoom rubber band drawn while dragging, in every mode.
            this.chart.Zoom.Pen.Color = System.Drawing.Color.Aquamarine;
            this.chart.Zoom.Pen.Style = System.Drawing.Drawing2D.DashStyle.Solid;
            this.chart.Zoom.Pen.Width = 2;
        }

        /// <summary>
        /// Configure the main cusor for the graph mode
        /// </summary>
        private void InitializeCursor()
        {
            // Create and configure the cursor
            this.cursor = new CursorTool() { Style = CursorToolStyles.Vertical, Pen = { Color = System.Drawing.Color.Black, Style = System.Drawing.Drawing2D.DashStyle.Dot } };
            // The Change handler turns cursor drags into CursorXValue updates. FollowMouse is
            // false, so the cursor moves only when it is set or dragged. The tool is also
            // registered in Resources under "CursorTool" so other code can find it by key.
            this.cursor.Change -= this.Cursor_Change;
            this.cursor.Change += this.Cursor_Change;
            this.Resources.Add("CursorTool", this.cursor);
            this.cursor.Pen.Width = 2;
            this.cursor.FollowMouse = false;
            this.chart.Tools.Add(this.cursor);
        }

        /// <summary>
        /// Configure the main cusor for the track mode
        /// </summary>
        private void InitializeTrackCursor()
        {
            // One marker per run slot for the current position on each track. They start red, and
            // TrackWindowSessionDataChanged recolours each one to its run's line colour when data
            // is drawn.
            this.trackPosition = new CursorTool[maxRuns];
            for (int i = 0; i < maxRuns; i++)
            {
                var t = new CursorTool()
                {
                    FollowMouse = false,
                    CursorClickTolerance = -1,
                    VertSize = 10,
                    HorizSize = 10,
                    Pen = { Color = System.Drawing.Color.Red, Style = System.Drawing.Drawing2D.DashStyle.Solid, Width = 3 },
                    FastCursor = false
                };
                this.trackPosition[i] = t;
                this.chart.Tools.Add(t);
            }
        }

        /// <summary>
        /// Sets the position of the graph cursor on the UI thread
        /// </summary>
        /// <param name="graphCursorValue">Cursor position in the current units</param>
        private void SetGraphCursorXValue(double graphCursorValue)
        {
            // On the UI thread the cursor is set directly. From any other thread the call blocks
            // in Invoke at Render priority until the UI thread has applied the value, so callers
            // such as playback see it set on return.
            if (this.Dispatcher.CheckAccess())
            {
                this.cursor.XValue = graphCursorValue;
                return;
            }

            this.Dispatcher.Invoke(new System.Action(() => this.cursor.XValue = graphCursorValue), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Raises the cursor moved event
        /// </summary>
        private void TriggerCursorMoved()
        {
            // Sends the cursor position in standard units, together with whether the user is
            // scrubbing, so listeners can tell a mouse drag from playback or programmatic moves.
            this.CursorMoved?.Invoke(this, new CursorMovedEventArgs(this.cursorXValue, this.scrubbing));
        }
        #endregion

        #region Track Visualisation Methods
        /// <summary>
        /// Load track outline at startup
        /// </summary>
        /// <param name="data">Test data</param>
        public void TrackMapLoaded(FileData data)
        {
            // Wraps the file as a single black entry with session number -2, which
            // TrackWindowSessionDataChanged draws into trackOutlineSeries instead of a run series.
            // That call also replaces oldSessionInformationList with this one-item list.
            List<SessionDataInformation> sdiList = new List<SessionDataInformation>
            {
                new SessionDataInformation(data, -2, Colors.Black)    // SessionNumber of -2 is reserved for this data
            };
            this.TrackWindowSessionDataChanged(sdiList);
        }

        /// <summary>
        /// Gets the latitude and longitude values at a specified index
        /// </summary>
        /// <param name="newSessionInformation"><see cref="SessionDataInformation"/></param>
        /// <param name="index">Index at which to get the latitude and longitude point</param>
        /// <returns>A point in the form of latitude and longitude</returns>
        private Melmevo.Maths.Point? GetLatLongPoint(SessionDataInformation newSessionInformation, ref int index, DistanceUnit distanceUnit)
        {
            // Advances index past samples whose latitude and longitude minutes are both zero, or
            // that report fewer than 4 satellites when satellite data exists. It returns the
            // projected point of the first remaining sample, or null once index passes EndIndex.
            // Example: index 10 has zero coordinates, 11 has 3 satellites and 12 is valid, so
            // index ends at 12 and the point comes from sample 12.
            Melmevo.Maths.Point? latLongPoint = null;
            Melmevo.FileRoutines.MelmevoDataFile.File.Data data = newSessionInformation.FileInfo.Data.Data;
            while (index <= newSessionInformation.EndIndex)
            {
                if ((data.LongitudeMinutes[index] == 0 && data.LatitudeMinutes[index] == 0) ||
                    (data.Satellites != null && (int)data.Satellites[index] < 4))
                {
                    index++;
                }
                else
                {
                    break;
                }
            }

            if (index <= newSessionInformation.EndIndex)
            {
                latLongPoint = Helper.GetLatLongPoint(data.LatitudeMinutes[index], data.LongitudeMinutes[index], distanceUnit);
            }

            return latLongPoint;
        }
        #endregion

        #region Graph Visualisation Methods
        /// <summary>
        /// Redraw TeeChart selectively on basis of whether individual channel has changed since the last redraw (called from outside)
        /// </summary>
        /// <param name="e">A class containing the following: the channels that were added/removed, info about the sessions, and whether to show the channels or remove them</param>
        public void ChannelsDataChanged(ChannelsDataChangedExtraEventArgs e)
        {
            // Graph mode only. Repaint is suspended for the whole update so the chart redraws once
            // at the end instead of once per changed line.
            if (chartType == ChartTypes.Graph)
            {
                chart.AutoRepaint = false;
                this.GraphWindowChannelsDataChanged(e);
                chart.AutoRepaint = true;
                chart.Invalidate();
            }
        }

        /// <summary>
        /// Gets the multipliers for unit conversion
        /// </summary>
        private void GetMultipliers()
        {
            // Resets all three multipliers to 1 first, so an unlisted unit leaves data unscaled.
            // Source data is stored in km/h, metres and g, so each multiplier converts from those
            // units to the selected display unit.
            this.speedMultiplier = 1;
            this.distanceMultiplier = 1;
            this.accelerationMultiplier = 1;
            switch (this.appSettings.SpeedUnits)
            {
                case SpeedUnit.KilometresPerHour:
                    this.speedMultiplier = 1;
                    break;
                case SpeedUnit.MilesPerHour:
                    this.speedMultiplier = SpeedConstants.KilometresPerHourToMilesPerHour;
                    break;
            }

            switch (this.appSettings.DistanceUnits)
            {
                case DistanceUnit.Metres:
                    this.distanceMultiplier = 1;
                    break;
                case DistanceUnit.Feet:
                    this.distanceMultiplier = DistanceConstants.MetresToFeet;
                    break;
            }

            switch (this.appSettings.AccelerationUnits)
            {
                case AccelerationUnit.G:
                    this.accelerationMultiplier = 1;
                    break;
                case AccelerationUnit.MetresPerSecondSquared:
                    this.accelerationMultiplier = AccelerationConstants.GToMetresPerSecondSquared;
                    break;
                case AccelerationUnit.FeetPerSecondSquared:
                    this.accelerationMultiplier = AccelerationConstants.GToFeetPerSecondSquared;
                    break;
            }
        }

        /// <summary>
        /// Set X axis min. and max. values
        /// </summary>
        /// <param name="minimum">Minimum value</param>
        /// <param name="maximum">Maximum value</param>
        /// <param name="isWholeRange">Indicates whether the values are the outer limits of the graph</param>
        private void SetXAxisMinMax(double minimum, double maximum, bool isWholeRange = false)
        {
            // A NaN maximum is ignored. GraphWindowSessionDataChanged passes NaN when it could not
            // determine the data length.
            if (double.IsNaN(maximum))
            {
                return;
            }

            // Absolute limits are stored in standard units before conversion. For example, with
            // distance in feet, 0..100 records 0..100 but the axis shows 0..100 × MetresToFeet.
            if (isWholeRange)
            {
                this.xAxisAbsoluteMinimum = minimum;
                this.xAxisAbsoluteMaximum = maximum;
            }

            double min = ConvertXPositionToCurrentUnits(minimum);
            double max = ConvertXPositionToCurrentUnits(maximum);

            this.chart.Axes.Bottom.SetMinMax(min, max);
        }

        /// <summary>
        /// Scales axes if units change
        /// </summary>
        public void UpdateAxisValues()
        {
            // Rescales everything already drawn when the distance unit has changed since the last
            // draw: every series' X and Y values, both zoom limits and the stored cursor points.
            // Switching to feet multiplies by MetresToFeet, and switching back divides by it.
            if (appSettings.DistanceUnits == trackDistanceUnits)
            {
                return;
            }

            double multiplier = appSettings.DistanceUnits == DistanceUnit.Feet ? DistanceConstants.MetresToFeet : 1d/DistanceConstants.MetresToFeet;

            void Update(ValueList valueList)
            {
                for (int i = 0; i < valueList.Count; i++)
                {
                    valueList[i] *= multiplier;
                }
            }

            foreach (Series series in chart.Series)
            {
                Update(series.XValues);
                Update(series.YValues);
            }

            // Multiplying a nullable double keeps null as null, so unset zoom limits stay unset.
            zoomInLimit *= multiplier;
            zoomOutLimit *= multiplier;

            for (int i = 0; i < cursorXYValue.Length; i++)
            {
                var current = cursorXYValue[i];
                if (current != null)
                {
                    var value = current.Value;
                    value.X *= multiplier;
                    value.Y *= multiplier;
                    cursorXYValue[i] = value;
                }
            }

            // Reassigning through the property, rather than the field, moves the track markers to
            // the rescaled points.
            CursorXYValue = cursorXYValue;

            chart.Axes.Left.Title.Text = appSettings.DistanceUnits.LocalisedString();
            chart.Axes.Bottom.Title.Text = appSettings.DistanceUnits.LocalisedString();

            trackDistanceUnits = appSettings.DistanceUnits;
        }

        /// <summary>
        /// Only a graph whose X axis is distance shown in feet differs between standard and chart
        /// units. Example: 100 m becomes 100 × MetresToFeet. Time, position index and all Track and
        /// GPlot values pass through unchanged.
        /// </summary>
        private double ConvertXPositionToCurrentUnits(double positionInStandardUnits)
        {
            return chartType != ChartTypes.Graph ? positionInStandardUnits :
                (appSettings.GraphXAxis != XAxis.Distance || appSettings.DistanceUnits != DistanceUnit.Feet ? positionInStandardUnits : (positionInStandardUnits * DistanceConstants.MetresToFeet));
        }

        /// <summary>
        /// Inverse of ConvertXPositionToCurrentUnits: a distance in feet read from the graph is
        /// divided back to metres, and every other case passes through unchanged.
        /// </summary>
        private double ConvertXPositionToStandardUnits(double distanceCurrentUnit)
        {
            return chartType != ChartTypes.Graph ? distanceCurrentUnit : (appSettings.GraphXAxis != XAxis.Distance ||
                appSettings.DistanceUnits != DistanceUnit.Feet ? distanceCurrentUnit : (distanceCurrentUnit / DistanceConstants.MetresToFeet));
        }

        /// <summary>
        /// Set XAxisMinimum and XAxisMaximum to the value on the chart, which is the true value if graph x axis is distance in feet,
        /// but these properties are always in metres or time as that's how other channels refer to distance and time.
        /// </summary>
        private void SyncXAxisLimitsWithChart()
        {
            this.xAxisMinimum = this.ConvertXPositionToStandardUnits(this.chart.Axes.Bottom.Minimum);
            this.xAxisMaximum = this.ConvertXPositionToStandardUnits(this.chart.Axes.Bottom.Maximum);
        }

        /// <summary>
        /// Redraw TeeChart selectively on basis on array of which channels have changed since the last redraw or if the session being 
        /// displayed has changed (called from outside).
        /// </summary>
        /// <param name="newSessionInformationList">List of new session information</param>
        /// <param name="updateAll">Whether all channels should be updated</param>
        public void SessionDataChanged(List<SessionDataInformation> newSessionInformationList, bool updateAll, Range<int> showSplitIndexRange)
        {
            // Entries with both indices -1 are requests to clear a run. Every other entry records
            // its start index under its session number, so SessionNumber must be a valid run slot
            // for those entries. Repaint is batched only when at least one entry carries data.
            bool areClearing = true;
            foreach (var sessionInfo in newSessionInformationList)
            {
                if (sessionInfo.StartIndex != -1 && sessionInfo.EndIndex != -1)
                {
                    this.startIndices[sessionInfo.SessionNumber] = sessionInfo.StartIndex;
                    areClearing = false;
                }
            }

            if (!areClearing)
            {
                chart.AutoRepaint = false;
            }

            switch (this.chartType)
            {
                case ChartTypes.Graph:
                    this.GraphWindowSessionDataChanged(newSessionInformationList, updateAll, showSplitIndexRange);
                    break;
                case ChartTypes.Track:
                    this.TrackWindowSessionDataChanged(newSessionInformationList);
                    break;
                case ChartTypes.GPlot:
                    this.GPlotSessionDataChanged(newSessionInformationList);
                    break;
            }

            if (!areClearing)
            {
                chart.AutoRepaint = true;
                chart.Invalidate();
            }
        }

        /// <summary>
        /// Configures the Y axes on the chart based on the channels that are currently being displayed
        /// </summary>
        private void ConfigureYAxes()
        {
            // Gives each non-empty slot an equal band of the plot height, as a percentage of
            // appSettings.DisplayedChannels.Count. Example with 3 channels: bands of 0–33, 33–67
            // and 67–100. Odd slots put their labels on the right so neighbouring labels do not
            // collide.
            string channelName;
            int currentIndex = 0;
            for (int i = 0; i < maxChannels; i++)
            {
                string channel = displayedChannels[i];
                if (!string.IsNullOrEmpty(channel))
                {
                    double offset1 = 0;
                    double offset2 = 0;

                    this.chart.Axes.Custom[i].StartPosition = Math.Round((100 * currentIndex) / (double)this.appSettings.DisplayedChannels.Count + offset1);
                    this.chart.Axes.Custom[i].EndPosition = Math.Round(100 * (currentIndex + 1) / (double)this.appSettings.DisplayedChannels.Count - offset2);
                    this.chart.Axes.Custom[i].Visible = true;
                    this.titles[i].Active = true;
                    this.chart.Axes.Custom[i].Labels.Visible = true;
                    this.chart.Axes.Custom[i].OtherSide = i % 2 != 0;
                    this.chart.Axes.Custom[i].AxisPen.Visible = false; // No axis

                    // Two horizontal helper axes reserve a blank space for the custom title
                    int boxB = maxChannels + i;
                    this.chart.Axes.Custom[boxB].RelativePosition = Math.Round((100 * currentIndex) / (double)this.appSettings.DisplayedChannels.Count + offset1);
                    this.chart.Axes.Custom[boxB].Horizontal = true;
                    this.chart.Axes.Custom[boxB].Visible = true;

                    int boxA = maxChannels * 2 + i;
                    this.chart.Axes.Custom[boxA].RelativePosition = Math.Round(100 * (currentIndex + 1) / (double)this.appSettings.DisplayedChannels.Count - offset2);
                    this.chart.Axes.Custom[boxA].Horizontal = true;
                    this.chart.Axes.Custom[boxA].Visible = true;

                    // Appends the unit currently selected in settings in parentheses, for example
                    // the speed unit for Speed. Latitude, longitude, satellite counts, trigger
                    // time and UTC time get no suffix.
                    channelName = channel;
                    if (channel == gpsLongAcc || channel == latAccFromYaw)
                    {
                        channelName = channelName + " (" + this.appSettings.AccelerationUnits.LocalisedString() + ")";
                    }
                    else if (channel == height)
                    {
                        channelName = channelName + " (" + this.appSettings.DistanceUnits.LocalisedString() + ")";
                    }
                    else if (channel == speed || channel == speedQuality || channel == verticalVelocity)
                    {
                        channelName = channelName + " (" + this.appSettings.SpeedUnits.LocalisedString() + ")";
                    }
                    else if (channel == heading)
                    {
                        channelName = channelName + " (" + Application.Current.Resources["DegreesSymbol"] + ")";
                    }
                    else if (channel == latitude || channel == longitude)
                    {
                        // No unit is shown
                    }
                    else if (channel == yawRate)
                    {
                        channelName = channelName + " (" + Application.Current.Resources["YawRateFormat"] + ")";
                    }
                    else if (channel == sats || channel == gpsSats || channel == glonassSats || channel == triggerEventTime || channel == utcTime)
                    {
                        // We don't have a unit
                    }
                    else if (channel == vertAcc || channel == longAcc || channel == latAcc || channel == combinedG)
                    {
                        channelName = channelName + " (" + this.appSettings.AccelerationUnits.LocalisedString() + ")";
                    }
                    else if (channel == distanceTravelled)
                    {
                        channelName = channelName + " (" + this.appSettings.DistanceUnits.LocalisedString() + ")";
                    }
                    else if (channel == elapsedTime || channel == deltaTByDistance || channel == deltaTByLatLong)
                    {
                        channelName = channelName + " (" + Application.Current.Resources["s"] + ")";
                    }
                    else
                    {
                        // Must be a CAN channel
                        // Query the applicationFileData for the units for all open files
                        var parsedData = this.applicationFileData.FileData;
                        channelName = channel.Trim();
                        var strippedChannelName = channel.Replace(" ", "");
                        foreach (var loggedData in parsedData.Where(f => f?.Data?.Data.Can != null))
                        {
                            CanData canData = loggedData.Data.Data.Can.Find(parsedCANData => parsedCANData.Name.Replace(" ", "") == strippedChannelName);

                            if (canData != null && !string.IsNullOrWhiteSpace(canData.Units))
                            {
                                channelName = channelName + " (" + canData.Units + ")";
                                break;
                            }
                        }
                    }

                    // GraphWindowChannelsDataChanged packs non-empty slots to the front, so after
                    // it runs currentIndex equals i and the title lands on the same band as its
                    // axis.
                    this.titles[currentIndex].Text = channelName;
                    currentIndex++;
                }
                else
                {
                    // An empty slot hides its vertical axis, both helper axes and its title.
                    if (i < this.chart.Axes.Custom.Count)
                    {
                        this.chart.Axes.Custom[i].Visible = false;
                        this.titles[i].Text = string.Empty;
                        this.titles[i].Active = false;
                        this.chart.Axes.Custom[i].Labels.Visible = false;
                        this.chart.Axes.Custom[maxChannels + i].Visible = false;
                        this.chart.Axes.Custom[maxChannels * 2 + i].Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Configure the ranges of the Y axes, supposing a range of whole numbers for all channels, with one exception *
        /// </summary>
        private void ConfigureYAxesRange()
        {
            this.ConfigureYAxesRange(true);
        }

        /// <summary>
        /// For each slot, the range starts empty (MaxValue/MinValue) or from a preset. Speed starts
        /// at 0..30 and heading at 0..360. The accelerations start at ±1.5, grow in 0.1 steps and
        /// are forced symmetric. Yaw-based and ΔT channels are forced symmetric. The range is then
        /// widened to cover every run that has data, rounded, given tick spacing and padded.
        /// </summary>
        private void ConfigureYAxesRange(bool updateProgressBar)
        {
            if (updateProgressBar)
            {
                Progress.PushStatus((string)Application.Current.Resources["Axes"]);
            }

            // for all displayed channels combined
            for (int i = 0; i < this.displayedChannels.Length; i++)
            {                
                double boundaryMinimum = double.MaxValue;
                double boundaryMaximum = double.MinValue;
                double interval = 0;
                bool isInt = false;
                bool isDelta = false;

                string channel = this.displayedChannels[i];
                if (!string.IsNullOrEmpty(channel))
                {
                    // * Set boundaries, intervals and "int only" flags for most channels
                    if (channel == speed)
                    {
                        boundaryMinimum = 0;
                        boundaryMaximum = 30;
                    }
                    else if (channel == heading)
                    {
                        boundaryMinimum = 0;
                        boundaryMaximum = 360;
                    }
                    else if (channel == gpsLatAcc || channel == gpsLongAcc || channel == latAcc || channel == longAcc || channel == vertAcc)
                    {
                        boundaryMinimum = -1.5;
                        boundaryMaximum = 1.5;
                        interval = 0.1;
                        isInt = true;
                    }
                    else if (channel == latAccFromYaw || channel == verticalVelocity || channel == yawRate || channel == deltaTByDistance || channel == deltaTByLatLong)
                    {
                        isInt = true;
                        if (channel == deltaTByDistance || channel == deltaTByLatLong)
                        {
                            isDelta = true;
                        }
                    }
                }

                foreach (GraphRun run in this.graphRuns)
                {
                    // A run whose line has minimum and maximum both 0 is treated as having no data
                    // and does not widen the range.
                    if (run.Channels[i].YValues.Minimum != 0 || run.Channels[i].YValues.Maximum != 0)
                    {
                        // Only calculate range for the delta t channel in the X axis range, as otherwise we'd 
                        // show a huge amount of detail initially when compared to races
                        if (isDelta)
                        {
                            for (int j = 0; j < run.Channels[i].XValues.Count; j++)
                            {
                                if (run.Channels[i].XValues[j] > chart.Axes.Bottom.Minimum)
                                {
                                    for (int k = 0; run.Channels[i].YValues.Count >= j + k + 1 && run.Channels[i].XValues[j + k] < chart.Axes.Bottom.Maximum; k++)
                                    {
                                        if (run.Channels[i].YValues[j + k] < boundaryMinimum)
                                        {
                                            boundaryMinimum = run.Channels[i].YValues[j + k];
                                        }

                                        if (run.Channels[i].YValues[j + k] > boundaryMaximum)
                                        {
                                            boundaryMaximum = run.Channels[i].YValues[j + k];
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Without an interval, the bound jumps straight to the data minimum or
                            // maximum. With one, it steps outward. Example: a preset of ±1.5 with
                            // a data maximum of 1.73 becomes 1.6, then 1.7, then 1.8.
                            while (run.Channels[i].YValues.Minimum < boundaryMinimum)
                            {
                                if (interval == 0)
                                {
                                    boundaryMinimum = run.Channels[i].YValues.Minimum;
                                }
                                else
                                {
                                    boundaryMinimum -= interval;
                                }
                            }

                            while (run.Channels[i].YValues.Maximum > boundaryMaximum)
                            {
                                if (interval == 0)
                                {
                                    boundaryMaximum = run.Channels[i].YValues.Maximum;
                                }
                                else
                                {
                                    boundaryMaximum += interval;
                                }
                            }
                        }
                    }
                }               

                // No run had data, so the axis collapses to 0..0 instead of keeping the ±MaxValue
                // sentinels.
                if (boundaryMinimum == double.MaxValue && boundaryMaximum == double.MinValue)
                {
                    boundaryMinimum = 0;
                    boundaryMaximum = 0;
                }

                if (!isDelta)
                {
                    // Ranges that do not cross zero are widened to whole numbers. Example:
                    // 2.3..7.2 becomes 1..8, and -6.4..-2 becomes -7..-2, since the decrement
                    // before truncation still rounds outward for negatives. Ranges that cross zero
                    // keep their fractional bounds.
                    if (!(boundaryMaximum > 0 && boundaryMinimum < 0))     // * the second exception
                    {
                        // Force positive numbers to be integers
                        // Deal with fractional boundaries if unavoidable  
                        if ((boundaryMinimum % 1) != 0)
                        {
                            boundaryMinimum--;
                        }

                        if ((boundaryMaximum % 1) != 0)
                        {
                            boundaryMaximum++;
                        }

                        boundaryMinimum = (int)boundaryMinimum;
                        boundaryMaximum = (int)boundaryMaximum;
                    }
                }

                // If we want to force integer boundaries and maintain 0-point alignment, return them in order and then stop
                if (isInt)
                {
                    if (Math.Abs(boundaryMinimum) > Math.Abs(boundaryMaximum))
                    {
                        boundaryMaximum = Math.Abs(boundaryMinimum);
                    }
                    else
                    {
                        boundaryMinimum = -Math.Abs(boundaryMaximum);
                    }
                }

                // For a range that crosses zero, the increment equals the larger extent, so ticks
                // fall on zero and the ends: -1.8..1.8 gives -1.8, 0, 1.8. Otherwise the increment
                // is half the span: 0..30 gives ticks at 0, 15 and 30.
                if (boundaryMaximum > 0 && boundaryMinimum < 0)
                {
                    if (boundaryMaximum > -boundaryMinimum)
                    {
                        this.chart.Axes.Custom[i].Increment = boundaryMaximum;                        
                    }
                    else
                    {
                        this.chart.Axes.Custom[i].Increment = -boundaryMinimum;
                    }
                }
                else
                {
                    this.chart.Axes.Custom[i].Increment = 0.5 * Math.Abs(boundaryMaximum - boundaryMinimum);
                }

                // Adds 2.5% of the span on each side so traces do not touch the band edges.
                // Example: 0..30 becomes -0.75..30.75, and this padded range is what axesMin and
                // axesMax keep.
                double margin = 0.025 * (boundaryMaximum - boundaryMinimum);
                boundaryMinimum = boundaryMinimum - margin;
                boundaryMaximum = boundaryMaximum + margin;

                this.chart.Axes.Custom[i].SetMinMax(boundaryMinimum, boundaryMaximum);
                this.axesMin[i] = boundaryMinimum;
                this.axesMax[i] = boundaryMaximum;
            }

            if (updateProgressBar)
            {
                Progress.PopStatus((string)Application.Current.Resources["Axes"]);
            }
        }

        /// <summary>
        /// Updates a channel in a graph window to reflect a changed state or new channel
        /// </summary>
        /// <param name="e">A class containing the following: the channels that were added/removed, info about the sessions, and whether to show the channels or remove them</param>
        private void GraphWindowChannelsDataChanged(ChannelsDataChangedExtraEventArgs e)
        {
            // Places each requested channel in a slot and redraws its line for every listed
            // session. It then packs the slots to the front and, unless a run was being cleared,
            // rebuilds the axes and limits.
            XAxis currentXAxis = this.appSettings.GraphXAxis;
            bool clearing = false;
            this.GetMultipliers();

            List<string> displayedChannelsList = displayedChannels.ToList();
            // ToDictionary gives every requested channel a key holding its current slot, or -1
            // when it is not displayed, so the TryGetValue below always finds it.
            Dictionary<string, int> channelDict = e.Channels.ToDictionary(c => c, c => displayedChannelsList.IndexOf(c));
            // Snapshot of the runs touched by this update. Only these runs have their lines moved
            // when the slots are packed below.
            IEnumerable<GraphRun> oldRuns = e.Info.Select(d => this.graphRuns[d.SessionNumber]).ToArray();

            foreach (SessionDataInformation nsdi in e.Info)
            {
                GraphRun currentRun = this.graphRuns[nsdi.SessionNumber];

                // A clear request only recolours this run's lines for the affected channels and
                // sets clearing, which skips the axis rebuild at the end.
                if (nsdi.StartIndex == -1 && nsdi.EndIndex == -1)
                {
                    // Clear data 
                    clearing = true;
                    for (int j = 0; j < this.displayedChannels.Length; j++)
                    {
                        if (e.Channels.Contains(displayedChannels[j]))
                        {
                            currentRun.Channels[j].Color = System.Drawing.Color.FromArgb(nsdi.Colour.A, nsdi.Colour.R, nsdi.Colour.G, nsdi.Colour.B);
                        }
                    }
                }
                else
                {
                    // The lower bound skips negative session numbers such as -2, which is reserved
                    // for the track outline.
                    if (nsdi.SessionNumber < this.chart.Series.Count && nsdi.SessionNumber >= 0)
                    {
                        bool show = nsdi.FileInfo != null && e.Show;

                        // The rest of datafile info is in range, so draw the graph
                        foreach (string channel in e.Channels)
                        {
                            // A new channel being shown takes the first empty slot, and the
                            // dictionary is updated so later sessions in the same call reuse that
                            // slot. If every slot is taken, channelIndex stays -1 and the channel
                            // is skipped.
                            if ((!channelDict.TryGetValue(channel, out int channelIndex) || channelIndex < 0) && show)
                            {
                                for (int i = 0; i < displayedChannels.Length; i++)
                                {
                                    if (string.IsNullOrEmpty(displayedChannels[i]))
                                    {
                                        channelIndex = i;
                                        if (channelDict.ContainsKey(channel))
                                        {
                                            channelDict[channel] = i;
                                            break;
                                        }
                                        else
                                        {
                                            channelDict.Add(channel, i);
                                            break;
                                        }                                        
                                    }
                                }
                            }

                            if (channelIndex > -1)
                            {
                                FastLine channelLine = currentRun.Channels[channelIndex];
                                channelLine.Clear();
                                // Only session 0 blanks the slot name, so a hide request that
                                // includes run 0 frees the slot. A show request writes the name
                                // straight back.
                                if (nsdi.SessionNumber == 0)
                                {
                                    this.displayedChannels[channelIndex] = string.Empty;
                                }

                                if (show)
                                {
                                    this.displayedChannels[channelIndex] = channel;
                                    this.DisplayChannel(nsdi, currentXAxis, channel, channelLine);
                                }
                            }
                        }
                    }
                }
            }

            // Packs slots to the front. Example: ["Speed", "", "Heading"] becomes ["Speed",
            // "Heading", ""], with the Heading lines of the touched runs copied from slot 2 into
            // slot 1 and slot 2 cleared by the next loop.
            int counter = 0;
            for (int i = 0; i < displayedChannels.Length; i ++)
            {
                string currentChannelName = displayedChannels[i];
                if (!string.IsNullOrEmpty(currentChannelName))
                {
                    if (i != counter)
                    {
                        displayedChannels[counter] = currentChannelName; // Move and copy data to appropriate index
                        foreach (var run in oldRuns)
                        {
                            Series series = run.Channels[counter];
                            series.Clear();
                            series.Add(run.Channels[i].XValues.Value, run.Channels[i].YValues.Value);
                        }
                    }
                    counter++;
                }
            }

            for (; counter < displayedChannels.Length; counter++)
            {
                displayedChannels[counter] = string.Empty;
                foreach (var run in oldRuns)
                {
                    run.Channels[counter].Clear();
                }
            }

            // Clearing leaves the axes as they are; a later data update rebuilds them. Otherwise
            // the titles, ranges and limits are rebuilt and listeners are told the cursor position
            // again.
            if (!clearing)
            {
                this.ConfigureYAxes();
                this.ConfigureYAxesRange();
                this.LimitsChanged(true, false);
                this.CursorMoved?.Invoke(this, new CursorMovedEventArgs(cursorXValue, false));
            }
        }

        /// <summary>
        /// Draws the chart line
        /// </summary>
        /// <param name="nsdi">Details about a session/lap</param>
        /// <param name="xAxis">Specified X Axis type</param>
        /// <param name="channel">Channel to display</param>
        /// <param name="channelLine">The line to draw the channel on</param>
        private void DisplayChannel(SessionDataInformation nsdi, XAxis xAxis, string channel, FastLine channelLine)
        {
            // Builds one X/Y pair per sample from StartIndex to EndIndex inclusive and adds them
            // to channelLine in one call.
            bool wholeSection = this.appSettings.ShowWholeSessions;

            channelLine.Color = System.Drawing.Color.FromArgb(nsdi.Colour.A, nsdi.Colour.R, nsdi.Colour.G, nsdi.Colour.B);
            ParsedData parse = nsdi.FileInfo.Data;
            Melmevo.FileRoutines.MelmevoDataFile.File.Data fileData = parse.Data;
            ExtraCalculatedData extraCalculatedData = nsdi.FileInfo.Calculated;
            CalculatedData logFileCalculatedData = parse.CalculatedData;

            int numPoints = nsdi.EndIndex - nsdi.StartIndex + 1;
            double[] xValues = new double[numPoints];
            double[] yValues = new double[numPoints];
            // X values are relative to the session start. Example: DistanceMetres of 500, 505 and
            // 511 at the start, next and last index, in metres, gives X values 0, 5 and 11.
            double initDist = (double)extraCalculatedData.DistanceMetres[nsdi.StartIndex] * this.distanceMultiplier;

            int counter = 0;

            for (int i = nsdi.StartIndex; i <= nsdi.EndIndex; i++)
            {
                switch (xAxis)
                {
                    case XAxis.Distance:
                        xValues[counter] = (double)extraCalculatedData.DistanceMetres[i] * this.distanceMultiplier - initDist;
                        break;
                    case XAxis.Time:
                        xValues[counter] = (double)extraCalculatedData.ElapsedTimeSeconds[i] - (double)extraCalculatedData.ElapsedTimeSeconds[nsdi.StartIndex];
                        break;
                    case XAxis.Position:
                        // Position mode uses the alignment index when several files are open, or
                        // when a single file has valid laps and whole sessions are not shown.
                        // Otherwise it falls back to distance from the session start.
                        if ((applicationFileData.FileData.Count < 2 && !wholeSection && applicationFileData.FileData[0].HasValidLaps) || applicationFileData.FileData.Count > 1)
                        {
                            xValues[counter] = nsdi.FileInfo.ChannelSpecificData[nsdi.SessionNumber].LatLongPositionCompareIndex[i];
                        }
                        else
                        {
                            xValues[counter] = (double)extraCalculatedData.DistanceMetres[i] * this.distanceMultiplier - initDist;
                        }

                        break;
                    default:
                        throw new Exception("Unhandled GraphXAxis type, GraphControl.xaml.cs");
                }

                // Y comes from the first branch whose name matches and whose source array exists.
                // Speeds, heights and accelerations are scaled by the current multipliers. A name
                // matched by no branch and found in no CAN channel leaves Y at 0.
                if (channel == sats && fileData.Satellites != null)
                {
                    yValues[counter] = (int)fileData.Satellites[i];
                }
                else if (channel == utcTime && fileData.UtcTime != null)
                {
                    yValues[counter] = (double)fileData.UtcTime[i];
                }
                else if (channel == latitude && fileData.LatitudeMinutes != null)
                {
                    yValues[counter] = (double)fileData.LatitudeMinutes[i];
                }
                else if (channel == longitude && fileData.LongitudeMinutes != null)
                {
                    yValues[counter] = (double)fileData.LongitudeMinutes[i];
                }
                else if (channel == speed && fileData.SpeedKilometresPerHour != null)
                {
                    yValues[counter] = (double)fileData.SpeedKilometresPerHour[i] * this.speedMultiplier;
                }
                else if (channel == heading && fileData.Heading != null)
                {
                    yValues[counter] = fileData.Heading[i];
                }
                else if (channel == height && fileData.HeightMetres != null)
                {
                    yValues[counter] = (double)fileData.HeightMetres[i] * this.distanceMultiplier;
                }
                else if (channel == triggerEventTime && fileData.TriggerEventTimeSeconds != null)
                {
                    yValues[counter] = (double)fileData.TriggerEventTimeSeconds[i];
                }
                else if (channel == verticalVelocity && fileData.VerticalVelocityKilometresPerHour != null)
                {
                    yValues[counter] = (double)fileData.VerticalVelocityKilometresPerHour[i] * this.speedMultiplier;
                }
                else if (channel == speedQuality && fileData.SpeedQualityKilometresPerHour != null)
                {
                    yValues[counter] = (double)fileData.SpeedQualityKilometresPerHour[i] * this.speedMultiplier;
                }
                else if (channel == gpsLatAcc && fileData.GpsLateralAcceleration != null)
                {
                    yValues[counter] = (double)fileData.GpsLateralAcceleration[i] * this.accelerationMultiplier;
                }
                else if (channel == gpsLongAcc && fileData.GpsLongitudinalAcceleration != null)
                {
                    yValues[counter] = (double)fileData.GpsLongitudinalAcceleration[i] * this.accelerationMultiplier;
                }
                else if (channel == glonassSats && fileData.GlonassSatellites != null)
                {
                    yValues[counter] = (int)fileData.GlonassSatellites[i];
                }
                else if (channel == gpsSats && fileData.GpsSatellites != null)
                {
                    yValues[counter] = (int)fileData.GpsSatellites[i];
                }
                else if (channel == distanceTravelled && extraCalculatedData.DistanceMetres != null)
                {
                    yValues[counter] = (double)extraCalculatedData.DistanceMetres[i] * this.distanceMultiplier - initDist;
                }
                else if (channel == elapsedTime && extraCalculatedData.ElapsedTimeSeconds != null)
                {
                    yValues[counter] = (double)extraCalculatedData.ElapsedTimeSeconds[i] - (double)extraCalculatedData.ElapsedTimeSeconds[nsdi.StartIndex];
                }
                else if (channel == latAcc && logFileCalculatedData.LateralAcceleration != null)
                {
                    yValues[counter] = (double)extraCalculatedData.LateralAcceleration[i] * this.accelerationMultiplier;
                }
                else if (channel == longAcc && logFileCalculatedData.LongitudinalAcceleration != null)
                {
                    yValues[counter] = (double)extraCalculatedData.LongitudinalAcceleration[i] * this.accelerationMultiplier;
                }
                else if (channel == combinedG && logFileCalculatedData.CombinedAcceleration != null)
                {
                    yValues[counter] = (double)extraCalculatedData.CombinedAcceleration[i] * this.accelerationMultiplier;
                }
                else if (channel == vertAcc && logFileCalculatedData.VerticalAcceleration != null)
                {
                    yValues[counter] = (double)extraCalculatedData.VerticalAcceleration[i] * this.accelerationMultiplier;
                }
                else if (channel == deltaTByLatLong && nsdi.FileInfo.ChannelSpecificData[nsdi.SessionNumber].LatLongPositionTimeOffset != null)
                {
                    yValues[counter] = nsdi.FileInfo.ChannelSpecificData[nsdi.SessionNumber].LatLongPositionTimeOffset[i];
                }
                else
                {
                    // Local variable for CAN data
                    CanData parsedData = null;
                    bool foundParsedData = false;

                    // Catch CAN data
                    if (fileData.Can != null)
                    {
                        var strippedChannel = channel.Replace(" ", string.Empty);
                        parsedData = fileData.Can.Find(parsedCANData => parsedCANData.Name.Replace(" ", string.Empty) == strippedChannel);

                        if (parsedData != null && parsedData.Data != null)
                        {
                            foundParsedData = true;
                        }
                    }

                    if (foundParsedData)
                    {
                        yValues[counter] = (double)parsedData.Data[i];
                    }
                }

                counter++;
            }

            channelLine.Add(xValues, yValues);
        }

        /// <summary>
        /// Refreshes TeeChart for GraphWindow
        /// </summary>
        /// <param name="nsdi">List of session/lap information</param>
        /// <param name="updateAll">Whether the graph should update all channels or not</param>
        private void GraphWindowSessionDataChanged(List<SessionDataInformation> nsdi, bool updateAll, Range<int> showSplitIndexRange)
        {
            // Graph-mode handler for a new session list. It refreshes every displayed channel,
            // then recalculates the X range only when needed, then updates the Y ranges and
            // limits, and finally puts the cursor back.
            if (nsdi == null)
            {
                return;
            }

            // A single entry with both indices -1 means the graph is being cleared. After the
            // channel lines are recoloured, nothing else is recalculated.
            bool isClearing = nsdi.Count == 1 && nsdi[0].StartIndex == -1 && nsdi[0].EndIndex == -1;
            // While this flag is false, the LimitsChanged call made inside
            // GraphWindowChannelsDataChanged returns immediately, so the view is not clamped
            // against the old X range before the new one is set.
            this.limitsHaveChanged = false;
            this.GraphWindowChannelsDataChanged(new ChannelsDataChangedExtraEventArgs(nsdi, appSettings.DisplayedChannels.ToArray(), true, isClearing));

            if (isClearing)
            {
                return;
            }

            Progress.UpdateStatusSegmentsTotal(11);
            this.SetGraphXAxisUnits();

            // newGraphRunCount counts runs with any non-empty line; newRunCount counts entries
            // that carry a lap.
            int newGraphRunCount = this.graphRuns.Aggregate(0, (count, run) => run.Channels.Any(c => c.Count > 0) ? count + 1 : count);
            int newRunCount = nsdi.Count(s => s.Lap != null);

            if (((newGraphRunCount == 0 || oldGraphRunCount == 0) || (newRunCount == 0 || oldRunCount == 0)) || updateAll)
            {
                // We need to update the max and min of the X axis
                double pointMax = double.NaN;
                // The X length is the longest session: the largest elapsed-time span in Time mode,
                // or the largest distance span in Distance mode. Example: laps of 90 s and 95 s
                // give 95. Position mode uses the datum lap's largest alignment index.
                if (nsdi.Any() && nsdi.First().FileInfo != null)
                {
                    switch (appSettings.GraphXAxis)
                    {
                        case XAxis.Time:
                            pointMax = nsdi.Where(ns => ns.FileInfo != null).Select(s => (double)s.FileInfo.Data.CalculatedData.ElapsedTimeSeconds[s.EndIndex] - (double)s.FileInfo.Data.CalculatedData.ElapsedTimeSeconds[s.StartIndex]).Max();
                            break;
                        case XAxis.Distance:
                            pointMax = nsdi.Where(ns => ns.FileInfo != null).Select(s => (double)s.FileInfo.Data.CalculatedData.DistanceMetres[s.EndIndex] - (double)s.FileInfo.Data.CalculatedData.DistanceMetres[s.StartIndex]).Max();
                            break;
                        default:
                            var datumLap = Globals.Singleton.GlobalDatumLap;
                            if (datumLap?.FileData != null && datumLap.FileData.ChannelSpecificData.Any())
                            {
                                var datumSession = nsdi.FirstOrDefault(s => s.Lap is Lap && s.Lap.LongName == datumLap.LongName);
                                if (datumSession != null)
                                {
                                    // Alignment is recalculated when switching into Position mode
                                    // or when the number of laps changes. It is recalculated again
                                    // if the largest index is negative.
                                    if (this.oldXAxis != XAxis.Position || newRunCount != this.oldRunCount)
                                    {
                                        CalculateRunAlignment(nsdi, datumLap, showSplitIndexRange);
                                    }

                                    pointMax = datumLap.FileData.ChannelSpecificData[datumSession.SessionNumber].LatLongPositionCompareIndex.Max();
                                    if (pointMax < 0)
                                    {
                                        CalculateRunAlignment(nsdi, datumLap, showSplitIndexRange);
                                        pointMax = datumLap.FileData.ChannelSpecificData[datumSession.SessionNumber].LatLongPositionCompareIndex.Max();
                                    }
                                }
                            }

                            break;
                    }

                    this.oldXAxis = appSettings.GraphXAxis;
                }

                // The result is stored as the whole range. pointMax stays NaN when no length could
                // be determined, and SetXAxisMinMax then leaves the axis alone.
                this.SetXAxisMinMax(0, pointMax, true);
            }

            this.oldGraphRunCount = newGraphRunCount;
            this.oldRunCount = newRunCount;

            // Remember what the cursor position is
            var cursorXValue = this.cursorXValue;

            this.ConfigureYAxesRange();
            this.limitsHaveChanged = true;
            this.LimitsChanged(updateAll, false);

            // Reset cursor position to what it was, or left hand edge of graph
            if (cursorXValue < this.XAxisMinimum || cursorXValue >= this.XAxisMaximum)
            {
                cursorXValue = this.XAxisMinimum;
            }

            // The setter and CheckExtents may change scrubbing, so it is restored afterwards.
            // CursorMoved is then raised explicitly, with scrubbing false, so listeners hear about
            // the new position even when the setter skipped an equal value.
            var oldScrubbing = this.scrubbing;
            this.CursorXValue = cursorXValue;
            this.scrubbing = oldScrubbing;
            this.CursorMoved?.Invoke(this, new CursorMovedEventArgs(cursorXValue, false));
        }

        /// <summary>
        /// Calculates all lap data specified alignment points based on the datum lap.
        /// </summary>
        /// <param name="nsdi">The session data list</param>
        /// <param name="datumLap">The current datum lap</param>
        /// <param name="showSplitIndexRange">The split range to calculate</param>
        private static void CalculateRunAlignment(List<SessionDataInformation> nsdi, Lap datumLap, Range<int> showSplitIndexRange)
        {
            // Wraps each entry that has a lap, tagging it with its position in nsdi, and lets the
            // RunAlignment singleton compute alignment indices against the datum lap for the given
            // split range. The list is passed by ref, so the callee may replace it.
            List<LapOnGraph> lapList = new List<LapOnGraph>(nsdi.Count);
            for (int i = 0; i < nsdi.Count; i++)
            {
                if (nsdi[i].Lap != null)
                {
                    lapList.Add(new LapOnGraph(nsdi[i].Lap) { Index = i });
                }
            }

            RunAlignment.Instance.GetAlignmentIndices(ref lapList, datumLap, showSplitIndexRange);
        }

        /// <summary>
        /// Refreshes the currently displayed sessions
        /// </summary>
        public void RefreshSession()
        {
            // Graph mode only refreshes the X axis title. Track and GPlot redraw from
            // oldSessionInformationList.
            switch (this.chartType)
            {
                case ChartTypes.Graph:
                    this.SetGraphXAxisUnits();
                    break;
                case ChartTypes.Track:
                    this.TrackWindowSessionDataChanged(this.oldSessionInformationList);
                    break;
                default:
                    this.GPlotSessionDataChanged(this.oldSessionInformationList);
                    break;
            }
        }

        /// <summary>
        /// Set up the X Axis 
        /// </summary>
        private void SetGraphXAxisUnits()
        {
            switch (appSettings.GraphXAxis)
            {
                case XAxis.Distance:
                    this.chart.Axes.Bottom.Title.Text = (string)Application.Current.Resources["Distance"] + " (" + this.appSettings.DistanceUnits.LocalisedString() + ")";
                    break;

                case XAxis.Time:
                    this.chart.Axes.Bottom.Title.Text = (string)Application.Current.Resources["Time"] + " (" + (string)Application.Current.Resources["s"] + ")";
                    break;

                case XAxis.Position:
                    this.chart.Axes.Bottom.Title.Text = (string)Application.Current.Resources["Position Index"];
                    break;
                default:
                    throw new Exception("Unhandled GraphXAxis type, GraphControl.xaml.cs");
            }
        }
        #endregion

        #region Track Visualisation Methods
        /// <summary>
        /// Method to update GPSTrackmode
        /// </summary>
        /// <param name="newSessionInformationList">List of new session information</param>
        private void TrackWindowSessionDataChanged(List<SessionDataInformation> newSessionInformationList)
        {
            // Draws each run's path from its valid latitude/longitude samples. It also rescales
            // the outline and splits when the distance unit has changed, sets the zoom limits from
            // the X extent of the points drawn, and squares the view unless a run was being
            // cleared.
            Melmevo.Maths.Point? latLongPoint;
            Melmevo.Maths.Point firstPoint;
            bool isClearing = false;
            DistanceUnit unit = ((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).DistanceUnits;

            // Update axes (for stuff that might have loaded)
            chart.Axes.Left.Title.Text = appSettings.DistanceUnits.LocalisedString();
            chart.Axes.Bottom.Title.Text = appSettings.DistanceUnits.LocalisedString();

            // Keep track of track minimums and maximums for custom limits
            double itemMinimum = double.MaxValue;
            double itemMaximum = double.MinValue;
            foreach (SessionDataInformation nsdi in newSessionInformationList)
            {
                if (nsdi.StartIndex == -1 && nsdi.EndIndex == -1)
                {
                    // Hide track
                    isClearing = true;
                    trackSeries[nsdi.SessionNumber].Color = System.Drawing.Color.FromArgb(nsdi.Colour.A, nsdi.Colour.R, nsdi.Colour.G, nsdi.Colour.B);
                }
                else
                {
                    if (nsdi.FileInfo == null)
                    {
                        this.trackPosition[nsdi.SessionNumber].Active = false;
                        this.trackSeries[nsdi.SessionNumber].Clear();
                    }
                    else
                    {
                        HorizLine currentSeries;
                        // Add a check for the logo track. sessionNumber = -2 is reserved for this
                        int session = nsdi.SessionNumber;
                        if (session == -2)
                        {
                            currentSeries = this.trackOutlineSeries;
                            this.trackDistanceUnits = appSettings.DistanceUnits;
                        }
                        else
                        {                          
                            currentSeries = this.trackSeries[session];
                            // The outline and splits are rescaled here, before a run is drawn.
                            // Switching from metres to feet multiplies both X and Y by
                            // MetresToFeet, and switching back divides. The unit is then recorded
                            // so the next run is not scaled again.
                            if (this.trackOutlineSeries.Count > 0 || this.splitSeries.Count > 0)
                            {
                                if (trackDistanceUnits != appSettings.DistanceUnits)
                                {
                                    double multiplier = appSettings.DistanceUnits == DistanceUnit.Feet ? DistanceConstants.MetresToFeet : 1d/DistanceConstants.MetresToFeet;
                                    if (this.trackOutlineSeries.Count > 0)
                                    {
                                        for (int k = 0; k < this.trackOutlineSeries.Count; k++)
                                        {
                                            this.trackOutlineSeries.XValues[k] *= multiplier;
                                            this.trackOutlineSeries.YValues[k] *= multiplier;
                                        }
                                    }

                                    if (this.splitSeries.Count > 0)
                                    {
                                        for (int k = 0; k < this.splitSeries.Count; k++)
                                        {
                                            this.splitSeries.XValues[k] *= multiplier;
                                            this.splitSeries.YValues[k] *= multiplier;
                                        }
                                    }

                                    trackDistanceUnits = appSettings.DistanceUnits;
                                }
                            }

                            // Split markers are drawn the first time a run is shown while splits
                            // exist.
                            if (this.splitSeries.Count == 0 && this.applicationFileData.Splits.Count > 0)
                            {
                                this.ShowSplits();
                            }
                        }

                        currentSeries.Clear();
                        currentSeries.Color = System.Drawing.Color.FromArgb(nsdi.Colour.A, nsdi.Colour.R, nsdi.Colour.G, nsdi.Colour.B);

                        // produce array of points
                        int i = nsdi.StartIndex;
                        latLongPoint = this.GetLatLongPoint(nsdi, ref i, unit);
                        if (latLongPoint != null)
                        {
                            int entries = nsdi.EndIndex - i + 1;
                            double[] xValues = null;
                            double[] yValues = null;
                            const int bufferSpace = 64;
                            if (entries * Marshal.SizeOf(typeof(double)) + bufferSpace >= 85000)
                            {
                                xValues = new double[entries];
                                yValues = new double[entries];
                                Thread.MemoryBarrier();
                            }

                            var xList = new List<double>(entries);
                            var yList = new List<double>(entries);
                            firstPoint = new Melmevo.Maths.Point(latLongPoint.Value.X, latLongPoint.Value.Y);
                            xList.Add(firstPoint.X);
                            yList.Add(firstPoint.Y);
                            i++;

                            // GetLatLongPoint may move i past invalid samples, and the i++ after
                            // it steps past the sample just added. Example: from i = 6, with
                            // samples 6 and 7 invalid and 8 valid, point 8 is added and i becomes
                            // 9.
                            while (i <= nsdi.EndIndex)
                            {
                                latLongPoint = this.GetLatLongPoint(nsdi, ref i, unit);
                                if (latLongPoint != null)
                                {
                                    // It's valid
                                    xList.Add(latLongPoint.Value.X);
                                    yList.Add(latLongPoint.Value.Y);
                                }

                                i++;
                            }

                            // If it's cheaper in memory just to work with arrays we do that
                            // otherwise we create then copy the lists to save memory
                            if (xList.Count * Marshal.SizeOf(typeof(double)) + bufferSpace < 85000)
                            {
                                // Skip
                            }
                            else
                            {
                                xValues = null;
                                yValues = null;
                            }

                            // Copies only the valid points into exact-size arrays. It also tracks
                            // the smallest and largest X seen across all sessions, which later set
                            // the zoom limits.
                            entries = xList.Count;
                            xValues = new double[entries];
                            yValues = new double[entries];

                            for (int j = 0; j < entries; j++)
                            {
                                var tempX = xList[j];
                                if (tempX < itemMinimum)
                                {
                                    itemMinimum = tempX;
                                }

                                if (tempX > itemMaximum)
                                {
                                    itemMaximum = tempX;
                                }

                                xValues[j] = tempX;
                                yValues[j] = yList[j];
                            }

                            // Free the lists
                            xList = null;
                            yList = null;
                            currentSeries.Add(xValues, yValues);
                            // The outline has no position marker. A run's marker is enabled and
                            // given the run's line colour.
                            if (session != -2)
                            {
                                this.trackPosition[session].Active = true;
                                this.trackPosition[session].Pen.Color = currentSeries.Color;
                            }
                        }
                    }
                }
            }

            // Skipped when no point was drawn, because itemMinimum is still double.MaxValue.
            // Example: X values from -300 to 500 give maxSpan 1000, so the zoom limits become 0.2
            // and 4000.
            if (Math.Abs(itemMinimum) < double.MaxValue && Math.Abs(itemMaximum) > double.MinValue)
            {
                double maxSpan = 2 * Math.Max(Math.Abs(itemMinimum), Math.Abs(itemMaximum));
                this.SetZoomLimits(0.0002 * maxSpan, 4 * maxSpan);
            }

            if (isClearing == false)
            {
                this.SquareChart(true);
            }

            // Stored so RefreshSession can redraw the same runs later, for example after a unit
            // change.
            this.oldSessionInformationList = newSessionInformationList;
        }
        #endregion

        #region GPlot Visualisation Methods
        /// <summary>
        /// Method to update GPlotmode
        /// </summary>
        /// <param name="newSessionInformationList">List of new session information</param>
        private void GPlotSessionDataChanged(List<SessionDataInformation> newSessionInformationList)
        {
            // Plots lateral acceleration on X against longitudinal on Y for each run, converted to
            // the chosen acceleration unit, then sets zoom limits from the largest magnitude and
            // squares the view.
            double multiplier = 1.0;
            bool isClearing = false;
            switch (this.appSettings.AccelerationUnits)
            {
                case AccelerationUnit.G:
                    multiplier = 1.0;
                    break;
                case AccelerationUnit.MetresPerSecondSquared:
                    multiplier = AccelerationConstants.GToMetresPerSecondSquared;
                    break;
                case AccelerationUnit.FeetPerSecondSquared:
                    multiplier = AccelerationConstants.GToFeetPerSecondSquared;
                    break;
            }

            chart.Axes.Left.Title.Text = appSettings.AccelerationUnits.LocalisedString();
            chart.Axes.Bottom.Title.Text = appSettings.AccelerationUnits.LocalisedString();

            double xMin = double.MaxValue;
            double xMax = double.MinValue;
            double yMin = double.MaxValue;
            double yMax = double.MinValue;
            foreach (SessionDataInformation nsdi in newSessionInformationList)
            {
                if (nsdi.StartIndex == -1 && nsdi.EndIndex == -1)
                {
                    // Clear data
                    isClearing = true;
                    ptsSeries[nsdi.SessionNumber].Color = System.Drawing.Color.FromArgb(nsdi.Colour.A, nsdi.Colour.R, nsdi.Colour.G, nsdi.Colour.B);
                }
                else
                {
                    if (nsdi.FileInfo == null)
                    {
                        ptsSeries[nsdi.SessionNumber].Clear();
                    }
                    else
                    {
                        // Needs more than two samples and a valid run slot. Acceleration is read
                        // only when both arrays hold one value per logged line, so every index in
                        // StartIndex..EndIndex can be read.
                        if (nsdi.EndIndex > nsdi.StartIndex + 1 && nsdi.SessionNumber < this.ptsSeries.Length)
                        {
                            ptsSeries[nsdi.SessionNumber].Clear();
                            ptsSeries[nsdi.SessionNumber].Color = System.Drawing.Color.FromArgb(nsdi.Colour.A, nsdi.Colour.R, nsdi.Colour.G, nsdi.Colour.B);
                            int entries = nsdi.EndIndex - nsdi.StartIndex + 1;
                            double[] latAcc = new double[entries];
                            double[] lonAcc = new double[entries];

                            CalculatedData calcData = nsdi.FileInfo.Data.CalculatedData;
                            if (calcData.LateralAcceleration != null &&
                                calcData.LateralAcceleration.Count == nsdi.FileInfo.Data.Details.LineCount
                                && calcData.LongitudinalAcceleration != null
                                && calcData.LongitudinalAcceleration.Count == nsdi.FileInfo.Data.Details.LineCount)
                            {
                                int counter = 0;
                                for (int i = nsdi.StartIndex; i <= nsdi.EndIndex; i++)
                                {
                                    double tempLatAcc = (double)calcData.LateralAcceleration[i] * multiplier;
                                    if (tempLatAcc < xMin)
                                    {
                                        xMin = tempLatAcc;
                                    }

                                    if (tempLatAcc > xMax)
                                    {
                                        xMax = tempLatAcc;
                                    }

                                    latAcc[counter] = tempLatAcc;
                                    double tempLonAcc = (double)calcData.LongitudinalAcceleration[i] * multiplier;
                                    if (tempLonAcc < yMin)
                                    {
                                        yMin = tempLonAcc;
                                    }

                                    if (tempLonAcc > yMax)
                                    {
                                        yMax = tempLonAcc;
                                    }

                                    lonAcc[counter] = tempLonAcc;
                                    counter++;
                                }
                            }

                            ptsSeries[nsdi.SessionNumber].Add(latAcc, lonAcc);
                        }
                    }
                }
            }

            // Turning off X ordering makes TeeChart keep the points in recorded order instead of
            // treating them as sorted by lateral acceleration.
            foreach (Series seriesItem in this.chart.Series)
            {
                seriesItem.XValues.Order = ValueListOrder.None;
            }

            // Uses the larger of the two symmetric spans. Example: X from -1.2 to 0.9 and Y from
            // -1.0 to 0.8 give spans of 2.4 and 2.0, so maxSpan is 2.4 and the zoom limits are
            // 0.12 and 9.6.
            double xMaxSpan = 2 * Math.Max(Math.Abs(xMin), Math.Abs(xMax));
            double yMaxSpan = 2 * Math.Max(Math.Abs(yMin), Math.Abs(yMax));
            double maxSpan = Math.Max(xMaxSpan, yMaxSpan);
            this.SetZoomLimits(0.05 * maxSpan, 4 * maxSpan);

            if (isClearing == false)
            {
                this.SquareChart(true);
            }
        }
        #endregion

        #region General Graph Methods
        /// <summary>
        /// Track mode only; in other modes trackOutlineSeries is never created.
        /// </summary>
        internal void RemoveTrackOutline()
        {
            this.trackOutlineSeries.Clear();
        }

        /// <summary>
        /// Resets the graph when no runs are displayed
        /// </summary>
        public void NoRunsDisplaying()
        {
            // Hides the channel axes for empty slots and collapses the X range, whole range and
            // all Y axes to 0..0. It then sets the cursor to 0 through the property, so the usual
            // clamping and notification run.
            this.ConfigureYAxes();

            this.SetXAxisMinMax(0, 0, true);
            this.chart.Axes.Left.SetMinMax(0, 0);

            foreach (Steema.TeeChart.Axis axis in this.chart.Axes.Custom)
            {
                axis.SetMinMax(0, 0);
            }

            this.CursorXValue = 0;
        }

        /// <summary>
        /// Determines mouse zoom mode both
        /// </summary>
        internal void SetMouseZoomBoth()
        {
            // Reads the user setting each time it is called, so callers can apply a changed
            // preference.
            this.chart.Zoom.Direction = this.appSettings.MouseZoomBoth ?
                                        Steema.TeeChart.ZoomDirections.Both :
                                        Steema.TeeChart.ZoomDirections.Horizontal;
        }

        /// <summary>
        /// clip graph data to prevent overlapping on axes
        /// </summary>
        private void GraphControl_BeforeDrawValues(object sender, Graphics3D g)
        {
            // Clips drawing to the pixel start and end positions of the line's own axes, so a
            // trace cannot spill outside its channel band onto neighbouring bands.
            Series s;
            if ((s = sender as Series) != null)
            {
                int left = s.GetHorizAxis.IStartPos;
                int width = s.GetHorizAxis.IEndPos;
                int top = s.GetVertAxis.IStartPos;
                int height = s.GetVertAxis.IEndPos;
                chart.Graphics3D.ClipRectangle(left, top, width, height);
            }
        }

        /// <summary>
        /// remove clip limits to prevent problems with axes, legend, etc.
        /// </summary>
        private void GraphControl_AfterDrawValues(object sender, Graphics3D g)
        {
            // Clears the clip after each line so axes, titles and other elements draw over the
            // full chart.
            chart.Graphics3D.ClearClipRegions();
        }

        /// <summary>
        /// Cursor change event to set the cursor position and refresh the whole chart
        /// </summary>
        private void Cursor_Change(object sender, CursorChangeEventArgs e)
        {
            // Dragging past the left edge clamps to 0. The value is forwarded only when someone
            // listens to CursorMoved and the first channel axis has a positive maximum. It is also
            // skipped while CursorXValue is itself assigning the cursor, which breaks the loop
            // between the two.
            if (e.XValue < 0)
            {
                e.XValue = 0;
            }

            if (CursorMoved != null && this.chart.Axes.Custom[0].Maximum > 0)
            {
                if (settingCursorXValue == false)
                {
                    CursorXValue = this.ConvertXPositionToStandardUnits(e.XValue);
                }
            }
        }

        /// <summary>
        /// XAxis range has changed, send the info on if required (only if the limits have changed)
        /// </summary>
        /// <param name="forceUpdate">Whether to force an update on the project object</param>
        /// <param name="scrolled">Used to stop the centring of the axes when we've zoomed in</param>
        public void LimitsChanged(bool forceUpdate = true, bool scrolled = false)
        {
            // Runs only while limitsHaveChanged is set, and clears it afterwards. In graph mode it
            // pulls the view inside the whole range, moves an off-screen cursor to the left edge
            // and raises GraphLimitsChanged. In the other modes it re-squares the view unless the
            // user is scrolling.
            if (!this.limitsHaveChanged)
            {
                return;
            }

            if (this.chartType == ChartTypes.Graph)
            {
                this.CheckExtents(CheckExtentsActions.ZoomExtents, true);
                this.CheckExtents(CheckExtentsActions.CursorPosition, true, true);
                this.GraphLimitsChanged?.Invoke(this, new GraphLimitsEventArgs(this.XAxisMinimum, this.XAxisMaximum, forceUpdate));
            }
            else if (!scrolled)
            {   // Track or GPlot mode only
                // Centre chart only if we're not scrolling
                double middle = 0.5 * (chart.Axes.Bottom.Minimum + chart.Axes.Bottom.Maximum);
                double range = chart.Axes.Bottom.Maximum - chart.Axes.Bottom.Minimum;
                if (Math.Abs(middle) < 0.05 * range || this.chartType != ChartTypes.None)
                {
                    this.SquareChart(false);
                }
            }

            this.limitsHaveChanged = false;

            // This does nothing if the channel has no offset, so we can call it anyway
            this.OffsetDeltaTChannel();
        }        

        /// <summary>
        /// Sets the axis to square
        /// </summary>
        /// <param name="full">Whether to search through all channels for max/min (like when a channel has been added/deleted), or just use the graph axis</param>
        private void SquareChart(bool full)
        {
            // Makes X and Y cover equal spans so the track or G-plot keeps a 1:1 aspect. With full
            // set, the bounds come from all non-empty run series, plus the outline in track mode.
            // Otherwise the current axis limits are used.
            Melmevo.Maths.Point min = default(Melmevo.Maths.Point);
            Melmevo.Maths.Point max = default(Melmevo.Maths.Point);

            // Range checking for graph
            if (full)
            {
                bool done = false;
                // If no run series holds points, min and max stay at their zero defaults, unless
                // the outline below provides bounds.
                Series[] series = (chartType == ChartTypes.Track ? trackSeries : ptsSeries);

                foreach (Series s in series)
                {
                    if (s.Count > 0)
                    {
                        if (!done)
                        {
                            min = new Melmevo.Maths.Point(double.MaxValue, double.MaxValue);
                            max = new Melmevo.Maths.Point(double.MinValue, double.MinValue);
                            done = true;
                        }

                        if (s.MinXValue() < min.X)
                        {
                            min.X = s.MinXValue();
                        }

                        if (s.MinYValue() < min.Y)
                        {
                            min.Y = s.MinYValue();
                        }

                        if (s.MaxXValue() > max.X)
                        {
                            max.X = s.MaxXValue();
                        }

                        if (s.MaxYValue() > max.Y)
                        {
                            max.Y = s.MaxYValue();
                        }
                    }
                }

                // GPS Track checking - check the track line too
                if (chartType == ChartTypes.Track)
                {
                    if (trackOutlineSeries.Count > 0)
                    {
                        // When no run series had points, the !done test makes the outline's bounds
                        // the starting bounds instead of comparing them against zeros.
                        if (trackOutlineSeries.MinXValue() < min.X || !done)
                        {
                            min.X = trackOutlineSeries.MinXValue();
                        }

                        if (trackOutlineSeries.MaxXValue() > max.X || !done)
                        {
                            max.X = trackOutlineSeries.MaxXValue();
                        }

                        if (trackOutlineSeries.MinYValue() < min.Y || !done)
                        {
                            min.Y = trackOutlineSeries.MinYValue();
                        }

                        if (trackOutlineSeries.MaxYValue() > max.Y || !done)
                        {
                            max.Y = trackOutlineSeries.MaxYValue();
                        }
                    }
                }
            }
            else
            {
                min.X = this.chart.Axes.Bottom.Minimum;
                min.Y = this.chart.Axes.Left.Minimum;
                max.X = this.chart.Axes.Bottom.Maximum;
                max.Y = this.chart.Axes.Left.Maximum;
            }

            // Enforce limits for the GPlot (can't have a G-plot that isn't a circle)
            if (this.chartType == ChartTypes.GPlot)
            {
                // GPlot bounds are made symmetric about zero on each axis, so the origin stays in
                // the centre.
                if (Maths.Compare(Math.Abs(max.X), Math.Abs(min.X), 1e-11) == ValueIs.Greater)
                {
                    max.X = Math.Abs(min.X);
                }

                min.X = -max.X;
                if (Maths.Compare(Math.Abs(max.Y), Math.Abs(min.Y), 1e-11) == ValueIs.Greater)
                {
                    max.Y = Math.Abs(min.Y);
                }

                min.Y = -max.Y;
            }

            double spanX = (max.X - min.X);
            double spanY = (max.Y - min.Y);
            // The smaller span is padded equally on both sides. Example: X -100..300 (span 400)
            // and Y 0..200 (span 200) pad Y by 100 each side to give -100..300.
            if (Maths.Compare(spanX, spanY, 1e-11) != ValueIs.Equal)
            {
                if (spanX > spanY)
                {
                    spanX -= spanY;
                    spanX /= 2;
                    min.Y = min.Y - spanX;
                    max.Y = max.Y + spanX;
                }
                else
                {
                    spanX = spanY - spanX;
                    spanX /= 2;
                    min.X = min.X - spanX;
                    max.X = max.X + spanX;
                }
            }
            
            // Set all that good stuff
            this.chart.Axes.Left.SetMinMax(min.Y, max.Y);
            // min.X and max.X are converted to standard units because SetXAxisMinMax converts back
            // to chart units; outside graph mode both conversions leave the values unchanged.
            this.SetXAxisMinMax(ConvertXPositionToStandardUnits(min.X), ConvertXPositionToStandardUnits(max.X));
            this.SyncXAxisLimitsWithChart();
        }

        /// <summary>
        /// When we've been given new data we want to make the offset component based off when the user has scrolled to.
        /// </summary>
        private void OffsetDeltaTChannel()
        {
            // Find out whether we've got a delta t channel to display
            int index = -1;
            // Finds the slot showing the ΔT by lat/long channel. For each run, it subtracts from
            // all Y values the value at the first point right of the view's left edge, so the
            // trace reads 0 there. Example: 1.2, 1.5, 1.9 with the second point first visible
            // become -0.3, 0, 0.4. Repeating the call with the same view subtracts 0.
            for (int j = 0; j < this.displayedChannels.Length; j++)
            {
                if (this.displayedChannels[j] == deltaTByLatLong)
                {
                    index = j;
                    break;
                }
            }

            // If delta t channel is there, we need to work out what typical offset the user wants to display
            if (index != -1)
            {
                foreach (GraphRun run in this.graphRuns)
                {
                    var deltaTSeries = run.Channels[index];
                    double offset = 0;
                    for (int k = 0; k < deltaTSeries.XValues.Count; k++)
                    {
                        if (deltaTSeries.XValues[k] > chart.Axes.Bottom.Minimum)
                        {
                            offset = deltaTSeries.YValues[k];
                            break;
                        }
                    }

                    for (int k = 0; k < deltaTSeries.YValues.Count; k++)
                    {
                        deltaTSeries.YValues[k] -= offset;
                    }

                    // The Y range is recomputed after each run is shifted, without pushing a
                    // progress status, so the axis fits the re-zeroed values.
                    this.ConfigureYAxesRange(false);
                }

                this.chart.Invalidate();
                this.CursorMoved?.Invoke(this, new CursorMovedEventArgs(cursorXValue, false));
            }
        }

        /// <summary>
        /// Checks extents to make sure the graph limits are not exceeded
        /// </summary>
        /// <param name="action">Type of action</param>
        /// <param name="updateValue">Whether to update the value</param>
        /// <param name="moveToRangeStart">Used to check whether we should centre on graph start or XAxisMaximum when setting X position outside start/end</param>
        /// <returns>Whether the then given limit is valid</returns>
        private bool CheckExtents(CheckExtentsActions action, bool updateValue, bool moveToRangeStart = false)
        {
            // Only graph mode is checked; other modes always return true. ZoomExtents keeps the
            // view's span and shifts the window back inside the whole range before clamping.
            // CursorPosition returns false when the cursor is outside the view and, if updateValue
            // is set, moves it to an edge.
            bool cursorInRange = true;
            if (this.chartType == ChartTypes.Graph)
            {
                bool noSpace = false;
                switch (action)
                {
                    case CheckExtentsActions.ZoomExtents:
                        if (this.limitsHaveChanged == true)
                        {
                            double span = this.XAxisMaximum - this.XAxisMinimum;
                            double positionMinimum = this.XAxisMinimum;
                            double positionMaximum = this.XAxisMaximum;

                            if (updateValue)
                            {
                                positionMinimum = this.XAxisMinimum;
                                positionMaximum = this.XAxisMaximum;

                                // Example with a whole range of 0..1000: a view of 950..1050 (span
                                // 100) shifts to 900..1000, and a view of -30..70 first gets its
                                // maximum set to 100, then its minimum clamped to 0, giving
                                // 0..100.
                                if (positionMaximum > this.xAxisAbsoluteMaximum)
                                {    // More than max
                                    positionMinimum = this.xAxisAbsoluteMaximum - span;
                                }

                                if (positionMinimum < this.xAxisAbsoluteMinimum)
                                {    // Less than min
                                    positionMaximum = this.xAxisAbsoluteMinimum + span;
                                }
                            }

                            if (positionMinimum < this.xAxisAbsoluteMinimum)
                            {
                                positionMinimum = this.xAxisAbsoluteMinimum;
                            }

                            if (positionMaximum > this.xAxisAbsoluteMaximum)
                            {
                                positionMaximum = this.xAxisAbsoluteMaximum;
                            }

                            this.SetXAxisMinMax(positionMinimum, positionMaximum);
                            this.SyncXAxisLimitsWithChart();
                        }

                        break;

                    case CheckExtentsActions.CursorPosition:
                        double position = 0;
                        if (this.CursorXValue < this.XAxisMinimum)
                        {
                            noSpace = true;
                            position = this.XAxisMinimum;
                            cursorInRange = false;
                        }

                        // Past the right edge, the cursor goes to the left edge when
                        // moveToRangeStart is set, as LimitsChanged requests, and otherwise to the
                        // right edge.
                        if (this.CursorXValue > this.XAxisMaximum)
                        {
                            noSpace = true;
                            position = moveToRangeStart ? this.XAxisMinimum : this.XAxisMaximum;
                            cursorInRange = false;
                        }

                        if (!noSpace)
                        {
                            // Show moved cursor
                            this.cursor.Active = true;
                        }
                        else
                        {
                            // Move cursor first
                            this.cursor.Active = updateValue;

                            // Playback is asked to stop when the cursor has reached the end.
                            // Scrubbing is turned off for the nested set so the setter's
                            // equal-value check cannot skip it. The recursion ends because the new
                            // position is inside the view.
                            if (updateValue)
                            {
                                if (this.CursorXValue >= this.XAxisMaximum && appSettings.IsPlaying && this.StopPlaybackRequested != null)
                                {
                                    StopPlaybackRequested(this, EventArgs.Empty);
                                }

                                var oldScrubbing = scrubbing;
                                scrubbing = false;
                                this.CursorXValue = position;
                                scrubbing = oldScrubbing;
                            }
                        }

                        break;

                    case CheckExtentsActions.Ignore:
                        // Do nothing
                        break;
                }
            }

            return cursorInRange;
        }

        /// <summary>
        /// Trigger graph limit changed event on chart zoomed motion
        /// </summary>
        /// <param name="sender"> Indicates the source of method invocation </param>
        /// <param name="e"> Nothing passed in, removed EventArgs type </param>
        private void Chart_Zoomed(object sender, EventArgs e)
        {
            Chart_ZoomedOrScrolled(false);
        }

        /// <summary>
        /// Trigger graph limit changed event on chart scrolled motion
        /// </summary>
        /// <param name="sender"> Indicates the source of method invocation </param>
        /// <param name="e"> Nothing passed in, removed EventArgs type </param>
        private void Chart_Scrolled(object sender, EventArgs e)
        {
            Chart_ZoomedOrScrolled(true);
        }

        /// <summary>
        /// Trigger graph limit changed event on flag indicated by specific event
        /// </summary>
        /// <param name="scrolled"> Whether chart zoom is done through scrolling </param>
        private void Chart_ZoomedOrScrolled(bool scrolled)
        {
            // In Track and GPlot mode, a view narrower than zoomInLimit or wider than zoomOutLimit
            // is replaced by a window of exactly that limit on both axes, centred where the view
            // was. Example: with a limit of 0.2, an X view of 10..10.1 becomes 9.95..10.15.
            if (this.chartType != ChartTypes.Graph)
            {
                double width = this.chart.Axes.Bottom.Maximum - this.chart.Axes.Bottom.Minimum;
                if (width < this.zoomInLimit)
                {
                    double left = this.chart.Axes.Bottom.Minimum + 0.5 * width - 0.5 * (double)this.zoomInLimit;
                    double right = left + (double)this.zoomInLimit;
                    this.chart.Axes.Bottom.SetMinMax(left, right);

                    double height = this.chart.Axes.Left.Maximum - this.chart.Axes.Left.Minimum;
                    double bottom = this.chart.Axes.Left.Minimum + 0.5 * height - 0.5 * (double)this.zoomInLimit;
                    double top = bottom + (double)this.zoomInLimit;
                    this.chart.Axes.Left.SetMinMax(bottom, top);
                }
                else if (width > this.zoomOutLimit)
                {
                    double left = this.chart.Axes.Bottom.Minimum + 0.5 * width - 0.5 * (double)this.zoomOutLimit;
                    double right = left + (double)this.zoomOutLimit;
                    this.chart.Axes.Bottom.SetMinMax(left, right);

                    double height = this.chart.Axes.Left.Maximum - this.chart.Axes.Left.Minimum;
                    double bottom = this.chart.Axes.Left.Minimum + 0.5 * height - 0.5 * (double)this.zoomOutLimit;
                    double top = bottom + (double)this.zoomOutLimit;
                    this.chart.Axes.Left.SetMinMax(bottom, top);
                }
            }

            this.SyncXAxisLimitsWithChart();

            // Clearing moveCursor means the mouse-up that ends a zoom or pan drag does not also
            // move the graph cursor.
            this.moveCursor = false;
            this.limitsHaveChanged = true;
            this.LimitsChanged(true, scrolled);
        }

        /// <summary>
        /// Trigger graph limit changed event on chart undoneZoom motion
        /// </summary>
        /// <param name="sender"> Indicates the source of method invocation </param>
        /// <param name="e"> Nothing passed in, removed EventArgs type </param>
        private void Chart_UndoneZoom(object sender, EventArgs e)
        {
            // In graph mode, the saved Y ranges and the full X range are restored first; the zoom
            // handling that follows then clamps and notifies as usual.
            if (this.chartType == ChartTypes.Graph)
            {
                this.ZoomOutAllAxes();
            }

            // Everything else is the same
            this.Chart_Zoomed(sender, e);
        }

        /// <summary>
        /// Zoom chart either in, out or full instance at a specified modifier key combination
        /// </summary>
        /// <param name="zoomDirection">Specified zoom direction</param>
        /// <param name="modifiers">Which modifier key is pressed - useful when zooming in</param>
        public void ChartZoom(ChartZoomDirections zoomDirection, ModifierKeys modifiers)
        {
            // A step in is 104%, or 110% with Shift, and a step out uses the reciprocal (about
            // 96.15% or 90.91%), so one step in followed by one step out restores the span. Full
            // undoes the zoom instead.
            double zoomFactor = 0;
            switch (zoomDirection)
            {
                case ChartZoomDirections.In:
                    zoomFactor = modifiers == ModifierKeys.Shift ? 110 : 104;
                    break;
                case ChartZoomDirections.Out:
                    zoomFactor = modifiers == ModifierKeys.Shift ? ((100.0 / 110.0) * 100.0) : ((100.0 / 104.0) * 100.0);
                    break;
                default:
                    this.chart.Zoom.Undo();
                    break;
            }

            // Track and GPlot refuse a step once the current width is already past the limit in
            // that direction. The check happens before zooming, so a single step may still cross
            // the limit.
            if (this.chartType != ChartTypes.Graph)
            {
                double width = this.chart.Axes.Bottom.Maximum - this.chart.Axes.Bottom.Minimum;
                if ((zoomDirection == ChartZoomDirections.In && width < this.zoomInLimit)
                     || (zoomDirection == ChartZoomDirections.Out && width > this.zoomOutLimit))
                {
                    return;
                }
            }

            if (zoomDirection != ChartZoomDirections.Full)
            {
                this.chart.Zoom.ZoomPercent(zoomFactor);
            }

            if (this.chartType == ChartTypes.Graph)
            {
                this.CheckExtents(CheckExtentsActions.ZoomExtents, true);
            }

            this.limitsHaveChanged = true;

            // Only reset the ticks if we're not full zoom - it means our zoom timer can say, zoom now
            // This means that the user can hold the zoom keys down and be responsive.
            if (new TimeSpan(DateTime.Now.Ticks - oldTimeStamp) > new TimeSpan(TimeSpan.TicksPerSecond/5))
            {
                if (zoomDirection != ChartZoomDirections.Full)
                {
                    this.LimitsChanged(true);
                }

                oldTimeStamp = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// Reset Axis MIn and Max values to when they were drawn.
        /// This is used when zooming out of a graph, or using the home/end keys.
        /// </summary>
        private void ZoomOutAllAxes()
        {
            // Restore the original Y axes
            for (int i = 0; i < maxChannels; i++)
            {
                this.chart.Axes.Custom[i].SetMinMax(this.axesMin[i], this.axesMax[i]);
            }

            // Autoscale X Axes
            double maximum = double.MinValue;
            double minimum = double.MaxValue;
            foreach (var run in this.graphRuns)
            {
                foreach (Series series in run.Channels)
                {
                    if (series.XValues.Maximum > maximum)
                    {
                        maximum = series.XValues.Maximum;
                    }

                    if (series.XValues.Minimum < minimum)
                    {
                        minimum = series.XValues.Minimum;
                    }
                }
            }

            if (minimum != double.MaxValue && maximum != double.MinValue && minimum != maximum)
            {
                this.SetXAxisMinMax(this.ConvertXPositionToStandardUnits(minimum), this.ConvertXPositionToStandardUnits(maximum), true);
            }
        }
        
        /// <summary>
        /// Set chart zoom limits in the current units (could be distance or time)
        /// </summary>
        private void SetZoomLimits(double minXAxisWidth, double maxXAxisWidth)
        {
            // Stored in chart units; Chart_ZoomedOrScrolled and ChartZoom compare them with the
            // bottom axis width.
            this.zoomInLimit = minXAxisWidth;
            this.zoomOutLimit = maxXAxisWidth;
        }

        /// <summary>
        /// Align heights of labels on vertical axes
        /// </summary>
        /// <param name="sender">The object that triggered the event</param>
        private void Chart_BeforeDraw(object sender, Graphics3D g)
        {
            // Defers Bodge until after the current draw and layout, at Loaded priority, because
            // the axis rectangles it reads are only valid once layout is done.
            this.Dispatcher.BeginInvoke(new System.Action(this.Bodge), System.Windows.Threading.DispatcherPriority.Loaded); // Run this after the load is loaded
        }

        private void Bodge()
        {
            // BeforeDraw is unhooked while the layout is changed, so this method's own changes do
            // not schedule another run, and is re-hooked afterwards. Graph mode places each title
            // 5 px below the top of its channel axis; Track and GPlot make the chart square using
            // its smaller side.
            if (chart.Enabled)
            {
                this.chart.SuspendLayout();
                chart.BeforeDraw -= new PaintChartEventHandler(this.Chart_BeforeDraw);
                if (this.chartType == ChartTypes.Graph)
                {
                    for (int i = 0; i < this.titles.Length; i++)
                    {
                        titles[i].Top = 5 + chart.Axes.Custom[i].AxisRect().Top;  // X units from the top of the axis
                    }
                }
                else if (this.chartType == ChartTypes.GPlot || this.chartType == ChartTypes.Track)
                {
                    var actualSize = chart.Width < chart.Height ? chart.Width : chart.Height;
                    chart.Width = actualSize;
                    chart.Height = actualSize;
                }

                chart.BeforeDraw += new PaintChartEventHandler(this.Chart_BeforeDraw);
                this.chart.ResumeLayout();
            }
        }
        #endregion

        #region Splits Visualisation Methods
        /// <summary>
        /// Only track mode has a split series; other modes do nothing.
        /// </summary>
        internal void ClearSplits()
        {
            switch (this.chartType)
            {
                case ChartTypes.Track:
                    this.splitSeries.Clear();
                    break;
            }
        }

        /// <summary>
        /// Display splits ony track
        /// </summary>
        internal void ShowSplits()
        {
            // Draws nothing until BasePoint.Calculated is true. Each split is projected like a
            // track point and coloured lime for fastest, red for slowest and blue for any other
            // type. The current unit is recorded so later unit changes rescale the markers.
            if (BasePoint.Calculated)
            {
                ClearSplits();
                if (this.applicationFileData.Splits.Count > 0)
                {
                    Melmevo.Maths.Point? splitPoint;
                    DistanceUnit unit = ((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).DistanceUnits;
                    for (int j = 0; j < this.applicationFileData.Splits.Count; j++)
                    {
                        splitPoint = Helper.GetLatLongPoint(this.applicationFileData.Splits[j].LatitudeMinutes, this.applicationFileData.Splits[j].LongitudeMinutes, unit);
                        if (splitPoint != null)
                        {
                            switch (this.applicationFileData.Splits[j].Type)
                            {
                                case SplitType.Fastest:
                                case SplitType.FastestManual:
                                    this.splitSeries.Add(splitPoint.Value.X, splitPoint.Value.Y, System.Drawing.Color.Lime);
                                    break;
                                case SplitType.Slowest:
                                case SplitType.SlowestManual:
                                    this.splitSeries.Add(splitPoint.Value.X, splitPoint.Value.Y, System.Drawing.Color.Red);
                                    break;
                                default:
                                    this.splitSeries.Add(splitPoint.Value.X, splitPoint.Value.Y, System.Drawing.Color.Blue);
                                    break;
                            }
                        }
                    }

                    this.trackDistanceUnits = appSettings.DistanceUnits;
                }
            }
        }
        #endregion

        #region Keyboard and Mouse Events
        /// <summary>
        /// Method to implement all things keyboard
        /// </summary>
        /// <param name="e">The current key to check</param>
        public void CheckKeyPressed(ref KeyEventArgs e)
        {
            // A first press is always handled; auto-repeats are handled at most every 0.2 s.
            // Navigation keys scroll in every mode except GPlot, and +/- zoom in every mode.
            // Space, S, M, D and C go to ManageSplits but leave Handled false, so the key still
            // reaches other handlers.
            if (!e.IsRepeat || new TimeSpan(DateTime.Now.Ticks - oldTimeStamp) > new TimeSpan(TimeSpan.TicksPerSecond/5))
            {
                object direction = null;
                e.Handled = true;

                if (e.Key == Key.Home)
                {
                    direction = ChartScrollDirections.Home;
                }
                else if (e.Key == Key.End)
                {
                    direction = ChartScrollDirections.End;
                }
                else if (e.Key == Key.Up || e.SystemKey == Key.Up)
                {
                    direction = ChartScrollDirections.Up;
                }
                else if (e.Key == Key.Down || e.SystemKey == Key.Down)
                {
                    direction = ChartScrollDirections.Down;
                }
                else if (e.Key == Key.Left || e.SystemKey == Key.Left)
                {
                    direction = ChartScrollDirections.Left;
                }
                else if (e.Key == Key.Right || e.SystemKey == Key.Right)
                {
                    direction = ChartScrollDirections.Right;
                }
                else if (e.Key == Key.PageUp || e.SystemKey == Key.PageUp)
                {
                    direction = ChartScrollDirections.PageUp;
                }
                else if (e.Key == Key.PageDown || e.SystemKey == Key.PageDown)
                {
                    direction = ChartScrollDirections.PageDown;
                }
                else if (e.Key == Key.Add)
                {
                    direction = ChartZoomDirections.In;
                }
                else if (e.Key == Key.Subtract)
                {
                    direction = ChartZoomDirections.Out;
                }
                else
                {
                    e.Handled = false;
                }

                if (direction != null)
                {
                    if (direction is ChartScrollDirections)
                    {
                        if (this.chartType != ChartTypes.GPlot)
                        {
                            this.ChartScroll((ChartScrollDirections)direction, e.KeyboardDevice.Modifiers);
                        }                        
                    }
                    else
                    {
                        this.ChartZoom((ChartZoomDirections)direction, e.KeyboardDevice.Modifiers);
                    }
                }
                else
                {
                    // Basic key handling for graph splits
                    if (e.Key == Key.Space || e.Key == Key.S || e.Key == Key.M || e.Key == Key.D || e.Key == Key.C)
                    {
                        this.ManageSplits(e); // Create, Move and Delete Splits
                    }
                }

                this.oldTimeStamp = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// Manages splits in the track visualisation.
        /// Toggles split at the current cursor location.
        /// </summary>
        /// <param name="e">The current key to check</param>
        private void ManageSplits(KeyEventArgs e)
        {
            // Space moves the fastest split, or the slowest with Shift. S creates, M moves and D
            // deletes a manual split, and C or R renames one. The split position sent with the
            // event is the cursor in standard units.
            SplitActions? action = null;
            SplitType? type = null;
            switch (e.Key)
            {
                case Key.Space:
                    action = SplitActions.Move;
                    if ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        type = SplitType.Slowest;
                    }
                    else
                    {
                        type = SplitType.Fastest;
                    }

                    break;
                case Key.S:
                    action = SplitActions.Create;
                    type = SplitType.Manual;
                    break;
                case Key.M:
                    action = SplitActions.Move;
                    type = SplitType.Manual;
                    break;
                case Key.D:
                    action = SplitActions.Delete;
                    type = SplitType.Manual;
                    break;
                case Key.C:
                case Key.R:
                    action = SplitActions.Rename;
                    type = SplitType.Manual;
                    break;
            }

            this.SplitsChanged?.Invoke(this, new SplitActionEventArgs(action.Value, type.Value, this.CursorXValue, null));
        }

        /// <summary>
        /// When centring is off, or the datum lap index has no cursor point, the full-extent view
        /// is restored once and the method returns. Otherwise both axes are shifted so the marker
        /// sits in the middle at the same zoom. Example: an X axis of 0..100 with the marker at 70
        /// becomes 20..120.
        /// </summary>
        public void CentreOnCursor(int datumLapIndex)
        {
            if (!this.CentreOnVehicle || datumLapIndex < 0 || CursorXYValue == null || CursorXYValue.GetLowerBound(0) < 0 || CursorXYValue.GetUpperBound(0) < datumLapIndex || !this.CursorXYValue[datumLapIndex].HasValue)
            {
                // Centre on graph again
                if (this.hasCentred)
                {
                    this.SquareChart(true);
                    this.hasCentred = false;
                }

                return;
            }

            if (!this.hasCentred)
            {
                this.hasCentred = true;
            }

            Melmevo.Maths.Point location = CursorXYValue[datumLapIndex].Value;
            double xCentre = ((this.chart.Axes.Bottom.Maximum - this.chart.Axes.Bottom.Minimum) / 2) + this.chart.Axes.Bottom.Minimum;
            double yCentre = ((this.chart.Axes.Left.Maximum - this.chart.Axes.Left.Minimum) / 2) + this.chart.Axes.Left.Minimum;
            double xShift = xCentre - location.X;
            double yShift = yCentre - location.Y;

            this.chart.Axes.Bottom.Minimum -= xShift;
            this.chart.Axes.Bottom.Maximum -= xShift;
            this.SyncXAxisLimitsWithChart();
            this.chart.Axes.Left.SetMinMax(this.chart.Axes.Left.Minimum - yShift, this.chart.Axes.Left.Maximum - yShift);
        }

        /// <summary>
        /// Scroll the chart in various ways, via keystroke
        /// </summary>
        /// <param name="scrollDirection">Scroll direction</param>
        /// <param name="modifiers">Which modifier key is pressed</param>
        public void ChartScroll(ChartScrollDirections scrollDirection, ModifierKeys modifiers)
        {
            // The step is 1% of the view width, multiplied by 10 with Shift and by 5 for page
            // keys, and negated for Left, Down and PageUp. Example: a view of 0..200 steps 2
            // units, and Shift+PageDown steps 100.
            double moveBy = 0.01 * (this.XAxisMaximum - this.XAxisMinimum);
            if ((modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                moveBy = moveBy * 10;
            }

            switch (scrollDirection)
            {
                case ChartScrollDirections.Left:
                case ChartScrollDirections.Down:
                case ChartScrollDirections.PageUp:
                    moveBy = -moveBy;
                    break;
            }

            if (scrollDirection == ChartScrollDirections.PageUp || scrollDirection == ChartScrollDirections.PageDown)
            {
                // Page moves are 5 times larger
                moveBy = moveBy * 5;
            }

            // Control pans the view rather than moving only the cursor. Inside a GraphWindow, a
            // pan left past 0 snaps the view to start at 0 with the same span. Up and Down pan
            // vertically only outside graph mode.
            if ((modifiers & ModifierKeys.Control) == ModifierKeys.Control) // Control drags the graph first
            {
                if (this.XAxisMinimum + moveBy < 0 && this.Parent is GraphWindow)
                {
                    // Clip at the left edge of graph window - only applies to graph, otherwise we're re-scaling and we want the track to update
                    this.SetXAxisMinMax(0, this.XAxisMaximum - this.XAxisMinimum);
                }
                else if (scrollDirection == ChartScrollDirections.Left
                          || scrollDirection == ChartScrollDirections.Right
                          || scrollDirection == ChartScrollDirections.PageUp
                          || scrollDirection == ChartScrollDirections.PageDown)
                {
                    this.SetXAxisMinMax(this.XAxisMinimum + moveBy, this.XAxisMaximum + moveBy);
                    this.SyncXAxisLimitsWithChart();
                }
                else if (scrollDirection == ChartScrollDirections.Up || scrollDirection == ChartScrollDirections.Down)
                {
                    if (this.chartType != ChartTypes.Graph)
                    {
                        this.chart.Axes.Left.SetMinMax(this.chart.Axes.Left.Minimum + moveBy, this.chart.Axes.Left.Maximum + moveBy);
                    }
                }

                // In graph mode the cursor moves with the view. A view that starts before the
                // whole range is shifted back, and the cursor is then clamped into the view.
                if (this.chartType == ChartTypes.Graph)
                {
                    // We've been dragging if we've shifted chart, so also move the cursor
                    this.CursorXValue += moveBy;

                    // Don't allow the cursor to go off the screen
                    double diff = this.XAxisMinimum - xAxisAbsoluteMinimum;
                    if (diff < 0)
                    {
                        this.XAxisMinimum = xAxisAbsoluteMinimum;
                        this.XAxisMaximum -= diff;
                    }

                    if (this.CursorXValue < this.XAxisMinimum)
                    {
                        this.CursorXValue = this.XAxisMinimum;
                    }
                    else if (this.CursorXValue > this.XAxisMaximum)
                    {
                        this.CursorXValue = this.XAxisMaximum;
                    }

                    this.limitsHaveChanged = true;
                    this.LimitsChanged(true, false);
                }
            }
            else
            {
                // The vector to move the cursor by
                double newValue = double.NaN;

                // Zoom in and out in track and graph visualisations
                if (this.chartType == ChartTypes.Graph || this.chartType == ChartTypes.Track)
                {
                    // Without Control, Up and Down zoom in Graph and Track mode instead of
                    // scrolling.
                    if (scrollDirection == ChartScrollDirections.Up || scrollDirection == ChartScrollDirections.Down)
                    {
                        if (scrollDirection == ChartScrollDirections.Up)
                        {
                            this.ChartZoom(ChartZoomDirections.In, modifiers);
                        }
                        else
                        {
                            this.ChartZoom(ChartZoomDirections.Out, modifiers);
                        }
                    }
                }

                if (this.chartType == ChartTypes.Graph)
                {
                    // Move to the edge of the graph
                    if (scrollDirection == ChartScrollDirections.Home)
                    {
                        newValue = this.XAxisMinimum;
                    }
                    else if (scrollDirection == ChartScrollDirections.End)
                    {
                        newValue = this.XAxisMaximum;
                    }
                    else
                    {
                        // Hop cursor to next point
                        if ((modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                        {
                            // With Alt, the step becomes a sample count of 1, or 10 with Shift,
                            // keeping its direction, and newValue is taken from a plotted X value
                            // that many samples along. If none is found, the cursor moves by that
                            // count in X units.
                            if (scrollDirection == ChartScrollDirections.Left || scrollDirection == ChartScrollDirections.Right ||
                                                scrollDirection == ChartScrollDirections.PageUp || scrollDirection == ChartScrollDirections.PageDown)
                            {
                                bool forward = !(moveBy < 0);
                                moveBy = ((modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) ? 10 : 1;
                                if (!forward)
                                {
                                    moveBy = -moveBy;
                                }

                                foreach (var channel in this.graphRuns.SelectMany(r => r.Channels))
                                {
                                    // find indices that surround current X value
                                    for (int i = 0; i < channel.XValues.Count; i++)
                                    {
                                        if (Maths.Compare(channel.XValues[i], this.cursor.XValue, 1e-11) != ValueIs.Greater)
                                        {
                                            int j = i + (int)moveBy;
                                            while (j >= 0 && j < channel.XValues.Count && channel.XValues[j] == channel.XValues[i])
                                            {
                                                j += moveBy > 0 ? 1 : -1;
                                            }

                                            if (j >= 0 && j < channel.XValues.Count)
                                            {
                                                newValue = ConvertXPositionToStandardUnits(channel.XValues[j]);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (double.IsNaN(newValue))
                            {
                                newValue = this.CursorXValue + moveBy;
                            }
                        }
                        else
                        {
                            newValue = this.CursorXValue + moveBy;
                        }
                    }

                    // Update newValue 
                    this.CursorXValue = newValue;
                }
                else
                {
                    // Outside graph mode, Left and Right are passed to the owner through
                    // MoveGraphCursor, since only the owner can move the cursor along the track.
                    if (scrollDirection == ChartScrollDirections.Left || scrollDirection == ChartScrollDirections.Right)
                    {
                        if (this.MoveGraphCursor != null)
                        {
                            this.MoveGraphCursor(this, new MoveGraphCursorEventArgs(scrollDirection, modifiers));
                        }
                    }
                }
            }
        }
        #endregion
        #region Print and Export Buttons
        /// <summary>
        /// Brings up a choice box for a printer then prints the graph (without the cursor)
        /// </summary>
        public void Print()
        {
            // The cursor is hidden while printing and shown again afterwards. The page is
            // landscape when the chart is wider than it is tall.
            var chartPrint = new PrintDialog();
            if (chartPrint.ShowDialog() == true)
            {
                if (this.cursor != null)
                {
                    this.cursor.Active = false;
                }

                this.chart.Printer.Landscape = chart.Width > chart.Height;
                this.chart.Printer.PrintDocument.PrinterSettings.PrinterName = chartPrint.PrintQueue.Name;
                this.chart.Printer.Print();
                if (cursor != null)
                {
                    this.cursor.Active = true;
                }
            }
        }

        /// <summary>
        /// Brings up a file dialog then exports the chart to the chosen file
        /// </summary>
        public void Export()
        {
            // The dialog reopens until the chosen file ends in .bmp, .jpg or .gif
            // (case-insensitive) or the user cancels. Any other extension shows a message and the
            // dialog is shown again.
            SaveFileDialog saveExportDialog = new SaveFileDialog
            {
                Filter = (string)Application.Current.Resources["ImageFileFilter"],
                FilterIndex = 0
            };

            string extension = string.Empty;
            List<string> availableExtensions = new List<string>(new string[] { ".bmp", ".jpg", ".gif" });

            while (!availableExtensions.Contains(extension) && saveExportDialog.ShowDialog() == true)
            {
                System.IO.FileInfo saveExportFile = new System.IO.FileInfo(saveExportDialog.FileName);
                ImageExportFormat exportFormat = null;
                extension = saveExportFile.Extension.ToLower();
                switch (extension)
                {
                    case ".bmp":
                        exportFormat = new BitmapFormat(chart.Chart);
                        break;
                    case ".jpg":
                        exportFormat = new JPEGFormat(chart.Chart);
                        break;
                    case ".gif":
                        exportFormat = new GIFFormat(chart.Chart);
                        break;
                    default:
                        MessageBox.Show((string)Application.Current.Resources["FileFormatNotAvailable"]);
                        break;
                }

                if (exportFormat != null)
                {
                    exportFormat.Save(saveExportDialog.FileName);               
                }
            }
        }
        #endregion

        #region Mouse Events
        /// <summary>
        /// If graph has been selected with the mouse, change the cursor position and put it there
        /// </summary>
        /// <param name="sender">Object that triggered the event</param>
        /// <param name="e">Any information as part of the event</param>
        private void Chart_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Mouse event args are based on the TChart's control coordinates.
            if (chartType == ChartTypes.Graph && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Set zoom start axis as -1 on startup
                zoomStartAxis = -1;

                // reset end axis (useful when you accidentally moved the mouse back in-between the box but are previewing over a starting point)
                zoomEndAxis = -1;    

                // Records which channel band the left-button press landed on, the pressed point in
                // bottom-axis and channel-axis values, and the pixel Y, for the single-axis zoom
                // check in Chart_MouseUp.
                for (int i = 0; i < maxChannels; i++)
                {
                    Axis axis = chart.Axes.Custom[i];
                    if (e.Y >= axis.AxisRect().Top && e.Y <= axis.AxisRect().Bottom)
                    {
                        zoomStartAxis = i;
                        zoomStartValue = new Melmevo.Maths.Point(chart.Axes.Bottom.CalcPosPoint(e.X), axis.CalcPosPoint(e.Y));

                        // record the starting point
                        zoomStartYValueInPixels = e.Y;
                        break;
                    }
                }
            }

            this.GraphMouseDown?.Invoke(this, EventArgs.Empty);
            if (chartType == ChartTypes.Graph)
            {
                // A left press starts scrubbing and arms moveCursor. Chart_MouseUp uses both, and
                // a zoom or scroll in between clears moveCursor.
                mouseDown = true;
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    scrubbing = true;
                    this.moveCursor = true;
                }
            }
        }

        /// <summary>
        /// Should be called whenever somewhere on chart you stop holding it down
        /// </summary>
        /// <param name="sender">The object that triggered the MouseUp event</param>
        /// <param name="e">The mouse event arguments: location / button down / modifiers</param>
        private void Chart_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.MouseLeftButtonUpChart?.Invoke(sender, e);

                if (chartType == ChartTypes.Graph)
                {
                    zoomEndAxis = -1;
                    // Find the axis the zoom ends on
                    for (int i = 0; i < maxChannels; i++)
                    {
                        Steema.TeeChart.Axis axis = chart.Axes.Custom[i];
                        if (e.Y >= axis.AxisRect().Top && e.Y <= axis.AxisRect().Bottom)
                        {
                            zoomEndAxis = i;
                            zoomEndValue = new Melmevo.Maths.Point(chart.Axes.Bottom.CalcPosPoint(e.X), axis.CalcPosPoint(e.Y));
                            break;
                        }
                    }

                    // When zooming within a single axis, apply the new vertical range to that axis
                    if (appSettings.MouseZoomBoth
                            && zoomStartAxis != -1
                            && zoomEndAxis != -1
                            && Math.Abs(e.Y - zoomStartYValueInPixels) > chart.Zoom.MinPixels
                            && zoomEndAxis >= zoomStartAxis)
                    {
                        if (zoomEndAxis == zoomStartAxis && zoomEndValue.X > zoomStartValue.X && zoomEndValue.Y < zoomStartValue.Y)
                        {
                            chart.Axes.Custom[zoomStartAxis].SetMinMax(zoomStartValue.Y, zoomEndValue.Y);
                        }
                    }
                }
            }

            // Ensure axis settings are always correct
            this.SyncXAxisLimitsWithChart();

            // mouseDown is false when the button was pressed outside this chart, so only the axis
            // sync above applies.
            if (!this.mouseDown)
            {
                return; // The mouse is up
            }

            this.mouseDown = false;
            // A plain left click, with no zoom or scroll in between, stops playback and puts the
            // cursor at the click, with scrubbing already off so the setter does not skip an equal
            // value.
            if (chartType == ChartTypes.Graph && e.Button == System.Windows.Forms.MouseButtons.Left && this.moveCursor)
            {
                if (appSettings.IsPlaying && this.StopPlaybackRequested != null)
                {
                    StopPlaybackRequested(this, EventArgs.Empty);
                }

                var cursorPositionInGraph = ((TChart)sender).Axes.Bottom.CalcPosPoint(e.Location.X);
                scrubbing = false;
                this.CursorXValue = this.ConvertXPositionToStandardUnits(cursorPositionInGraph);
            }

            // Any scroll or zoom has taken care of anything we need to refresh, we probably have new bounds
            // at this point.
            this.LimitsChanged(true, false);
        }

        /// <summary>
        /// Reset zoom start / end axis when mouse enters the chart
        /// </summary>
        /// <param name="sender">Object that triggered the event</param>
        /// <param name="e">Any information as part of the event</param>
        private void Chart_MouseEnter(object sender, EventArgs e)
        {
            // Leaving or entering the chart resets the zoom axes, so a drag that crossed the chart
            // edge cannot apply a stale single-axis zoom.
            this.MouseEnterChart?.Invoke(sender, e);
            if (chartType == ChartTypes.Graph)
            {
                zoomStartAxis = -1;
                zoomEndAxis = -1;
            }
        }

        /// <summary>
        /// Reset zoom start / end axis when mouse exits the chart
        /// </summary>
        /// <param name="sender">Object that triggered the event</param>
        /// <param name="e">Any information as part of the event</param>
        private void Chart_MouseLeave(object sender, EventArgs e)
        {
            this.MouseLeaveChart?.Invoke(sender, e);
            if (chartType == ChartTypes.Graph)
            {
                zoomStartAxis = -1;
                zoomEndAxis = -1;
            }
        }

        /// <summary>
        /// Manages the zooming of the graph whenever the scroll wheel is moved
        /// </summary>
        /// <param name="sender">Object that triggered the event</param>
        /// <param name="e">Any information as part of the event</param>
        private void Chart_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Each wheel event is one zoom step. A delta larger than 200, more than one standard
            // 120-unit notch, counts as a Shift step. Example: a delta of 240 zooms in by 110%.
            if (this.chart.Bounds.Contains(e.Location))
            {
                ModifierKeys modifier = ModifierKeys.None;
                if (Math.Abs(e.Delta) > 200)
                {
                    modifier = ModifierKeys.Shift;
                }

                if (e.Delta > 0)
                {
                    this.ChartZoom(ChartZoomDirections.In, modifier);
                }
                else
                {
                    this.ChartZoom(ChartZoomDirections.Out, modifier);
                }
            }
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// Flags that Dispose has been called
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Help protect against multiple calls of the Dispose method
        /// </summary>
        /// <param name="disposing">Flags whether disposal in progress</param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the TeeChart tools, series and titles this control created and unhooks the
            // settings handler. The disposedValue flag makes repeated calls do nothing.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Dispose of all disposable objects

                    // Cursors
                    cursor?.Dispose();

                    if (trackPosition != null)
                    {
                        foreach (CursorTool trackPos in trackPosition)
                        {
                            trackPos?.Dispose();
                        }
                    }

                    // Series
                    if (trackSeries != null)
                    {
                        foreach (HorizLine lineSeries in trackSeries)
                        {
                            lineSeries?.Dispose();
                        }
                    }

                    this.trackOutlineSeries?.Dispose();

                    if (ptsSeries != null) // Ptrack and G plot
                    {
                        foreach (Points pts in ptsSeries)
                        {
                            pts?.Dispose();
                        }
                    }

                    this.splitSeries?.Dispose();

                    // Labels
                    if (titles != null)
                    {
                        foreach (Annotation title in titles)
                        {
                            title?.Dispose();
                        }
                    }

                    this.startLine?.Dispose();

                    // Unhook application event
                    appSettings.PropertyChanged -= this.OnApplicationSettingsPropertyChanged;
                }

                // Indicate that the instance has been disposed.
                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Releases the resources used by the control
        /// </summary>
        public void Dispose()
        {
            // Put clean-up code in Dispose(bool disposing) above.
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Actions for checking the graph extents
        /// </summary>
        private enum CheckExtentsActions
        {
            /// <summary>
            /// ZoomExtents clamps the X view to the whole range, CursorPosition keeps the cursor
            /// inside the view, and Ignore makes CheckExtents do nothing.
            /// </summary>
            ZoomExtents,
            CursorPosition,
            Ignore
        }
    }
}
