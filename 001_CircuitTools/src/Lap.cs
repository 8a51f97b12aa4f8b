using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Utilities.Win;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace CircuitTools
{
    /// <summary>
    /// The class for storing information about a single lap in a session.
    /// </summary>
    [DebuggerDisplay("{LongName}")]
    public class Lap : Melmevo.Utilities.Win.BasePropertyChanged, ICloneable, IDisposable
    {
        #region Variables and constructors
        /// <summary>
        /// The file data object returned from the Data Source.
        /// </summary>
        FileData fileData = null;

        /// <summary>
        /// Short name for the lap, e.g. “1”
        /// </summary>
        object shortName = "";

        /// <summary>
        /// Long name for the lap, e.g. “Session 1 - Lap 1”
        /// </summary>
        string longName = "";

        /// <summary>
        /// Lap time stored not as an actual DateTime time of day (For instance DateTime.Now) but as a TimeSpan offset since TimeSpan.Zero.
        /// </summary>
        double time;

        /// <summary>
        /// The distance into the file that the lap starts.
        /// </summary>
        double distance;

        /// <summary>
        /// Maximum speed in lap (null if not enabled).
        /// </summary>
        double? vMax;

        /// <summary>
        /// Is this lap the datum for the sessions.
        /// </summary>
        bool datum;

        /// <summary>
        /// List of sector splits for this lap, in order.
        /// </summary>
        List<Split> splits;

        /// <summary>
        /// Internal time in beacon samples, when this lap starts (null if not calculated). Distance is preferred method as it will work if file was recorded with a different sample rate to the current.
        /// </summary>
        int? startTime = 0;

        /// <summary>
        /// Internal time in beacon samples, when this lap ends (null if not calculated). Distance is preferred method as it will work if file was recorded with a different sample rate to the current.
        /// </summary>
        int? endTime = 0;

        /// <summary>
        /// The colour of this lap when drawn on a graph.
        /// </summary>
        System.Windows.Media.Brush colour = System.Windows.Media.Brushes.Transparent;

        /// <summary>
        /// Is this lap drawn on the graph.
        /// </summary>
        protected bool isDisplayed;

        /// <summary>
        /// Have all the splits in this lap got endTimes as they should have?
        /// </summary>
        bool finalised;

        /// <summary>
        /// Pointer to the Session object that this lap is in.
        /// </summary>
        Session session;

        /// <summary>
        /// Leaves Splits null; Clone reads the list, so calling Clone on a lap built only this way
        /// fails on the null list.
        /// </summary>
        public Lap() { }

        /// <summary>
        /// Full constructor.
        /// </summary>
        public Lap(Session session, FileData fileData, double time, double? vMax, List<Split> splits, int? startTime, int? endTime)
        {
            this.FileData = fileData;
            this.Time = time;
            this.VMax = vMax;
            // Each split is cloned so the new lap owns its own copies; null entries are kept so
            // positions still match the source list. A null list throws here.
            this.Splits = new List<Split>(splits.Capacity);
            foreach (var split in splits)
            {
                if (split != null)
                {
                    this.Splits.Add((Split)split.Clone());
                }
                else
                {
                    this.Splits.Add(null);
                }
            }
            this.StartTime = startTime;
            this.EndTime = endTime;
            // Assigned to the field, so no Session change notification is raised during
            // construction.
            this.session = session;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The file data object returned from the Data Source.
        /// </summary>
        public FileData FileData
        {
            get { return fileData; }
            set { if (fileData != value) { fileData = value; OnPropertyChanged("FileData"); } }
        }

        /// <summary>
        /// Short name for the lap, e.g. “1”
        /// </summary>
        public object ShortName
        {
            get { return shortName; }
            // ShortName is an object, so != compares references and an equal value in a new
            // instance still raises a change.
            set { if (shortName != value) { shortName = value; OnPropertyChanged("ShortName"); } }
        }

        /// <summary>
        /// Long name for the lap, e.g. “Session 1 - Lap 1”
        /// </summary>
        public string LongName
        {
            get { return longName; }
            set { if (longName != value) { longName = value; OnPropertyChanged("LongName"); } }
        }

        /// <summary>
        /// Lap time stored not as an actual DateTime time of day (For instance DateTime.Now) but as a TimeSpan offset since TimeSpan.Zero.
        /// </summary>
        public double Time
        {
            get { return time; }
            set { if (time != value) { time = value; OnPropertyChanged("Time"); } }
        }

        /// <summary>
        /// The distance into the file that the lap starts.
        /// </summary>
        public double Distance
        {
            get { return distance; }
            set { if (distance != value) { distance = value; OnPropertyChanged("Distance"); } }
        }

        /// <summary>
        /// Maximum speed in lap (null if not enabled).
        /// </summary>
        public double? VMax
        {
            get { return vMax; }
            set { if (vMax != value) { vMax = value; OnPropertyChanged("VMax"); } }
        }

        /// <summary>
        /// Is this lap the datum for the sessions.
        /// </summary>
        public bool Datum
        {
            get { return datum; }
            set { if (datum != value) { datum = value; OnPropertyChanged("Datum"); } }
        }

        /// <summary>
        /// List of sector splits for this lap, in order.
        /// </summary>
        public List<Split> Splits
        {
            get { return splits; }
            set { if (splits != value) { splits = value; OnPropertyChanged("Splits"); } }
        }

        /// <summary>
        /// Internal time in beacon samples, when this lap starts (null if not calculated). Distance is preferred method as it will work if file was recorded with a different sample rate to the current.
        /// </summary>
        public int? StartTime
        {
            get { return startTime; }
            set { if (startTime != value) { startTime = value; OnPropertyChanged("StartTime"); } }
        }

        /// <summary>
        /// Internal time in beacon samples, when this lap ends (null if not calculated). Distance is preferred method as it will work if file was recorded with a different sample rate to the current.
        /// </summary>
        public int? EndTime
        {
            get { return endTime; }
            set { if (endTime != value) { endTime = value; OnPropertyChanged("EndTime"); } }
        }

        /// <summary>
        /// The colour of this lap when drawn on a graph.
        /// </summary>
        public System.Windows.Media.Brush Colour
        {
            get { return colour; }
            set { if (colour != value) { colour = value; OnPropertyChanged("Colour"); } }
        }

        /// <summary>
        /// Is this lap drawn on the graph.
        /// </summary>
        public bool IsDisplayed
        {
            get { return isDisplayed; }
            set
            {
                if (isDisplayed != value)
                {
                    // The field is set before the limit check so a refused request can be rolled
                    // back below.
                    isDisplayed = value;

                    if (isDisplayed)
                    {
                        int showRunsCount = SessionDataControl.ShowRunsCount;
                        // The count is read before this lap is shown, so it is refused when
                        // MaxRuns laps are already displayed.
                        if (showRunsCount >= ((Constants)Application.Current.Resources["Constants"]).MaxRuns)
                        {
                            // Rolled back with no change notification, leaving the flag false.
                            isDisplayed = false;
                            string title = (string)Application.Current.Resources["Too many runs"];
                            MessageBox.Show(string.Format((string)Application.Current.Resources["YouCanOnlyShowRunsFormat"], ((Constants)Application.Current.Resources["Constants"]).MaxRuns), title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        else
                        {
                            // A colour is taken only while the lap still has the default
                            // Transparent brush, so hiding and showing again keeps its first
                            // colour.
                            if (this.Colour == System.Windows.Media.Brushes.Transparent)
                            {
                                Colour = NewColour();
                            }
                        }
                    }

                    OnPropertyChanged("IsDisplayed");
                }
            }
        }

        /// <summary>
        /// Have all the splits in this lap got endTimes as they should have?
        /// </summary>
        public bool Finalised
        {
            get { return finalised; }
            // Unlike the other properties, no change notification is raised.
            set { finalised = value; }
        }

        /// <summary>
        /// Pointer to the Session object that this lap is in.
        /// </summary>
        public Session Session
        {
            get { return session; }
            // Raises a notification on every assignment, even when the session is unchanged.
            set { session = value; OnPropertyChanged("Session"); }
        }
        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls. 

        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Displays this lap if the maximum number of shown runs has not been reached.
        /// </summary>
        public void SetDisplayingIfPossible()
        {
            // Checking the limit here avoids the warning box the IsDisplayed setter shows when the
            // limit is reached.
            if (SessionDataControl.ShowRunsCount < ((Constants)Application.Current.Resources["Constants"]).MaxRuns)
            {
                this.IsDisplayed = true;
            }
        }

        /// <summary>
        /// Returns the first free colour for a lap.
        /// THIS METHOD SHOULD ONLY BE USED BY THE LAP'S ISDISPLAYED SETTER.
        /// </summary>
        /// <returns>Returns the first free colour for a lap.</returns>
        private System.Windows.Media.Brush NewColour()
        {
            System.Windows.Media.Brush newColour = null;
            // Colours are handed out in LapColours order; the first free one is marked in use so
            // no other lap gets it.
            foreach (ColourInUse colour in SessionDataControl.LapColours)
            {
                if (!colour.InUse)
                {
                    newColour = colour.Colour;

                    colour.InUse = true;
                    
                    break;
                }
            }
            if (newColour == null)
            {
                // When every colour is taken, White is returned and no entry is marked, so several
                // laps can share it.
                newColour = System.Windows.Media.Brushes.White;
            }
            return newColour;
        }

        /// <summary>
        /// Clones this Lap object into a new Lap object.
        /// </summary>
        /// <returns>Returns the clone lap object this this lap.</returns>
        public object Clone()
        {
            // Fields are copied directly, so no change notifications fire and the IsDisplayed
            // setter's limit check and colour allocation are skipped; the clone shares this lap's
            // colour brush.
            Lap lap = new Lap
            {
                fileData = this.fileData,
                shortName = this.shortName,
                longName = this.longName,
                time = this.time,
                distance = this.distance,
                vMax = this.vMax,
                datum = this.datum,
                splits = new List<Split>(this.splits.Capacity),
                startTime = this.startTime,
                endTime = this.endTime,
                colour = this.colour,
                isDisplayed = isDisplayed,
                session = this.session
            };

            // Splits are cloned one by one, with null entries kept, so the clone does not share
            // split objects with this lap.
            foreach (var split in this.splits)
            {
                if (split != null)
                {
                    lap.splits.Add((Split)split.Clone());
                }
                else
                {
                    lap.splits.Add(null);
                }
            }

            return lap;
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Handlers are removed first so listeners are released along with the lap.
                    this.ClearPropertyChanged();
                    this.fileData = null;
                    this.session = null;
                    if (splits != null)
                    {
                        // Null entries are skipped; the list is then emptied so disposed splits
                        // cannot be reached through it.
                        foreach (Split split in splits.Where(s => s != null))
                        {
                            split.Dispose();
                        }
                        this.Splits.Clear();
                    }
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Code to correctly dispose of this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Wrapper class for lap selections used
    /// </summary>
    public class LapData
    {
        #region Variables and constructor
        /// <summary>
        /// List of distance values for this lap, taken from the position in the file.
        /// </summary>
        internal List<double> Distance;

        /// <summary>
        /// List of time values for this lap, taken from the position in the file.
        /// </summary>
        internal List<double> Time;

        /// <summary>
        /// For Cfd files, this is the sector index of the start and finish lines for the sector.
        /// For Dbn files, this is the internal time index of the start and finish lines for the sector.
        /// </summary>
        internal List<int> StartIndex;

        /// <summary>
        /// For Cfd files, this is the sector index of the start and finish lines for the sector.
        /// For Dbn files, this is the internal time index of the start and finish lines for the sector.
        /// </summary>
        internal List<int> EndIndex;

        /// <summary>
        /// Lap count within list of splits.
        /// </summary>
        internal int LapCount;
        
        /// <summary>
        /// Constructor for the LapData.
        /// </summary>
        internal LapData()
        {
            Distance = new List<double>();
            Time = new List<double>();
            StartIndex = new List<int>();
            EndIndex = new List<int>();
            LapCount = -1;
        }
        #endregion
    }
}
