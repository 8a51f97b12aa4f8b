using System.Windows;

namespace CircuitTools
{
	/// <summary>
	/// Direction to pass scroll control calls to
	/// </summary>
	public enum ChartScrollDirections
	{
		/// <summary>
		/// Left
		/// </summary>
		Left,

		/// <summary>
		/// Right
		/// </summary>
		Right,

		/// <summary>
		/// Up
		/// </summary>
		Up,

		/// <summary>
		/// Down
		/// </summary>
		Down,

		/// <summary>
		/// Page Up
		/// </summary>
		PageUp,

		/// <summary>
		/// Page Down
		/// </summary>
		PageDown,

		/// <summary>
		/// Home
		/// </summary>
		Home,

		/// <summary>
		/// End
		/// </summary>
		End
	}
}
