/*
 * Represents one split file: its name, track length, list of split points and number of laps
 * detected. Each property raises a change only when its value actually differs.
 */
using Melmevo.DataSource;
using Melmevo.Utilities;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace CircuitTools
{
    /// <summary>
    /// The debugger shows the file's name in place of the type name.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class WizardSplitFile : BasePropertyChanged
    {
        #region Member Variables
        private ObservableCollection<SplitPoint> splits;
        private string name;
        private double trackLength;
        private int lapsDetected;
        #endregion Member Variables

        public ObservableCollection<SplitPoint> Splits
        {
            get { return splits; }

            set
            {
                if (splits != value)
                {
                    splits = value;
                    OnPropertyChanged(nameof(Splits));
                }
            }
        }

        public string Name
        {
            get { return name; }

            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public double TrackLength
        {
            get { return trackLength; }

            set
            {
                // Lengths are compared exactly, so any difference, however small, raises a
                // notification.
                if (trackLength != value)
                {
                    trackLength = value;
                    OnPropertyChanged("TrackLength");
                }
            }
        }

        /// <summary>
        /// The constructor does not set this, so a new file reports zero laps until it is assigned.
        /// </summary>
        public int LapsDetected
        {
            get { return lapsDetected; }

            set
            {
                if (lapsDetected != value)
                {
                    lapsDetected = value;
                    OnPropertyChanged(nameof(LapsDetected));
                }
            }
        }

        public WizardSplitFile(string Name, double TrackLength, ObservableCollection<SplitPoint> Splits)
        {
            this.Name = Name;
            this.TrackLength = TrackLength;
            // Stores the caller's collection itself, so later changes to it are seen through
            // Splits.
            this.Splits = Splits;
        }
    }
}
