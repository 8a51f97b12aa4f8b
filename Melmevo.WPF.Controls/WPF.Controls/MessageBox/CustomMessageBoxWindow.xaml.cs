/*
 * Fills the window with the caller's title, message and button captions, and shows the system icon
 * that matches the requested image, or hides the icon when there is none. Clicking a button stores
 * that button's result and closes the window.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Melmevo.WPF.Controls.MessageBox
{
    /// <summary>
    /// The window of CustomMessageBox: a message, an icon and three buttons with the captions given.
    /// </summary>
    public partial class CustomMessageBoxWindow : Window
    {
        public CustomMessageBoxWindow(string message, string caption, string yesText, string noText, string cancelText, MessageBoxImage icon)
        {
            this.InitializeComponent();
            this.Title = caption;
            this.MessageText.Text = message;
            this.YesButton.Content = yesText;
            this.NoButton.Content = noText;
            this.CancelButton.Content = cancelText;
            Icon systemIcon = GetSystemIcon(icon);
            // None, or any value not matched below, gives no icon, so the image is collapsed
            // rather than leaving an empty space.
            if (systemIcon == null)
            {
                this.IconImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                // A WPF Image cannot show a System.Drawing.Icon, so the icon's handle is turned
                // into a WPF bitmap at the icon's own size.
                this.IconImage.Source = Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>
        /// The button the user chose; Cancel when the window was closed otherwise.
        /// </summary>
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.Cancel;

        private static Icon GetSystemIcon(MessageBoxImage icon)
        {
            // Aliases share enum values, so Stop and Hand show the error icon and Exclamation
            // shows the warning icon.
            switch (icon)
            {
                case MessageBoxImage.Error:
                    return SystemIcons.Error;
                case MessageBoxImage.Question:
                    return SystemIcons.Question;
                case MessageBoxImage.Warning:
                    return SystemIcons.Warning;
                case MessageBoxImage.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Each button's Tag must hold a MessageBoxResult, or this cast throws.
            this.Result = (MessageBoxResult)((Button)sender).Tag;
            this.Close();
        }
    }
}
