using Globalized_Enum;
using System.ComponentModel;
using Melmevo.DataTypes;
using Melmevo.WPF.Utilities;

namespace CircuitTools
{
	/// <summary>
	/// Description for the overall metric type
	/// </summary>
	public enum OCTypes
	{
		/// <summary>
		/// Session Session
		/// </summary>
		SessionSession,

		/// <summary>
		/// Main Session
		/// </summary>
		MainSession,

		/// <summary>
		/// Summary session
		/// </summary>
		SummarySession

	}
}
