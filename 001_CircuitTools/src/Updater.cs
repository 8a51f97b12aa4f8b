using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.Core.Updater;
using Melmevo.DataSource;
using Melmevo.WPF.Controls;
using CircuitTools.Properties;

namespace CircuitTools
{
    /// <summary>
    /// Enables checking for circuit database and application updates.
    /// </summary>
    class Updater
    {
        /// <summary>
        /// The current instance's owing UI element supplied to the .ctor.
        /// </summary>
        private readonly Window owningWindow;

        /// <summary>
        /// Records whether the check is via the UI or an automated check.
        /// </summary>
        private readonly bool calledViaUi;

        /// <summary>
        /// Holds the action that will be called after an update check. 
        /// </summary>
        private Action postUpdateAction;

        /// <summary>
        /// Marshalls a call back to the thread hosting the UI to
        /// invoke the action specified in the GetUpdates method.
        /// </summary>
        private void OnUpdateCheckDone()
        {
            // The post-update action runs on whatever thread finishes the check; only the
            // activation is marshalled to the UI thread.
            postUpdateAction?.Invoke();

            Application.Current.Dispatcher.Invoke(() => owningWindow?.Activate());
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Updater"/> class.
        /// </summary>
        /// <param name="window"> The parent UI Window. </param>
        /// <param name="calledByUser"> The UI or programmatic.  </param>
        public Updater(Window window, bool calledByUser = false)
        {
            owningWindow = window;
            calledViaUi = calledByUser;
        }

        /// <summary>
        /// Primary Method called to check for Circuit Database and Application Updates
        /// and then display the results to the end user. Method is to be called from a
        /// non-UI thread.
        /// </summary>
        /// <param name="action">
        /// Action that will be called once the updates check has completed. 
        /// </param>
        public async void GetUpdates(Action action = null)
        {
            // Every path below ends in OnUpdateCheckDone, directly or through ProcessUpdates, so
            // this action always runs once per call.
            postUpdateAction = action;

            #region Check DB Updates

            var dbCheck = CheckForUpdates.CircuitDatabase();
            // Blocks this thread until the database check completes, which is why the method
            // expects a non-UI thread.
            var result = dbCheck.Result;

            // A null result ends the whole check: the application check is skipped, but the
            // post-update action still runs.
            if (result == null)
            {
                OnUpdateCheckDone();
                return;
            }

            // A local copy is passed by ref so the database window can change it; the same value
            // then seeds the application window.
            var checkForUpdatesSetting = Settings.Default.CheckForUpdatesAutomatically;

            // only display UI result if not an error
            if (!result.HasError)
            {
                UpdaterWindow.CheckCircuitDatabaseCallback(result, owningWindow, ref checkForUpdatesSetting);

                // save setting as the database UI may
                // have changed the value
                PersistUpdateSetting(checkForUpdatesSetting);
            }

            #endregion Check DB Updates

            #region Check App Updates

            var appCheck = new CheckForUpdates(
                CheckForUpdates.Product.CircuitTools,
                Assembly.GetEntryAssembly(),
                (string)Application.Current.Resources["Title"]);

            var appResult = await appCheck.GetAsync();

            // An error and "nothing to do" are both shown as up to date, and only when the user
            // asked; an automatic check stays silent.
            if (appResult.HasError || appResult.NothingToDo)
            {
                // check for App Updates was called via the menu
                // and all other tasks have completed.
                if (calledViaUi)
                {
                    // Invoke waits for the dialog to close, so the setting is saved before
                    // OnUpdateCheckDone runs.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var window = new UpdaterWindow(appResult)
                                     {
                                         UpToDate = true,
                                         CheckForUpdatesAutomatically = checkForUpdatesSetting,
                                         UpdatesPreChecked = true
                                     };

                        window.ShowDialog();

                        // reflect the users choice the UpdaterWindow and
                        // and persist setting
                        checkForUpdatesSetting = window.CheckForUpdatesAutomatically;
                        PersistUpdateSetting(checkForUpdatesSetting);
                    });
                }

                OnUpdateCheckDone();
                return;
            }

            // ProcessUpdates calls OnUpdateCheckDone itself after its dialog closes.
            ProcessUpdates(appResult);

            #endregion Check App Updates
        }

        /// <summary>
        /// Persists the setting to the User settings file.
        /// </summary>
        /// <param name="setting"> The setting to persist. </param>
        private void PersistUpdateSetting(bool setting)
        {
            // Writes the user settings file only when the value changed.
            if (Settings.Default.CheckForUpdatesAutomatically != setting)
            {
                Settings.Default.CheckForUpdatesAutomatically = setting;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Displays application update results in the UpdaterWindow.
        /// </summary>
        /// <param name="updatesResult">
        /// The result from the Checkforupdates class call.
        /// </param>
        private void ProcessUpdates(CheckForUpdates.Result updatesResult)
        {
            // The window must be created on the UI thread; Invoke blocks this thread until the
            // dialog closes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var window = new UpdaterWindow(
                            updatesResult.AppAndPlugins,
                            updatesResult.Settings,
                            updatesResult.HelpPages,
                            null)
                             {
                                 AutomaticShutDown = true,
                                 DisplayCurrentVersionRevision = false,
                                 DontShutDownAfterInstall = false,
                                 Owner = owningWindow,
                                 UpdatesPreChecked = true,
                                 CheckForUpdatesAutomatically = Settings.Default.CheckForUpdatesAutomatically
                             };

                window.ShowDialog();

                // called here as the setting may
                // have changed after call to ShowDialog()
                PersistUpdateSetting(window.CheckForUpdatesAutomatically);

                OnUpdateCheckDone();
            });
        }
    }
}
