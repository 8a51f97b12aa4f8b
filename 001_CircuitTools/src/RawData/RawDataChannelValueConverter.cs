/*
 * Formats one cell of the raw data grid. It picks the statistic chosen by the current view from a
 * channel, then renders it according to the row's value type and the unit settings. Bindings
 * supply the row, the channel and the view. If those are missing or have other types the cell
 * shows a dash, and a null statistic also shows a dash.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Melmevo.DataSource;

namespace CircuitTools
{
	public class RawDataChannelValueConverter : IMultiValueConverter
	{
		/// <summary>
		/// These localised names are read once, at construction. Rows whose names equal them get
		/// special formatting below.
		/// </summary>
		private readonly string combinedG;
		private readonly string utcTime;
		public RawDataChannelValueConverter()
		{
			combinedG = (string)Application.Current.Resources["CombinedG"];
			utcTime = (string)Application.Current.Resources["UTC Time"];
		}
		/// <summary>
		/// Must be assigned before any non-null value is formatted, because the unit and
		/// view-format branches read it.
		/// </summary>
		public ApplicationSettings ApplicationSettings { get; set; }

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values[0] is RawDataRow && values[1] is RawDataChannel && values[2] is RawDataViews)
			{
				RawDataRow rawDataRow = (RawDataRow)values[0];
				RawDataChannel rawDataChannel= (RawDataChannel)values[1];

				double? returnValue=null;
				// Selects which stored statistic to show. A view without a case here throws.
				switch ((RawDataViews)values[2])
				{
					case RawDataViews.Current:
						returnValue=rawDataChannel.Current;
						break;
					case RawDataViews.Min:
						returnValue=rawDataChannel.Min;
						break;
					case RawDataViews.Max:
						returnValue=rawDataChannel.Max;
						break;
					case RawDataViews.Range:
						returnValue=rawDataChannel.Range;
						break;
					case RawDataViews.Delta:
						returnValue=rawDataChannel.Delta;
						break;
					case RawDataViews.Average:
						returnValue=rawDataChannel.Average;
						break;
					default:
						throw new Exception("Unhandled RawDataView setting. (RawDataControl.xaml.cs)");

				}

				string rawData = "-";

				if(returnValue != null)
				{

					if(rawDataRow.Type == typeof(AccelerationG))
					{
						// The combined G row uses the WithoutNaNAndInfinity option, unlike other
						// acceleration rows.
						if(rawDataRow.Name == combinedG)
						{
							rawData = ((AccelerationG)returnValue).ToString(ApplicationSettings.AccelerationUnits, ToStringOptions.WithoutNaNAndInfinity);
						}
						else
						{
							rawData = ((AccelerationG)returnValue).ToString(ApplicationSettings.AccelerationUnits);
						}
					}
					else if(rawDataRow.Type == typeof(DistanceMetres))
					{
						rawData = ((DistanceMetres)returnValue).ToString(System.Globalization.CultureInfo.CurrentCulture, ApplicationSettings.DistanceUnits, ToStringOptions.None, "F2");
					}
					else if(rawDataRow.Type == typeof(double))
					{
						rawData = returnValue.Value.ToString("F2");
					}
					else if(rawDataRow.Type == typeof(LatitudeMinutes))
					{
						rawData = ((LatitudeMinutes)returnValue).ToString();
					}
					else if(rawDataRow.Type == typeof(LongitudeMinutes))
					{
						rawData = ((LongitudeMinutes)returnValue).ToString();
					}
					else if(rawDataRow.Type == typeof(byte))
					{
						// In Delta view the value is shown as a signed integer, because a
						// difference between byte samples can be negative. For example, 3 shows as
						// "+3", -2 as "-2" and 0 as "+0".
						if(ApplicationSettings.RawDataViewFormat == RawDataViews.Delta)
						{
							rawData = ((int)returnValue).ToString("+0;-0;+0");
						}
						else
						{
							rawData = ((byte)returnValue).ToString();
						}
					}
					else if(rawDataRow.Type == typeof(SolutionType))
					{
						// The value is truncated to int and shown as the name of the matching
						// SolutionType member.
						rawData = ((SolutionType)((int)returnValue)).ToString();
					}
					else if(rawDataRow.Type == typeof(SpeedKilometresPerHour))
					{
						// Delta view includes the sign for speed, as in the byte case.
						if(ApplicationSettings.RawDataViewFormat == RawDataViews.Delta)
							rawData = ((SpeedKilometresPerHour)returnValue).ToString(System.Globalization.CultureInfo.CurrentCulture, ApplicationSettings.SpeedUnits, ToStringOptions.IncludeSign, "F2");
						else
							rawData = ((SpeedKilometresPerHour)returnValue).ToString(System.Globalization.CultureInfo.CurrentCulture, ApplicationSettings.SpeedUnits, ToStringOptions.None, "F2");
					}
					else if(rawDataRow.Type == typeof(TimeSeconds))
					{
						// The UTC time row uses the type's default text. Other time rows are shown
						// in seconds.
						if(rawDataRow.Name == utcTime)
						{
							rawData = ((TimeSeconds)returnValue).ToString();
						}
						else
						{
							rawData = ((TimeSeconds)returnValue).ToString(TimeUnit.Seconds);
						}
					}
					else if(rawDataRow.Type == typeof(CanData))
					{
						// CAN values have no type-specific formatting, so they show three
						// decimals: 12.34567 shows as "12.346".
						rawData = returnValue.Value.ToString("0.000");
					}			
					else
					{
						throw new Exception("Unhandled Melmevo Data Type (RawDataControl.xaml.cs)");
					}
				}
				return rawData;
			}

			return "-";
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
