using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// Shows what an update check found: the updates newer than what is installed, each with its download address and
    /// ticked or not for download, or that everything is up to date (or why the check failed); and the "check for updates
    /// automatically" choice. Download opens the ticked updates' addresses, where the maker's installers are fetched.
    /// </summary>
    public partial class UpdaterWindow : Window
    {
        private readonly CheckForUpdates.Update appAndPlugins;

        private readonly CheckForUpdates.Update[] updates;

        private readonly string error;

        /// <summary>
        /// A window showing what a check found.
        /// </summary>
        public UpdaterWindow(CheckForUpdates.Result result)
            : this(result.AppAndPlugins, result.Settings, result.HelpPages, result.CircuitDatabase)
        {
            this.error = result.Error;
        }

        /// <summary>
        /// A window offering the given updates (null where there is none).
        /// </summary>
        public UpdaterWindow(CheckForUpdates.Update appAndPlugins, CheckForUpdates.Update settings, CheckForUpdates.Update helpPages, CheckForUpdates.Update circuitDatabase)
        {
            this.InitializeComponent();
            this.appAndPlugins = appAndPlugins;
            this.updates = new[] { appAndPlugins, settings, helpPages, circuitDatabase }.Where(u => u != null).ToArray();
        }

        /// <summary>
        /// Says that everything is up to date (or why the check failed) instead of listing updates.
        /// </summary>
        public bool UpToDate { get; set; }

        /// <summary>
        /// The user's choice of checking for updates at start-up, shown in the window's check box.
        /// </summary>
        public bool CheckForUpdatesAutomatically { get; set; }

        /// <summary>
        /// The listed updates start ticked for download.
        /// </summary>
        public bool UpdatesPreChecked { get; set; }

        /// <summary>
        /// The window closes itself once the downloads are started.
        /// </summary>
        public bool AutomaticShutDown { get; set; }

        /// <summary>
        /// The installed versions are shown with their revision number (the fourth part).
        /// </summary>
        public bool DisplayCurrentVersionRevision { get; set; }

        /// <summary>
        /// The program keeps running once a download of the program is started; otherwise it shuts down so that the
        /// installer can replace its files.
        /// </summary>
        public bool DontShutDownAfterInstall { get; set; }

        /// <summary>
        /// Offers a newer circuit database found by CheckForUpdates.CircuitDatabase, in a window on the user interface
        /// thread (this may be called from any thread); nothing when there is none or the check failed.
        /// </summary>
        /// <param name="result">The result of the circuit database check</param>
        /// <param name="owner">The window to show it over</param>
        /// <param name="checkForUpdatesAutomatically">The user's "check automatically" choice, as shown and as left by the user</param>
        public static void CheckCircuitDatabaseCallback(CheckForUpdates.Result result, Window owner, ref bool checkForUpdatesAutomatically)
        {
            if (result.HasError || result.NothingToDo)
            {
                return;
            }

            bool checkAutomatically = checkForUpdatesAutomatically;
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdaterWindow window = new UpdaterWindow(result)
                {
                    UpdatesPreChecked = true,
                    CheckForUpdatesAutomatically = checkAutomatically,
                    AutomaticShutDown = true,
                    DontShutDownAfterInstall = true,
                };
                if (owner != null && owner.IsVisible)
                {
                    window.Owner = owner;
                }

                window.ShowDialog();
                checkAutomatically = window.CheckForUpdatesAutomatically;
            });
            checkForUpdatesAutomatically = checkAutomatically;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.error != null)
            {
                this.HeadingText.Text = "The updates could not be checked: " + this.error;
            }
            else if (this.UpToDate || this.updates.Length == 0)
            {
                this.HeadingText.Text = "Everything is up to date.";
            }
            else
            {
                this.HeadingText.Text = "These updates are available:";
                foreach (CheckForUpdates.Update update in this.updates)
                {
                    Version version = update.InstalledVersion;
                    string installed = this.DisplayCurrentVersionRevision || version.Build < 0 ? version.ToString() : version.ToString(3);
                    this.UpdatesPanel.Children.Add(new CheckBox
                    {
                        Content = string.Format("{0} {1} (installed: {2})\n{3}", update.Name, update.AvailableVersion, installed, update.Address),
                        IsChecked = this.UpdatesPreChecked,
                        Tag = update,
                        Margin = new Thickness(0, 0, 0, 4),
                    });
                }
            }

            this.DownloadButton.IsEnabled = this.UpdatesPanel.Children.Count > 0;
        }

        private void OnDownloadClick(object sender, RoutedEventArgs e)
        {
            CheckForUpdates.Update[] chosen = this.UpdatesPanel.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (CheckForUpdates.Update)c.Tag).ToArray();
            foreach (CheckForUpdates.Update update in chosen)
            {
                Process.Start(new ProcessStartInfo(update.Address) { UseShellExecute = true });
            }

            if (this.AutomaticShutDown)
            {
                this.Close();
            }

            if (!this.DontShutDownAfterInstall && this.appAndPlugins != null && chosen.Contains(this.appAndPlugins))
            {
                Application.Current.Shutdown();
            }
        }
    }
}
