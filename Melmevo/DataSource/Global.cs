using System.Collections.ObjectModel;

namespace Melmevo.DataSource
{
    /// <summary>
    /// The lap-timing state shared by the program: the gates and their width.
    /// </summary>
    public class Global
    {
        private static readonly Global instance = new Global();

        private ObservableCollection<SplitPoint> splits = new ObservableCollection<SplitPoint>();

        private Global()
        {
        }

        public static Global Instance => instance;

        /// <summary>
        /// The gates that lap timing works on. Set it, then call LapTiming.CalculateVirtualGateInformation.
        /// </summary>
        public ObservableCollection<SplitPoint> Splits
        {
            get { return this.splits; }
            set { this.splits = value ?? new ObservableCollection<SplitPoint>(); }
        }

        /// <summary>
        /// Half the width of each gate, in metres.
        /// </summary>
        public DistanceMetres GateWidthMetres { get; set; } = 20;
    }
}
