namespace CircuitTools
{

	///<summary>
	/// Description of how the X axis should be displayed
	/// </summary>
	public enum XAxis
	{
		/// <summary>
		/// Time - X axis as time
		/// </summary>
		Time,

		/// <summary>
		/// Distance - X axis as distance from start of track
		/// </summary>
		Distance,

		/// <summary>
		/// Position - X axis as position of data in dataset
		/// </summary>
		Position
	}
}
