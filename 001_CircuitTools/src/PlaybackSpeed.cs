using Globalized_Enum;

namespace CircuitTools
{
	/// <summary>
	/// Playback speed enum
	/// </summary>
	[System.ComponentModel.TypeConverterAttribute(typeof(GlobalizedStringConverter))]
	public enum PlaybackSpeed
	{
		/// <summary>
		/// x0.125
		/// </summary>
		X0125 = 125,

		/// <summary>
		/// x0.25
		/// </summary>
		X025 = 250,

		/// <summary>
		/// x0.5
		/// </summary>
		X05 = 500,

		/// <summary>
		/// x1
		/// </summary>
		X1 = 1000,

		/// <summary>
		/// x2
		/// </summary>
		X2 = 2000,

		/// <summary>
		/// x4
		/// </summary>
		X4 = 4000,

		/// <summary>
		/// x8
		/// </summary>
		X8 = 8000
	}
}
