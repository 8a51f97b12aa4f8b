/*
 * Edits a start/finish gate width that callers pass in metres. The value is shown in feet when the
 * distance unit is Miles and in metres otherwise. OK parses the typed text and clamps it to 1 to
 * 1000 metres, expressed in the display unit. It converts the result back to metres in the backing
 * field, writes that figure into the text box, pushes it to the binding source and closes with a
 * true result. Escape or Cancel closes without changes.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for SetGateWidthDialogBox.xaml
    /// </summary>
    public partial class SetGateWidthDialogBox : INotifyPropertyChanged
    {
        private double gateWidth;
        public double GateWidth
        {
            get { return gateWidth; }

            set
            {
                if (gateWidth.Compare(value) == ValueIs.Equal)
                    return;

                gateWidth = value;
                OnPropertyChanged(nameof(GateWidth));
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the unit is known when the
        /// initial value is converted.
        /// </summary>
        private ApplicationSettings AppSettings = (ApplicationSettings)System.Windows.Application.Current.Resources["ApplicationSettings"];

        #region Constructors
        /// <summary>
        /// Converts the metre value to the display unit before InitializeComponent; with metric
        /// units, 12.3467 shows as 12.35, and midpoints round away from zero.
        /// </summary>
        public SetGateWidthDialogBox(double gateWidthMetres)
        {
            //Initally show to 2 decimal places
            GateWidth = Math.Round(gateWidthMetres * (AppSettings.DistanceUnits == DistanceUnit.Miles ?
                DistanceConstants.MetresToFeet : 1), 2, MidpointRounding.AwayFromZero);

            // Focusing and selecting all the text lets a typed width replace the shown one.
            InitializeComponent();
            GateWidthBox.Focus();
            GateWidthBox.SelectionStart = 0;
            GateWidthBox.SelectionLength = GateWidthBox.Text.Length;
        }
        #endregion Constructors

        private void root_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {                
                e.Handled = true;
                // No binding update is needed before OK, because OK_Click reads the text box text
                // directly.
                OK_Click(sender, new RoutedEventArgs());
            }
            else if (e.Key == Key.Cancel || e.Key == Key.Escape)
            {                
                e.Handled = true;
                Cancel_Click(sender, new RoutedEventArgs());
            }
        }

        private void UpdateGateWidth()
        {
            var expression = GateWidthBox.GetBindingExpression(TextBox.TextProperty);

            // Without a binding on the text box there is nothing to push, and only the backing
            // field holds the new width.
            if (expression == null)
                return;
            
            // The text box is overwritten with the metre value, so the binding writes metres, not
            // the typed display-unit figure, to its source.
            GateWidthBox.SetValue(TextBox.TextProperty, string.Format("{0}", gateWidth));
            expression.UpdateSource();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!double.TryParse(GateWidthBox.Text, out double NewGateWidth))
                return;
            
            double MinGateWidth = AppSettings.DistanceUnits == DistanceUnit.Miles ?
                DistanceConstants.MetresToFeet : 1;

            double MaxGateWidth = AppSettings.DistanceUnits == DistanceUnit.Miles ?
                DistanceConstants.MetresToFeet * 1000 : 1000;

            // Assigning the field directly skips the setter, so no change notification is raised
            // for the intermediate display-unit value.
            gateWidth = NewGateWidth;

            // With metric units, 0.5 becomes 1 and 1500 becomes 1000; in Miles mode the same
            // limits apply in feet.
            if (gateWidth < MinGateWidth)
                gateWidth = MinGateWidth;

            if (gateWidth > MaxGateWidth)
                gateWidth = MaxGateWidth;

            // Dividing by the factor returns the clamped value to metres; in metric mode it
            // divides by 1.
            gateWidth /= AppSettings.DistanceUnits == DistanceUnit.Miles ? DistanceConstants.MetresToFeet : 1;
            UpdateGateWidth();
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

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
    }
}
