using System;
using System.Diagnostics;
using Melmevo.Utilities.Win;


namespace CircuitTools
{
    /// <summary>
    /// The class for split times.
    /// </summary>
    [DebuggerDisplay("{StartTime}->{EndTime}")]
    public class Split : BasePropertyChanged, ICloneable, IDisposable
    {
        #region Variables and constructors
        /// <summary>
        /// Short name for the sector, e.g. “1”
        /// </summary>
        string name = "";

        /// <summary>
        /// Sector time, the time it took to get from the (n-1)th split to the nth split.
        /// </summary>
        double? splitToSplitTime = 0;

        /// <summary>
        /// Sector time, the time it took to get from the start to the nth split.
        /// </summary>
        double? startToSplitTime = 0;

        /// <summary>
        /// Internal time in beacon samples, when the split starts (null if not calculated). Distance is preferred method as it will work if file was recorded with a different sample rate to the current.
        /// </summary>
        int? startTime = 0;

        /// <summary>
        /// Internal time in beacon samples, when the split ends (null if not calculated). Distance is preferred method as it will work if file was recorded with a different sample rate to the current.
        /// </summary>
        int? endTime = 0;

        /// <summary>
        /// Have the times of this split been finalised. Will be false if not all laps have reached this split.
        /// </summary>
        bool finalised;

        /// <summary>
        /// All times start at zero, not null, until they are set. Clone relies on this constructor.
        /// </summary>
        public Split() { }

        /// <summary>
        /// Full constructor of a split.
        /// </summary>
        public Split(string name, double? splitToSplitTime, double? startToSplitTime, int? startTime, int? endTime)
        {
            // The values go through the setters, so each one that differs from its field's initial
            // value raises PropertyChanged.
            this.Name = name;
            this.SplitToSplitTime = splitToSplitTime;
            this.StartToSplitTime = startToSplitTime;
            this.StartTime = startTime;
            this.EndTime = endTime;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Short name for the sector, e.g. “1”
        /// </summary>
        public string Name
        {
            get { return name; }
            // The event is raised only when the value actually changes, so assigning the same
            // value causes no refresh.
            set { if (name != value) { name = value; OnPropertyChanged("Name"); } }
        }

        /// <summary>
        /// Sector time, the time it took to get from the (n-1)th split to the nth split.
        /// </summary>
        public double? SplitToSplitTime
        {
            get { return splitToSplitTime; }
            set { if (splitToSplitTime != value) { splitToSplitTime = value; OnPropertyChanged("SplitToSplitTime"); } }
        }

        /// <summary>
        /// Sector time, the time it took to get from the start to the nth split.
        /// </summary>
        public double? StartToSplitTime
        {
            get { return startToSplitTime; }
            set { if (startToSplitTime != value) { startToSplitTime = value; OnPropertyChanged("StartToSplitTime"); } }
        }

        /// <summary>
        /// Internal time in beacon samples, when the split starts (null if not calculated). Distance is preferred method as it will work if file was recorded with a different sample rate to the current.
        /// </summary>
        public int? StartTime
        {
            get { return startTime; }
            set { if (startTime != value) { startTime = value; OnPropertyChanged("StartTime"); } }
        }

        /// <summary>
        /// Internal time in beacon samples, when the split ends (null if not calculated). Distance is preferred method as it will work if file was recorded with a different sample rate to the current.
        /// </summary>
        public int? EndTime
        {
            get { return endTime; }
            set { if (endTime != value) { endTime = value; OnPropertyChanged("EndTime"); } }
        }

        /// <summary>
        /// Have the times of this split been finalised. Will be false if not all laps have reached this split.
        /// </summary>
        public bool Finalised
        {
            get { return finalised; }
            // Unlike the other properties, Finalised raises no change notification, so bound views
            // don't refresh when it changes.
            set { finalised = value; }
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Makes repeated Dispose calls harmless.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls. 
        #endregion

        #region Methods

        /// <summary>
        /// Clones this Split object into a new Split object.
        /// </summary>
        /// <returns>Returns the clone of this split.</returns>
        public object Clone()
        {
            // The clone is a new object with no PropertyChanged subscribers, so listeners on this
            // split are not carried over.
            return new Split
            {
                Name = this.Name,
                SplitToSplitTime = this.SplitToSplitTime,
                startToSplitTime = this.StartToSplitTime,
                StartTime = this.StartTime,
                EndTime = this.EndTime,
                Finalised = this.Finalised
            };
        }

        #region IDisposable Support

        /// <summary>
        /// Standard dispose pattern: managed cleanup runs only when disposing is true, and only on
        /// the first call. Subclasses can override it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dropping the subscribers means the split no longer holds references to its
                    // listeners.
                    this.ClearPropertyChanged();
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
            // Tells the runtime not to finalise this object, because cleanup has already run.
            GC.SuppressFinalize(this);
        }
        #endregion

        #endregion
    }
}
