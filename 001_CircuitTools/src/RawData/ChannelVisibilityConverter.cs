/*
 * Returns true when the channel name in the first binding value is in the collection of names in
 * the second. Returns false if it is not there, or if either value is missing or has another type.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;

namespace CircuitTools
{
	public class ChannelVisibilityConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			string curChannel=string.Empty;
			ObservableCollection<string> channels=new ObservableCollection<string>();
			bool returnValue=false;

			if (values[0] is string && values[1] is ObservableCollection<string>)
			{
				curChannel = (string)values[0];
				channels = (ObservableCollection<string>)values[1];
				if (channels.Contains(curChannel))
				{
					returnValue=true;
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Conversion is one-way only.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
