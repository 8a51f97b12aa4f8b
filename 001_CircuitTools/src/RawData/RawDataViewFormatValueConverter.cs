/*
 * Links the current raw data view, in both directions, to a per-view flag whose view name comes
 * from the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CircuitTools
{
	/// <summary>
	/// Converts each raw data view to a boolean signifying if the view is to be shown
	/// </summary>
	public class RawDataViewFormatValueConverter : IValueConverter
	{
		/// <summary>
		/// The parameter must be one of the six view names, or conversion throws. For example,
		/// parameter "Max" with value Max gives true, and with value Min gives false.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string rawDataViewParamater = (string)parameter;
			RawDataViews rawDataVewValue = (RawDataViews)value;
			RawDataViews datumType;
			switch (rawDataViewParamater)
			{
				case "Current":
					datumType = RawDataViews.Current;
					break;
				case "Min":
					datumType = RawDataViews.Min;
					break;
				case "Max":
					datumType = RawDataViews.Max;
					break;
				case "Range":
					datumType = RawDataViews.Range;
					break;
				case "Delta":
					datumType = RawDataViews.Delta;
					break;
				case "Average":
					datumType = RawDataViews.Average;
					break;
				default:
					throw new Exception("Unhandled RawDataView type. (RawDataControl.xaml.cs)");
			}

			return (rawDataVewValue == datumType);
		}

		/// <summary>
		/// The incoming value is ignored and the parameter's view is returned. So any change pushed
		/// back from the target, true or false, sets the source to that view.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string rawDataViewParamater = (string)parameter;
			RawDataViews datumType;
			switch (rawDataViewParamater)
			{
				case "Current":
					datumType = RawDataViews.Current;
					break;
				case "Min":
					datumType = RawDataViews.Min;
					break;
				case "Max":
					datumType = RawDataViews.Max;
					break;
				case "Range":
					datumType = RawDataViews.Range;
					break;
				case "Delta":
					datumType = RawDataViews.Delta;
					break;
				case "Average":
					datumType = RawDataViews.Average;
					break;
				default:
					throw new Exception("Unhandled RawDataView type. (RawDataControl.xaml.cs)");
			}

			return datumType;
		}
	}
}
