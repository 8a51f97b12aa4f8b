/*
 * Chooses the text brush for a raw data cell. The name column, selected by the parameter, gets
 * black; other cells get a copy of the bound brush. If the channel named in the second value is
 * not among the rows in the third, the copy's opacity is set from the fourth value, which dims
 * that channel.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Globalization;

namespace CircuitTools
{
	public class RawDataColourValueConverter :IMultiValueConverter
	{
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			Brush brush = null;
			string channelName;
			bool channelUsed = false;
			if (parameter is string && (string)parameter == "ChannelNameColumn")
			{
				// Cloned so that its opacity can be changed without touching the shared
				// Brushes.Black, which is frozen.
				brush = Brushes.Black.Clone();
			}
			else if (values[0] is Brush)
			{
				brush = ((Brush)values[0]).Clone();
			}
			if (brush != null && values[1] is string && values[2] is ObservableCollection<RawDataRow>)
			{
				channelName = (string)values[1];
				ObservableCollection<RawDataRow> graphs = (ObservableCollection<RawDataRow>)(values[2]);
				foreach (var graph in graphs)
				{
					if (graph.Name == channelName)
					{
						channelUsed = true;
						break;
					}
				}
				if (!channelUsed)
					brush.Opacity = (double)values[3];
			}
			else
			{
				// This uncloned brush is returned without any change to its opacity.
				brush = Brushes.Black;
			}

			return brush;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
