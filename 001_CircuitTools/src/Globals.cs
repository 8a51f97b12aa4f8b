using System.ComponentModel;

namespace CircuitTools
{
    /// <summary>
    /// The laps that all sessions share: the fastest lap of every session and the datum lap others are compared with.
    /// </summary>
    public class Globals : INotifyPropertyChanged
    {
        /// <summary>
        /// Created by the static initialiser, so every caller shares this one instance. The private
        /// constructor keeps any other instance from being made.
        /// </summary>
        private static readonly Globals singleton = new Globals();

        private Lap globalFastestLap;
        private Lap globalDatumLap;

        private Globals()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The one instance.
        /// </summary>
        public static Globals Singleton => singleton;

        /// <summary>
        /// The fastest lap of all the sessions.
        /// </summary>
        public Lap GlobalFastestLap
        {
            get { return globalFastestLap; }
            // Notifies only when a different lap is assigned, so assigning the same lap again
            // raises no PropertyChanged. GlobalDatumLap below follows the same rule.
            set { if (globalFastestLap != value) { globalFastestLap = value; OnPropertyChanged(nameof(GlobalFastestLap)); } }
        }

        /// <summary>
        /// The lap the others are compared with.
        /// </summary>
        public Lap GlobalDatumLap
        {
            get { return globalDatumLap; }
            set { if (globalDatumLap != value) { globalDatumLap = value; OnPropertyChanged(nameof(GlobalDatumLap)); } }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
