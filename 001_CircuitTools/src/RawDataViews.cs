using Globalized_Enum;

namespace CircuitTools
{
	/// <summary>
	/// Enumeration denoting different types of Raw Data View
	/// </summary>
	[System.ComponentModel.TypeConverterAttribute(typeof(GlobalizedStringConverter))]
	public enum RawDataViews
	{
		/// <summary>
		/// Current
		/// </summary>
		Current,

		/// <summary>
		/// Min
		/// </summary>
		Min,

		/// <summary>
		/// Max
		/// </summary>
		Max,

		/// <summary>
		/// Range
		/// </summary>
		Range,

		/// <summary>
		/// Delta
		/// </summary>
		Delta,

		/// <summary>
		/// Average
		/// </summary>
		Average,
	}
}
