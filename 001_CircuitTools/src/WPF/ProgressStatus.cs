namespace CircuitTools
{
    /// <summary>
    /// Class to hold data relating to a method's current progress status.
    /// </summary>
    public class ProgressStatus
    {
        #region Variables

        /// <summary>
        /// This is fixed at construction, so a status cannot change whether it blocks the UI while
        /// it is on the stack.
        /// </summary>
        private readonly bool uiEnabled;
        private string text;
        /// <summary>
        /// -1 means no segments. Tick throws on it, and the bar skips a level whose total is not
        /// above 0 unless a percentage is set.
        /// </summary>
        private int segmentsTotal;
        /// <summary>
        /// This is not clamped. Pops add the child's weighting, so it can pass SegmentsTotal.
        /// </summary>
        private int segmentsComplete;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Gets or sets the segments total.
        /// </summary>
        /// <value>
        /// The segments total.
        /// </value>
        public int SegmentsTotal
        {
            get { return segmentsTotal; }
            set { segmentsTotal = value; }
        }

        /// <summary>
        /// Gets or sets the segments complete.
        /// </summary>
        /// <value>
        /// The segments complete.
        /// </value>
        public int SegmentsComplete
        {
            get { return segmentsComplete; }
            set { segmentsComplete = value; }
        }

        /// <summary>
        /// This scales the bar share of this level and every level below it. It is also what the
        /// parent gains when this status is popped.
        /// </summary>
        private int weighting;

        /// <summary>
        /// Gets or sets the weighting.
        /// </summary>
        /// <value>
        /// The weighting.
        /// </value>
        public int Weighting
        {
            get { return weighting; }
            set { weighting = value; }
        }

        /// <summary>
        /// Gets whether the UI should be enabled whilst this ProgressStatus is in the stack.
        /// </summary>
        /// <value>
        /// <c>true</c> if the UI should be enabled; otherwise, <c>false</c>.
        /// </value>
        public bool UIEnabled
        {
            get
            {
                return uiEnabled;
            }
        }

        /// <summary>
        /// -1 means unset. When it is set, it replaces the segment fraction in the bar calculation.
        /// </summary>
        private double percentComplete = -1;

        /// <summary>
        /// Gets or sets the percent complete. If this is set it supercedes the SegmentsTotal and SegmentsComplete properties. It must be manually reset.
        /// </summary>
        /// <value>
        /// The percent complete.
        /// </value>
        public double PercentComplete
        {
            get { return percentComplete; }
            set { percentComplete = value; }
        }        
        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ProgressStatus"/> class.
        /// </summary>
        /// <param name="text">The text to display as status.</param>
        /// <param name="segmentsTotal">The total number of segments/steps required to complete.</param>
        /// <param name="weighting">The weighting (used in calculating the progress bar value).</param>
        /// <param name="uiEnabled">A flag which defines whether the UI should be enabled whilst this ProgressStatus is in the stack.</param>
        public ProgressStatus(string text, int segmentsTotal, int weighting, bool uiEnabled)
        {
            this.text = text;
            this.segmentsTotal = segmentsTotal;
            this.segmentsComplete = 0;
            this.weighting = weighting;
            this.uiEnabled = uiEnabled;
        } 
        #endregion
    }
}
