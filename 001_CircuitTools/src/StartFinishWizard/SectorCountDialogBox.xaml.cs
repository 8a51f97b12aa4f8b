/*
 * Asks how many sectors to generate, starting from the count saved in the ApplicationSettings
 * resource. Enter or losing focus pushes the text box's text into its binding source. Enter then
 * runs the OK path, and Escape runs Cancel. OK accepts only a whole number from 1 to 20, saves
 * NumberOfSectors back to the settings and closes with a true dialog result; otherwise the dialog
 * stays open.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System.Runtime.CompilerServices;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for SectorCountDialogBox.xaml
    /// </summary>
    public partial class SectorCountDialogBox : INotifyPropertyChanged
    {        
        private int numberOfSectors;
        public int NumberOfSectors 
        {
            get { return numberOfSectors; }
            set
            {
                if (numberOfSectors != value)
                {
                    numberOfSectors = value;
                    OnPropertyChanged(nameof(NumberOfSectors));
                }
            }
        }

        #region Public Properties
        /// <summary>
        /// These are inclusive limits checked by OK_Click; a typed count outside 1 to 20 leaves the
        /// dialog open with nothing saved.
        /// </summary>
        public readonly int MinimumSectorCount = 1;
        public readonly int MaximumSectorCount = 20;
        #endregion Public Properties

        #region Constructors
        public SectorCountDialogBox()
        {            
            ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

            // This is set before InitializeComponent, so the value is already in place when the
            // XAML is loaded.
            NumberOfSectors = appSettings.GenerateSectorCount;

            InitializeComponent();
            // Focusing and selecting the whole text lets a typed number replace the saved one
            // directly.
            SectorCountBox.Focus();
            SectorCountBox.SelectionStart = 0;
            SectorCountBox.SelectionLength = SectorCountBox.Text.Length;
        }
        #endregion Constructors

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        protected void OnPropertyChangedUI([CallerMemberName] string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Removes all subscribers from the PropertyChanged event.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            PropertyChanged = null;
        }
        #endregion

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                // The binding source is updated before OK_Click runs, because OK_Click saves
                // NumberOfSectors rather than the number it parses.
                UpdateSectorCount(sender as TextBox);

                OK_Click(sender, new RoutedEventArgs());
            }
            else if (e.Key == Key.Cancel || e.Key == Key.Escape)
            {
                e.Handled = true;
                Cancel_Click(sender, new RoutedEventArgs());
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateSectorCount(sender as TextBox);
        }

        private void UpdateSectorCount(TextBox sender)
        {
            sender.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(SectorCountBox.Text, out int SectorCount) == true)
            {
                // Text such as "0", "21" or "abc" fails here, and the dialog simply stays open.
                if ((SectorCount >= MinimumSectorCount) && (SectorCount <= MaximumSectorCount))
                {
                    ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
                    // The parsed value serves only for the range check; the property is what gets
                    // saved.
                    appSettings.GenerateSectorCount = NumberOfSectors;

                    DialogResult = true;
                    Close();
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is never set to true here, so nothing is saved to the settings.
            Close();
        }

        private void root_KeyUp(object sender, KeyEventArgs e)
        {
            // Marks every key-up reaching the root as handled, so it goes no further.
            e.Handled = true;
        }
    }
}
