namespace CircuitTools
{
	/// <summary>
	/// Playback State Enum
	/// used to specify the current playback mode
	/// </summary>
	public enum PlaybackStates
	{
		/// <summary>
		/// Stopped
		/// </summary>
		Stopped,

		/// <summary>
		/// Playing
		/// </summary>
		Playing,

		/// <summary>
		/// Stopped But Wants To Pause
		/// </summary>
		StoppedGoToLastStop,

		/// <summary>
		/// Stopped But Wants to Go To Start
		/// </summary>
		StoppedGoToStart
	}
}
