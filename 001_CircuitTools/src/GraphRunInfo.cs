/*
 * Bindable description of one run shown on a graph: its name, brush, source file data, a start and
 * end index and a minimum X. Each setter stores the value and raises a change notification only
 * when the new value differs, so assigning the same value again does not make bindings refresh.
 */
using System.Diagnostics;
using System.Windows.Media;
using Melmevo.Utilities;

namespace CircuitTools
{
	[DebuggerDisplay("{runName}")]
	public class GraphRunInfo : BasePropertyChanged
	{
		private string runName = string.Empty;
		public string RunName
		{
			get { return runName; }
			set
			{
				if (runName != value)
				{
					runName = value;
					OnPropertyChanged("RunName");
				}
			}
		}

		/// <summary>
		/// Defaults to black, so a run built with the parameterless constructor still has a usable
		/// brush.
		/// </summary>
		private Brush colour = Brushes.Black;
		public Brush Colour
		{
			get { return colour; }
			set
			{
				if (colour != value)
				{
					colour = value;
					OnPropertyChanged("Colour");
				}
			}
		}

		private FileData fileData;
		public FileData FileData
		{
			get { return fileData; }
			set
			{
				if (fileData != value)
				{
					fileData = value;
					OnPropertyChanged("FileData");
				}
			}
		}

		private int startIndex;
		public int StartIndex
		{
			get { return startIndex; }
			set
			{
				if (startIndex != value)
				{
					startIndex = value;
					OnPropertyChanged("StartIndex");
				}
			}
		}

		private int endIndex;
		public int EndIndex
		{
			get { return endIndex; }
			set
			{
				if (endIndex != value)
				{
					endIndex = value;
					OnPropertyChanged("EndIndex");
				}
			}
		}

		private int minX;
		public int MinX
		{
			get { return minX; }
			set
			{
				if (minX != value)
				{
					minX = value;
					OnPropertyChanged("MinX");
				}
			}
		}

		public GraphRunInfo()
		{
		}

		/// <summary>
		/// Assigns through the properties rather than the fields, so each value that differs from
		/// its default raises its own change notification during construction.
		/// </summary>
		public GraphRunInfo(string runName, Brush colour, FileData fileData, int startIndex, int endIndex, int minX)
		{
			RunName = runName;
			Colour = colour;
			this.FileData = fileData;
			StartIndex = startIndex;
			EndIndex = endIndex;
			MinX = minX;
		}
	}
}
