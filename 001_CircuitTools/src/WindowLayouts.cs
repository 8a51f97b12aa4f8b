namespace CircuitTools
{
    /// <summary>
    /// Enum to denote the different layouts
    /// used when drag and dropping graphs
    /// onto the canvas
    /// </summary>
    public enum WindowLayouts
    {
        /// <summary>
        /// Default Layout
        /// </summary>
        Default,

        /// <summary>
        /// Video Layout
        /// </summary>
        Video,

        /// <summary>
        /// Full Layout
        /// </summary>
        Full,

        /// <summary>
        /// Graph Layout
        /// </summary>
        Graph,

        /// <summary>
        /// Video and Graph Layout (Track Analysis)
        /// </summary>
        VidGraph,

        /// <summary>
        /// Graph only (Track Analysis)
        /// </summary>
        GraphOnly,

        /// <summary>
        /// Session and Video (Session Analysis)
        /// </summary>
        Session,

        /// <summary>
        /// Track and Graph (Session Analysis)
        /// </summary>
        Track,

        /// <summary>
        /// Track and Graph (Session Analysis)
        /// </summary>
        TrackVid,

        /// <summary>
        /// GPlot Layout (Driver Analysis)
        /// </summary>
        GPlot,

        /// <summary>
        /// GPS Layout (Driver Analysis)
        /// </summary>
        GPS,

        /// <summary>
        /// GraphMapSessionVideo Layout (Track Analysis)
        /// </summary>
        GraphMapSessionVideo

    }
}
