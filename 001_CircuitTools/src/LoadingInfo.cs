using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace CircuitTools
{
	/// <summary>
	/// Flags describing current state of data and loading occurring
	/// </summary>
	[System.Flags]
	public enum LoadingInfo
	{
		/// <summary>
		/// Not loading
		/// </summary>
		NotLoading = 0,

		/// <summary>
		/// Not loading (another name of NotLoading)
		/// </summary>
		None = NotLoading,

		/// <summary>
		/// Loading
		/// </summary>
		Loading = 1,

		/// <summary>
		/// Loading splits
		/// </summary>
		LoadingSplits = 2,

		/// <summary>
		/// Loading outline
		/// </summary>
		LoadingTrackOutline = 4,

		/// <summary>
		/// Calculating channels
		/// </summary>
		CalculatingChannels = 8,

		/// <summary>
		/// Calculating channels (another name of CalculatingChannels)
		/// </summary>
		Calculating = CalculatingChannels,

		/// <summary>
		/// Start Finish Wizard showing
		/// </summary>
		StartFinishWizardRequired = 16,

		/// <summary>
		/// Update session required
		/// </summary>
		UpdateSessionRequired = 32,

		/// <summary>
		/// Load Track Outline Required
		/// </summary>
		LoadTrackOutlineRequest = 64
	}
}
