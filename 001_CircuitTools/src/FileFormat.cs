namespace CircuitTools
{
	/// <summary>
	/// Supported formats for reading data files
	/// </summary>
	public enum FileFormat
	{
		/// <summary>
		/// No format
		/// </summary>
		None,

		/// <summary>
		/// Vbox file format
		/// </summary>
		VBO,

		/// <summary>
		/// Dbn file format
		/// </summary>
		DBN
	}
}
