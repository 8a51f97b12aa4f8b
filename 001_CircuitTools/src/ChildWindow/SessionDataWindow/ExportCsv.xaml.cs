using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for ExportCsv.xaml: choose the laps to export as CSV files and the folder to put them in.
    /// </summary>
    public partial class ExportCsv : Window, INotifyPropertyChanged
    {
        private string destinationFolder;

        /// <summary>
        /// Initialises a new instance of the <see cref="ExportCsv"/> class.
        /// </summary>
        /// <param name="laps">The laps that can be exported.</param>
        /// <param name="defaultFolder">The folder offered first.</param>
        public ExportCsv(List<LapAdapter> laps, string defaultFolder)
        {
            // Laps raises no change notification, so both values are set before
            // InitializeComponent.
            Laps = laps;
            DestinationFolder = defaultFolder;
            InitializeComponent();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The laps, each with whether it is to be exported.
        /// </summary>
        public IList<LapAdapter> Laps { get; }

        /// <summary>
        /// The folder the CSV files are written to.
        /// </summary>
        public string DestinationFolder
        {
            get { return destinationFolder; }
            set
            {
                destinationFolder = value;
                OnPropertyChanged();
            }
        }

        private void OnDestinationButtonClick(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog { InitialDirectory = DestinationFolder };
            if (folderBrowserDialog.ShowDialog() == true)
            {
                // FileName holds the chosen folder, and it only replaces the destination when the
                // dialog is confirmed.
                DestinationFolder = folderBrowserDialog.FileName;
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and reports true to the
            // caller.
            DialogResult = true;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged.Raise(this, propertyName, false);
        }
    }
}
