/*
 * Holds one country's name and its list of split files as a bindable object, raising a change
 * notification when either property is replaced.
 */
using Melmevo.Utilities;
using System.Collections.ObjectModel;

namespace CircuitTools
{
    public class CountryInfo : BasePropertyChanged
    {
        private string name;
        public string Name
        {
            get { return name; }

            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Starts as an empty collection; adding or removing files raises collection events, not a
        /// SplitFiles change.
        /// </summary>
        private ObservableCollection<WizardSplitFile> splitFiles = new ObservableCollection<WizardSplitFile>();
        public ObservableCollection<WizardSplitFile> SplitFiles
        {
            get { return splitFiles; }

            set
            {
                if (splitFiles != value)
                {
                    splitFiles = value;
                    OnPropertyChanged(nameof(SplitFiles));
                }
            }
        }

        /// <summary>
        /// Sets the name through the property, so the setter's equality check and notification
        /// apply.
        /// </summary>
        public CountryInfo(string Name)
        {
            this.Name = Name;   
        }
    }
}
