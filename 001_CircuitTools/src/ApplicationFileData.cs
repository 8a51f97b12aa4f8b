/*
 * Holds the data of one open circuit session for binding: the loaded file data, the split points,
 * and the circuit and country names. Each setter raises a change notification through the base
 * class only when the new value differs from the old one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.Utilities;

namespace CircuitTools
{
    public class ApplicationFileData : BasePropertyChanged
    {
        #region Fields

        private List<FileData> fileData = new List<FileData>();
        private ObservableCollection<SplitPoint> splits = new ObservableCollection<SplitPoint>();
        private string circuitName;
        private string countryName;
        #endregion

        #region Properties
        /// <summary>
        /// The check compares references. Adding to or removing from the existing list raises
        /// nothing; only assigning a different list does.
        /// </summary>
        public List<FileData> FileData
        {
            get { return fileData; }
            set
            {
                if (fileData != value)
                {
                    fileData = value;
                    base.OnPropertyChanged("FileData");
                }
            }
        }

        /// <summary>
        /// Item changes are reported by the ObservableCollection itself; this setter only reports
        /// replacing the whole collection.
        /// </summary>
        public ObservableCollection<SplitPoint> Splits
        {
            get { return splits; }
            
            set
            {
                if (splits != value)
                {
                    splits = value;
                    base.OnPropertyChanged("Splits");
                }
            }
        }
        
        public string CircuitName
        {
            get { return circuitName; }
            set
            {
                // String != compares contents, so assigning an equal string raises no
                // notification.
                if (circuitName != value)
                {
                    circuitName = value;
                    base.OnPropertyChanged("CircuitName");
                }
            }
        }
        
        public string CountryName
        {
            get { return countryName; }
            set
            {
                if (countryName != value)
                {
                    countryName = value;
                    base.OnPropertyChanged("CountryName");
                }
            }
        }
        #endregion
    }
}
