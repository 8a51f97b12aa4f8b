using Globalized_Enum;
using System;

namespace CircuitTools
{
	/// <summary>
	/// Enum describing the different configuration types of software
	/// </summary>
	[System.ComponentModel.TypeConverterAttribute(typeof(GlobalizedStringConverter))]
	public enum ConfigurationTypes
	{
		/// <summary>
		/// Debug configuration
		/// </summary>
		Debug,

		/// <summary>
		/// Beta configuration
		/// </summary>
		Beta,

		/// <summary>
		/// Release configuration
		/// </summary>
		Release,

		/// <summary>
		/// Release configuration without file transfer and without video
		/// </summary>
		Release_No_Transfer_No_Video,

		/// <summary>
		/// Release configuration without file transfer, with video
		/// </summary>
		Release_NoTransfer_Video,

		/// <summary>
		/// Release configuration with file transfer, without video
		/// </summary>
		Release_Transfer_NoVideo
	}
}
