using System;
using System.Windows;
using System.Windows.Input;
using Melmevo.Utilities;

namespace Melmevo.WPF.Video
{
    /// <summary>
    /// Keys that test mode adds to every window of the program.
    /// </summary>
    public static class KeyboardOverride
    {
        /// <summary>
        /// The class handler cannot be unregistered, so the flag keeps it to one registration and
        /// the key stays live for the rest of the process.
        /// </summary>
        private static bool isRecordDropoutEnabled;

        /// <summary>
        /// From now on, Ctrl+Shift+D in any window records in the log that the tester saw the video drop out, with the time.
        /// </summary>
        public static void EnableRecordDropout()
        {
            if (isRecordDropoutEnabled)
            {
                return;
            }

            isRecordDropoutEnabled = true;
            // The preview event on the Window class sees the key before the focused control does.
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown));
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.D && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                Logger.LogMessage(string.Format("Video dropout recorded at {0:O}", DateTime.Now));
                // Marks the key as handled so the focused control never receives it.
                e.Handled = true;
            }
        }
    }
}
