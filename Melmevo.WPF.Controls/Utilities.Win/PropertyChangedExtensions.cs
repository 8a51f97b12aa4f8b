using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Melmevo.Utilities.Win
{
    /// <summary>
    /// Raising PropertyChanged from the code of a class that implements INotifyPropertyChanged itself.
    /// </summary>
    public static class PropertyChangedExtensions
    {
        /// <summary>
        /// Raises PropertyChanged if anyone listens: at once, or later when beginInvoke is true (posted to the calling
        /// thread's dispatcher, or run on the thread pool when the thread has none).
        /// </summary>
        public static void Raise(this PropertyChangedEventHandler handler, object sender, string propertyName, bool beginInvoke)
        {
            if (handler == null)
            {
                return;
            }

            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            if (!beginInvoke)
            {
                handler(sender, args);
            }
            else if (Dispatcher.FromThread(Thread.CurrentThread) is Dispatcher dispatcher)
            {
                dispatcher.BeginInvoke(handler, sender, args);
            }
            else
            {
                Task.Run(() => handler(sender, args));
            }
        }

        /// <summary>
        /// Raises PropertyChanged on the user interface thread, as the mode says. Without an application it is raised
        /// at once; once the application is shutting down it is no longer raised.
        /// </summary>
        public static void RaiseOnUI(this PropertyChangedEventHandler handler, object sender, string propertyName, InvokeMode invokeMode)
        {
            if (handler == null)
            {
                return;
            }

            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || (dispatcher.CheckAccess() && invokeMode != InvokeMode.BeginInvoke))
            {
                handler(sender, args);
                return;
            }

            if (dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                if (invokeMode == InvokeMode.WaitForResult)
                {
                    dispatcher.Invoke(() => handler(sender, args));
                }
                else
                {
                    dispatcher.BeginInvoke(handler, sender, args);
                }
            }
            catch (OperationCanceledException)
            {
                // The application shut down while the event was waiting for its turn.
            }
        }
    }
}
