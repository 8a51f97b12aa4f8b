using System;
using System.Windows;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace CircuitTools
{
	/// <summary>
	/// Yes or No choice of whether to use split information from the file.
	/// </summary>
	public enum UseFileSplitInformation
	{
		Yes,
		No
	}

	/// <summary>
	/// Enum describing the action that has taken place with regards to splits
	/// </summary>
	public enum SplitActions
	{
		/// <summary>
		/// New Split has been created
		/// </summary>
		Create,

		/// <summary>
		/// Split has been renamed
		/// </summary>
		Rename,

		/// <summary>
		/// Split has been moved
		/// </summary>
		Move,

		/// <summary>
		/// Split has been deleted
		/// </summary>
		Delete
	}
}
