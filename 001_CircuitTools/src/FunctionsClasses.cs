using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CircuitTools
{
    #region Events 
    /// <summary>
    /// Args object for updating Show Runs.
    /// </summary>
    public class UpdateShowRunsEventArgs : EventArgs
    {
        /// <summary>
        /// True asks for every run to be redrawn.
        /// </summary>
        public bool RedrawAllRuns;

        public UpdateShowRunsEventArgs(bool redrawAllRuns)
        {
            this.RedrawAllRuns = redrawAllRuns;
        }
    }

    /// <summary>
    /// Args object for updating Sort Descriptions.
    /// </summary>
    public class UpdateSortDescriptionEventArgs : EventArgs
    {
        public SortDescription SortDescription;

        public UpdateSortDescriptionEventArgs(SortDescription sortDescription)
        {
            this.SortDescription = sortDescription;
        }
    }
    #endregion

    #region ValueConverters

    /// <summary>
    /// Class for converting boolean values (whether the sessiondatacontrol is in laps tab or not) and the count of selected laps into a valid bool for visibility of two grid items
    /// </summary>
    public class InverseVisibilityValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Automatically overriden method for converting a list of values (visible and count) turn a boolean result for if the two grid items are visible.
        /// </summary>
        /// <param name="values">List of values, specifically whether the sessiondatacontrol is in laps tab or not, and the count of selected laps.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Returns a visibility depending on whether the laps are shown and if the sessiondatacontrol is in laps tab or warning tab.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An unresolved first value counts as being in the laps tab, and an unresolved second
            // value counts as no selected laps.
            bool isInLapsTab = BindingHelper.ConvertToBool(values[0]) ?? true;
            bool isSelectedLaps = BindingHelper.ConvertToBool(values[1]) ?? false;

            bool isInLapsTabAndSelectedLaps = false;
            bool isInWarningTabAndNotSelectedLaps = false;
            bool result = false;
            // Both flags require the first value to be false. When it is true, the result is
            // Collapsed unless the parameter asks for "Invert".
            if (!isInLapsTab && isSelectedLaps)
            {
                isInLapsTabAndSelectedLaps = true;
            }
            if (!isInLapsTab && !isSelectedLaps)
            {
                isInWarningTabAndNotSelectedLaps = true;
            }

            // The parameter must be a non-null string. "Laps" is tested before "Warning", so a
            // parameter containing both follows the laps rule, and one containing neither throws.
            if (((string)parameter).Contains("Laps"))
            {
                result = isInLapsTabAndSelectedLaps;
            }
            else if (((string)parameter).Contains("Warning"))
            {
                result = isInWarningTabAndNotSelectedLaps;
            }
            else
            {
                throw new Exception("Unhandled ConverterParameter (Session.xaml.cs)");
            }
            // "Invert" may appear anywhere in the parameter and flips whichever rule was chosen.
            if (((string)parameter).Contains("Invert"))
            {
                result = !result;
            }
            return result ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// This method is not supported but is required by the interface.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Class for converting boolean values into a border brush value.
    /// </summary>
    public class BorderBrushValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// A single brush is shared by every highlighted cell rather than created per conversion.
        /// </summary>
        private static readonly Brush selectionBrush = new SolidColorBrush(Color.FromArgb(255, 154, 202, 234));

        /// <summary>
        /// Automatically overriden method for converting a list of values (whether a lap can be datum, the start and end values of the columns and the header column and the current lap) into a brush for showing if a cell and column are selected.
        /// </summary>
        /// <param name="values">List of values, specifically whether a lap can be selected as datum, what the start and end values are for the columns that this cell’s contents are touching and what the header column that this cell will correspond to and what lap this cell’s contents are touching.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Returns a brush for the border of the cell represented by the current instance of this value converter depending on if this is the header and if the rest of the column is in the current cells column.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Brush result = Brushes.Transparent;
            int remValue = 0;
            // All eight values must be present with exactly these types. During layout WPF can
            // pass unset values, and any mismatch leaves the border transparent.
            if (values[0] is bool && values[1] is int && values[2] is int && values[3] is string && values[4] is Lap && values[5] is Lap && values[6] is ObservableCollection<Lap> && values[7] is string)
            {

                bool isDatumCandidate = (bool)values[0];
                int startIndex = (int)values[1];
                int endIndex = (int)values[2];
                string headerText = (string)values[3];
                Lap cellLap = (Lap)values[4];
                Lap headerLap = (Lap)values[5];
                var laps = (ObservableCollection<Lap>)values[6];
                var displayMemberPath = (string)values[7];

                // The "Lap" header is highlighted only while start and end are both 0. A split
                // header is the localized "SplitInitial" prefix followed by a 1-based number, so a
                // header of that prefix plus "3" gives 3. That number must fall within start..end
                // inclusive. Both header checks compare against application resources, so they
                // follow the current language.
                if ((isDatumCandidate && headerText == (string)Application.Current.Resources["Lap"] && startIndex == 0 && endIndex == 0) ||
                    (isDatumCandidate && headerText.StartsWith((string)Application.Current.Resources["SplitInitial"]) && int.TryParse(headerText.Substring(((string)Application.Current.Resources["SplitInitial"]).Length), out remValue) && remValue >= startIndex && remValue <= endIndex))
                {
                    result = selectionBrush;
                }

                // A cell is also highlighted when its own lap is the header lap, its split number
                // lies in the start..end range, and some displayed lap in the collection holds an
                // equal split at that index. The earlier highlight is never cleared here, so
                // either rule alone is enough.
                if (headerText.StartsWith((string)Application.Current.Resources["SplitInitial"]) && int.TryParse(headerText.Substring(((string)Application.Current.Resources["SplitInitial"]).Length), out remValue) && remValue >= startIndex && remValue <= endIndex && cellLap == headerLap)
                {
                    foreach (Lap lap in laps)
                    {
                        // remValue is 1-based, so index remValue - 1 is read only after both split
                        // lists are known to hold at least remValue entries.
                        if (remValue <= lap.Splits.Count && remValue <= cellLap.Splits.Count && lap.Splits[remValue - 1] == cellLap.Splits[remValue - 1] && lap.IsDisplayed)
                        {
                            result = selectionBrush;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method is not supported but is required by the interface.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Class for converting two datagrid’s column text values into a delta value between the sectors of the two grids.
    /// </summary>
    public class DeltaValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Automatically overriden method for converting a double value and a lap object into a formatted time delay string.
        /// </summary>
        /// <param name="values">List of values, specifically the value from the column in main datagrid and the value the colum in the datum grid.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Returns the delta time string between two sectors of a split (this one and the datum).</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "-";
            // Any first value that is not a double, including an unset value, shows "-".
            if (values[0] is double)
            {
                double thisSplitTime = (double)values[0];
                Lap datumLap = values[1] is Lap ? (Lap)values[1] : null;
                // A missing datum lap gives "-". Otherwise the result is this split time minus the
                // datum lap's total time.
                result = datumLap == null ? "-" : Helper.GetTimeString(thisSplitTime - datumLap.Time, true, true);
            }
            return result;
        }

        /// <summary>
        /// This method is not supported but is required by the interface.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Class for converting double and SpeedUnit values to return the first number as a string with a given precision for a Maximum Velocity measurement.
    /// </summary>
    public class MainVMaxValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a speed in kilometres per hour into a string in the given speed unit.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "-";
            if (values[0] is double)
            {
                // The input is in kilometres per hour. values[1] is cast without a check, so it
                // must be a SpeedUnit whenever values[0] is a double.
                result = ((SpeedKilometresPerHour)((double)values[0])).ToString((SpeedUnit)values[1]);
            }

            return result;
        }

        /// <summary>
        /// This method is not supported but is required by the interface.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Class for converting datagrid’s column text values into a split value between the sectors of the two grids.
    /// </summary>
    public class SplitValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Automatically overriden method for converting a string value, a lap object, another lap object and two boolean values into a split value between the two objects.
        /// </summary>
        /// <param name="values">List of values, specifically the values from a column in the datagrid, a lap object for the current lap in the datagrid, the datum lap, the previous lap in the datagrid and a boolean for whether to show only the split-to-split time.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Returns the split time between two laps of a sector/split.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "-";
            // At least five values are required. values[3] may be absent or not a Lap, in which
            // case it is treated as no previous lap.
            if (values[0] is string && values[1] is Lap && values[2] is Lap && values[4] is bool)
            {
                int remValue;
                string split = (string)values[0];
                Lap thisLap = (Lap)values[1];
                Lap datumLap = (Lap)values[2];
                Lap prevLap = values[3] is Lap ? (Lap)values[3] : null;
                bool onlyShowSplitToSplitTime = (bool)values[4];
                if (split.StartsWith((string)Application.Current.Resources["SplitInitial"]))
                {
                    if (int.TryParse(split.Substring(((string)Application.Current.Resources["SplitInitial"]).Length), out remValue))
                    {
                        if (thisLap.Splits != null)
                        {
                            // The header number is 1-based, and the split list is 0-based.
                            remValue--;

                            if (remValue >= 0 && remValue < thisLap.Splits.Count)
                            {
                                Split thisSplit = thisLap.Splits[remValue];

                                if (thisSplit != null)
                                {
                                    // Without a previous lap, absolute times are shown. In
                                    // split-to-split mode a null split-to-split time falls through
                                    // to the start-to-split time. The datum lap itself shows "-"
                                    // in start-to-split mode.
                                    if (prevLap == null)
                                    {
                                        if (onlyShowSplitToSplitTime && thisSplit.SplitToSplitTime != null)
                                        {
                                            result = Helper.GetTimeString(thisSplit.SplitToSplitTime.Value, false, true);
                                        }
                                        else if (thisLap != datumLap && thisSplit.StartToSplitTime != null)
                                        {
                                            result = Helper.GetTimeString(thisSplit.StartToSplitTime.Value, false, true);
                                        }

                                    }
                                    else
                                    {
                                        // The previous lap must have a split at the same 0-based
                                        // index, or the result stays "-".
                                        if (prevLap.Splits != null && prevLap.Splits.Count > remValue)
                                        {
                                            Split prevSplit = prevLap.Splits[remValue];

                                            if (prevSplit != null)
                                            {
                                                // With a previous lap, the same lap shows its
                                                // absolute time, and any other lap shows the signed
                                                // difference. For example, 12.40 against 12.10 gives
                                                // 0.30. In split-to-split mode a missing time gives
                                                // "-" with no fallback to start-to-split.
                                                if (onlyShowSplitToSplitTime)
                                                {
                                                    if (thisSplit.SplitToSplitTime != null)
                                                    {
                                                        if (thisLap == prevLap)
                                                        {
                                                            result = Helper.GetTimeString(thisSplit.SplitToSplitTime.Value, false, true);
                                                        }
                                                        else if (prevSplit.SplitToSplitTime != null)
                                                        {
                                                            result = Helper.GetTimeString(thisSplit.SplitToSplitTime.Value - prevSplit.SplitToSplitTime.Value, true, true);
                                                        }
                                                    }
                                                }
                                                else if (thisSplit.StartToSplitTime != null)
                                                {
                                                    if (thisLap == prevLap)
                                                    {
                                                        result = Helper.GetTimeString(thisSplit.StartToSplitTime.Value, false, true);
                                                    }
                                                    else if (prevSplit.StartToSplitTime != null)
                                                    {
                                                        result = Helper.GetTimeString(thisSplit.StartToSplitTime.Value - prevSplit.StartToSplitTime.Value, true, true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method is not supported but is required by the interface.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Class for converting datagrid’s column text value into a foreground brush.
    /// </summary>
    public class DeltaOrSplitColourValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Chooses the foreground brush for a delta or split cell.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Brush foreground = Brushes.Black;

            // The "ApplicationSettings" resource must exist, since its setting is read before any
            // other check.
            ApplicationSettings applicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

            // Each value is read with "as", so a missing or wrongly typed value becomes null and
            // only disables the rule that needs it.
            string delta = values[0] as string;
            string splitOrSectorHeaderText = values[1] as string;
            Lap thisLap = values[2] as Lap;
            Lap datumLap = values[3] as Lap;
            string dataGridName = values[4] as string;

            int splitIndex;
            // Purple for the best split is only considered in split-to-split mode and only for
            // headers of the localized split prefix plus a number. That number is passed on still
            // 1-based.
            if (applicationSettings.SplitToSplitTimeFormat && splitOrSectorHeaderText != null && thisLap != null && dataGridName != null && splitOrSectorHeaderText.StartsWith((string)Application.Current.Resources["SplitInitial"]) && int.TryParse(splitOrSectorHeaderText.Substring(((string)Application.Current.Resources["SplitInitial"]).Length), out splitIndex))
            {
                foreground = GetBrushForBestSplitTime(dataGridName, splitIndex, thisLap);
            }

            // If no colour has been set by then, check if it should be red or green.
            double value;
            // Red or green is only tried when no purple was chosen. Brushes.Black returns one
            // shared instance, so the reference comparison holds. A "-" placeholder fails TryParse
            // and stays black.
            if (foreground == Brushes.Black && !string.IsNullOrWhiteSpace(delta) && datumLap != null && double.TryParse(delta, out value))
            {
                // Only the leading character decides the colour: the culture's positive sign means
                // slower than the datum (red), and the negative sign means faster (dark green). An
                // unsigned value stays black.
                string firstChar = delta.Substring(0, 1);
                if (firstChar == CultureInfo.CurrentCulture.NumberFormat.PositiveSign)
                {
                    foreground = Brushes.Red;
                }
                else if (firstChar == CultureInfo.CurrentCulture.NumberFormat.NegativeSign)
                {
                    foreground = Brushes.DarkGreen;
                }
            }

            return foreground;
        }

        /// <summary>
        /// This method is not supported but is required by the interface.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns purple if this lap's split is the fastest of all sessions' ideal laps, otherwise black.
        /// </summary>
        /// <param name="dataGridName"></param>
        /// <param name="splitIndex"></param>
        /// <param name="thisLap"></param>
        /// <returns></returns>
        private static Brush GetBrushForBestSplitTime(string dataGridName, int splitIndex, Lap thisLap)
        {
            Brush brush = Brushes.Black;
            // Only the main grid is coloured, and splitIndex must be 1-based and positive. It is
            // turned into a 0-based index next.
            if (dataGridName == "mainDataGrid" && splitIndex > 0 && thisLap != null && thisLap.Session != null && thisLap.Session.Sessions != null && thisLap.Session.Sessions.Any())
            {
                splitIndex--;
                // Missing ideal laps, splits or times count as double.MaxValue so they can never
                // be the minimum. If every session lacks the split, min stays double.MaxValue and
                // the bound check below rejects it.
                double min = thisLap.Session.Sessions.Select(s =>
                {
                    if (s != null && s.IdealLap != null && s.IdealLap.Splits != null && splitIndex < s.IdealLap.Splits.Count)
                    {
                        Split split = s.IdealLap.Splits[splitIndex];
                        if (split != null)
                        {
                            double? splitToSplitTime = split.SplitToSplitTime;
                            if (splitToSplitTime != null)
                            {
                                return splitToSplitTime.Value;
                            }
                        }
                    }
                    return double.MaxValue;
                }).Min();
                if (splitIndex < thisLap.Splits.Count)
                {
                    double splitToSplitTime = double.MaxValue;
                    Split split = thisLap.Splits[splitIndex];
                    if (split != null)
                    {
                        double? thisSplitToSplitTime = split.SplitToSplitTime;
                        if (thisSplitToSplitTime != null)
                        {
                            splitToSplitTime = thisSplitToSplitTime.Value;
                        }
                    }
                    // Exact double equality is intended: a lap is purple when its split time is
                    // the very value an ideal lap took as the fastest. Zero or missing times are
                    // never purple.
                    if (splitToSplitTime == min && splitToSplitTime > 0 && splitToSplitTime < double.MaxValue)
                    {
                        brush = Brushes.Purple;
                    }
                }
            }
            return brush;
        }
    }

    /// <summary>
    /// Class for converting an interface to a tool tip message for instructing the user.
    /// </summary>
    public class ToolTipValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the tool tip text for the column named by the parameter.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string shortName = null;
            string longName = string.Empty;

            string parentName = null;
            string toolTip = null;

            if (parameter is string)
            {
                parentName = (string)parameter;
                // values may be shorter than two entries, and missing names are left at their
                // defaults.
                if ((values.Length != 0) && (values[0] is string))
                {
                    shortName = (string)values[0];
                }
                if ((values.Length > 1) && (values[1] is string))
                {
                    longName = (string)values[1];
                }
                // The parameter names the column. Names not listed here, and a non-string
                // parameter, give no tool tip.
                switch (parentName)
                {
                    case "Show":
                        {
                            toolTip = null;
                            return toolTip;
                        }
                    case "Colour":
                        {
                            // Resources are keyed by the English sentence, and the lookup returns
                            // the localized text.
                            toolTip = (string)Application.Current.Resources["Click on colour box to change lap's colour in Graph Window."];
                            return toolTip;
                        }
                    case "Name":
                        // The ideal lap row gets a fixed explanation. Every other lap is prefixed
                        // with its long name, which is empty when values[1] is missing.
                        if (shortName == (string)Application.Current.Resources["Ideal"])
                        {
                            toolTip = (string)Application.Current.Resources["Ideal lap from this session, made by combining fastest sector from each lap."];
                        }
                        else
                        {
                            toolTip = longName + " - " + ((string)Application.Current.Resources["Click on lap or lap-time to show entire lap in Graph Window."]);
                        }
                        return toolTip;
                    case "Time":
                        {
                            toolTip = null;
                            return toolTip;
                        }
                    case "Delta":
                        {
                            toolTip = null;
                            return toolTip;
                        }
                    case "VMax":
                        {
                            toolTip = null;
                            return toolTip;
                        }
                    case "Datum":
                        {
                            toolTip = (string)Application.Current.Resources["Select a datum lap to display sector and delta times relative to that lap."];
                            return toolTip;
                        }
                    case "Split":
                        {
                            toolTip = (string)Application.Current.Resources["Click on sector-time to show sector in Graph Window."];
                            return toolTip;
                        }
                }
            }
            return toolTip;
        }

        /// <summary>
        /// This method is not supported but is required by the interface.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Class for converting a datagrid into a visibility string, based on whether the session files extension is ".dbn"
    /// </summary>
    public class SaveSessionVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Collapses the save button of a session tab whose file is a ".dbn" file.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility result = Visibility.Visible;

            TabItem tabItem = null;
            if (value is Button)
            {
                // The value must be a Button templated inside a TabItem. Any other sender throws,
                // and a TemplatedParent that is not a TabItem fails the cast.
                tabItem = (TabItem)((Button)value).TemplatedParent;
            }
            else
            {
                throw new Exception("Unhandled sender (SessionDataControl.xaml.cs, closeTabItem)");
            }
            if (tabItem != null && tabItem is SessionTab)
            {
                // The tab's position in its TabControl is used as the index into FileData, so tab
                // order must match FileData order. A session tab must live directly in a
                // TabControl.
                int index = ((TabControl)tabItem.Parent).Items.IndexOf(tabItem);

                // The extension is lowercased first, so ".DBN" also hides the save button. Tabs
                // that are not SessionTab always keep it visible.
                if (((ApplicationFileData)Application.Current.Resources["ApplicationFileData"]).FileData[index].Data.Details.TheFile.Extension.ToLower().EndsWith(".dbn"))
                {
                    result = Visibility.Collapsed;
                }
            }

            return result;
        }

        /// <summary>
        /// This method is not supported but is required by the interface.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    #endregion
}
