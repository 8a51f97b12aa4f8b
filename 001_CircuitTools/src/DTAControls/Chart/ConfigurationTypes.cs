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
		Release
	}
}
