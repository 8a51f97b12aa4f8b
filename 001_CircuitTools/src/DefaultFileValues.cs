/*
 * Holds the per-user settings that decide where downloaded session data goes, plus an in-memory
 * list of up to five recently opened files. Stored settings are read and written through the
 * ApplicationSettingsBase indexer by property name. The constructor loads the recent-file list
 * from a text file under the local application data folder, then calls SetDefaultFoldersIfNull.
 * That method fills in missing folders, moves TodaysDirectory to today's date stamp on a new day
 * and picks the next free Session_NN folder. Setting LocalDirectory or TodaysDirectory, or turning
 * auto-increment back on, recomputes SessionDirectory through AutoIncrementSessionDirectory.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Melmevo.Core;
using static System.Environment;

namespace CircuitTools
{
    internal class DefaultFileValues : ApplicationSettingsBase
    {
        /// <summary>
        /// Need to call upgrade when Circuit Tools first run
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("true")]
        public bool CallUpgrade
        {
            get
            {
                return (bool)this["CallUpgrade"];
            }
            set
            {
                this["CallUpgrade"] = value;
            }
        }

        /// <summary>
        /// Not a stored setting; the list lives only in memory and is filled by the constructor.
        /// </summary>
        private ObservableCollection<MostRecentFile> recentFilesList;
        private MostRecentFile selectedFile;

        public MostRecentFile SelectedFile
        {
            get { return selectedFile; }
            set
            {
                // PropertyChanged is raised only when a different instance is assigned.
                if (selectedFile != value)
                {
                    selectedFile = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("SelectedFile"));
                }
            }
        }


        public ObservableCollection<MostRecentFile> RecentFilesList
        {
            get { return recentFilesList; }
            set { recentFilesList = value; }
        }

        /// <summary>
        /// Gets or sets the Filename prefix that is used.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("VBOX")]
        public string FilenamePrefix
        {
            get
            {
                return (string)this["FilenamePrefix"];
            }
            set
            {
                this["FilenamePrefix"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the Session directory.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Session_01")]
        public string SessionDirectory
        {
            get
            {
                return (string)this["SessionDirectory"];
            }
            set
            {
                this["SessionDirectory"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the todays directory.
        /// </summary>
        [UserScopedSetting]
        public string TodaysDirectory
        {
            get
            {
                return (string)this["TodaysDirectory"];
            }
            set
            {
                this["TodaysDirectory"] = value;
                // The date folder decides which Session_NN names are already taken, so the session
                // folder is recomputed.
                this.AutoIncrementSessionDirectory();
            }
        }
        /// <summary>
        /// Gets or sets the local directory.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("null")]
        public string LocalDirectory
        {
            // The stored default is the text "null", not a null reference; SetDefaultFoldersIfNull
            // treats that text as unset.
            get
            {
                return (string)this["LocalDirectory"];
            }
            set
            {
                this["LocalDirectory"] = value;
                // Recomputed for the same reason as TodaysDirectory, since the parent folder
                // changed.
                this.AutoIncrementSessionDirectory();
            }
        }
        /// <summary>
        /// Gets or sets the custom open dialog directory.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("null")]
        public string CustomOpenDialogDirectory
        {
            get
            {
                return (string)this["CustomOpenDialogDirectory"];
            }
            set
            {
                this["CustomOpenDialogDirectory"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the SD drive.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("null")]
        public string SDDrive
        {
            get
            {
                return (string)this["SDDrive"];
            }
            set
            {
                this["SDDrive"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the Date
        /// </summary>
        [UserScopedSetting]
        public string TheDate
        {
            get
            {
                return (string)this["TheDate"];
            }
            set
            {
                this["TheDate"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the used to open dialogue view.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Details")]
        public string CustomDialogView
        {
            get
            {
                return (string)this["CustomDialogView"];
            }
            set
            {
                this["CustomDialogView"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the Circuit name.
        /// </summary>
        /// <value>The Circuit name.</value>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CircuitName
        {
            get
            {
                return (string)this["CircuitName"];
            }
            set
            {
                this["CircuitName"] = value;
            }
        }

        /// <summary>
        /// Held only in memory, not as a stored setting, and starts as true for every new instance.
        /// </summary>
        private bool allowSessionDirAutoIncrement = true;
        public bool AllowSessionDirAutoIncrement
        {
            get
            {
                return allowSessionDirAutoIncrement;
            }
            set
            {
                allowSessionDirAutoIncrement = value;
                // Turning the flag back on recomputes SessionDirectory at once; turning it off
                // leaves the current name in place.
                if (value)
                {
                    AutoIncrementSessionDirectory();
                }
            }
        }

        public void AddNewRecentFile(string fileName)
        {
            // Only the first exact, case-sensitive match is removed, so a reopened file moves to
            // the top instead of appearing twice.
            for (int i = 0; i < this.RecentFilesList.Count; i++)
            {
                if (this.RecentFilesList[i].FullName == fileName)
                {
                    this.RecentFilesList.RemoveAt(i);
                    break;
                }
            }
            this.RecentFilesList.Insert(0, new MostRecentFile(fileName));
            // The list is capped at five entries; adding a sixth drops the oldest, at index 5.
            while (this.RecentFilesList.Count > 5)
            {
                this.RecentFilesList.RemoveAt(5);
            }
        }

        public bool RemoveRecentFile(string fileName)
        {
            bool outcome = false;
            for (int i = 0; i < this.RecentFilesList.Count; i++)
            {
                if (this.RecentFilesList[i].FullName == fileName)
                {
                    // The entry is removed only if the user answers Yes, and only then is true
                    // returned; false is returned when no entry matches.
                    if (MessageBox.Show((string)Application.Current.Resources["FileDoesNotExist"] + Environment.NewLine + (string)Application.Current.Resources["RemoveLinkQuery"], (string)Application.Current.Resources["Information"], MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        outcome = true;
                        this.RecentFilesList.RemoveAt(i);
                    }
                    break;
                }
            }
            return outcome;
        }
        public DefaultFileValues()
        {
            this.recentFilesList = new ObservableCollection<MostRecentFile>();
            // The path becomes LocalApplicationData\Company\Title\Recent Files\Recent Files
            // List.TXT, using the entry assembly's company and title; without an entry assembly
            // nothing is loaded.
            string recentFilesLocation = GetFolderPath(SpecialFolder.LocalApplicationData);
            if (Assembly.GetEntryAssembly() != null)
            {
                AssemblyInfo info = new AssemblyInfo(Assembly.GetEntryAssembly());
                if (info != null)
                {
                    recentFilesLocation += string.Format(@"\{0}\{1}\Recent Files\Recent Files List.TXT", info.Company, info.Title);
                    if (File.Exists(recentFilesLocation))
                    {
                        using (TextReader tr = new StreamReader(recentFilesLocation))
                        {
                            string line;
                            while ((line = tr.ReadLine()) != null)
                            {
                                try
                                {
                                    // Each line is treated as one full path; a line whose
                                    // MostRecentFile construction throws is skipped silently.
                                    this.RecentFilesList.Add(new MostRecentFile(line));
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            // Runs on every construction, so the stored folders are rechecked each time the
            // settings object is built.
            this.SetDefaultFoldersIfNull();
        }

        public void SetDefaultFoldersIfNull()
        {
            // The Personal folder replaces a local directory that is unset or no longer exists;
            // this setter also triggers an auto-increment.
            if (LocalDirectory == "null" || !Directory.Exists(LocalDirectory))
                LocalDirectory = GetFolderPath(SpecialFolder.Personal);
            // An unset or deleted custom dialog folder becomes an empty string.
            if (CustomOpenDialogDirectory == "null" || !Directory.Exists(CustomOpenDialogDirectory))
                CustomOpenDialogDirectory = string.Empty;
            string fileDate = GetFileDateStamp();
            // TodaysDirectory is reset only when the stored date differs from today, so a value
            // set earlier the same day is kept; TheDate is then updated to today.
            if (TheDate != fileDate)
            {
                TodaysDirectory = fileDate;
            }
            TheDate = fileDate;
            // Called explicitly because the setters above don't run when nothing needed changing.
            AutoIncrementSessionDirectory();
        }

        public void AutoIncrementSessionDirectory()
        {
            // While auto-increment is disabled, SessionDirectory keeps its current value.
            if (!allowSessionDirAutoIncrement)
            {
                return;
            }

            // Null folders are treated as empty strings so Path.Combine still gets valid
            // arguments.
            var dirInfo = new DirectoryInfo(Path.Combine(this.LocalDirectory ?? string.Empty, this.TodaysDirectory ?? string.Empty));
            if (dirInfo.Exists)
            {
                // The lowest free number wins, counting from 1: with Session_01, Session_02 and
                // Session_04 present, the result is Session_03.
                var existingNumbers = dirInfo.GetDirectories("Session_??").Select(d => d.Name);
                int firstUnusedNumber = 1;
                while (existingNumbers.Contains("Session_" + firstUnusedNumber.ToString("D2")))
                {
                    ++firstUnusedNumber;
                }
                this.SessionDirectory = "Session_" + firstUnusedNumber.ToString("D2");

            }
            else
            {
                // There is no folder for today yet, so numbering starts again at 01.
                this.SessionDirectory = "Session_01";
            }
        }

        public string GetFileDateStamp()
        {
            // Month and day are padded to two digits, so single-digit values get a leading zero
            // and the stamps sort by date as plain text.
            const string fmt = "00";
            DateTime today = DateTime.Today;
            return today.Year.ToString() + "-" + today.Month.ToString(fmt) + "-" + today.Day.ToString(fmt);
        }
    }
}
