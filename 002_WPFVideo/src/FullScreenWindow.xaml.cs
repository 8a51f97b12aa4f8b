using System.Windows;
using System.Windows.Input;

namespace Melmevo.WPF.Video
{
    /// <summary>
    /// Represents a window that covers the entire screen and that is used for playing videos in full screen mode.
    /// </summary>
    public partial class FullScreenWindow : Window
    {
        /// <summary>
        /// For internal use of windows closing logic.
        /// </summary>
        private bool forceClosing;

        /// <summary>
        /// Creates a new instance of the <see cref="FullScreenWindow"/> class.
        /// </summary>
        /// <param name="screenControl">The <see cref="VideoScreen"/> control this window should contain.</param>
        public FullScreenWindow(VideoScreen screenControl)
        {
            InitializeComponent();
            Content = screenControl;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            #region Event subscriptions

            //Make the window full screen once it has been loaded.
            Loaded += (s, e) => WindowState = WindowState.Maximized;
            PreviewKeyUp += FullScreenWindow_PreviewKeyUp;

            #endregion
        }

        /// <summary>
        /// Closes this window, also when closing through UI is prevented.
        /// </summary>
        public new void Close()
        {
            // Detach the video screen first, because a WPF element can have only one logical
            // parent and it can then be placed in another container.
            Content = null;
            // Set before base.Close so OnClosing lets this close go through.
            forceClosing = true;
            base.Close();
        }

        /// <summary>
        /// Raises the <see cref="Window.Closing" /> event along with the <see cref="System.ComponentModel.CancelEventArgs.Cancel"/>
        /// property to <c>true</c> to prevent this being closed through UI.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs" /> that contains the event data.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Every close that does not come through this class's Close is cancelled. Close is
            // hidden with new rather than overridden, so calling Close through a Window reference
            // is also cancelled.
            if (!forceClosing) e.Cancel = true;
        }

        /// <summary>
        /// Handles the <see cref="UIElement.PreviewKeyUp" /> event for the current instance.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void FullScreenWindow_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Handle reverting to windowed mode
            if (e.Key == Key.Escape && (!(e.Device is KeyboardDevice keyboard) || keyboard.Modifiers == ModifierKeys.None))
            {
                // Escape with no modifier keys leaves full screen.
                Close();
                e.Handled = true;
            }
        }
    }
}
