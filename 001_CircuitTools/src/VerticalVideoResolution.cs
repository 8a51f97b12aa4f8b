namespace CircuitTools
{
	/// <summary>
	/// Describes the video screen sizes available
	/// </summary>
	public enum VerticalVideoResolution
	{
		/// <summary>
		/// Standard Definition - 576 pixels
		/// </summary>
		SD = 576,

		/// <summary>
		/// High Definition - 720 pixels
		/// </summary>
		HD = 720,

		/// <summary>
		/// High Definition Full - 1080 pixels
		/// </summary>
		HD2 = 1080
	}
}
