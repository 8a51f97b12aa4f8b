/*
 * Contract through which receivers hear of changed session data, no runs being displayed, or a
 * changed file name.
 */
using System.Collections.Generic;
using Melmevo.DataTypes;

namespace CircuitTools
{
	internal interface ISessionDataChanged
	{
		void SessionDataChanged(List<SessionDataInformation> newSessionInfos, bool updateAll, Range<int> showSplitIndexRange);
		void NoRunsDisplaying();
		void FileNameChanged(FileNameChangedEventArgs e);
	}
}
