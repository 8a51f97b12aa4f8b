/*
 * A user control that collapses itself when the mouse pointer leaves it and sets itself visible
 * when the pointer enters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for veInfoBox.xaml
    /// </summary>
    public partial class veInfoBox : UserControl
    {
        public veInfoBox()
        {
            InitializeComponent();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Collapsed also removes the box from layout, not just from view.
            this.Visibility = Visibility.Collapsed;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Visibility = Visibility.Visible;
        }
    }
}
