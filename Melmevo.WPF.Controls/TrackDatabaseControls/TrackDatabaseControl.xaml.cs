using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Melmevo.DataSource;

namespace Melmevo.TrackDatabaseControls
{
    /// <summary>
    /// The ribbon's circuit list: the database circuits near the session, from which the user picks the circuit.
    /// </summary>
    public partial class TrackDatabaseControl : UserControl
    {
        /// <summary>
        /// Called with the chosen circuit when the user picks one from the list (not when the program selects one).
        /// </summary>
        public EventHandler<CircuitSelectionEventArgs> CircuitSelectionEvent;

        /// <summary>
        /// True while the program itself changes the list or its selection.
        /// </summary>
        private bool settingList;

        public TrackDatabaseControl()
        {
            this.InitializeComponent();
            this.SetListItems(null);
        }

        /// <summary>
        /// The circuits in the list.
        /// </summary>
        public List<Circuit> Circuits { get; private set; }

        /// <summary>
        /// Fills the list with the database circuits near a position, nearest first.
        /// </summary>
        public void GetCircuitsNearLocation(LatitudeMinutes latitude, LongitudeMinutes longitude)
        {
            this.SetListItems(TrackUtilities.GetCircuitsNear(latitude, longitude, false));
        }

        /// <summary>
        /// Selects the circuit of that country and name in the list; nothing when it is not listed.
        /// </summary>
        public void SetCircuit(string countryName, string circuitName)
        {
            this.settingList = true;
            this.CircuitComboBox.SelectedItem = this.Circuits.FirstOrDefault(c => c.Country == countryName && c.Name == circuitName);
            this.settingList = false;
        }

        /// <summary>
        /// Replaces the circuits in the list; null empties it.
        /// </summary>
        public void SetListItems(IEnumerable<Circuit> items)
        {
            this.settingList = true;
            this.Circuits = items?.ToList() ?? new List<Circuit>();
            this.CircuitComboBox.ItemsSource = this.Circuits;
            this.settingList = false;
        }

        private void OnCircuitComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.settingList && this.CircuitComboBox.SelectedItem is Circuit circuit)
            {
                this.CircuitSelectionEvent?.Invoke(this, new CircuitSelectionEventArgs(circuit));
            }
        }
    }
}
