namespace CircuitTools
{
	/// <summary>
	/// Describes the type of action to take for a data file
	/// </summary>
	public enum StartupScreenAction
	{
		/// <summary>
		/// Close the Splash Screen
		/// </summary>
		Close,
		
		/// <summary>
		/// Show the Load file dialog
		/// </summary>
		LoadFiles,
		
		/// <summary>
		/// Show the Transfer Files dialog
		/// </summary>
		FileTransfer,
		
		/// <summary>
		/// Opens the quick start guide
		/// </summary>
		QuickStartVideo,

        /// <summary>
        /// Opens the software guide
        /// </summary>
        SoftwareGuide,

        /// <summary>
        /// Ignores the splash screen
        /// </summary>
        Ignore,

        /// <summary>
        /// Opens recently opened file
        /// </summary>
        OpenRecentFile
	}
}
