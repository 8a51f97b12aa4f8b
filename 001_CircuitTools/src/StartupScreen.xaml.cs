/*
 * Shows the startup window and records the user's choice in Action, plus FileURI when a recent
 * file is picked, then closes so that the caller can read them. The constructor taking a
 * configuration loads the recent-file list from the DefaultFileValues resource and, when the
 * setting allows, hooks a one-time update check to the first activation. When the button grid
 * loads, its controls are looked up by name, up to five recent files are shown, and files that
 * cannot be reached are greyed out. Clicking a greyed-out file removes it from the stored list
 * instead of choosing an action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Threading;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.Licensing;
using Melmevo.Utilities.Win;
using MessageBox = Melmevo.WPF.Controls.MessageBox;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for StartUpScreen.xaml
    /// </summary>
    public partial class StartupScreen : Window, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// This is the application-wide DefaultFileValues resource; recent entries are read from it
        /// and removed through it.
        /// </summary>
        private DefaultFileValues DefaultFiles;
        /// <summary>
        /// Built in the constructor in the same order as DefaultFiles.RecentFilesList, without
        /// blank names. Entry i is shown on fileListButtons[i].
        /// </summary>
        private List<RecentFiles> RecentFilesList;
        private Uri fileURI;
        private ConfigurationTypes configuration;
        private StackPanel FilesListPanel;
        /// <summary>
        /// Holds file1 to file5 in the order found, skipping any name that is missing, so entry i
        /// matches button i only when all earlier buttons exist.
        /// </summary>
        private List<Button> fileListButtons;
        private TextBlock RecentFilesHeader;
        private Button TransferFiles;
        private Button OpenFile;
        private Button QuickStart;
        private Button SoftwareGuide;
        /// <summary>
        /// Starts at Ignore, and Button_Click closes the window only once it has been changed.
        /// </summary>
        private StartupScreenAction action = StartupScreenAction.Ignore;

        #endregion

        #region Public

        public ConfigurationTypes Configuration
        {
            get
            {
                return this.configuration;
            }

            private set
            {
                this.configuration = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only together with StartupScreenAction.OpenRecentFile.
        /// </summary>
        public Uri FileURI
        {
            get { return this.fileURI; }
            private set { this.fileURI = value; }
        }

        public StartupScreenAction Action
        {
            get { return this.action; }
            private set { this.action = value; }
        }

        /// <summary>Initializes a new instance of the <see cref="StartupScreen" /> class.</summary>
        public StartupScreen()
        {
            // Only builds the XAML tree. No recent files are loaded, DefaultFiles stays null and
            // no update check is hooked, unlike the constructor that takes a configuration.
            this.InitializeComponent();
        }

        #endregion
        
        #region Private
        private void LookForUpdates(object sender, EventArgs e)
         {         
            // Unsubscribing first makes the check run on the first activation only.
            this.Activated -= this.LookForUpdates;
            try
            {
                // The check runs on a thread-pool thread, so the window is not blocked. The try
                // covers only the queuing; exceptions thrown inside the work item happen on the
                // pool thread, outside this catch.
                ThreadPool.QueueUserWorkItem(x =>
                {
                    var updater = new Updater(this, false);
                    updater.GetUpdates(() => { SoftwareUsageLogger.Instance.Push(); });
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
         }

        /// <summary>Initializes a new instance of the <see cref="StartupScreen" /> class.</summary>
        /// <param name="configuration">The configuration.</param>
        public StartupScreen(ConfigurationTypes configuration)
        {
            // Hooked before InitializeComponent and only when the user setting allows automatic
            // checks.
            if (Properties.Settings.Default.CheckForUpdatesAutomatically)
            {
                this.Activated += this.LookForUpdates;
            }

            // Set before InitializeComponent, so the value is already in place when the XAML tree
            // is created; the setter also raises PropertyChanged.
            this.Configuration = configuration;
            this.InitializeComponent();
            this.RecentFilesList = new List<RecentFiles>();
            this.DefaultFiles = (DefaultFileValues)Application.Current.Resources["DefaultFileValues"];
            // Blank names are skipped. Each remaining name must be accepted by the Uri
            // constructor, which throws on a string it cannot parse.
            foreach (MostRecentFile recentFile in this.DefaultFiles.RecentFilesList.Where(f => !string.IsNullOrWhiteSpace(f.FullName)))
            {
                this.RecentFilesList.Add(new RecentFiles(new Uri(recentFile.FullName)));
            }            
        }

        /// <summary>Files the not available_ click.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void FileUnavailable_Click(object sender, RoutedEventArgs e)
        {
            RecentFiles recentFiles = null;
            // The sender is matched against the five slots by position, and the recent-file entry
            // at the same position is chosen.
            if (object.Equals(sender, this.fileListButtons[0]))
            {
                recentFiles = this.RecentFilesList[0];
            }

            if (object.Equals(sender, this.fileListButtons[1]))
            {
                recentFiles = this.RecentFilesList[1];
            }

            if (object.Equals(sender, this.fileListButtons[2]))
            {
                recentFiles = this.RecentFilesList[2];
            }

            if (object.Equals(sender, this.fileListButtons[3]))
            {
                recentFiles = this.RecentFilesList[3];
            }

            if (object.Equals(sender, this.fileListButtons[4]))
            {
                recentFiles = this.RecentFilesList[4];
            }

            // The button leaves the panel only when DefaultFiles reports that the entry was
            // removed. The window stays open, because Action is not changed.
            if (recentFiles != null && this.DefaultFiles.RemoveRecentFile(recentFiles.URI.LocalPath))
            {
                this.FilesListPanel.Children.Remove((Button)sender);
            }
        }

        /// <summary>Handles the Click event of the Button control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Close_Button comes from the XAML, while the other buttons are looked up in
            // StartupScreenButtonGrid_OnLoaded; one that was not found is null and never matches.
            if (sender == this.Close_Button)
            {
                this.Action = StartupScreenAction.Close;
            }
            else if (sender == this.TransferFiles)
            {
                this.Action = StartupScreenAction.FileTransfer;
            }
            else if (sender == this.OpenFile)
            {
                this.Action = StartupScreenAction.LoadFiles;
            }
            else if (sender == this.QuickStart)
            {
                this.Action = StartupScreenAction.QuickStartVideo;
            }
            else if (sender == this.SoftwareGuide)
            {
                this.Action = StartupScreenAction.SoftwareGuide;
            }
            else if (sender == this.fileListButtons[0])
            {
                this.Action = StartupScreenAction.OpenRecentFile;
                this.FileURI = this.RecentFilesList[0].URI;
            }
            else if (sender == this.fileListButtons[1])
            {
                this.Action = StartupScreenAction.OpenRecentFile;
                this.FileURI = this.RecentFilesList[1].URI;
            }
            else if (sender == this.fileListButtons[2])
            {
                this.Action = StartupScreenAction.OpenRecentFile;
                this.FileURI = this.RecentFilesList[2].URI;
            }
            else if (sender == this.fileListButtons[3])
            {
                this.Action = StartupScreenAction.OpenRecentFile;
                this.FileURI = this.RecentFilesList[3].URI;
            }
            else if (sender == this.fileListButtons[4])
            {
                this.Action = StartupScreenAction.OpenRecentFile;
                this.FileURI = this.RecentFilesList[4].URI;
            }

            // Only a recognised sender changes Action, and only then does the window close.
            if (this.Action != StartupScreenAction.Ignore)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // After the first layout has sized the window to its content, SizeToContent and
            // MainGrid's fixed size are cleared. The window keeps that size but can be resized
            // freely, and MainGrid then follows it.
            this.ClearValue(Window.SizeToContentProperty);
            this.MainGrid.ClearValue(FrameworkElement.WidthProperty);
            this.MainGrid.ClearValue(FrameworkElement.HeightProperty);
        }

        /// <summary>
        /// Handles the OnLoaded event of the StartupScreenButtonGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void StartupScreenButtonGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The buttons live inside the first visual child of StartupScreenButtonGrid, so they
            // are found by name there rather than through generated fields.
            FrameworkElement element = VisualTreeHelper.GetChild(this.StartupScreenButtonGrid, 0) as FrameworkElement;

            object name = element.FindName("OpenFile");
            if (name != null)
            {
                this.OpenFile = name as Button;
                ((Button)name).Click += this.Button_Click;
            }

            name = element.FindName("TransferFiles");
            if (name != null)
            {
                this.TransferFiles = name as Button;
                ((Button)name).Click += this.Button_Click;
            }

            name = element.FindName("QuickStart");
            if (name != null)
            {
                this.QuickStart = name as Button;
                ((Button)name).Click += this.Button_Click;
            }

            name = element.FindName("SoftwareGuide");
            if (name != null)
            {
                this.SoftwareGuide = name as Button;
                ((Button)name).Click += this.Button_Click;
            }

            // The list is rebuilt on every load. Each file button is wired to Button_Click here
            // and may be rewired below if its file is unavailable.
            this.fileListButtons = new List<Button>();
            name = element.FindName("file1");
            if (name != null)
            {
                ((Button)name).Click += this.Button_Click; 
                this.fileListButtons.Add(name as Button);
            }

            name = element.FindName("file2");
            if (name != null)
            {
                ((Button)name).Click += this.Button_Click;
                this.fileListButtons.Add(name as Button);
            }

            name = element.FindName("file3");
            if (name != null)
            {
                ((Button)name).Click += this.Button_Click;
                this.fileListButtons.Add(name as Button);
            }

            name = element.FindName("file4");
            if (name != null)
            {
                ((Button)name).Click += this.Button_Click;
                this.fileListButtons.Add(name as Button);
            }

            name = element.FindName("file5");
            if (name != null)
            {
                ((Button)name).Click += this.Button_Click;
                this.fileListButtons.Add(name as Button);
            }

            name = element.FindName("FilesListPanel");
            if (name != null)
            {
                this.FilesListPanel = name as StackPanel;
            }

            name = element.FindName("RecentFilesHeader");
            if (name != null)
            {
                this.RecentFilesHeader = name as TextBlock;
            }

            // With no recent files, only the header is collapsed and the buttons are left as they
            // are.
            if (this.RecentFilesList.Count == 0)
            {
                if (this.RecentFilesHeader != null)
                {
                    this.RecentFilesHeader.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                Button control = null;
                // These are root paths, such as "E:\", of removable drives that are not ready. A
                // recent file on one of them is treated as unavailable without touching the disk.
                var removeableDrive = DiskUtils.GetDrives(DriveType.Removable, false).Where(d => !d.IsReady).Select(dd => dd.RootDirectory.FullName).ToArray();
                for (int i = 0; i < this.RecentFilesList.Count; i++)
                {
                    // Only the first five entries get a button; for later entries control is null
                    // and they are not shown.
                    switch (i)
                    {
                        case 0:
                            control = this.fileListButtons[i];
                            break;
                        case 1:
                            control = this.fileListButtons[i];
                            break;
                        case 2:
                            control = this.fileListButtons[i];
                            break;
                        case 3:
                            control = this.fileListButtons[i];
                            break;
                        case 4:
                            control = this.fileListButtons[i];
                            break;
                        default:
                            control = null;
                            break;
                    }

                    if (control != null)
                    {
                        // The button shows the file name without its extension and gives the full
                        // path as its tooltip: "C:\Runs\lap.dat" shows "lap".
                        FileInfo fileInfo = new FileInfo(this.RecentFilesList[i].URI.LocalPath);
                        control.Content = Path.GetFileNameWithoutExtension(fileInfo.Name);
                        control.ToolTip = fileInfo.FullName;
                        control.IsEnabled = true;
                        control.Visibility = Visibility.Visible;

                        // Path.GetPathRoot gives the same "E:\" form as RootDirectory.FullName, so
                        // the two can be compared directly.
                        if (removeableDrive.Contains(Path.GetPathRoot(fileInfo.FullName)) || !File.Exists(fileInfo.FullName))
                        {
                            control.Foreground = Brushes.Gray;
                            // Button_Click is taken off, and FileUnavailable_Click is removed
                            // before it is added so that it ends up attached exactly once, even if
                            // this handler runs again.
                            control.Click -= this.Button_Click;
                            control.Click -= this.FileUnavailable_Click;
                            control.Click += this.FileUnavailable_Click;
                        }
                    }
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="beginInvoke">if set to <c>true</c> [begin invoke].</param>
        protected void OnPropertyChanged(
            [CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            // CallerMemberName fills in the caller's name, so the Configuration setter raises
            // "Configuration". The flag is passed on to Raise.
            this.PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="invokeMode">The invoke mode.</param>
        protected void OnPropertyChangedUI([CallerMemberName] string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            // Passes the event, sender and name to RaiseOnUI with the chosen invoke mode.
            this.PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Clears the property changed queue to prevent memory leaks.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            // Dropping every handler releases the objects that subscribed to this window.
            this.PropertyChanged = null;
        }

        #endregion
    }

    /// <summary>
    /// Holds one recent-file entry. StartupScreen uses URI.LocalPath for display, the existence
    /// check and removal, and returns URI itself as FileURI.
    /// </summary>
    public class RecentFiles
    {
        #region Fields        
        public Uri URI;
        public bool Delete;
        #endregion

        #region Constructor
        public RecentFiles(Uri URI)
        {
            this.URI = URI;
            this.Delete = false;
        }
        #endregion
    }
}
