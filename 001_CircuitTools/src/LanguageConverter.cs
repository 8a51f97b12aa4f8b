using System.Globalization;
using System.Windows.Data;

namespace CircuitTools
{
    /// <summary>
    /// Drives a checkable language menu item. The value is the selected culture name and the
    /// parameter is the item's own culture name, so the item is checked when the two match.
    /// </summary>
    class LanguageConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            string currentCulture = (string)value;
            string menuCulture = (string)parameter;

            //if cur culture is null, set it to the application default (English), and return whether this displayname is default

            if (string.IsNullOrEmpty(currentCulture))
                return IsSameCultureOrSubculture(menuCulture, "en");

            return IsSameCultureOrSubculture(menuCulture, currentCulture);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the item's culture name, so checking an item makes its culture the selected
            // one.
            return (string)parameter;
        }

        /// <summary>
        /// True on an exact match, or when the parent of cultureToCompareTo is cultureName: "en-GB"
        /// matches "en". An unknown or null culture name makes the CultureInfo constructor throw.
        /// </summary>
        private bool IsSameCultureOrSubculture(string cultureToCompareTo, string cultureName)
        {
            if (cultureName == cultureToCompareTo)
                return true;   //exact match..

            //2. check if this is a culture with subculture (en-GB) and to see if culturename matches this parent (en)
            if (new CultureInfo(cultureToCompareTo).Parent.Name == cultureName)                  //eg: "en"==new CultureInfo(en-GB).Parent.Name
                return true;

            return false;
        }
    }
}
