namespace CircuitTools
{
	/// <summary>
	/// Enum describing different types of chart
	/// </summary>
	public enum ChartTypes
	{
		/// <summary>
		/// Graph chart
		/// </summary>
		Graph,

		/// <summary>
		/// Track chart
		/// </summary>
		Track,

		/// <summary>
		/// GPlot chart
		/// </summary>
		GPlot,

		/// <summary>
		/// No Chart
		/// </summary>
		None
	}
}
