/*
 * Builds a channel column header by adding a unit suffix to the channel name, chosen from the
 * channel's value type and the current unit settings. Bindings must supply the name, the type, and
 * the acceleration, distance and speed units, in that order. If any of the five is missing or has
 * another type, the header is just a dash. For CAN channels the units come from the CAN
 * definitions in the loaded files rather than from settings.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using System;
using System.Windows;
using System.Windows.Data;

namespace CircuitTools
{
	public class ChannelNameConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string channelHeader = "-";
			ApplicationFileData applicationFilesData = (ApplicationFileData)Application.Current.Resources["ApplicationFileData"];
			if (values[0] is string && values[1] is Type && values[2] is AccelerationUnit && values[3] is DistanceUnit && values[4] is SpeedUnit)
			{
				channelHeader = (string)values[0];
				Type type = (Type)values[1];
				AccelerationUnit accelerationUnits = (AccelerationUnit)values[2];
				DistanceUnit distanceUnits = (DistanceUnit)values[3];
				SpeedUnit speedUnits = (SpeedUnit)values[4];

				if (type == typeof(AccelerationG))
				{
					channelHeader += " (" + accelerationUnits.LocalisedString() + ")";
				}
				else if (type == typeof(DistanceMetres))
				{
					channelHeader += " (" + distanceUnits.LocalisedString() + ")";
				}
				else if (type == typeof(double))
				{
					channelHeader += " (" + Application.Current.Resources["DegreesSymbol"] + ")";
				}
				else if (type == typeof(LatitudeMinutes) || type == typeof(LongitudeMinutes))
				{
					//empty on purpose, no units for this channel.
				}
				else if (type == typeof(byte))
				{
					channelHeader += "";
				}
				else if (type == typeof(SpeedKilometresPerHour))
				{
					channelHeader += " (" + speedUnits.LocalisedString() + ")";
				}
				else if (type == typeof(TimeSeconds))
				{
					channelHeader += " (" + Application.Current.Resources["s"] + ")";
				}
				else if (type == typeof(CanData))
				{
					// Every loaded file is searched. Names are compared with spaces removed and
					// the header trimmed, so a header "Oil Temp" matches a CAN entry named
					// "OilTemp". The comparison uses the header as built so far.
					foreach (FileData fd in applicationFilesData.FileData)
					{
						if (fd.Data.Data.Can != null)
						{										
							string strippedChannelName = channelHeader.Trim().Replace(" ", "");
							Melmevo.FileRoutines.MelmevoDataFile.File.CanData parsedData = fd.Data.Data.Can.Find(parsedCANData => parsedCANData.Name.Replace(" ", "") == strippedChannelName);
							if (parsedData != null && !string.IsNullOrWhiteSpace(parsedData.Units))
							{
								channelHeader += " (" + parsedData.Units + ")";
							}
						}
					}
				}			 
				else
				{
					// A type without a branch here throws instead of falling back to the bare
					// name, so each channel type needs its own case.
					throw new Exception("Unhandled channel type. (RawDataControl.xaml.cs, ChannelNameConverter.Convert)");
				}
			}	
			
			return channelHeader;
		}


		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// Conversion is one-way only.
			throw new NotSupportedException();
		}
	}
}
