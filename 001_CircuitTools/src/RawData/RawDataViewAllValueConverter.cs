/*
 * Chooses which row collection the grid shows: the first value when the bool in the third is true,
 * otherwise the second. If the values are not two row collections and a bool, it returns null,
 * because columnData starts as null and the flag defaults to true.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;

namespace CircuitTools
{
	

	public class RawDataViewAllValueConverter : IMultiValueConverter
	{
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			ObservableCollection<RawDataRow> columnData=null;
            ObservableCollection<RawDataRow> expandedRowData = null;
            bool isRowDataRows = true;

            if(values[0] is ObservableCollection<RawDataRow> && values[1] is ObservableCollection<RawDataRow> && values[2] is bool)
			{
				columnData = (ObservableCollection<RawDataRow>)values[0];
				expandedRowData = (ObservableCollection<RawDataRow>)values[1];
				isRowDataRows= (bool)values[2];
            }

            return isRowDataRows ? columnData : expandedRowData;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
