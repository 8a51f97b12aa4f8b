namespace Melmevo.WPF.Video
{
	/// <summary>
	/// Holds a seek waiting for the pipeline of a <see cref="VideoChannel"/> to finish changing state.
	/// </summary>
	internal class SeekDetails
	{
		/// <summary>
		/// Creates a new instance of the <see cref="SeekDetails"/> class.
		/// </summary>
		/// <param name="position">The position to seek to, in seconds.</param>
		/// <param name="speed">The playback speed.</param>
		/// <param name="mode">The seek mode.</param>
		public SeekDetails(double position, double speed, SeekMode mode)
		{
			// The values are fixed when the seek is requested, so a queued seek replays its own
			// speed and mode even if the channel's playback speed changes before it runs.
			this.Position = position;
			this.Speed = speed;
			this.Mode = mode;
		}

		/// <summary>
		/// Gets the position to seek to, in seconds.
		/// </summary>
		public double Position { get; }

		/// <summary>
		/// Gets the playback speed.
		/// </summary>
		public double Speed { get; }

		/// <summary>
		/// Gets the seek mode.
		/// </summary>
		public SeekMode Mode { get; }
	}
}
