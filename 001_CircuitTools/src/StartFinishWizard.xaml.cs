/*
 * Runs a WPF dialog in which the user matches a logged GPS file to a circuit in the track
 * database, places a start/finish gate, an optional finish gate and sector gates on a TeeChart
 * plot of the track, and gets back the gates ordered along the lap. The file-only constructor
 * matches the file through GetCircuit and CheckDatabase. Once the window renders, a background
 * worker turns the logged positions into chart metres, and its completion handler draws the track,
 * any matched start/finish and the circuit file overlay. Clicks and the Space key go through
 * SetStartFinish, which edits Countries[0].SplitFiles[0].Splits and, for a start/finish or finish,
 * calls GetNewLapCount; that times the file through Global.Instance.Splits and records the fastest
 * lap's sample range. AutoGenerateSectors works only inside that range, so a start/finish must be
 * set and a lap timed first, and Save_Click sorts the gates with SortSplits and exposes them as
 * NewSplits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Enumeration.Localization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Win;
using Melmevo.LapTiming;
using Melmevo.Maths;
using Melmevo.TrackDatabaseControls;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using WpfVirtualEarthControl;
using Point = Melmevo.Maths.Point;
using Progress = Melmevo.Utilities.Win.Progress;
using WPFPoint = System.Windows.Point;
using SplitType = Melmevo.DataSource.SplitType;
using FColor = System.Drawing.Color;

namespace CircuitTools
{
    public partial class StartFinishWizard : Window, INotifyPropertyChanged, IDisposable
    {
        #region Private variables
        /// <summary>
        /// Database matches bound to the window. Almost every method reads only
        /// Countries[0].SplitFiles[0], so after a successful match or any lap recount this holds
        /// exactly one country with one split file.
        /// </summary>
        private ObservableCollection<CountryInfo> countries = new ObservableCollection<CountryInfo>();
        /// <summary>
        /// Sample position found by GetCircuit, with X as longitude minutes and Y as latitude
        /// minutes. It is null when no usable sample was found or all circuits were requested, and
        /// CheckDatabase turns null into a whole-database query.
        /// </summary>
        private System.Nullable<WPFPoint> position;
        /// <summary>
        /// Polyline in degrees for the VE map. GetVeMapTrack refills it, and SetStartFinish and
        /// ClearSplits_Click redraw it after clearing the map.
        /// </summary>
        private List<VELatLong> Track = new List<VELatLong>();
        /// <summary>
        /// Raw longitude and latitude minutes of each sample plotted in trackSeries, added in the
        /// same order by TChartBw_DoWork. An index returned by the cursor's NearestPoint on
        /// trackSeries therefore also indexes this list.
        /// </summary>
        private List<ChartPoint> ChartPoints = new List<ChartPoint>();

        /// <summary>
        /// Logged data the wizard works on. The fastest-lap indices below, AddSplit and
        /// AddEcefSplit all index its sample arrays.
        /// </summary>
        private FileData filedata;
        /// <summary>
        /// Fastest lap figures, written by GetCircuit and by GetLapCount when at least one lap is
        /// found. AutoGenerateSectors and CheckSpeed use the start and end sample indices to keep
        /// their search inside that lap.
        /// </summary>
        private double fastestLapTime;
        private double fastestLapDistance;
        private int fastestLapStartIndex;
        private int fastestLapEndIndex;
        /// <summary>
        /// Gate width at construction. Cancel_Click writes it back, and Save_Click compares against
        /// it to set GateWidthChanged.
        /// </summary>
        private double originalGateWidth;
        private bool gateWidthChanged;
        /// <summary>
        /// Set by the constructor that receives existing splits. It stops root_ContentRendered from
        /// moving the pointer and stops the chart-loaded handler from generating sectors over those
        /// splits.
        /// </summary>
        private bool stopInitialMouseMove;
        /// <summary>
        /// Circuit file loaded for the black overlay series; null after a failed load or after
        /// disposal.
        /// </summary>
        private FileData circuitOverlay;
        private string circuitName;
        private string countryName;
        private int lapsDetected = 0;
        private int sectorCount = 0;
        private bool circuitFound = false;
        private bool circuitFoundInDatabase = false;
        private bool showAllCircuits = false;
        private CountryInfo selectedCountry;
        private WizardSplitFile selectedSplitFile = null;
        /// <summary>
        /// Initialised when the class is first used, so the "ApplicationSettings" resource must
        /// already exist in Application.Current.Resources by then. It holds the sector generation
        /// mode and count and the default gate width.
        /// </summary>
        private static readonly ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        /// <summary>
        /// Tells CheckSpeed whether to test a sample for being the highest or the lowest speed in
        /// its window.
        /// </summary>
        private enum SpeedChecks
        {
            IsMaximum,
            IsMinimum
        }


        /// <summary>
        /// Hosts the WinForms TeeChart inside mapGrid; it is disposed together with the chart.
        /// </summary>
        private System.Windows.Forms.Integration.WindowsFormsHost host = null;
        /// <summary>
        /// Builds the plotted track off the UI thread. InitialiseVEMap starts it and
        /// TChartBw_RunWorkerCompleted finishes it.
        /// </summary>
        private System.ComponentModel.BackgroundWorker chartBw;
        private bool startFinishSet;
        private WpfVirtualEarthControl.VEMap veMap;
        private Steema.TeeChart.TChart mapChart;
        /// <summary>
        /// trackSeries holds the logged track (blue) and is the series the cursor snaps to.
        /// trackOverlay draws the circuit file (black), and startFinishSeries, splitSeries and
        /// finishSeries mark the gates in lime, blue and red.
        /// </summary>
        private HorizLine trackSeries;
        private HorizLine trackOverlay;
        private Points startFinishSeries;
        private Points splitSeries;
        private CursorTool cursor;
        private Points finishSeries;
        /// <summary>
        /// mouseDown and mouseDownPosition let mapChart_MouseUp tell a click from a drag by
        /// comparing the release point with the press point.
        /// </summary>
        private bool mouseDown = false;
        private System.Drawing.Point mouseDownPosition;
        /// <summary>
        /// Cleared by scrolling or zooming so that the mouse release ending a pan or zoom does not
        /// place a gate. Every mouse press sets it again.
        /// </summary>
        private bool AllowStartFinishSet = true;
        /// <summary>
        /// loadingSplits is true while a circuit file load is pending. During that time Dispose
        /// only records disposeRequested, and file_FileStatusComplete calls Dispose again once the
        /// load ends.
        /// </summary>
        private bool loadingSplits;
        private bool disposeRequested;

        #endregion
        #region Event Handlers
        /// <summary>
        /// Runs when a sector generation option is chosen. The binding is pushed to its source
        /// first, so appSettings holds the new mode before AutoGenerateSectors reads it.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checks fired while the window is hidden, such as while bindings first apply, are
            // ignored.
            if (!this.IsVisible)
            {
                return;
            }

            System.Windows.Data.BindingOperations.GetBindingExpression((RadioButton)sender, RadioButton.IsCheckedProperty).UpdateSource();

            // Sectors are generated only when the first split file already has a start/finish.
            // Otherwise the mode is put back to None and the user is told to set the line first.
            if (Countries.Any() && Countries[0].SplitFiles.Any())
            {
                if (Countries[0].SplitFiles[0].Splits.Any(s => s.Type == SplitType.StartFinish))
                {
                    AutoGenerateSectors();
                    return;
                }
            }

            if (this.IsVisible)
            {
                // The warning appears only when a generating mode was picked; choosing None with
                // no start/finish passes silently.
                if (appSettings.GenerateSectorSettings != SectorGenerationTypes.None)
                {
                    appSettings.GenerateSectorSettings = SectorGenerationTypes.None;
                    string noStartFinishLinecaption = (string)Application.Current.Resources["NoStartFinishLine"];
                    MessageBox.Show((string)Application.Current.Resources["DefineStartFinishLineFirst"], noStartFinishLinecaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling member's name, so property setters call this with
        /// no arguments. beginInvoke is passed through to the Raise helper.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            this.PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        /// <summary>
        /// Variant that goes through RaiseOnUI with an invoke mode, BeginInvoke by default.
        /// </summary>
        protected void OnPropertyChangedUI([CallerMemberName] string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            this.PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Drops every subscriber to PropertyChanged at once.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            this.PropertyChanged = null;
        }

        #endregion

        #endregion

        #region Functions

        /// <summary>
        /// Adds a sector gate at a sample index. It plots the gate, sets SectorCount to the plotted
        /// sector points plus one (n gates split a lap into n + 1 sectors), and appends a
        /// SplitPoint whose second coordinate pair is the sample ten places earlier.
        /// </summary>
        private void AddSplit(int index, string name = null)
        {
            Point splitPoint = BasePoint.ConvertLatLongToMetres((double)filedata.Data.Data.LatitudeMinutes[index], (double)filedata.Data.Data.LongitudeMinutes[index]);
            splitSeries.Add(splitPoint.X, splitPoint.Y);
            SectorCount = splitSeries.Count + 1;

            // The earlier sample gives the gate its direction of travel and is clamped at 0: index
            // 25 uses sample 15, and index 7 uses sample 0.
            int smallerThanIndex = index >= 10 ? index - 10 : 0;

            // Here longitude comes before latitude in the argument list, unlike the
            // GetEcefSplitPoint calls below.
            Countries[0].SplitFiles[0].Splits.Add(new SplitPoint(
                    SplitType.Sector,
                    name,
                    filedata.Data.Data.LongitudeMinutes[index],
                    filedata.Data.Data.LatitudeMinutes[index],
                    filedata.Data.Data.LongitudeMinutes[smallerThanIndex],
                    filedata.Data.Data.LatitudeMinutes[smallerThanIndex],
                    null));
        }

        /// <summary>
        /// Same steps as AddSplit, but the gate is built with SplitPoint.GetEcefSplitPoint using
        /// latitude first and twice the global gate width. AutoGenerateSectors uses this form, with
        /// names such as "Equal 2" or "MaxSpeed 3".
        /// </summary>
        private void AddEcefSplit(int index, string splitName)
        {
            Point splitPoint = BasePoint.ConvertLatLongToMetres((double)filedata.Data.Data.LatitudeMinutes[index], (double)filedata.Data.Data.LongitudeMinutes[index]);
            splitSeries.Add(splitPoint.X, splitPoint.Y);
            SectorCount = splitSeries.Count + 1;

            // For index 9 or below the direction sample is 0; index 12 uses sample 2.
            int smallerThanIndex = index > 9 ? index - 10 : 0;
            Countries[0].SplitFiles[0].Splits.Add(SplitPoint.GetEcefSplitPoint(
                                filedata.Data.Data.LatitudeMinutes[index],
                                filedata.Data.Data.LongitudeMinutes[index],
                                filedata.Data.Data.LatitudeMinutes[smallerThanIndex],
                                filedata.Data.Data.LongitudeMinutes[smallerThanIndex],
                                Global.Instance.GateWidthMetres * 2,
                                SplitType.Sector,
                                splitName));
        }

        /// <summary>
        /// Returns true when the sample at index has the highest (IsMaximum) or lowest (IsMinimum)
        /// speed among all samples less than 5 seconds of elapsed time before and after it. The
        /// sample must also lie at least 5 seconds inside the fastest lap at both ends. The
        /// comparisons are strict, so an equal speed nearby does not fail the test.
        /// </summary>
        private bool CheckSpeed(int index, SpeedChecks check)
        {
            bool Maximum = false;
            // Both ends must be 5 s or more from the fastest lap's start and end samples.
            // Otherwise the result stays false and no speed is compared.
            if ((filedata.Calculated.ElapsedTimeSeconds[index] - filedata.Calculated.ElapsedTimeSeconds[fastestLapStartIndex]) >= 5)
            {
                if ((filedata.Calculated.ElapsedTimeSeconds[fastestLapEndIndex] - filedata.Calculated.ElapsedTimeSeconds[index]) >= 5)
                {
                    int smallerthanindex;

                    Maximum = true;
                    smallerthanindex = index;
                    // Walks backwards from the sample before index while the time gap stays under
                    // 5 s; with samples every 0.1 s that covers about 49 earlier samples. Any one
                    // of them faster (or slower, when looking for a minimum) clears the result.
                    while ((filedata.Calculated.ElapsedTimeSeconds[index] - filedata.Calculated.ElapsedTimeSeconds[--smallerthanindex]) < 5)
                    {
                        if (check == SpeedChecks.IsMaximum)
                        {
                            if (filedata.Data.Data.SpeedKilometresPerHour[smallerthanindex] > filedata.Data.Data.SpeedKilometresPerHour[index])
                            {
                                Maximum = false;
                                break;
                            }
                        }
                        else
                        {
                            if (filedata.Data.Data.SpeedKilometresPerHour[smallerthanindex] < filedata.Data.Data.SpeedKilometresPerHour[index])
                            {
                                Maximum = false;
                                break;
                            }
                        }
                    }

                    // The forward window of the same width is checked only if the backward window
                    // passed.
                    if (Maximum)
                    {
                        int greaterthanindex;
                        greaterthanindex = index;
                        while ((filedata.Calculated.ElapsedTimeSeconds[++greaterthanindex] - filedata.Calculated.ElapsedTimeSeconds[index]) < 5)
                        {
                            if (check == SpeedChecks.IsMaximum)
                            {
                                if (filedata.Data.Data.SpeedKilometresPerHour[greaterthanindex] > filedata.Data.Data.SpeedKilometresPerHour[index])
                                {
                                    Maximum = false;
                                    break;
                                }
                            }
                            else
                            {
                                if (filedata.Data.Data.SpeedKilometresPerHour[greaterthanindex] < filedata.Data.Data.SpeedKilometresPerHour[index])
                                {
                                    Maximum = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return Maximum;
        }

        /// <summary>
        /// Replaces the sector gates with ones generated inside the fastest lap, using the mode in
        /// appSettings.GenerateSectorSettings. It depends on fastestLapStartIndex,
        /// fastestLapEndIndex and fastestLapDistance, which GetCircuit or GetLapCount set.
        /// Start/finish and finish gates survive because ClearSplitPoints(false) keeps them.
        /// </summary>
        internal void AutoGenerateSectors()
        {
            int startindex;
            double originalspeed;
            int counter;

            // Without a start/finish there is no lap to divide, so nothing changes, not even the
            // clearing.
            if (StartFinishSet == false)
            {
                return;
            }

            switch (appSettings.GenerateSectorSettings)
            {
                // None only removes the generated gates, and only once the window is loaded.
                case SectorGenerationTypes.None:
                    if (this.IsLoaded)
                    {
                        ClearSplitPoints(false);
                    }

                    break;
                // Equal splits the fastest lap into appSettings.GenerateSectorCount sectors of
                // equal distance. A gate goes at the first sample whose cumulative distance
                // reaches each boundary.
                case SectorGenerationTypes.Equal:
                    {
                        ClearSplitPoints(false);

                        // A count of zero or less stops after clearing, which also keeps the
                        // division below from dividing by zero.
                        if (appSettings.GenerateSectorCount <= 0)
                        {
                            return;
                        }

                        // Example: a 4000 m fastest lap with a count of 4 gives 1000 m. Gates go
                        // at the first samples at or past start + 1000, 2000 and 3000 m, so three
                        // gates make four sectors.
                        double sectorDistance = fastestLapDistance / appSettings.GenerateSectorCount;

                        double distance = (double)filedata.Calculated.DistanceMetres[fastestLapStartIndex] + sectorDistance;
                        int overdistancecounter = 0;
                        // generatecounter stops the loop after count − 1 gates, because the
                        // start/finish line closes the last sector.
                        for (int i = fastestLapStartIndex + 1, endindex = fastestLapEndIndex, generatecounter = 0; i <= endindex && generatecounter < appSettings.GenerateSectorCount - 1; i++)
                        {
                            if (filedata.Calculated.DistanceMetres[i] >= distance)
                            {
                                string splitName = "Equal " + (++overdistancecounter).ToString();
                                AddEcefSplit(i, splitName);

                                distance += sectorDistance;
                                generatecounter++;
                            }
                        }
                    }
                        break;
                // MaxSpeed puts a gate at each local speed peak in the fastest lap. While speed
                // keeps rising, startindex follows the latest, highest sample. The first sample
                // that is not higher ends the rise, and the remembered peak is then tested with
                // CheckSpeed.
                case SectorGenerationTypes.MaxSpeed:
                    {
                        ClearSplitPoints(false);
                        startindex = fastestLapStartIndex;
                        originalspeed = double.MinValue;

                        counter = fastestLapStartIndex;
                        int maxSpeedCount = 0;
                        // Only samples strictly between the lap's start and end indices are
                        // scanned.
                        while (++counter < fastestLapEndIndex)
                        {
                            double possiblesector = filedata.Data.Data.SpeedKilometresPerHour[counter];
                            // Samples whose speed compares equal to 0 are skipped, so they neither
                            // extend nor end a rise.
                            if (possiblesector.Compare(0) != ValueIs.Equal)
                            {
                                if (possiblesector > originalspeed)
                                {
                                    startindex = counter;
                                    originalspeed = possiblesector;
                                }
                                else
                                {
                                    // Resetting to double.MinValue makes the next non-zero sample
                                    // start a fresh rise. Example: speeds 100, 110, 120, 115
                                    // remember the 120 sample and test it when 115 arrives.
                                    originalspeed = double.MinValue;
                                    if (CheckSpeed(startindex, SpeedChecks.IsMaximum))
                                    {
                                        string splitName = "MaxSpeed " + (++maxSpeedCount).ToString();
                                        AddEcefSplit(startindex, splitName);
                                    }
                                }
                            }
                        }
                    }
                    break;
                // AccelDecel puts gates alternately at confirmed speed peaks and troughs, so each
                // sector spans one rising or one falling speed phase.
                case SectorGenerationTypes.AccelDecel:
                    {
                        ClearSplitPoints(false);

                        startindex = fastestLapStartIndex;
                        originalspeed = double.MinValue;
                        counter = fastestLapStartIndex;

                        // Finds the first non-zero speed from the lap start; counter ends one past
                        // that sample.
                        double nextspeed;
                        do
                        {
                            nextspeed = filedata.Data.Data.SpeedKilometresPerHour[counter++];
                        }
                        while (counter < fastestLapEndIndex && nextspeed == 0);

                        // Reads the first non-zero speed starting four samples past that sample.
                        // If it is higher, speed is rising, so the first gate sought is a maximum;
                        // otherwise it is a minimum.
                        int aheadIndex = counter + 3;
                        double inverseNextspeed;
                        do
                        {
                            inverseNextspeed = filedata.Data.Data.SpeedKilometresPerHour[aheadIndex++];
                        }
                        while (aheadIndex < fastestLapEndIndex && inverseNextspeed == 0);
                        SpeedChecks lastCheck = inverseNextspeed > nextspeed ? SpeedChecks.IsMaximum : SpeedChecks.IsMinimum;

                        int count = 0;
                        // The scan resumes one past where the first loop stopped.
                        while (++counter < fastestLapEndIndex)
                        {
                            double possiblesector = filedata.Data.Data.SpeedKilometresPerHour[counter];
                            if (possiblesector.Compare(0) != ValueIs.Equal)
                            {
                                // While speed keeps moving in the sought direction, the most
                                // extreme sample so far is remembered in startindex.
                                if ((lastCheck == SpeedChecks.IsMaximum && possiblesector > originalspeed) ||
                                    (lastCheck == SpeedChecks.IsMinimum && possiblesector < originalspeed))
                                {
                                    startindex = counter;
                                    originalspeed = possiblesector;
                                }
                                else
                                {
                                    // When the trend breaks, a confirmed extreme becomes a gate
                                    // and the target flips; an unconfirmed one leaves the target
                                    // as it was. When the first target is a minimum, the first
                                    // non-zero sample lands here because nothing is below
                                    // double.MinValue. CheckSpeed then rejects the lap-start
                                    // index, which is under 5 s from the lap start, and the
                                    // sentinel becomes double.MaxValue.
                                    if (CheckSpeed(startindex, lastCheck))
                                    {
                                        string splitName = "AccelDecel " + (++count).ToString();
                                        AddEcefSplit(startindex, splitName);
                                        lastCheck = lastCheck == SpeedChecks.IsMaximum ? SpeedChecks.IsMinimum : SpeedChecks.IsMaximum;
                                    }

                                    // The sentinel is chosen for the current target, so the next
                                    // non-zero sample always starts a new run.
                                    originalspeed = lastCheck == SpeedChecks.IsMaximum ? double.MinValue : double.MaxValue;
                                }
                            }
                        }

                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Instance form of the static GetCircuit. It writes the position and fastest-lap results
        /// into this window's fields and swaps in the matched countries. When the database call
        /// leaves an empty list, the current Countries contents are kept.
        /// </summary>
        internal bool GetCircuit(bool getAllCircuits)
        {
            IList<CountryInfo> databaseCountries = Countries.ToList();
            int lapCount;
            bool success = GetCircuit(getAllCircuits, filedata, ref databaseCountries, out position, out lapCount, out fastestLapTime, out fastestLapDistance, out fastestLapStartIndex, out fastestLapEndIndex);
            // A new collection instance is assigned, so the Countries setter raises
            // PropertyChanged.
            Countries = new ObservableCollection<CountryInfo>(databaseCountries.Any() ? databaseCountries : Countries);

            return success;
        }

        /// <summary>
        /// Gets the location of a circuit corresponding to a given data set.
        /// </summary>
        /// <param name="getAllCircuits">If true, returns the Middle Pit location in the database even if sufficient speed/satellite count has not been detected in the data.</param>
        /// <param name="fileData">The details of the data file to find the circuit location for.</param>
        /// <param name="countries">The countries and circuits from the database that should be used to match the location against. Will be updated to contain only the matched circuit if one is found.</param>
        /// <param name="position">The position that the circuit location is matched against.</param>
        /// <param name="lapCount">The number of laps detected on the circuit, or 0 if no other circuits were found nearby.</param>
        /// <param name="fastestLapTime">The fastest lap time detected on the circuit, in seconds.</param>
        /// <param name="fastestLapDistance">The distance of the fastest lap detected, in metres.</param>
        /// <param name="fastestLapStartIndex">The index of the fastest lap's start line.</param>
        /// <param name="fastestLapEndIndex">The index of the fastest lap's end line.</param>
        /// <returns>True if a circuit location was matched, false otherwise.</returns>
        public static bool GetCircuit(bool getAllCircuits, FileData fileData, ref IList<CountryInfo> countries, out System.Nullable<WPFPoint> position, out int lapCount, out double fastestLapTime, out double fastestLapDistance, out int fastestLapStartIndex, out int fastestLapEndIndex)
        {
            // Defaults returned when nothing matches; a fastestLapTime of -1 marks that no lap was
            // timed.
            bool success = false;
            position = null;
            lapCount = 0;
            fastestLapTime = -1;
            fastestLapDistance = 0;
            fastestLapStartIndex = 0;
            fastestLapEndIndex = 0;

            // With getAllCircuits no sample is searched, and position stays null.
            if (getAllCircuits)
            {
                success = true;
            }
            else
            {
                // The search runs only when the latitude and longitude channels both have one
                // value per line. The satellite-based search also needs a satellite channel of
                // that same length.
                if (fileData.Data.Data.LongitudeMinutes.Count == fileData.Data.Data.LatitudeMinutes.Count && fileData.Data.Data.LatitudeMinutes.Count == fileData.Data.Details.LineCount)
                {
                    if (fileData.Data.Data.Satellites != null && fileData.Data.Data.Satellites.Count == fileData.Data.Details.LineCount)
                    {
                        // Look for a position at the highest speed thresholds
                        // Then work down through the speed thresholds until a position is found
                        for (double speed = 125; speed > 0; speed -= 30)
                        {
                            // Thresholds run 125, 95, 65, 35 and 5 km/h. For each one, every 50th
                            // sample is checked for at least 5 satellites and a speed at or above
                            // the threshold, and the first such sample becomes the position. A
                            // file whose fastest such sample is at 100 km/h is matched in the 95
                            // km/h pass.
                            for (int index = 0; index < fileData.Data.Details.LineCount; index += 50)
                            {
                                // If there are at least 5 satellites
                                // And the speed is at least as high as the threshold
                                // Then use this position
                                if ((int)fileData.Data.Data.Satellites[index] >= 5 && (double)fileData.Data.Data.SpeedKilometresPerHour[index] >= speed)
                                {
                                    position = new WPFPoint((double)fileData.Data.Data.LongitudeMinutes[index], (double)fileData.Data.Data.LatitudeMinutes[index]);
                                    success = true;
                                    break;
                                }
                            }

                            if (success)
                            {
                                break;
                            }
                        }
                    }

                    if (!success)
                    {
                        // In the absence of a better match, just take the first non-zero position provided
                        for (int index = 0; index < fileData.Data.Details.LineCount; index += 10)
                        {
                            // Fallback: the first of every 10th sample whose two coordinates are
                            // both non-zero.
                            if ((double)fileData.Data.Data.LongitudeMinutes[index] != 0 && (double)fileData.Data.Data.LatitudeMinutes[index] != 0)
                            {
                                position = new WPFPoint((double)fileData.Data.Data.LongitudeMinutes[index], (double)fileData.Data.Data.LatitudeMinutes[index]);
                                success = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (success)
            {
                // From here on, success means the database left exactly one country with one
                // circuit.
                success = false;
                countries = CheckDatabase(position);
                if (countries.Count == 1) // if a single country is matched in the database
                {
                    if (countries[0].SplitFiles.Count == 1)
                    {
                        // ESC-3037: Set our LapsDetected to Undefined.
                        countries[0].SplitFiles[0].LapsDetected = -1;
                        
                        // GetLapData times gates through LapTiming.VirtualGate without being given
                        // any splits. The circuit's splits are therefore placed in
                        // Global.Instance.Splits, and their gate information is calculated first.
                        Global.Instance.Splits = countries[0].SplitFiles[0].Splits;
                        LapTiming.CalculateVirtualGateInformation();
                        LapData lapTimes = GetLapData(fileData.Data);

                        // If no lap is found, LapsDetected stays -1 and is what lapCount returns,
                        // and the fastest-lap outputs keep their defaults.
                        if (lapTimes.LapCount > 0)
                        {
                            int fastestLapIndex = FindFastestValidLap(lapTimes.Time, lapTimes.Distance);

                            fastestLapTime = lapTimes.Time[fastestLapIndex];
                            fastestLapDistance = lapTimes.Distance[fastestLapIndex];
                            fastestLapStartIndex = lapTimes.StartIndex[fastestLapIndex];
                            fastestLapEndIndex = lapTimes.EndIndex[fastestLapIndex];

                            countries[0].SplitFiles[0].LapsDetected = lapTimes.LapCount;
                        }
                    }
                    else // the country matched have multiple circuits within them
                    {
                        // Builds the extra calculated channels from the parsed data when only the
                        // parsed copy has distances.
                        if (fileData.Calculated.DistanceMetres == null && fileData.Data.CalculatedData.DistanceMetres != null)
                        {
                            fileData.Calculated = new ExtraCalculatedData(fileData.Data.CalculatedData);
                        }

                        if (fileData.Calculated.DistanceMetres != null) // need 'DistanceMetres' for the rest of this section to work
                        {
                            LapData[] laps = new LapData[countries[0].SplitFiles.Count];

                            for (int i = 0; i < laps.Length; i++)
                            {
                                laps[i] = new LapData();
                            }

                            // Each candidate circuit's gates are loaded in turn and the whole file
                            // is timed against them, with ResetOldGateTimes called before each
                            // pass.
                            for (int i = 0; i < countries[0].SplitFiles.Count; i++)
                            {
                                BasePoint.ResetOldGateTimes();
                                Global.Instance.Splits = countries[0].SplitFiles[i].Splits;
                                LapTiming.CalculateVirtualGateInformation();
                                laps[i] = GetLapData(fileData.Data);
                            }

                            // have the counts, now need to see if they match the array
                            double[] difference = new double[countries[0].SplitFiles.Count];
                            bool[] valid = new bool[countries[0].SplitFiles.Count];
                            bool hasLapCounts = false;

                            // For each circuit with at least one lap, difference holds the
                            // smallest gap between any of its lap distances and its track length.
                            // Example: laps of 3550 m and 3610 m against a 3600 m track give 10 m.
                            for (int i = 0; i < difference.Length; i++)
                            {
                                // it has at least one count, check that as a minimum
                                if (laps[i].Distance.Any())
                                {
                                    difference[i] = Math.Abs(laps[i].Distance[0] - countries[0].SplitFiles[i].TrackLength);
                                    valid[i] = true;
                                    hasLapCounts = true;
                                    foreach (double lapDistance in laps[i].Distance) // walk through them all to find the circuit that it is nearest to
                                    {
                                        if (Math.Abs(lapDistance - countries[0].SplitFiles[i].TrackLength) < difference[i])
                                        {
                                            difference[i] = Math.Abs(lapDistance - countries[0].SplitFiles[i].TrackLength);
                                        }
                                    }
                                }
                            }

                            // Starting from the first circuit with laps, each circuit with a
                            // smaller difference becomes the best and is inserted at the front of
                            // circuitsFound, so its first entry has the smallest difference. If
                            // none improved, the first circuit with laps is used.
                            if (hasLapCounts) // we have a match, return the matching result
                            {
                                int first = 0;
                                for (int i = 0; i < valid.Length; i++) // find the first couple that match to reduce lookups
                                {
                                    if (valid[i]) // only have to rule out circuits that have been found to match, don't need to look at the others here
                                    {
                                        first = i;
                                        break;
                                    }
                                }

                                List<int> circuitsFound = new List<int>(countries[0].SplitFiles.Count);
                                for (int i = 0; i < difference.Length; i++) // rule out each difference outside the match
                                {
                                    if (valid[i] && difference[i] < difference[first])
                                    {
                                        first = i;
                                        circuitsFound.Insert(0, i);
                                    }
                                }

                                // return the match
                                WizardSplitFile correctCircuit = countries[0].SplitFiles[circuitsFound.Any() ? circuitsFound.First() : first];
                                // first becomes the chosen circuit's position in the list before
                                // clearing, which is also its index in laps.
                                first = countries[0].SplitFiles.IndexOf(correctCircuit);
                                countries[0].SplitFiles.Clear();
                                countries[0].SplitFiles.Add(correctCircuit);
                                countries[0].SplitFiles[0].LapsDetected = laps[first].LapCount;

                                int fastestLapIndex = FindFastestValidLap(laps[first].Time, laps[first].Distance);

                                fastestLapTime = laps[first].Time[fastestLapIndex];
                                fastestLapDistance = laps[first].Distance[fastestLapIndex];
                                fastestLapStartIndex = laps[first].StartIndex[fastestLapIndex];
                                fastestLapEndIndex = laps[first].EndIndex[fastestLapIndex];
                            }
                            else // the countries matched have no laps. We'll take the Closest Circuit here
                            {
                                // When no circuit has laps, the file's total distance is compared
                                // with each track length, and the nearest circuit is chosen.
                                int circuitIndex = 0;
                                double closestDifference = Double.MaxValue;

                                for (int iLoop = 0; iLoop < countries[0].SplitFiles.Count; iLoop++)
                                {
                                    if (Math.Abs((double)fileData.Calculated.DistanceMetres[fileData.Calculated.DistanceMetres.Count - 1] - countries[0].SplitFiles[iLoop].TrackLength) < closestDifference)
                                    {
                                        circuitIndex = iLoop;
                                        closestDifference = Math.Abs((double)fileData.Calculated.DistanceMetres[fileData.Calculated.DistanceMetres.Count - 1] - countries[0].SplitFiles[iLoop].TrackLength);
                                    }
                                }

                                // Plus/ Minus 15% of the track length to capture the Celebration Lap.
                                if (countries[0].SplitFiles[circuitIndex].TrackLength * 0.85 < (double)fileData.Calculated.DistanceMetres[fileData.Calculated.DistanceMetres.Count - 1] &&
                                    countries[0].SplitFiles[circuitIndex].TrackLength * 1.15 > (double)fileData.Calculated.DistanceMetres[fileData.Calculated.DistanceMetres.Count - 1])
                                {
                                    // The nearest circuit is accepted as a single lap when the
                                    // total distance lies strictly between 85% and 115% of its
                                    // track length. Example: a 4000 m track accepts totals between
                                    // 3400 m and 4600 m, so 4500 m counts. The lap time is then
                                    // the total elapsed time, and the start and end indices stay
                                    // 0. Otherwise several circuits remain and the call fails.
                                    WizardSplitFile correctCircuit = countries[0].SplitFiles[circuitIndex];
                                    countries[0].SplitFiles.Clear();
                                    countries[0].SplitFiles.Add(correctCircuit);
                                    countries[0].SplitFiles[0].LapsDetected = 1;
                                    fastestLapTime = (double)fileData.Calculated.ElapsedTimeSeconds[fileData.Calculated.ElapsedTimeSeconds.Count - 1];
                                    fastestLapDistance = (double)fileData.Calculated.DistanceMetres[fileData.Calculated.DistanceMetres.Count - 1];
                                }
                            }
                        }
                    }

                    // Success requires exactly one circuit left, whichever branch ran.
                    if (countries[0].SplitFiles.Count == 1)
                    {
                        lapCount = countries[0].SplitFiles[0].LapsDetected;
                        success = true;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Matches a position against the database to find all circuits nearby.
        /// </summary>
        /// <param name="position">The position to be matched, or null for every circuit in the database.</param>
        /// <returns>The list of circuits that are at the approximate position.</returns>
        private static IList<CountryInfo> CheckDatabase(System.Nullable<WPFPoint> position)
        {
            // Passes latitude (Y) before longitude (X); for a null position GetValueOrDefault
            // gives 0, 0 and the flag is true. Circuits are grouped into one CountryInfo per
            // distinct country name, each with a WizardSplitFile per circuit. Each WizardSplitFile
            // gets its splits in a new ObservableCollection, so adding or removing gates leaves
            // the circuit's own list as it was.
            List<Circuit> circuits = TrackUtilities.GetCircuitsNear(position.GetValueOrDefault().Y, position.GetValueOrDefault().X, !position.HasValue);

            List<CountryInfo> countries = circuits.Select(x => x.Country).Distinct().Select(x => new CountryInfo(x)).ToList();
            foreach (CountryInfo country in countries)
            {
                country.SplitFiles = new ObservableCollection<WizardSplitFile>(circuits.Where(c => string.Equals(c.Country, country.Name)).Select(c => new WizardSplitFile(c.Name, c.Length, new ObservableCollection<SplitPoint>(c.Splits))));
            }

            return countries;
        }

        /// <summary>
        /// Raises PropertyChanged only when a different collection instance is assigned. Code that
        /// clears and refills the existing collection relies on the collection's own change
        /// notifications instead.
        /// </summary>
        public ObservableCollection<CountryInfo> Countries
        {
            get
            {
                return this.countries;
            }

            set
            {
                if (this.countries != value)
                {
                    this.countries = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public FileData Filedata
        {
            get
            {
                return this.filedata;
            }

            private set
            {
                this.filedata = value;
                this.OnPropertyChanged();
            }
        }

        public bool GateWidthChanged
        {
            get
            {
                return this.gateWidthChanged;
            }

            private set
            {
                this.gateWidthChanged = value;
            }
        }

        /// <summary>
        /// The getter reads Global.Instance.GateWidthMetres, while the setter writes
        /// appSettings.DefaultGateWidthMetres. New gates are built from the global value.
        /// </summary>
        public double GateWidthMetres { get { return Global.Instance.GateWidthMetres; } set { appSettings.DefaultGateWidthMetres = value; OnPropertyChanged(); } }

        /// <summary>
        /// Must be set before the window renders to affect root_ContentRendered and the first chart
        /// load.
        /// </summary>
        public bool StopInitialMouseMove
        {
            get
            {
                return this.stopInitialMouseMove;
            }

            set
            {
                this.stopInitialMouseMove = value;
            }
        }

        public FileData CircuitOverlay
        {
            get
            {
                return this.circuitOverlay;
            }

            private set
            {
                this.circuitOverlay = value;
            }
        }

        public string CircuitName
        {
            get
            {
                return this.circuitName;
            }

            set
            {
                if (circuitName != value)
                {
                    circuitName = value;
                    OnPropertyChanged();
                }
            }
        }

        public string CountryName
        {
            get
            {
                return this.countryName;
            }

            private set
            {
                this.countryName = value;
            }
        }

        /// <summary>
        /// Can be -1 when a database circuit matched but no lap was timed.
        /// </summary>
        public int LapsDetected
        {
            get
            {
                return this.lapsDetected;
            }

            set
            {
                if (this.lapsDetected != value)
                {
                    this.lapsDetected = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Number of sectors, which is sector gates plus one. 0 means no start/finish; 1 means a
        /// start/finish with no sector gates.
        /// </summary>
        public int SectorCount
        {
            get
            {
                return this.sectorCount;
            }

            set
            {
                if (this.sectorCount != value)
                {
                    this.sectorCount = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set once a start/finish gives a lap count. Pressing Enter saves only in that state.
        /// </summary>
        public bool CircuitFound
        {
            get
            {
                return this.circuitFound;
            }

            set
            {
                if (this.circuitFound != value)
                {
                    this.circuitFound = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public bool CircuitFoundInDatabase
        {
            get
            {
                return this.circuitFoundInDatabase;
            }

            set
            {
                if (this.circuitFoundInDatabase != value)
                {
                    this.circuitFoundInDatabase = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public bool ShowAllCircuits
        {
            get
            {
                return this.showAllCircuits;
            }

            set
            {
                if (this.showAllCircuits != value)
                {
                    this.showAllCircuits = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public CountryInfo SelectedCountry
        {
            get
            {
                return this.selectedCountry;
            }

            set
            {
                if (selectedCountry != value)
                {
                    selectedCountry = value;
                    OnPropertyChanged();
                }
            }
        }

        public WizardSplitFile SelectedSplitFile
        {
            get
            {
                return this.selectedSplitFile;
            }

            set
            {
                if (selectedSplitFile != value)
                {
                    selectedSplitFile = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The gate width is captured before any constructor body runs, so Cancel can restore it.
        /// </summary>
        public StartFinishWizard()
        {
            InitializeComponent();

            originalGateWidth = GateWidthMetres;
        }

        /// <summary>
        /// Opens the wizard for a data file with no known gates. It matches the file against the
        /// database, fills the bindable names, lap count and sector count from a single match, then
        /// builds the chart.
        /// </summary>
        public StartFinishWizard(FileData fileData)
            : this()
        {
            filedata = fileData;

            // Runs before GetCircuit and CreateMap, so it precedes the BasePoint conversions made
            // while matching and charting.
            MainWindow.CalculateBasePoint(filedata.Data);

            CircuitFound = false;
            CircuitName = (string)Application.Current.Resources["Unknown"];
            LapsDetected = 0;
            SectorCount = 0;
            ShowAllCircuits = false;

            if (GetCircuit(false))
            {
                CircuitFound = true;
                CircuitFoundInDatabase = true;
                CountryName = Countries[0].Name;
                CircuitName = Countries[0].SplitFiles[0].Name;
                LapsDetected = Countries[0].SplitFiles[0].LapsDetected;
                // Counts sector gates only; the +1 turns a gate count into a sector count.
                SectorCount = Countries[0].SplitFiles[0].Splits.Count(x => x is SplitPoint && x.Type == SplitType.Sector) + 1;
            }

            if (Environment.OSVersion.Version.Major > 5)
            {
                this.Height = 675;
            }

            CreateMap(true);

            FileInfo theFile = fileData.Data.Details.TheFile;

            // SaveYesButton writes circuit details back into the data file, so it is disabled
            // unless the file is known and its format is VBO.
            if (theFile == null || Helper.GetFileFormat(theFile.FullName) != FileFormat.VBO)
            {
                SaveYesButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the wizard on gates that already exist. Names come from the shared
        /// ApplicationFileData resource rather than the database, the circuit file overlay may be
        /// loaded, and each split is replayed through SetStartFinish without auto-generation.
        /// </summary>
        public StartFinishWizard(FileData fileData, ObservableCollection<SplitPoint> splits, bool loadFile = true)
            : this()
        {
            StopInitialMouseMove = true;
            filedata = fileData;
            CountryName = ((ApplicationFileData)Application.Current.Resources["ApplicationFileData"]).CountryName;
            CircuitName = ((ApplicationFileData)Application.Current.Resources["ApplicationFileData"]).CircuitName;
            CreateMap(false);
            CheckForCircuitFile(loadFile);
            CircuitFound = false;


            if (Environment.OSVersion.Version.Major > 5)
            {
                this.Height = 675;
            }

            if (splits != null)
            {
                // ClearSplitPoints acts only when Countries holds exactly one entry.
                this.ClearSplitPoints(true);

                foreach (SplitPoint splitpoint in splits)
                {
                    // Gates are added in list order. Sectors and a finish are refused until a
                    // start/finish is set, so the start/finish needs to come first in splits.
                    this.SetStartFinish(splitpoint.Type, splitpoint, false);
                }
            }

            FileInfo theFile = fileData.Data.Details.TheFile;
            if (theFile == null || Helper.GetFileFormat(theFile.FullName) != FileFormat.VBO)
            {
                SaveYesButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Matches the file against the database and returns the circuit file path for the match
        /// without loading it. It returns an empty string when there is no match or the names are
        /// unusable.
        /// </summary>
        public string GetCircuitOverlay()
        {
            string path = string.Empty;

            if(GetCircuit(false))
            {
                CircuitFound = true;
                CountryName = Countries[0].Name;
                CircuitName = Countries[0].SplitFiles[0].Name;
                path = CheckForCircuitFile(false);
            }

            return path;
        }

        // used by imports to return the new split details so that LapTiming can be calculated on them
        public ObservableCollection<SplitPoint> NewSplits { get; private set; }
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// After the first render the chart worker is started. When CircuitFoundStackPanel is
        /// visible and StopInitialMouseMove is off, the pointer then moves to a screen point worked
        /// out from the window's position and SaveNoButton's margins and size.
        /// </summary>
        private void root_ContentRendered(object sender, EventArgs e)
        {
            InitialiseVEMap();

            if (!StopInitialMouseMove && CircuitFoundStackPanel.Visibility == Visibility.Visible)
            {
                WPFPoint point = new WPFPoint();
                point.X = Left + SaveNoButton.Margin.Left + (SaveNoButton.ActualWidth / 2);
                point.Y = Top + ActualHeight - SaveNoButton.Margin.Bottom - (SaveNoButton.ActualHeight / 2);
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)point.X, (int)point.Y);
            }
        }

        /// <summary>
        /// Reorders the gates with SortSplits and puts them back into the same collection, so
        /// bindings keep their reference. Only SaveYesButton writes details to the data file.
        /// Setting DialogResult ends the dialog, and NewSplits hands the ordered gates to the
        /// caller.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<SplitPoint> sortedSplits = StartFinishWizard.SortSplits(filedata.Data.Data, Countries[0].SplitFiles[0].Splits, GateWidthMetres);

            Countries[0].SplitFiles[0].Splits.Clear();
            foreach (SplitPoint split in sortedSplits)
            {
                Countries[0].SplitFiles[0].Splits.Add(split);
            }

            if (sender is Button && ((Button)sender).Name.Equals(this.SaveYesButton.Name))
            {
                Helper.SaveCircuitDetails(filedata.Data.Details.TheFile.FullName, Countries[0].SplitFiles[0].Splits, CountryName, CircuitName, LapsDetected, fastestLapTime);
            }

            if (GateWidthMetres.Compare(originalGateWidth) != ValueIs.Equal)
            {
                GateWidthChanged = true;
            }

            this.DialogResult = true;
            this.NewSplits = Countries[0].SplitFiles[0].Splits;
        }
        
        /// <summary>
        /// Orders gates along the track by following the log from its first close pass of the
        /// start/finish. Each sample's distance to the gates is measured, and for each sector the
        /// index of its closest sample in that lap is kept. A lap ends when the log enters the
        /// finish's gate width, or returns to the start/finish after all sectors have been
        /// approached. Gates are then sorted by those indices, with start/finish first and finish
        /// last. Null or all-null input returns null.
        /// </summary>
        internal static IEnumerable<SplitPoint> SortSplits(Melmevo.FileRoutines.MelmevoDataFile.File.Data data, IEnumerable<SplitPoint> inboundSplits, double gateWidthMetres)
        {
            if (inboundSplits == null)
            {
                return null;
            }

            List<SplitPoint> readOnlySplits = inboundSplits.Where(s => s != null).ToList();
            if (!readOnlySplits.Any())
            {
                return null;
            }

            SplitPoint startFinish = readOnlySplits.FirstOrDefault(s => s.Type == SplitType.StartFinish);
            SplitPoint finish = readOnlySplits.FirstOrDefault(s => s.Type == SplitType.Finish);

            // Without data or a start/finish there is nothing to follow, so only the start/finish
            // and finish positions are fixed.
            if (data == null || startFinish == null)
            {
                List<SplitPoint> readwritesplits = new List<SplitPoint>(readOnlySplits);
                SortStartAndFinishSplits(readwritesplits, startFinish, finish);
                return readwritesplits;
            }

            int parsedDataLength = Math.Min(data.LongitudeMinutes.Count, data.LatitudeMinutes.Count);
            // A sample counts as at a gate when it is within one gate width of it. With 15 m, a
            // sample 0.005 minutes away (9.26 m) qualifies.
            double foundSplitDistanceMetres = gateWidthMetres;
            bool foundSplitIndexFirstTime = false;
            // Each lap record maps every gate to (sample index, closest distance). Records are
            // stored as keys by reference, each with a count of the sectors seen in it.
            Dictionary<Dictionary<SplitPoint, Tuple<int, double>>, int> crossingsTolerance = new Dictionary<Dictionary<SplitPoint, Tuple<int, double>>, int>();
            Dictionary<SplitPoint, Tuple<int, double>> Lap0checking = null;
            for (int i = 0; i < parsedDataLength; i++)
            {
                LongitudeMinutes currentLongitude = data.LongitudeMinutes[i];
                LatitudeMinutes currentLatitude = data.LatitudeMinutes[i];
                double distanceToStartFinish = GetDistance(currentLongitude, currentLatitude, startFinish); // metres away from the start/finish gate
                // foundSplitIndexFirstTime stays true while the log is inside the start/finish
                // gate width, so only a fresh entry opens a new lap record.
                if (!foundSplitIndexFirstTime && distanceToStartFinish <= foundSplitDistanceMetres)
                {
                    // found the first split;
                    if (Lap0checking != null)
                    {
                        // A re-entry ends the search only when every sector has been approached in
                        // the current record; otherwise a new record replaces it.
                        if (!Lap0checking.Any(kvp => kvp.Key.Type == SplitType.Sector && double.IsPositiveInfinity(kvp.Value.Item2)))
                        {
                            int amountinvalid = Lap0checking.Count(kvp => kvp.Key.Type == SplitType.Sector && !double.IsPositiveInfinity(kvp.Value.Item2));
                            crossingsTolerance.Add(Lap0checking, amountinvalid);
                            break;
                        }
                    }

                    // A new record puts the start/finish at the entry sample and the finish at the
                    // same index. Sectors get index 0 and infinite distance, marking them as not
                    // yet seen.
                    Lap0checking = new Dictionary<SplitPoint, Tuple<int, double>>(readOnlySplits.Count());
                    foreach (SplitPoint split in readOnlySplits)
                    {
                        if (split.Type == SplitType.StartFinish)
                        {
                            Lap0checking.Add(split, new Tuple<int, double>(i, distanceToStartFinish));
                        }
                        else if (split.Type == SplitType.Finish)
                        {
                            Lap0checking.Add(split, new Tuple<int, double>(i, 0));
                        }
                        else
                        {
                            Lap0checking.Add(split, new Tuple<int, double>(0, double.PositiveInfinity));
                        }
                    }

                    foundSplitIndexFirstTime = true;
                }
                else if (Lap0checking != null)
                {
                    // Reaching the finish gate ends the lap at once.
                    if (finish != null)
                    {
                        double distanceToFinish = GetDistance(currentLongitude, currentLatitude, finish);
                        if (distanceToFinish <= foundSplitDistanceMetres)
                        {
                            int amountinvalid = Lap0checking.Count(kvp => kvp.Key.Type == SplitType.Sector && !double.IsPositiveInfinity(kvp.Value.Item2));
                            crossingsTolerance.Add(Lap0checking, amountinvalid);
                            break;
                        }
                    }

                    // Only sector and start/finish gates are tracked on each sample.
                    foreach (SplitPoint checkingSplit in readOnlySplits.Where(s => s.Type == SplitType.Sector || s.Type == SplitType.StartFinish))
                    {
                        double distanceToCheckingSplit = GetDistance(currentLongitude, currentLatitude, checkingSplit);

                        if (checkingSplit.Type == SplitType.StartFinish)
                        {
                            if (distanceToCheckingSplit < foundSplitDistanceMetres) // Value cannot be <= as this would result in us not previously registering a lap when the start/finish distance was close to 0 (index is 0)
                            {
                                foundSplitIndexFirstTime = true;
                                if (distanceToCheckingSplit < Lap0checking[checkingSplit].Item2)
                                {
                                    Lap0checking[checkingSplit] = new Tuple<int, double>(i, distanceToCheckingSplit);
                                }
                            }
                            else
                            {
                                // Leaving the start/finish gate width clears the flag, so the next
                                // approach counts as a new entry.
                                foundSplitIndexFirstTime = false;
                            }
                        }
                        else if (checkingSplit.Type == SplitType.Sector)
                        {
                            // A sector keeps the index of its closest sample anywhere in the lap,
                            // with no width limit.
                            if (distanceToCheckingSplit < Lap0checking[checkingSplit].Item2)
                            {
                                Lap0checking[checkingSplit] = new Tuple<int, double>(i, distanceToCheckingSplit);
                            }
                        }
                        else if (checkingSplit.Type == SplitType.Finish)
                        {
                            if (distanceToCheckingSplit <= foundSplitDistanceMetres && distanceToCheckingSplit < Lap0checking[checkingSplit].Item2) // use the closest possible start/finish crossing
                            {
                                Lap0checking[checkingSplit] = new Tuple<int, double>(i, distanceToCheckingSplit);
                            }
                        }
                    }
                }
            }

            // Stores the last open record when the loop ended without a break. The key check
            // avoids adding a record that a break has already stored.
            if (Lap0checking != null && !crossingsTolerance.ContainsKey(Lap0checking))
            {
                int numinvalid = Lap0checking.Count(kvp => kvp.Key.Type == SplitType.Sector && !double.IsPositiveInfinity(kvp.Value.Item2));
                crossingsTolerance.Add(Lap0checking, numinvalid);
            }

            // return the one with the fewest invalid crossings
            int highest = int.MinValue;
            Dictionary<SplitPoint, Tuple<int, double>> ordereddict = null;
            foreach (KeyValuePair<Dictionary<SplitPoint, Tuple<int, double>>, int> kvp in crossingsTolerance)
            {
                if (kvp.Value > highest)
                {
                    highest = kvp.Value;
                    ordereddict = kvp.Key;
                }
            }

            if (ordereddict == null)
            {
                List<SplitPoint> readwritesplits = new List<SplitPoint>(readOnlySplits);
                SortStartAndFinishSplits(readwritesplits, startFinish, finish);
                return readwritesplits;
            }

            // return the dictionary values ordered on the distance, Start/Finish and Finish being at the ends
            List<SplitPoint> sortedSplitsInOrder = ordereddict.OrderBy(item => item.Value.Item1).Select(i => i.Key).ToList();
            // Sorting by sample index puts any unseen sector (index 0) before the seen ones.
            // Start/finish and finish are then moved to the two ends.
            SortStartAndFinishSplits(sortedSplitsInOrder, startFinish, finish);
            return sortedSplitsInOrder;
        }

        /// <summary>
        /// Moves the start/finish to the front and the finish to the end of the list, in place.
        /// Either may be null, and is then left where it is.
        /// </summary>
        private static void SortStartAndFinishSplits(IList<SplitPoint> sortedSplits, SplitPoint startFinishSplit, SplitPoint finishSplit)
        {
            if (startFinishSplit != null)
            {
                sortedSplits.Remove(startFinishSplit);
                sortedSplits.Insert(0, startFinishSplit);
            }

            if (finishSplit != null)
            {
                sortedSplits.Remove(finishSplit);
                sortedSplits.Add(finishSplit);
            }
        }

        /// <summary>
        /// Puts the gate width back through the property, which writes the default gate width
        /// setting.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            GateWidthMetres = originalGateWidth;
        }

        #endregion

        /// <summary>
        /// Return acts like SaveNoButton, keeping the gates without writing the data file, but only
        /// once a circuit is found.
        /// </summary>
        private void root_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (this.CircuitFound == true)
                {
                    Save_Click(SaveNoButton, new RoutedEventArgs());
                }
            }
        }

        /// <summary>
        /// AutoGenerateSectors reads its mode and count from appSettings, so it reruns only when
        /// the dialog returns true.
        /// </summary>
        private void SectorCount_Click(object sender, RoutedEventArgs e)
        {
            SectorCountDialogBox newBox = new SectorCountDialogBox();
            newBox.ShowDialog();
            if (newBox.DialogResult.HasValue && newBox.DialogResult.Value == true)
            {
                AutoGenerateSectors();
            }

            e.Handled = true;
        }

        /// <summary>
        /// After a new width is accepted, laps are recounted over the current gates. The index and
        /// oldIndex of 0 are not used, because a split list is passed.
        /// </summary>
        private void GateWidth_Click(object sender, RoutedEventArgs e)
        {
            SetGateWidthDialogBox newBox = new SetGateWidthDialogBox(GateWidthMetres);
            newBox.ShowDialog();
            if (newBox.DialogResult.HasValue && newBox.DialogResult.Value)
            {
                this.GateWidthMetres = newBox.GateWidth;

                //Update the sector points and calculate lap on new gate width.
                if (this.StartFinishSet && this.Countries != null && this.Countries.Any() &&
                    this.Countries[0].SplitFiles != null && this.Countries[0].SplitFiles.Any() && this.Countries[0].SplitFiles[0].Splits != null)
                {
                    ObservableCollection<SplitPoint> currentSplits = this.Countries[0].SplitFiles[0].Splits;
                    if (currentSplits.Any(s => s.Type == SplitType.StartFinish))
                    {
                        this.GetNewLapCount(null, currentSplits, false, 0, 0);
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Writes the country and circuit names back to the shared ApplicationFileData only when
        /// the dialog was accepted.
        /// </summary>
        private void root_Closing(object sender, CancelEventArgs e)
        {
            if (this.DialogResult.HasValue)
            {
                if (this.DialogResult.Value)
                {
                    ((ApplicationFileData)Application.Current.Resources["ApplicationFileData"]).CountryName = CountryName;
                    ((ApplicationFileData)Application.Current.Resources["ApplicationFileData"]).CircuitName = CircuitName;
                }
            }
        }

        /// <summary>
        /// AutoGenerateSectors and the placing of sectors and a finish require this. SetStartFinish
        /// clears it before a new start/finish goes down.
        /// </summary>
        public bool StartFinishSet 
        { 
            get 
            {
                return startFinishSet;
            } 
            set 
            {
                if (this.startFinishSet != value)
                {
                    startFinishSet = value;
                    OnPropertyChanged();
                }
            }
        
        }

        #region Maps Method
        /// <summary>
        /// This method is used to create the Charts in the window
        /// </summary>
        private void CreateMap(bool CheckAutogenerate)
        {
            //Set up chart
            mapChart = new Steema.TeeChart.TChart();
            // The chart is flat, with no legend or labels. Both axes are set manually (Automatic
            // false), so SquareChart controls their ranges and the track keeps its shape.
            mapChart.Aspect.View3D = false;
            mapChart.Legend.Visible = false;
            mapChart.Walls.Back.Color = FColor.Transparent;
            mapChart.Panel.Gradient.Visible = false;
            mapChart.Chart.Walls.Back.Gradient.Visible = false;
            mapChart.Header.Visible = false;

            mapChart.Chart.Axes.Left.Labels.Visible = false;
            mapChart.Chart.Axes.Left.TickOnLabelsOnly = false;
            mapChart.Axes.Left.Grid.Visible = true;
            mapChart.Chart.Axes.Left.MinorTicks.Visible = false;
            mapChart.Chart.Axes.Left.Automatic = false;

            mapChart.Chart.Axes.Bottom.Labels.Visible = false;
            mapChart.Chart.Axes.Bottom.TickOnLabelsOnly = false;
            mapChart.Axes.Bottom.Grid.Visible = true;
            mapChart.Chart.Axes.Bottom.MinorTicks.Visible = false;
            mapChart.Chart.Axes.Bottom.Automatic = false;

            // A WindowsFormsHost places the WinForms chart inside the WPF grid.
            host = new WindowsFormsHost();
            host.Background = SystemColors.ControlBrush;
            host.Child = mapChart;
            mapGrid.Children.Add(host);

            trackSeries = new HorizLine();
            trackSeries.Color = FColor.Blue;
            mapChart.Series.Add(trackSeries);

            trackOverlay = new HorizLine();
            trackOverlay.Color = FColor.Black;
            mapChart.Series.Add(trackOverlay);

            startFinishSeries = new Steema.TeeChart.Styles.Points();
            startFinishSeries.Pointer.Style = PointerStyles.Circle;
            startFinishSeries.Pointer.HorizSize = 5;
            startFinishSeries.Pointer.VertSize = 5;
            startFinishSeries.Color = FColor.Lime;
            mapChart.Series.Add(startFinishSeries);

            splitSeries = new Steema.TeeChart.Styles.Points();
            splitSeries.Pointer.Style = PointerStyles.Circle;
            splitSeries.Pointer.HorizSize = 5;
            splitSeries.Pointer.VertSize = 5;
            splitSeries.Color = FColor.Blue;
            mapChart.Series.Add(splitSeries);

            finishSeries = new Steema.TeeChart.Styles.Points();
            finishSeries.Pointer.Style = PointerStyles.Circle;
            finishSeries.Pointer.HorizSize = 5;
            finishSeries.Pointer.VertSize = 5;
            finishSeries.Color = FColor.Red;
            mapChart.Series.Add(finishSeries);

            // The cursor follows the mouse and snaps to trackSeries. Its NearestPoint index is
            // therefore a trackSeries index, and so also a ChartPoints index.
            cursor = new CursorTool();
            cursor.Style = CursorToolStyles.Both;
            cursor.Pen.Color = FColor.Black;
            cursor.Pen.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            cursor.Pen.Width = 2;
            cursor.FollowMouse = true;
            cursor.Series = trackSeries;
            cursor.Snap = true;
            mapChart.Tools.Add(cursor);

            // Makes the chart control square at the smaller of its two sides.
            int squareSize = mapChart.Chart.Width < mapChart.Chart.Height ? mapChart.Chart.Width : mapChart.Chart.Height;
            mapChart.Chart.Width = squareSize;
            mapChart.Chart.Height = squareSize;

            // The worker only gets its handlers here; InitialiseVEMap starts it.
            chartBw = new System.ComponentModel.BackgroundWorker();
            chartBw.DoWork += new System.ComponentModel.DoWorkEventHandler(this.TChartBw_DoWork);
            chartBw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.TChartBw_RunWorkerCompleted);

            // Space places a start/finish at the cursor, or a finish when Shift is held.
            this.KeyUp += new KeyEventHandler(delegate(object sender, KeyEventArgs e)
            {
                if (e.Key.Equals(Key.Space))
                {
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        this.SetStartFinish(SplitType.Finish);
                    }
                    else
                    {
                        this.SetStartFinish(SplitType.StartFinish);
                    }
                }
            });

            this.mapChart.MouseDown += this.mapChart_MouseDown;
            this.mapChart.MouseUp += this.mapChart_MouseUp;
            this.mapChart.Zoomed += this.mapChart_Zoomed;
            this.mapChart.Scroll += this.mapChart_Scroll;
        }

        /// <summary>
        /// Every press allows placement again; the release decides whether it was a click.
        /// </summary>
        private void mapChart_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.AllowStartFinishSet = true;
            this.mouseDown = true;
            this.mouseDownPosition = e.Location;
        }

        /// <summary>
        /// Handles a click on the chart. Ctrl+Shift+right removes the nearest gate, left places a
        /// start/finish (a finish with Shift), and right adds a sector. Nothing is placed after a
        /// drag, or when the chart was scrolled or zoomed since the press.
        /// </summary>
        private void mapChart_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only do this stuff if the MouseDown event has been recieved
            if (!this.mouseDown)
            {
                return;
            }

            // Also if the mouse has moved more than the standard Windows hover
            // then it's a drag event, not just a click

            // Compare this location with the mouseDownPosition
            double xDiff = Math.Abs(e.X - this.mouseDownPosition.X);
            // A move beyond the system hover width or height counts as a drag.
            double yDiff = Math.Abs(e.Y - this.mouseDownPosition.Y);

            // If it's a drag
            if (xDiff > SystemParameters.MouseHoverWidth || yDiff > SystemParameters.MouseHoverHeight)
            {
                return;
            }

            this.mouseDown = false;

            // A wait cursor shows while the gate is placed, which can include timing the whole
            // file.
            Mouse.OverrideCursor = Cursors.Wait;

            if (e.Button == System.Windows.Forms.MouseButtons.Right && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                this.RemoveSplitNearCursor();
            }
            else
            {
                if (this.AllowStartFinishSet)
                {
                    if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    {
                        this.SetStartFinish((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift ? SplitType.Finish : SplitType.StartFinish);
                    }
                    else if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    {
                        // limit the amount of splits to 20
                        var amountOfSplits = Countries.FirstOrDefault()?.SplitFiles.FirstOrDefault()?.Splits.Count(ss => ss.Type == SplitType.Sector);
                        // The limit is MaxSplits from the Constants resource. When there is no
                        // country or split file, the count is taken as 0.
                        if ((amountOfSplits ?? 0) >= ((Constants)Application.Current.Resources["Constants"]).MaxSplits)
                        {
                            var caption = (string)Application.Current.Resources["TooManySplitPoints"];
                            MessageBox.Show(string.Format((string)Application.Current.Resources["MaxSplitPointsFormat"], ((Constants)Application.Current.Resources["Constants"]).MaxSplits), caption);
                        }
                        else
                        {
                            this.SetStartFinish(SplitType.Sector);
                        }
                    }
                }
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Panning disables placement until the next press.
        /// </summary>
        private void mapChart_Scroll(object sender, EventArgs e)
        {
            this.AllowStartFinishSet = false;
        }

        /// <summary>
        /// Zooming disables placement and re-squares the visible ranges so the track is not
        /// stretched.
        /// </summary>
        private void mapChart_Zoomed(object sender, EventArgs e)
        {
            this.AllowStartFinishSet = false;
            this.SquareChart(false);
        }

        /// <summary>
        /// Squares the TeeChart chart, so that the track is not stretched.
        /// </summary>
        /// <param name="full">If true, squares the chart to Max and Min values of the track.</param>
        private void SquareChart(bool full)
        {
            // With full, the range covers the logged track and, when present, the overlay;
            // otherwise the current axis ranges are used.
            Point min = new Point();
            Point max = new Point();
            if (full)
            {
                min.X = this.trackSeries.MinXValue();
                min.Y = this.trackSeries.MinYValue();
                max.X = this.trackSeries.MaxXValue();
                max.Y = this.trackSeries.MaxYValue();
                if (this.trackOverlay.Count != 0)
                {
                    if (this.trackOverlay.MinXValue() < min.X)
                    {
                        min.X = this.trackOverlay.MinXValue();
                    }

                    if (this.trackOverlay.MaxXValue() > max.X)
                    {
                        max.X = this.trackOverlay.MaxXValue();
                    }

                    if (this.trackOverlay.MinYValue() < min.Y)
                    {
                        min.Y = this.trackOverlay.MinYValue();
                    }

                    if (this.trackOverlay.MaxYValue() > max.Y)
                    {
                        max.Y = this.trackOverlay.MaxYValue();
                    }
                }
            }
            else
            {
                min.X = this.mapChart.Axes.Bottom.Minimum;
                min.Y = this.mapChart.Axes.Left.Minimum;
                max.X = this.mapChart.Axes.Bottom.Maximum;
                max.Y = this.mapChart.Axes.Left.Maximum;
            }

            double distX = max.X - min.X;
            double distY = max.Y - min.Y;

            // The shorter range is padded equally on both sides to match the longer one. Example:
            // X from 0 to 400 and Y from 0 to 200 pads Y by 100, giving -100 to 300.
            if (distX.Compare(distY) != ValueIs.Equal)
            {
                if (distX > distY)
                {
                    distX -= distY;
                    distX /= 2;
                    min.Y -= distX;
                    max.Y += distX;
                }
                else
                {
                    distX = distY - distX;
                    distX /= 2;
                    min.X -= distX;
                    max.X += distX;
                }
            }

            this.mapChart.Axes.Left.SetMinMax(min.Y, max.Y);
            this.mapChart.Axes.Bottom.SetMinMax(min.X, max.X);

            // After squaring, both spans are equal, so each axis gets a grid step of one eighth of
            // the span: 50 in the example above.
            this.mapChart.Chart.Axes.Left.Increment = (Math.Abs(max.X - min.X) / 8);
            this.mapChart.Chart.Axes.Bottom.Increment = (Math.Abs(max.Y - min.Y) / 8);
        }

        #region Bing Map Methods
        /// <summary>
        /// Starts the chart worker. With a VE map, setting the map style and starting the worker
        /// are retried until neither throws, with WaitForPriority between tries, and a pushpin then
        /// marks the matched start/finish.
        /// </summary>
        private void InitialiseVEMap()
        {
            if (this.veMap != null)
            {
                bool success = false;
                while (success == false)
                {
                    try
                    {
                        this.veMap.SetMapStyle(WpfVirtualEarthControl.VEMapStyle.Road);
                        Helper.WaitForPriority();
                        this.chartBw.RunWorkerAsync();
                        success = true;
                        Helper.WaitForPriority();
                    }
                    catch
                    {
                        Helper.WaitForPriority();
                    }
                }

                // Add Staring Point based on the circuit selection
                if (Countries.Count == 1)
                {
                    foreach (SplitPoint splitPoint in Countries[0].SplitFiles[0].Splits)
                    {
                        if (splitPoint.Type == SplitType.StartFinish)
                        {
                            // The map takes degrees, so minutes are divided by 60.
                            VEShape newShape = new VEShape(VEShapeType.Pushpin, new VELatLong((double)splitPoint.LatitudeMinutes / 60d, (double)splitPoint.LongitudeMinutes / 60d));
                            newShape.Tag = new PushPinBinding { Description = ResourceEnumConverter.ConvertToString(SplitType.StartFinish) };
                            AddShape(newShape);

                            break;
                        }
                    }
                }
            }
            else
            {
                if (chartBw != null)
                {
                    this.chartBw.RunWorkerAsync();
                }
            }
        }

       
        /// <summary>
        /// Runs after the worker finishes. It plots the logged track and squares the chart, marks
        /// the matched start/finish and puts the cursor on it, sets StartFinishSet, may generate
        /// sectors, then loads the circuit overlay.
        /// </summary>
        private void TChartBw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                ChartBwResult result = (ChartBwResult)e.Result;

                trackSeries.Clear();
                if (result != null)
                {
                    this.trackSeries.Add(result.x, result.y);
                    this.SquareChart(true);

                    // The database start/finish is drawn only when exactly one circuit is matched,
                    // and only the first start/finish in its list is used.
                    if (Countries.Count == 1 && Countries[0].SplitFiles != null && Countries[0].SplitFiles.Count == 1 && Countries[0].SplitFiles[0].Splits != null)
                    {
                        foreach (SplitPoint splitPoint in Countries[0].SplitFiles[0].Splits)
                        {
                            if (splitPoint != null && splitPoint.Type == SplitType.StartFinish)
                            {
                                Point point = BasePoint.ConvertLatLongToMetres((double)splitPoint.LatitudeMinutes, (double)splitPoint.LongitudeMinutes);
                                this.startFinishSeries.Add(point.X, point.Y);

                                this.cursor.XValue = point.X;
                                this.cursor.YValue = point.Y;
                                this.StartFinishSet = true;

                                // With StopInitialMouseMove set, the existing gates are left as
                                // they are and no sectors are generated.
                                if (this.StopInitialMouseMove)
                                {
                                    break;
                                }

                                this.AutoGenerateSectors();

                                break;
                            }
                        }
                    }

                    // Loads the overlay whenever a circuit file exists for the current names.
                    this.CheckForCircuitFile(true);
                }
            }
        }

        /// <summary>
        /// Returns the circuit file path for CountryName and CircuitName whether or not the file
        /// exists. It returns an empty string when either name is empty or the circuit name equals
        /// the "Unknown" resource string. The file is loaded only when it exists and loadFile is
        /// true.
        /// </summary>
        private string CheckForCircuitFile(bool loadFile)
        {
            if (string.IsNullOrEmpty(CountryName) || string.IsNullOrEmpty(CircuitName) || CircuitName == (string)Application.Current.Resources["Unknown"])
            {
                return string.Empty;
            }

            string filename = TrackUtilities.CircuitFile(CountryName, CircuitName);
            if (File.Exists(filename) && loadFile == true)
            {
                // Marks a load in progress, so Dispose waits for file_FileStatusComplete.
                loadingSplits = true;
                MelmevoDataFile.Load(MelmevoDataFile.RequiredChannel.LatLon, MelmevoDataFile.RequiredCalculatedChannel.None, filename, file_FileStatusComplete);   //Switch to an asynch call
            }
            return filename;
        }

        /// <summary>
        /// Load callback: converts every sample that is not exactly 0, 0 to chart metres, draws
        /// them as the overlay, and squares the chart to fit both tracks. Whatever the outcome, it
        /// ends the pending load and carries out any Dispose requested meanwhile.
        /// </summary>
        private void file_FileStatusComplete(MelmevoDataFile.LoadCompleteEventArgs e)
        {
            if (e.ParsedData != null)
            {
                this.CircuitOverlay = new FileData();
                this.CircuitOverlay.Data = e.ParsedData;

                this.trackOverlay.Clear();

                int index = 0;
                Point? result;
                List<double> x = new List<double>();
                List<double> y = new List<double>();
                result = GetLatLongPoint(ref index, this.CircuitOverlay);
                if (result.HasValue)
                {
                    Point firstPoint = new Point(result.Value.X, result.Value.Y);
                    x.Add(firstPoint.X);
                    y.Add(firstPoint.Y);
                    // GetLatLongPoint moved index onto the first usable sample, so the loop starts
                    // after it. Inside the loop it may move index past zero samples before the for
                    // step adds one.
                    index++;
                    for (; index < this.CircuitOverlay.Data.Data.LatitudeMinutes.Count; index++)
                    {
                        result = GetLatLongPoint(ref index, this.CircuitOverlay);
                        if (result.HasValue)
                        {
                            x.Add(result.Value.X);
                            y.Add(result.Value.Y);
                        }
                    }

                    this.trackOverlay.Add(x.ToArray(), y.ToArray());
                    this.SquareChart(true);
                }
            }
            else
            {
                this.CircuitOverlay = null;
            }

            loadingSplits = false;
            if (disposeRequested)
                Dispose();
        }

        /// <summary>
        /// Runs on the worker thread. It builds the logged track in chart metres, skipping samples
        /// that GetLatLongPoint rejects, and fills ChartPoints with the raw minutes of the same
        /// samples so the two stay index-aligned.
        /// </summary>
        private void TChartBw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            ChartPoints.Clear();

            int index = 0;
            Point? result;
            result = this.GetLatLongPoint(ref index);
            if (result.HasValue)
            {
                result = BasePoint.ConvertLatLongToMetres((double)this.filedata.Data.Data.LatitudeMinutes[index], (double)this.filedata.Data.Data.LongitudeMinutes[index]);
                x.Add(result.Value.X);
                y.Add(result.Value.Y);
                ChartPoints.Add(new ChartPoint((double)filedata.Data.Data.LongitudeMinutes[index], (double)filedata.Data.Data.LatitudeMinutes[index]));

                index++;
                for (; index <= filedata.Data.Data.LongitudeMinutes.Count; index++)
                {
                    result = this.GetLatLongPoint(ref index);
                    if (result.HasValue)
                    {
                        result = BasePoint.ConvertLatLongToMetres((double)this.filedata.Data.Data.LatitudeMinutes[index], (double)this.filedata.Data.Data.LongitudeMinutes[index]);
                        x.Add(result.Value.X);
                        y.Add(result.Value.Y);
                        ChartPoints.Add(new ChartPoint((double)filedata.Data.Data.LongitudeMinutes[index], (double)filedata.Data.Data.LatitudeMinutes[index]));
                    }
                }
            }

            e.Result = new ChartBwResult(x.ToArray(), y.ToArray());
        }

        /// <summary>
        /// Centres the VE map and chooses a zoom level from the larger track dimension in metres.
        /// Up to 700 gives 16, up to 1500 gives 15, up to 2000 gives 14, up to 6500 gives 13, and
        /// anything larger gives 12; a track 1800 m across gets 14.
        /// </summary>
        private void veMapBw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (this.veMap != null && this.veMap.IsLoaded)
            {
                this.veMap.LoadMap();
                veMapInfo info = (veMapInfo)e.Result;

                this.veMap.SetCenter(info.Centre);

                double maxTrackSize = info.TrackSize.Width > info.TrackSize.Height ? info.TrackSize.Width : info.TrackSize.Height;
                if (maxTrackSize <= 700)
                {
                    this.veMap.SetZoomLevel(16);
                }
                else if (maxTrackSize <= 1500)
                {
                    this.veMap.SetZoomLevel(15);
                }
                else if (maxTrackSize <= 2000)
                {
                    this.veMap.SetZoomLevel(14);
                }
                else if (maxTrackSize <= 6500)
                {
                    this.veMap.SetZoomLevel(13);
                }
                else
                {
                    this.veMap.SetZoomLevel(12);
                }

                this.AddShape(info.Track);

                Helper.WaitForPriority();
                this.Focus();
            }
        }

        /// <summary>
        /// Collects the usable samples as a polyline in degrees and tracks their bounding box in
        /// minutes. The box corners are then converted to metres to give the track size passed on
        /// with the polyline.
        /// </summary>
        private void veMapBw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            int index = 0;
            Point? result;
            double LatMin = Double.MaxValue;
            double LatMax = Double.MinValue;
            double LongMin = Double.MaxValue;
            double LongMax = Double.MinValue;
            List<VELatLong> polylineLatLongList = new List<VELatLong>();

            result = GetLatLongPoint(ref index);
            if (result.HasValue)
            {
                if (this.filedata.Data.Data.LatitudeMinutes[index] < LatMin)
                {
                    LatMin = this.filedata.Data.Data.LatitudeMinutes[index];
                }

                if (this.filedata.Data.Data.LatitudeMinutes[index] > LatMax)
                {
                    LatMax = this.filedata.Data.Data.LatitudeMinutes[index];
                }

                if (this.filedata.Data.Data.LongitudeMinutes[index] < LongMin)
                {
                    LongMin = this.filedata.Data.Data.LongitudeMinutes[index];
                }

                if (this.filedata.Data.Data.LongitudeMinutes[index] > LongMax)
                {
                    LongMax = this.filedata.Data.Data.LongitudeMinutes[index];
                }

                polylineLatLongList.Add(new VELatLong((double)filedata.Data.Data.LatitudeMinutes[index] / 60, (double)filedata.Data.Data.LongitudeMinutes[index] / 60));

                index++;
                for (; index <= filedata.Data.Data.LongitudeMinutes.Count; index++)
                {
                    result = GetLatLongPoint(ref index);
                    if (result.HasValue)
                    {
                        if (this.filedata.Data.Data.LatitudeMinutes[index] < LatMin)
                        {
                            LatMin = this.filedata.Data.Data.LatitudeMinutes[index];
                        }

                        if (this.filedata.Data.Data.LatitudeMinutes[index] > LatMax)
                        {
                            LatMax = this.filedata.Data.Data.LatitudeMinutes[index];
                        }

                        if (this.filedata.Data.Data.LongitudeMinutes[index] < LongMin)
                        {
                            LongMin = this.filedata.Data.Data.LongitudeMinutes[index];
                        }

                        if (this.filedata.Data.Data.LongitudeMinutes[index] > LongMax)
                        {
                            LongMax = this.filedata.Data.Data.LongitudeMinutes[index];
                        }

                        polylineLatLongList.Add(new VELatLong((double)filedata.Data.Data.LatitudeMinutes[index] / 60, (double)filedata.Data.Data.LongitudeMinutes[index] / 60));
                    }
                }
            }

            Point minSize = BasePoint.ConvertLatLongToMetres(LatMin, LongMin);
            Point maxSize = BasePoint.ConvertLatLongToMetres(LatMax, LongMax);
            e.Result = this.GetVeMapTrack(polylineLatLongList, new System.Windows.Size(maxSize.X - minSize.X, maxSize.Y - minSize.Y));
        }

        /// <summary>
        /// Returns a veMapInfo holding the midpoint of the track's bounding box, the polyline kept
        /// in Track, and the given size. Tracks of up to 10000 points are kept as they are; longer
        /// ones are thinned.
        /// </summary>
        private object GetVeMapTrack(List<VELatLong> polylineLatLongList, System.Windows.Size TrackSize)
        {
            double LatMin = polylineLatLongList[0].Latitude;
            double LatMax = polylineLatLongList[0].Latitude;
            double LongMin = polylineLatLongList[0].Longitude;
            double LongMax = polylineLatLongList[0].Longitude;

            int arraySize = polylineLatLongList.Count;
            Track.Clear();
            if (arraySize <= 10000)
            {
                foreach (VELatLong p in polylineLatLongList)
                {
                    if (p.Latitude < LatMin)
                    {
                        LatMin = p.Latitude;
                    }

                    if (p.Latitude > LatMax)
                    {
                        LatMax = p.Latitude;
                    }

                    if (p.Longitude < LongMin)
                    {
                        LongMin = p.Longitude;
                    }

                    if (p.Longitude > LongMax)
                    {
                        LongMax = p.Longitude;
                    }

                    Track.Add(p);
                }
            }
            else
            {
                // Thinning keeps a point when some point between the last kept point and the
                // current one lies farther from the chord joining them than the tolerance, which
                // starts at 0.01 metres. Each pass that still leaves more than 10000 points
                // doubles the tolerance and starts again from the full list. Only the pass that
                // ends at 10000 or fewer fills Track.
                double pixelDistance = 0.01;
                Point vectorC = new Point();
                Point vectorA = new Point();
                Point vectorB = new Point();
                double area;
                int startindex;
                int j;
                Point nextpoint, point;
                while (arraySize > 10000)
                {
                    startindex = 2;
                    List<VELatLong> newPolylineLatLongList = new List<VELatLong>();
                    int v0 = 0;
                    vectorB = ConvertLatLongToMetres(polylineLatLongList[v0]);
                    newPolylineLatLongList.Add(polylineLatLongList[0]);
                    for (; startindex < polylineLatLongList.Count; startindex++)
                    {
                        nextpoint = ConvertLatLongToMetres(polylineLatLongList[startindex]);
                        vectorC.X = nextpoint.X - vectorB.X;
                        vectorC.Y = nextpoint.Y - vectorB.Y;
                        for (j = startindex - 1; j > v0; j--)
                        {
                            point = ConvertLatLongToMetres(polylineLatLongList[j]);
                            vectorA.X = point.X - vectorB.X;
                            vectorA.Y = point.Y - vectorB.Y;
                            // The cross product of the chord and the point's vector, divided by
                            // the chord's length, is the point's perpendicular distance from the
                            // chord.
                            area = vectorC.X * vectorA.Y - vectorC.Y * vectorA.X;
                            double modarea = Math.Sqrt(area * area);
                            double modC = Math.Sqrt(vectorC.X * vectorC.X + vectorC.Y * vectorC.Y);
                            if ((modarea / modC) > pixelDistance)
                            {
                                newPolylineLatLongList.Add(polylineLatLongList[startindex - 1]);
                                v0 = startindex - 1;
                                vectorB = ConvertLatLongToMetres(polylineLatLongList[v0]);
                            }
                        }
                    }

                    if (newPolylineLatLongList.Count <= 10000)
                    {
                        foreach (VELatLong p in newPolylineLatLongList)
                        {
                            if (p.Latitude < LatMin)
                            {
                                LatMin = p.Latitude;
                            }

                            if (p.Latitude > LatMax)
                            {
                                LatMax = p.Latitude;
                            }

                            if (p.Longitude < LongMin)
                            {
                                LongMin = p.Longitude;
                            }

                            if (p.Longitude > LongMax)
                            {
                                LongMax = p.Longitude;
                            }

                            Track.Add(p);
                        }
                    }

                    arraySize = newPolylineLatLongList.Count;
                    pixelDistance *= 2;
                }
            }

            // The midpoint is written into LatMax and LongMax, which become the centre. Example:
            // latitudes from 51.0 to 51.2 give 51.1.
            double centreLat = LatMax - LatMin;
            centreLat /= 2;
            LatMax = LatMin + centreLat;

            double centreLong = LongMax - LongMin;
            centreLong /= 2;
            LongMax = LongMin + centreLong;

            return new veMapInfo(new VELatLong(LatMax, LongMax), Track, TrackSize);
        }

        /// <summary>
        /// Converts a position in degrees to chart metres, multiplying by 60 to get minutes first.
        /// </summary>
        private Point ConvertLatLongToMetres(VELatLong p)
        {
            return Melmevo.LapTiming.BasePoint.ConvertLatLongToMetres(p.Latitude * 60, p.Longitude * 60);
        }

        /// <summary>
        /// Advances index past samples with both coordinates exactly 0 and returns the first
        /// remaining one in chart metres, or null with index equal to the count. index is passed by
        /// reference so the caller's loop continues from the accepted sample.
        /// </summary>
        private System.Nullable<Point> GetLatLongPoint(ref int index, FileData CircuitData)
        {
            Melmevo.FileRoutines.MelmevoDataFile.File.Data data = CircuitData.Data.Data;

            List<LongitudeMinutes> LongitudeMinutes = data.LongitudeMinutes;
            List<LatitudeMinutes> LatitudeMinutes = data.LatitudeMinutes;
            int count = LongitudeMinutes.Count;
            while (index < count && ((double)LatitudeMinutes[index] == 0 && (double)LongitudeMinutes[index] == 0))
            {
                index++;
            }

            if (index < count)
            {
                return BasePoint.ConvertLatLongToMetres((double)data.LatitudeMinutes[index], (double)LongitudeMinutes[index]);
            }

            return null;
        }

        /// <summary>
        /// Same walk over the logged file with a stricter filter. A sample is skipped when both
        /// coordinates are 0, when a satellite channel exists and shows fewer than 4, or when a
        /// speed channel exists and shows under 2.5 km/h. Because &amp;&amp; binds tighter than ||,
        /// these are three separate reasons to skip.
        /// </summary>
        private System.Nullable<Point> GetLatLongPoint(ref int index)
        {
            Melmevo.FileRoutines.MelmevoDataFile.File.Data data = filedata.Data.Data;

            int count = data.LongitudeMinutes.Count;
            while (index < count && ((double)data.LongitudeMinutes[index] == 0 && (double)data.LatitudeMinutes[index] == 0 ||
                        data.Satellites != null && (int)data.Satellites[index] < 4 ||
                        data.SpeedKilometresPerHour != null && (double)data.SpeedKilometresPerHour[index] < 2.5))
            {
                index++;
            }

            if (index < count)
            {
                return BasePoint.ConvertLatLongToMetres((double)data.LatitudeMinutes[index], (double)data.LongitudeMinutes[index]);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Keyboard and mouse entry point. Auto-generation is requested for start/finish, finish
        /// and GPS gates only while a generation mode other than None is set.
        /// </summary>
        private void SetStartFinish(SplitType splitType)
        {
            bool checkAutogenerate = false;
            if (splitType == SplitType.GPS || splitType == SplitType.StartFinish || splitType == SplitType.Finish)
            {
                if (((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).GenerateSectorSettings != SectorGenerationTypes.None)
                {
                    checkAutogenerate = true;
                }
            }

            this.SetStartFinish(splitType, null, checkAutogenerate);
        }

        /// <summary>
        /// Places a gate of splitType either at the cursor (split null) or at the given split's
        /// position. It updates the markers and the split list and, for a start/finish or finish,
        /// recounts the laps.
        /// </summary>
        internal void SetStartFinish(SplitType splitType, SplitPoint split, bool checkAutogenerate)
        {
            if (checkAutogenerate)
            {
                ApplicationSettings settings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
                if (settings.GenerateSectorSettings == SectorGenerationTypes.None)
                {
                    settings.GenerateSectorSettings = SectorGenerationTypes.MaxSpeed;
                }
            }

            // A second start/finish replaces the first: the markers are cleared, and the circuit
            // counts as not found until laps are counted again.
            if (this.StartFinishSet == true && splitType == SplitType.StartFinish)
            {
                if (veMap != null)
                {
                    this.veMap.Clear();
                    AddShape(new VEShape(VEShapeType.Polyline, Track));
                }
                else
                {
                    this.startFinishSeries.Clear();
                    this.finishSeries.Clear();
                }

                this.StartFinishSet = false;
                this.CircuitFound = false;
            }

            if (veMap != null)
            {
                Canvas test = new Canvas();
                test.Width = veMap.ActualWidth;
                test.Height = veMap.ActualHeight;
                this.veMap.Visibility = Visibility.Hidden;
                this.mapGrid.Children.Add(test);
                Helper.WaitForPriority();      // Must wait for the canvas to get a position
                System.Windows.Point Pos = Mouse.GetPosition(test);
                this.mapGrid.Children.Remove(test);
                test = null;

                this.veMap.Visibility = Visibility.Visible;
            }
            else
            {
                double difference;
                Point? result = null;
                int index = 0;
                int oldIndex = 0;
                // From the cursor, the nearest trackSeries sample picks a ChartPoints entry, and
                // the entry ten places earlier (or entry 0) gives the direction; index 4 uses 0.
                if (split == null)
                {
                    index = this.cursor.NearestPoint(CursorToolStyles.Both, out difference);
                    if (index >= 0)
                    {
                        oldIndex = index >= 10 ? index - 10 : 0;
                        result = BasePoint.ConvertLatLongToMetres(ChartPoints[index].LatitudeY, ChartPoints[index].LongitudeX);
                    }
                }
                else if (BasePoint.Calculated == true)
                {
                    // A given split is placed only when the base point has been calculated;
                    // otherwise result stays null and nothing is added.
                    result = BasePoint.ConvertLatLongToMetres(
                        (double)split.LatitudeMinutes,
                        (double)split.LongitudeMinutes);
                }

                if (result.HasValue)
                {
                    if (splitType == SplitType.GPS || splitType == SplitType.StartFinish)
                    {
                        ObservableCollection<SplitPoint> splits = null;
                        if (Countries.Any() && Countries[0].SplitFiles.Any())
                        {
                            // Any existing start/finish is removed first. The new gate, either
                            // passed in or built from the cursor samples with twice the gate
                            // width, goes to the front of the list.
                            this.RemoveSplit(SplitType.StartFinish);
                            SplitPoint sp = split == null ? SplitPoint.GetEcefSplitPoint(
                                    (LatitudeMinutes)ChartPoints[index].LatitudeY,
                                    (LongitudeMinutes)ChartPoints[index].LongitudeX,
                                    (LatitudeMinutes)ChartPoints[oldIndex].LatitudeY,
                                    (LongitudeMinutes)ChartPoints[oldIndex].LongitudeX,
                                    Global.Instance.GateWidthMetres * 2,
                                    splitType,
                                    string.Empty) : split;

                            Countries[0].SplitFiles[0].Splits.Insert(0, sp); // start/finish is always the first split
                            splits = this.Countries[0].SplitFiles[0].Splits;
                        }

                        this.startFinishSeries.Clear();
                        this.startFinishSeries.Add(result.Value.X, result.Value.Y);
                        this.StartFinishSet = true;

                        // Passes split only when there is no split list or the list holds no
                        // start/finish (a GPS gate, for instance); otherwise null is passed, so
                        // the whole list is timed. With neither, GetNewLapCount builds a
                        // start/finish from the cursor samples.
                        this.GetNewLapCount(splits == null || !splits.Any(s => s.Type == SplitType.StartFinish) ? split : null, splits, checkAutogenerate, index, oldIndex);
                    }
                    else if (splitType == SplitType.Sector || splitType == SplitType.Finish)
                    {
                        // Sectors and finishes need a start/finish; without one, a message is
                        // shown and nothing changes.
                        if (StartFinishSet)
                        {
                            if (splitType == SplitType.Finish)
                            {
                                this.RemoveSplit(SplitType.Finish);
                            }

                            // A passed split already in the list is not added again, as happens
                            // when the list's own gates are replayed.
                            if (split != null && !Countries[0].SplitFiles[0].Splits.Contains(split))
                            {
                                Countries[0].SplitFiles[0].Splits.Add(split);
                            }
                            else if (split == null)
                            {
                                Countries[0].SplitFiles[0].Splits.Add(SplitPoint.GetEcefSplitPoint(
                                    (LatitudeMinutes)ChartPoints[index].LatitudeY,
                                    (LongitudeMinutes)ChartPoints[index].LongitudeX,
                                    (LatitudeMinutes)ChartPoints[oldIndex].LatitudeY,
                                    (LongitudeMinutes)ChartPoints[oldIndex].LongitudeX,
                                    Global.Instance.GateWidthMetres * 2,
                                    splitType,
                                    string.Empty));
                            }

                            if (splitType == SplitType.Sector)
                            {
                                this.splitSeries.Add(result.Value.X, result.Value.Y);
                                // Adding a sector does not recount laps. A finish changes where
                                // laps end, so it does.
                                this.SectorCount = this.splitSeries.Count + 1;
                            }
                            else
                            {
                                this.finishSeries.Clear();
                                this.finishSeries.Add(result.Value.X, result.Value.Y);
                                this.GetNewLapCount(null, Countries[0].SplitFiles[0].Splits, checkAutogenerate, index, oldIndex);
                            }
                        }
                        else
                        {
                            MessageBox.Show((string)Application.Current.Resources["StartFinishNotSet"], (string)Application.Current.Resources["Information"], MessageBoxButton.OK);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the gate nearest the sample under the cursor and recounts the laps. The
        /// start/finish is never removed this way; if it is the nearest gate, nothing happens.
        /// </summary>
        private void RemoveSplitNearCursor()
        {
            double difference;
            int nearestSplitIndex = this.cursor.NearestPoint(CursorToolStyles.Both, out difference);
            if (nearestSplitIndex < 0)
            {
                return;
            }

            ChartPoint cp = this.ChartPoints[nearestSplitIndex];

            ObservableCollection<SplitPoint> splits = this.Countries[0].SplitFiles[0].Splits;
            SplitPoint nearestSplit = null;
            double distance = double.PositiveInfinity;
            foreach (SplitPoint sp in splits)
            {
                double currentDistance = StartFinishWizard.GetDistance(cp, sp);
                if (currentDistance < distance)
                {
                    nearestSplit = sp;
                    distance = currentDistance;
                }
            }

            if (nearestSplit != null && nearestSplit.Type != SplitType.StartFinish)
            {
                splits.Remove(nearestSplit);

                Point sectorSplit = BasePoint.ConvertLatLongToMetres((double)nearestSplit.LatitudeMinutes, (double)nearestSplit.LongitudeMinutes);
                // The marker is found by exact coordinate equality, which holds because it was
                // drawn from the same conversion of the same coordinates.
                Steema.TeeChart.Styles.Points series = nearestSplit.Type == SplitType.Finish ? this.finishSeries : this.splitSeries;
                for (int i = 0; i < series.Count; i++)
                {
                    SeriesXYPoint seriesPoint = series[i];
                    if (seriesPoint.X == sectorSplit.X && seriesPoint.Y == sectorSplit.Y)
                    {
                        series.Delete(i);
                        break;
                    }
                }

                // Recounting replaces the country entry with an unnamed one that holds the
                // remaining gates.
                CountryInfo countryInfo = GetLapCount(splits);
                Countries.Clear();
                Countries.Add(countryInfo);
                LapsDetected = countryInfo.SplitFiles[0].LapsDetected;
                StartFinishSet = splits.Any(s => s.Type == SplitType.StartFinish);
                CircuitFound = true;
            }
        }

        /// <summary>
        /// Flat distance in metres between a sample and a gate, taking one minute of arc as 1852 m
        /// on both axes with no correction for latitude. Example: differences of 0.003 and 0.004
        /// minutes give 0.005 minutes, which is 9.26 m.
        /// </summary>
        private static double GetDistance(ChartPoint chartPoint, SplitPoint split)
        {
            double difX = Math.Abs(chartPoint.LongitudeX - (double)split.LongitudeMinutes);
            double difY = Math.Abs(chartPoint.LatitudeY - (double)split.LatitudeMinutes);
            double distance = Math.Sqrt(difX * difX + difY * difY);
            distance *= 1852;

            return distance;
        }

        private static double GetDistance(LongitudeMinutes longitude, LatitudeMinutes latitude, SplitPoint split)
        {
            double difX = Math.Abs((double)longitude - (double)split.LongitudeMinutes);
            double difY = Math.Abs((double)latitude - (double)split.LatitudeMinutes);
            double distance = Math.Sqrt(difX * difX + difY * difY);
            distance *= 1852;
            return distance;
        }

        /// <summary>
        /// Removes only the first gate of the given type, if there is one.
        /// </summary>
        private void RemoveSplit(SplitType splitType)
        {
            SplitPoint sp = this.Countries[0].SplitFiles[0].Splits.FirstOrDefault(s => s != null && s.Type == splitType);
            if (sp != null)
            {
                this.Countries[0].SplitFiles[0].Splits.Remove(sp);
            }
        }

        /// <summary>
        /// Times the file against one of three gate sources. With neither split nor splits, it
        /// builds a start/finish from the cursor samples at index and oldIndex; with split, it uses
        /// that gate alone; otherwise it uses the whole list. The result replaces the contents of
        /// Countries and marks the start/finish as set and the circuit as found, even when no lap
        /// is timed.
        /// </summary>
        private void GetNewLapCount(SplitPoint split, ObservableCollection<SplitPoint> splits, bool checkAutogenerate, int index, int oldIndex)
        {
            CountryInfo countryInfo = null;

            // ESC-4283: if no splits then use the start/finish data for calculations
            if (split == null && splits == null)
            {
                countryInfo = GetLapCount(this.ChartPoints[index].LatitudeY, this.ChartPoints[oldIndex].LatitudeY,
                                            this.ChartPoints[index].LongitudeX, this.ChartPoints[oldIndex].LongitudeX);
            }
            else
            {
                countryInfo = split != null 
                    ? GetLapCount((double)split.LatitudeMinutes, (double)split.LatitudeMinutesMinus10, (double)split.LongitudeMinutes, (double)split.LongitudeMinutesMinus10) 
                    : GetLapCount(splits);
            }

            this.Countries.Clear();
            this.Countries.Add(countryInfo);
            this.LapsDetected = countryInfo.SplitFiles[0].LapsDetected;
            this.StartFinishSet = true;
            this.CircuitFound = true;

            if (checkAutogenerate)
            {
                this.AutoGenerateSectors();
            }
        }

        /// <summary>
        /// Removes the current sector points.
        /// </summary>
        /// <param name="ClearFinish">If true, the finish point is also removed.</param>
        private void ClearSplitPoints(bool ClearFinish)
        {
            // Acts only when exactly one country is held.
            if (Countries.Count == 1)
            {
                if (ClearFinish)
                {
                    this.finishSeries.Clear();
                }

                this.splitSeries.Clear();
                SectorCount = 0;

                if (Countries[0].SplitFiles != null && Countries[0].SplitFiles.Count == 1)
                {
                    // Rebuilds the list in place, keeping the start/finish and, unless ClearFinish
                    // is set, the finish. SectorCount becomes 1 when a start/finish is kept, and 0
                    // otherwise.
                    List<SplitPoint> sps = new List<SplitPoint>();
                    foreach (SplitPoint splitPoint in Countries[0].SplitFiles[0].Splits)
                    {
                        if (splitPoint.Type == SplitType.StartFinish)
                        {
                            sps.Add(splitPoint);
                            SectorCount = 1;
                        }
                        else if (splitPoint.Type == SplitType.Finish && !ClearFinish)
                        {
                            sps.Add(splitPoint);
                        }
                    }

                    Countries[0].SplitFiles[0].Splits.Clear();
                    foreach (SplitPoint sp in sps)
                    {
                        Countries[0].SplitFiles[0].Splits.Add(sp);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the generation mode to None first, so nothing regenerates. ClearSplits removes
        /// the sectors and the finish; ClearStartFinish also removes the start/finish, its marker
        /// and the lap count.
        /// </summary>
        private void ClearSplits_Click(object sender, RoutedEventArgs e)
        {
            ((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).GenerateSectorSettings = SectorGenerationTypes.None;

            if (sender == ClearSplits)
            {
                ClearSplitPoints(true);
            }
            else if (sender == ClearStartFinish)
            {
                this.ClearSplitPoints(true);

                if (this.veMap != null)
                {
                    this.veMap.Clear();
                    AddShape(new VEShape(VEShapeType.Polyline, Track));
                }
                else
                {
                    this.startFinishSeries.Clear();
                    SectorCount = 0;

                    if (Countries.Count == 1 && Countries[0].SplitFiles != null && Countries[0].SplitFiles.Count == 1)
                    {
                        Countries[0].SplitFiles[0].Splits.Clear();
                        Countries[0].SplitFiles[0].LapsDetected = 0;
                        LapsDetected = 0;
                    }
                }

                this.StartFinishSet = false;
                this.CircuitFound = false;
            }

            this.mapGrid.Focus();
        }

        /// <summary>
        /// Subscribes to the static LoadComplete event before loading. The handler unsubscribes
        /// itself, so each click adds one subscription and one status push, both undone when the
        /// load completes.
        /// </summary>
        private void LoadSplits_Click(object sender, RoutedEventArgs e)
        {
            Progress.PushStatus((string)Application.Current.Resources["LoadingSplitFile"]);
            Melmevo.FileRoutines.SplitFile.LoadComplete += file_SplitFileStatusComplete;
            Melmevo.FileRoutines.Win.SplitFile.Load(null);
        }

        /// <summary>
        /// Saves a copy of the current gate list; the completion handler unsubscribes and pops the
        /// status pushed here.
        /// </summary>
        private void SaveSplits_Click(object sender, RoutedEventArgs e)
        {
            Progress.PushStatus((string)Application.Current.Resources["SavingSplitFile"]);
            Melmevo.FileRoutines.SplitFile.SaveComplete += this.file_SplitFile_SaveComplete;
            Melmevo.FileRoutines.Win.SplitFile.Save(new List<SplitPoint>(Countries[0].SplitFiles[0].Splits));
        }

        private void file_SplitFile_SaveComplete(object sender, Melmevo.FileRoutines.Events.SaveCompleteEventArgs e)
        {
            Melmevo.FileRoutines.SplitFile.SaveComplete -= this.file_SplitFile_SaveComplete;
            Melmevo.Utilities.Win.Progress.PopStatus((string)Application.Current.Resources["SavingSplitFile"]);
        }

        /// <summary>
        /// Clears everything as the ClearStartFinish button would, then replays the loaded gates in
        /// file order without auto-generation. Sectors and a finish listed before the start/finish
        /// are refused.
        /// </summary>
        private void file_SplitFileStatusComplete(object sender, Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            Melmevo.FileRoutines.SplitFile.LoadComplete -= file_SplitFileStatusComplete;
            Progress.PopStatus((string)Application.Current.Resources["LoadingSplitFile"]);

            if (e.SplitPoints != null)
            {
                ClearSplits_Click(ClearStartFinish, new RoutedEventArgs());
                foreach (SplitPoint splitpoint in e.SplitPoints)
                {
                    SetStartFinish(splitpoint.Type, splitpoint, false);
                }
            }
        }

        /// <summary>
        /// Restores the database gates for the matched circuit. When the circuit has no sector
        /// gates, or no circuit matches, MaxSpeed sectors are generated instead.
        /// sectorCountLocalized starts at 1 so that it counts sectors, which is the gate count plus
        /// one.
        /// </summary>
        private void DefaultSplits_Click(object sender, RoutedEventArgs e)
        {
            ClearSplitPoints(false);
            int sectorCountLocalized = 1;

            if (this.GetCircuit(false))
            {
                this.CircuitFound = true;
                this.CircuitFoundInDatabase = true;
                this.CountryName = this.Countries[0].Name;
                this.CircuitName = Countries[0].SplitFiles[0].Name;
                this.LapsDetected = Countries[0].SplitFiles[0].LapsDetected;

                // ToArray takes a snapshot because SetStartFinish removes and inserts gates in
                // this collection, and changing an ObservableCollection during foreach throws.
                foreach (SplitPoint splitPoint in Countries[0].SplitFiles[0].Splits.ToArray())
                {
                    this.SetStartFinish(splitPoint.Type, splitPoint, false);
                    if (splitPoint.Type == SplitType.Sector)
                    {
                        ++sectorCountLocalized;
                    }
                }

                if (sectorCountLocalized == 1)
                {
                    // only 1 sector, try again with speed sectors
                    appSettings.GenerateSectorSettings = SectorGenerationTypes.MaxSpeed;
                    // Switches the saved mode to MaxSpeed, which stays in the application settings
                    // after this call.
                    this.AutoGenerateSectors();
                    // re-count the sectors
                    foreach (SplitPoint splitPoint in Countries[0].SplitFiles[0].Splits.ToArray())
                    {
                        if (splitPoint.Type == SplitType.Sector)
                        {
                            ++sectorCountLocalized;
                        }
                    }
                }

                this.SectorCount = sectorCountLocalized;
            }
            else
            {
                appSettings.GenerateSectorSettings = SectorGenerationTypes.MaxSpeed;
                this.AutoGenerateSectors();

                foreach (SplitPoint splitPoint in Countries[0].SplitFiles[0].Splits.ToArray())
                {
                    if (splitPoint.Type == SplitType.Sector)
                    {
                        ++sectorCountLocalized;
                    }
                }

                this.SectorCount = sectorCountLocalized;
            }
        }

        /// <summary>
        /// Builds a single start/finish gate from a current and an earlier coordinate pair, and
        /// times the file against it.
        /// </summary>
        private CountryInfo GetLapCount(double LatNow, double LatOld, double LongNow, double LongOld)
        {
            ObservableCollection<SplitPoint> splits = new ObservableCollection<SplitPoint>();
            splits.Add(new SplitPoint(SplitType.StartFinish, ResourceEnumConverter.ConvertToString(SplitType.StartFinish), (LongitudeMinutes)LongNow, (LatitudeMinutes)LatNow, (LongitudeMinutes)LongOld, (LatitudeMinutes)LatOld, null));
            return GetLapCount(splits);
        }

        /// <summary>
        /// Installs the gates as Global.Instance.Splits, recalculates their gate information and
        /// times the file. The fastest-lap fields change only when at least one lap is found;
        /// otherwise the previous values stay. Returns an unnamed country holding one unnamed split
        /// file of length 0.
        /// </summary>
        private CountryInfo GetLapCount(ObservableCollection<SplitPoint> splits)
        {
            CountryInfo countryInfo = new CountryInfo(string.Empty);
            countryInfo.SplitFiles.Add(new WizardSplitFile(string.Empty, 0, splits));
            Global.Instance.Splits = splits;
            LapTiming.CalculateVirtualGateInformation();

            LapData laps = GetLapData(this.filedata.Data);
            
            if (laps.LapCount > 0)
            {
                int fastestLapIndex = FindFastestValidLap(laps.Time, laps.Distance);

                this.fastestLapTime = laps.Time[fastestLapIndex];
                this.fastestLapDistance = laps.Distance[fastestLapIndex];
                this.fastestLapStartIndex = laps.StartIndex[fastestLapIndex];
                this.fastestLapEndIndex = laps.EndIndex[fastestLapIndex];
                countryInfo.SplitFiles[0].LapsDetected = laps.LapCount;
            }

            return countryInfo;
        }

        /// <summary>
        /// Times the file against the gates in Global.Instance.Splits by passing each consecutive
        /// pair of samples, i − 1 and i, to LapTiming.VirtualGate with the minimum speed and
        /// same-gate time from the Constants resource. Each start/finish or finish crossing records
        /// the interpolated time and distance since the previous crossing, counted from 0 before
        /// the first one. That sample serves as both the end of one lap and the start of the next.
        /// </summary>
        public static LapData GetLapData(MelmevoDataFile.ParsedData parsedData)
        {
            SpeedKilometresPerHour speedThreshold = ((Constants)Application.Current.Resources["Constants"]).MinimumSplitSpeedkmh;
            TimeSeconds timeThreshold = ((Constants)Application.Current.Resources["Constants"]).MinimumTimeForSameSplit;

            LapData lapTimes = new LapData();
            double prevTime = 0;
            double prevDistance = 0;
            // Starts at 1 because each step needs the previous sample.
            for (int i = 1; i < parsedData.Details.LineCount; i++)
            {
                SplitResult[] results = LapTiming.VirtualGate(
                    speedThreshold,
                    timeThreshold,
                    parsedData.CalculatedData.ElapsedTimeSeconds[i],
                    parsedData.Data.SpeedKilometresPerHour[i],
                    new DataNowAndThen((double)parsedData.Data.LatitudeMinutes[i], (double)parsedData.Data.LatitudeMinutes[i - 1]),
                    new DataNowAndThen((double)parsedData.Data.LongitudeMinutes[i], (double)parsedData.Data.LongitudeMinutes[i - 1]),
                    new DataNowAndThen((double)parsedData.CalculatedData.ElapsedTimeSeconds[i], (double)parsedData.CalculatedData.ElapsedTimeSeconds[i - 1]),
                    new DataNowAndThen((double)parsedData.CalculatedData.DistanceMetres[i], (double)parsedData.CalculatedData.DistanceMetres[i - 1]));
                foreach (SplitResult sr in results.Where(s => s.Split.Type == SplitType.StartFinish || s.Split.Type == SplitType.Finish))
                {
                    // Interpolated value 0 is read as the time and value 1 as the distance.
                    TimeSeconds time = (TimeSeconds)sr.InterpolatedValues[0];
                    DistanceMetres distance = (DistanceMetres)sr.InterpolatedValues[1];
                    // The else branch runs only while LapCount is negative, and then only records
                    // a start index.
                    if (lapTimes.LapCount >= 0)
                    {
                        lapTimes.Time.Add((double)time - prevTime);
                        lapTimes.Distance.Add((double)distance - prevDistance);
                        lapTimes.EndIndex.Add(i);
                        lapTimes.StartIndex.Add(i);
                    }
                    else // lap start index is only set once the first completed lap is found, and thereafter shouldn't be updated.
                    {
                        lapTimes.StartIndex.Add(i);
                    }

                    prevTime = (double)time;
                    prevDistance = (double)distance;

                    ++lapTimes.LapCount;
                }
            }

            // A negative count is clamped to 0 for callers.
            if (lapTimes.LapCount < 0)
            {
                lapTimes.LapCount = 0;
            }

            return lapTimes;
        }

        /// <summary>
        /// Finds the index of the fastest lap whose distance is within 15% of the median lap distance.
        /// </summary>
        /// <param name="lapTimes">The lap times.</param>
        /// <param name="lapDistances">The lap distances.</param>
        /// <returns>The index of the fastest valid lap, or 0 if none was found.</returns>
        public static int FindFastestValidLap(IEnumerable<double> lapTimes, IEnumerable<double> lapDistances)
        {
            // Null input returns 0, and so does an empty list. Only as many laps as the shorter of
            // the two lists holds are examined.
            if (lapTimes == null || lapDistances == null)
            {
                return 0;
            }

            int lapCount = Math.Min(lapTimes.Count(), lapDistances.Count());
            int fastestLapIndex = 0;
            double fastestLapTime = double.PositiveInfinity;

            // With three or more laps, a lap qualifies only if its distance is within 85% to 115%
            // of the median. Example: distances of 3000, 3050 and 1200 m have a median of 3000, so
            // only laps between 2550 m and 3450 m can win, and the 1200 m lap is skipped however
            // short its time.
            if (lapCount >= 3)
            {
                double medianDistance = Melmevo.Utilities.Extensions.Median(lapDistances);
                for (int i = 0; i < lapCount; i++)
                {
                    // ElementAt walks the sequence for each lap unless the sequence is a list.
                    double lapTime = lapTimes.ElementAt(i);
                    if (lapTime < fastestLapTime)
                    {
                        double lapDistance = lapDistances.ElementAt(i);
                        if (lapDistance >= 0.85 * medianDistance && lapDistance <= 1.15 * medianDistance)
                        {
                            fastestLapTime = lapTime;
                            fastestLapIndex = i;
                        }
                    }
                }
            }
            else
            {
                // With one or two laps, the shortest time wins with no distance check.
                for (int i = 0; i < lapCount; i++)
                {
                    double lapTime = lapTimes.ElementAt(i);
                    if (lapTime < fastestLapTime)
                    {
                        fastestLapTime = lapTime;
                        fastestLapIndex = i;
                    }
                }
            }

            return fastestLapIndex;
        }

        /// <summary>
        /// Adds a shape to the VE map with the thread's decimal separator forced to "." for the
        /// call. AddShape is retried until it does not throw, and the old separator is then put
        /// back.
        /// </summary>
        private void AddShape(VEShape shape)
        {
            System.Globalization.CultureInfo cultureInfo = null;
            string decimalNumberSeparator = string.Empty;
            if (System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator != ".")
            {
                decimalNumberSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                cultureInfo = new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            }
                    
            bool success = false;
            while (success == false)
            {
                try
                {
                    this.veMap.AddShape(shape);
                    success = true;
                }
                catch
                {
                    Helper.WaitForPriority();
                }
            }

            if (decimalNumberSeparator != string.Empty)
            {
                cultureInfo.NumberFormat.NumberDecimalSeparator = decimalNumberSeparator;
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            }

            Helper.WaitForPriority();
        }
        #endregion

        #region IDisposable Support

        private bool disposedValue;

        /// <summary>
        /// When a circuit file load is pending, only the request is recorded, and the load callback
        /// calls Dispose again. Otherwise the chart events are unhooked, the chart, host, worker,
        /// cursor and series are disposed, the data references are dropped and the window is
        /// closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // manages state (managed objects).
                    if (this.loadingSplits)
                    {
                        // disposeRequested makes file_FileStatusComplete call Dispose once
                        // loadingSplits is cleared.
                        disposeRequested = true;
                        if (this.loadingSplits)
                            return;
                    }

                    if (this.mapChart != null)
                    {
                        this.mapChart.MouseDown -= this.mapChart_MouseDown;
                        this.mapChart.MouseUp -= this.mapChart_MouseUp;
                        this.mapChart.Zoomed -= this.mapChart_Zoomed;
                        this.mapChart.Scroll -= this.mapChart_Scroll;
                        this.mapChart.Dispose();
                        this.mapChart = null;
                    }

                    if (this.host != null)
                    {
                        this.host.Dispose();
                        this.host = null;
                    }

                    if (this.chartBw != null)
                    {
                        this.chartBw.DoWork -= new System.ComponentModel.DoWorkEventHandler(this.TChartBw_DoWork);
                        this.chartBw.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(this.TChartBw_RunWorkerCompleted);
                        this.chartBw.Dispose();
                        this.chartBw = null;
                    }

                    // Dropping the data and overlay lets the logged samples be collected even if
                    // the window object is still referenced.
                    this.filedata = null;
                    this.CircuitOverlay = null;

                    this.cursor?.Dispose();
                    this.finishSeries?.Dispose();
                    this.splitSeries?.Dispose();
                    this.startFinishSeries?.Dispose();
                    this.trackOverlay?.Dispose();
                    this.trackSeries?.Dispose();

                    // Closing the window is the last step of disposal.
                    this.Close();
                }
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
