namespace CircuitTools
{
	/// <summary>
	/// Enumerates chart sector types
	/// </summary>
	public enum SectorGenerationTypes
	{
		/// <summary>
		/// No sectors
		/// </summary>
		None,

		/// <summary>
		/// Equal in size
		/// </summary>
		Equal,

		/// <summary>
		/// Max Speed
		/// </summary>
		MaxSpeed,

		/// <summary>
		/// Accel Decel
		/// </summary>
		AccelDecel
	}
}
