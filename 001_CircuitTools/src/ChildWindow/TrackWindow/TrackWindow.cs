using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.TrackDatabaseControls;
using Point = Melmevo.Maths.Point;

namespace CircuitTools
{
    /// <summary>
    /// Track map window. A child window around a graph control in track mode: the outline of the circuit, the laps shown
    /// and a marker for each at the cursor.
    /// </summary>
    internal class TrackWindow : ChildWindow, IDisposable
    {
        private readonly GraphControl chartControl = new GraphControl(ChartTypes.Track);
        private readonly StackPanel scalePanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0), Visibility = Visibility.Collapsed };
        private readonly Rectangle scaleBar = new Rectangle { Height = 3, Fill = Brushes.Black, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock scaleText = new TextBlock { Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private bool hasSessionData;

        /// <summary>
        /// A reimplemented event denoting the left mouse button has been released over the track map.
        /// </summary>
        public event EventHandler MouseLeftButtonUpChart;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TrackWindow(Fluent.RibbonTabItem ribbon)
            : base(ribbon)
        {
            Title = (string)Application.Current.Resources["Track"];
            chartControl.DataContext = this;
            // The lambdas close over this window, so the chart's events hold it for as long as the
            // chart lives.
            chartControl.MoveGraphCursor += (s, e) => GraphCursorMoved(e);
            chartControl.MouseLeftButtonUpChart += (s, e) => MouseLeftButtonUpChart?.Invoke(this, EventArgs.Empty);
            // The chart takes focus on hover and whenever the window gets focus, so key presses
            // reach CheckKeyPressed without a click first.
            chartControl.MouseEnterChart += (s, e) => chartControl.chart.Focus();
            // Zoom and scroll both repaint the chart, so the scale is recomputed on every paint
            // and always matches the visible range.
            chartControl.chart.Paint += (s, e) => UpdateScale();
            GotFocus += (s, e) => chartControl.chart.Focus();

            theContent.Children.Add(chartControl);
            ChildContent = chartControl;
            AddWindowButtons();
            // The axis may have no range or pixel width yet; UpdateScale returns early in that
            // case and catches up on the first paint.
            ShowScale(AppSettings.ShowCircuitTrackScale);
            CentreOnVehicle(AppSettings.CentreOnVehicle);

            KeyDown += (sender, e) => chartControl.CheckKeyPressed(ref e);
        }

        private void AddWindowButtons()
        {
            Button zoomIn = CreateButton("zoomIn", "ZoomIn", "GraphWindow");
            ButtonPanel.Children.Add(zoomIn);
            zoomIn.Click += (a, b) => ChartZoom(ChartZoomDirections.In);

            Button zoomOut = CreateButton("zoomOut", "ZoomOut", "GraphWindow");
            ButtonPanel.Children.Add(zoomOut);
            zoomOut.Click += (a, b) => ChartZoom(ChartZoomDirections.Out);

            Button zoomFull = CreateButton("Fullzoom", "ZoomFull", "GraphWindow");
            ButtonPanel.Children.Add(zoomFull);
            zoomFull.Click += (a, b) => ChartZoom(ChartZoomDirections.Full);

            scalePanel.Children.Add(scaleBar);
            scalePanel.Children.Add(scaleText);
            ButtonPanel.Children.Add(scalePanel);
        }

        #region Track functions

        /// <summary>
        /// Draws the outline of the circuit.
        /// </summary>
        /// <param name="circuitOverlay">The circuit's outline file.</param>
        public void TrackMapLoaded(FileData circuitOverlay)
        {
            chartControl.TrackMapLoaded(circuitOverlay);
        }

        /// <summary>
        /// Draws the outline of the chosen database circuit when the database holds one.
        /// </summary>
        /// <param name="circuits">The circuits listed by the track database control.</param>
        /// <param name="country">The country of the chosen circuit.</param>
        /// <param name="circuit">The name of the chosen circuit.</param>
        public void PopulateTrackControl(IEnumerable<Circuit> circuits, string country, string circuit)
        {
            // A circuit missing from the list leaves any outline already drawn untouched.
            if (circuits == null || !circuits.Any(c => c.Country == country && c.Name == circuit))
            {
                return;
            }

            string fileName = TrackUtilities.CircuitFile(country, circuit);
            if (File.Exists(fileName))
            {
                LoadTrackOutline(fileName);
            }
        }

        /// <summary>
        /// Draws the track of a data file as the circuit outline.
        /// </summary>
        /// <param name="fileName">The data file.</param>
        public void LoadTrackOutline(string fileName)
        {
            // A failed load gives null ParsedData and draws nothing, with no message. Drawing goes
            // through the window's dispatcher because the chart belongs to the UI thread.
            MelmevoDataFile.Load(MelmevoDataFile.RequiredChannel.LatLon, MelmevoDataFile.RequiredCalculatedChannel.None, fileName, e =>
            {
                if (e.ParsedData != null)
                {
                    Dispatcher.Invoke(() => TrackMapLoaded(new FileData { Data = e.ParsedData }));
                }
            });
        }

        public void RemoveTrackOutline()
        {
            chartControl.RemoveTrackOutline();
        }

        public void ClearSplits()
        {
            chartControl.ClearSplits();
        }

        /// <summary>
        /// Shows or hides the distance scale of the map.
        /// </summary>
        public void ShowScale(bool show)
        {
            scalePanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            UpdateScale();
        }

        /// <summary>
        /// Keeps the map centred on the datum lap's position at the cursor (the first run's when no lap is the datum), or not.
        /// </summary>
        public void CentreOnVehicle(bool centre)
        {
            chartControl.CentreOnVehicle = centre;
        }

        /// <summary>
        /// Redraws the laps shown and the split markers, e.g. after the units have changed.
        /// </summary>
        public void RefreshChart()
        {
            // hasSessionData is set on the first SessionDataChanged and never cleared. After that,
            // a refresh always redraws, even when no runs are showing.
            if (hasSessionData)
            {
                chartControl.RefreshSession();
                chartControl.ShowSplits();
            }
        }

        /// <summary>
        /// Sets the scale bar to a round length of about a hundred pixels at the map's current zoom.
        /// </summary>
        private void UpdateScale()
        {
            if (scalePanel.Visibility != Visibility.Visible)
            {
                return;
            }

            Steema.TeeChart.Axis axis = chartControl.chart.Axes.Bottom;
            // Math.Max keeps the divisor at least 1 while the axis has no pixel width yet.
            double unitsPerPixel = (axis.Maximum - axis.Minimum) / Math.Max(1, axis.IEndPos - axis.IStartPos);
            // Written as !(x > 0) so that NaN, zero and negative ranges are all rejected, along
            // with infinity.
            if (!(unitsPerPixel > 0) || double.IsInfinity(unitsPerPixel))
            {
                return;
            }

            // The largest round length whose bar fits in 100 pixels. Example: 0.37 units per pixel
            // gives 37 units. That makes a base of 10; 10×5 = 50 is too long, 10×2 = 20 fits, so
            // the bar is 20 long and about 54 pixels wide.
            double length = Math.Pow(10, Math.Floor(Math.Log10(100 * unitsPerPixel)));
            // Trying 5 before 2 picks the largest of 1, 2 and 5 times the power of ten. The bar is
            // therefore always between 40 and 100 pixels wide.
            foreach (double step in new double[] { 5, 2 })
            {
                if (length * step <= 100 * unitsPerPixel)
                {
                    length *= step;
                    break;
                }
            }

            scaleBar.Width = length / unitsPerPixel;
            // The label uses AppSettings.DistanceUnits, the same units the cursor positions are
            // converted into.
            scaleText.Text = length + " " + AppSettings.DistanceUnits.LocalisedString();
        }

        #endregion

        #region Chart functions

        public void ChartZoom(ChartZoomDirections direction)
        {
            chartControl.ChartZoom(direction, ModifierKeys.None);
        }

        public void ChartScroll(ChartScrollDirections direction, ModifierKeys modifiers)
        {
            chartControl.ChartScroll(direction, modifiers);
        }

        #endregion

        #region ChildWindow Implemented/Overridden Methods

        public override void SessionDataChanged(List<SessionDataInformation> newSessionInfos, bool updateAll, Range<int> showSplitIndexRange)
        {
            hasSessionData = true;
            chartControl.SessionDataChanged(newSessionInfos, updateAll, showSplitIndexRange);
        }

        public override void NoRunsDisplaying()
        {
            chartControl.NoRunsDisplaying();
        }

        public override void FileNameChanged(FileNameChangedEventArgs e)
        {
        }

        /// <summary>
        /// Moves each lap's marker to its position at the cursor, and centres the map on the datum lap (or the first run when
        /// no lap is the datum) if asked.
        /// </summary>
        public override void GraphCursorChanged(DataInUse data, bool scrubbing)
        {
            // There is one slot per possible run, indexed by SessionNumber. Slots with no
            // qualifying session stay null, and those runs get no marker.
            Point?[] positions = new Point?[((Constants)Application.Current.Resources["Constants"]).MaxRuns];
            int datumLapIndex = -1;
            // Sessions with no file data, or a SessionNumber outside 0 to MaxRuns-1, are skipped.
            // Otherwise they would index past the array.
            foreach (SessionDataInformation session in data.Sessions.Where(s => s?.FileInfo != null && s.SessionNumber >= 0 && s.SessionNumber < positions.Length))
            {
                MelmevoDataFile.File.Data fileData = session.FileInfo.Data.Data;
                // EndIndex is taken as the sample at the cursor. It must be a valid index into
                // both coordinate arrays.
                positions[session.SessionNumber] = Helper.GetLatLongPoint(fileData.LatitudeMinutes[session.EndIndex], fileData.LongitudeMinutes[session.EndIndex], AppSettings.DistanceUnits);
                // The first qualifying session becomes the default centre, and any session whose
                // lap is a datum replaces it. With several datum laps, the last one wins.
                if ((session.Lap != null && session.Lap.Datum) || datumLapIndex < 0)
                {
                    datumLapIndex = session.SessionNumber;
                }
            }

            chartControl.CursorXYValue = positions;
            // The value is -1 when no session qualified.
            chartControl.CentreOnCursor(datumLapIndex);
        }

        /// <summary>
        /// The all flag is ignored; the chart always prints as a whole.
        /// </summary>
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
            // A second call does nothing. The chart is disposed only on the explicit path, not
            // from a finaliser.
            if (!disposedValue)
            {
                if (disposing)
                {
                    chartControl?.Dispose();
                }

                disposedValue = true;
            }
        }
        #endregion
    }
}
