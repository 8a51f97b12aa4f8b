namespace CircuitTools
{
	/// <summary>
	/// Different ways of zooming a chart
	/// </summary>
	public enum ChartZoomDirections
	{
		/// <summary>
		/// Zoom In
		/// </summary>
		In,

		/// <summary>
		/// Zoom Out
		/// </summary>
		Out,

		/// <summary>
		/// Zoom to full extents
		/// </summary>
		Full
	}
}
