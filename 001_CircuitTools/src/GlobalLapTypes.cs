namespace CircuitTools
{
	/// <summary>
	/// Enumerates global lap types
	/// </summary>
	public enum GlobalLapTypes
	{
		/// <summary>
		/// Fastest
		/// </summary>
		Fastest,

		/// <summary>
		/// Datum
		/// </summary>
		Datum
	}
}
