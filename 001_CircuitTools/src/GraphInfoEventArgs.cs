/*
 * Event data carrying the runs to graph and a ForceUpdate flag that defaults to true.
 */
using System;

namespace CircuitTools
{
	public class GraphInfoEventArgs : EventArgs
	{
		public readonly GraphRunInfo[] GraphRunInfos;
		public readonly bool ForceUpdate;
		public GraphInfoEventArgs(GraphRunInfo[] graphRunInfos, bool forceUpdate = true)
		{
			this.GraphRunInfos = graphRunInfos;
			this.ForceUpdate = forceUpdate;
		}
	}
}
