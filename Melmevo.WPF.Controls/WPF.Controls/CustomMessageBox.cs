using System.Linq;
using System.Windows;
using Melmevo.WPF.Controls.MessageBox;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Message boxes whose buttons carry captions of the caller's choosing.
    /// </summary>
    public static class CustomMessageBox
    {
        /// <summary>
        /// Shows a modal message box with three buttons, captioned as given, and waits for the user. Call it on the user
        /// interface thread.
        /// </summary>
        /// <returns>Yes, No or Cancel for the first, second or third button; Cancel when the box is closed otherwise</returns>
        public static MessageBoxResult ShowYesNoCancel(string message, string caption, string yesText, string noText, string cancelText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow window = new CustomMessageBoxWindow(message, caption, yesText, noText, cancelText, icon);
            window.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (window.Owner == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            window.ShowDialog();
            return window.Result;
        }
    }
}
