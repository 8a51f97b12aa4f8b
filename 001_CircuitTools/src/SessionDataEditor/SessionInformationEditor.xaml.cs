using System.Windows;

namespace CircuitTools
{
    /// <summary>
    /// Window that contains the Session Information File Editor for editing session information that is not included in the session information file.
    /// </summary>
    public partial class SessionInformationEditor : Window
    {
        /// <summary>
        /// DataContext is set before InitializeComponent, so bindings resolve against the session
        /// data as soon as the XAML loads.
        /// </summary>
        public SessionInformationEditor(SessionData sessionData)
        {
            // Set DataContext
            DataContext = sessionData;

            // Initialise the Window's Components (based on the Xaml)
            InitializeComponent();
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and reports true. Only
            // OK sets it.
            DialogResult = true;
        }

        /// <summary>
        /// Handles the IsVisibleChanged event of the SessionInformationEditorWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // The window gets a taskbar entry only when it has no visible owner. Without that
                // entry it could not be reached from the taskbar.
                ShowInTaskbar = Owner == null || !Owner.IsVisible;
            }
        }
    }
}
