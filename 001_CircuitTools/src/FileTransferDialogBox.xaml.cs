/*
 * Copies or moves logged data from a removable drive into a dated folder and a session folder
 * under the local directory. The drive's "media" folder is found by polling removable drives every
 * two seconds, unless the user picked a folder by hand. Background workers count the .vbo, .dbn,
 * .avi and .mp4 files and then build file groups. Each group is one .vbo or .dbn file followed by
 * the .avi files that MelmevoDataFile.ReadAviFiles reports for it. If Copy or Move is clicked
 * while the groups are still being built, the request waits in IsCopyRequested and runs when
 * grouping ends. When a transfer completes, errors prompt for retry, skip or abort, and a
 * successful move deletes the source files that were not skipped.
 */
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CircuitTools
{
	public partial class FileTransferDialogBox : Window, INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// Its interval and Tick handler are set in the constructor's worker. It stops when a
		/// transfer starts and when the window closes, and restarts after a transfer fails or is
		/// cancelled.
		/// </summary>
		private readonly DispatcherTimer driveDetectionTimer = new DispatcherTimer();
		private DefaultFileValues defaultFileValues;
		/// <summary>
		/// Set only through the source-folder button. While it is true and that folder still
		/// exists, automatic drive detection leaves SDDrive alone.
		/// </summary>
		private bool sourceDriveSelectedManually;
		/// <summary>
		/// Set once the user commits an edited dated folder name. After that, changing SDDrive no
		/// longer regenerates TodaysDirectory.
		/// </summary>
		private bool todaysFolderSelectedManually;
		private string transferString;
		private string itemProgress;
		private string fileNameProgress;
		private double progressValue;
		private bool todaysDirEdit;
		private bool sessionDirEdit;
		private string sdDriveContentInfo;
		private bool anyVboDbnFiles;
		private FileCopy fileCopy;
		private Helper.TransferFileOptions lastTransferType;
		/// <summary>
		/// Each entry is one .vbo/.dbn path followed by its .avi paths. OnReadAviFilesCompleted
		/// fills it, Copy transfers it, and a finished Move deletes its paths.
		/// </summary>
		private List<IEnumerable<string>> fileGroups = new List<IEnumerable<string>>();
		/// <summary>
		/// Holds files the user chose to skip after an error, so a finished Move does not delete
		/// them.
		/// </summary>
		private readonly List<string> skippedFiles = new List<string>();
		private IEnumerable<string> vboDbnFileNames;
		/// <summary>
		/// Guards the clearing of fileGroups and the handoff between TransferFiles and the end of
		/// the grouping chain, so a copy request is not lost while groups are still being built.
		/// </summary>
		private readonly SyncedLock fileGroupsLock = new SyncedLock("FileGroupsLock", 5000);
		private bool isInitializingFileGroups;
		private bool isCopyRequested;
		/// <summary>
		/// Re-entry guard, so a timer tick cannot start a second drive scan while one is still
		/// running.
		/// </summary>
		private bool updatingSourceFolder;

		#endregion

		#region Constructor

		public FileTransferDialogBox()
		{
			defaultFileValues = (DefaultFileValues)Application.Current.Resources[nameof(DefaultFileValues)];
			
			// Calls Upgrade on the shared settings when CallUpgrade is set, then clears the flag.
			if (defaultFileValues.CallUpgrade)
			{
				defaultFileValues.Upgrade();
				defaultFileValues.CallUpgrade = false;
			}

			InitializeComponent();

			// Resize the window on Windows Vista and later.
			if (Environment.OSVersion.Version.Major > 5)
			{
				this.Height = 290;
			}

			// Every time the dialog opens it starts with no session folder name and auto-increment
			// allowed. The dated folder is reset to today's stamp, with a circuit name added when
			// one can be found.
			defaultFileValues.AllowSessionDirAutoIncrement = true;
			defaultFileValues.SessionDirectory = null;
			defaultFileValues.SetDefaultFoldersIfNull();
			defaultFileValues.TodaysDirectory = defaultFileValues.GetFileDateStamp();
			AppendFirstFileCircuitNameToTodaysDirectory();

			var worker = new BackgroundWorker();
			worker.DoWork += (s, e) =>
			{
				// If the scan moved SDDrive, the SDDrive setter has already re-read the contents.
				// So the contents are read here only when the scan did not change the folder.
				if (!UpdateSourceFolderIfNecessary())
				{
					ReadSDDriveContentInfo();
				}

				driveDetectionTimer.Interval = TimeSpan.FromSeconds(2);
				driveDetectionTimer.Tick += OnDriveDetectionTimerTick;
				driveDetectionTimer.Start();
			};
			worker.RunWorkerAsync();
			Closed += (s, e) => driveDetectionTimer.Stop();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Setting this re-reads the folder's contents and, unless the user edited the dated folder
		/// name, rebuilds that name from the first files found.
		/// </summary>
		public string SDDrive
		{
			get
			{
				return defaultFileValues.SDDrive;
			}
			set
			{
				defaultFileValues.SDDrive = value;
				ReadSDDriveContentInfo();
				if (!todaysFolderSelectedManually)
				{
					defaultFileValues.TodaysDirectory = defaultFileValues.GetFileDateStamp();
					AppendFirstFileCircuitNameToTodaysDirectory();
				}
				OnPropertyChanged(nameof(SDDrive));
			}
		}

		public string SDDriveContentInfo
		{
			get { return sdDriveContentInfo; }
			set
			{
				sdDriveContentInfo = value;
				OnPropertyChanged(nameof(SDDriveContentInfo));
			}
		}

		public bool AnyVboDbnFiles
		{
			get { return anyVboDbnFiles; }
			set
			{
				anyVboDbnFiles = value;
				OnPropertyChanged(nameof(AnyVboDbnFiles));
			}
		}

		public string ItemProgress
		{
			get { return itemProgress; }
			set
			{
				if (itemProgress != value)
				{
					itemProgress = value;
					OnPropertyChanged(nameof(ItemProgress));
				}
			}
		}

		public string FileNameProgress
		{
			get { return fileNameProgress; }
			set
			{
				if (fileNameProgress != value)
				{
					fileNameProgress = value;
					OnPropertyChanged(nameof(FileNameProgress));
				}
			}
		}

		/// <summary>
		/// Receives ProgressPercentage from FileCopy; it is reset to 0 when a transfer completes.
		/// </summary>
		public double ProgressValue
		{
			get { return progressValue; }
			set
			{
				if (progressValue != value)
				{
					progressValue = value;
					OnPropertyChanged(nameof(ProgressValue));
				}
			}
		}

		/// <summary>
		/// Raised by TransferFiles while groups are being built. OnReadAviFilesCompleted clears it
		/// and starts the copy on the UI thread.
		/// </summary>
		public bool IsCopyRequested
		{
			get { return isCopyRequested; }
			set
			{
				if (value != isCopyRequested)
				{
					isCopyRequested = value;
					OnPropertyChanged(nameof(IsCopyRequested));
				}
			}
		}

		public bool TodaysDirEdit
		{
			get { return todaysDirEdit; }
			set
			{
				if (todaysDirEdit == value)
				{
					return;
				}

				todaysDirEdit = value;
				OnPropertyChanged(nameof(TodaysDirEdit));
				// Entering edit mode first commits or cancels any pending session-folder edit, so
				// only one box is edited at a time.
				if (value)
				{
					EditBoxAccepted(SessionDirectoryEdit, true);
					TodaysDirectoryEdit.Focus();
					TodaysDirectoryEdit.Select(0, TodaysDirectoryEdit.Text.Length);
				}
				else
				{
					// The field is already false here, so this call only cuts the text at the
					// first newline and pushes nothing to the binding source.
					EditBoxAccepted(TodaysDirectoryEdit, true);
					defaultFileValues.AutoIncrementSessionDirectory();
				}
			}
		}

		public bool SessionDirEdit
		{
			get { return sessionDirEdit; }
			set
			{
				if (sessionDirEdit == value)
				{
					return;
				}

				sessionDirEdit = value;
				OnPropertyChanged(nameof(SessionDirEdit));

				// Mirrors TodaysDirEdit: entering edit mode closes the dated-folder box. Leaving
				// it cuts the text at the first newline and calls AutoIncrementSessionDirectory.
				if (value)
				{
					EditBoxAccepted(TodaysDirectoryEdit, true);
					SessionDirectoryEdit.Focus();
					SessionDirectoryEdit.Select(0, SessionDirectoryEdit.Text.Length);
				}
				else
				{
					EditBoxAccepted(SessionDirectoryEdit, true);
					defaultFileValues.AutoIncrementSessionDirectory();
				}
			}
		}

		#endregion

		#region Event Handlers

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Sends a synthetic Left Alt key-down through WPF input processing once the window has
			// loaded.
			var keyArgs = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.LeftAlt);
			keyArgs.RoutedEvent = Keyboard.KeyDownEvent;
			InputManager.Current.ProcessInput(keyArgs);
		}

		private void OnDriveDetectionTimerTick(object sender, EventArgs e)
		{
			// Rescans when detection is automatic, or when the hand-picked folder has disappeared.
			// In that case UpdateSourceFolderIfNecessary clears the manual flag.
			if (!sourceDriveSelectedManually || !Directory.Exists(this.SDDrive))
			{
				UpdateSourceFolderIfNecessary();
			}
		}

		private void ReadSDDriveContentInfo()
		{
			// With no folder, the summary is cleared at once; otherwise the disk is read on a
			// background worker.
			if (!Directory.Exists(SDDrive))
			{
				SDDriveContentInfo = null;
				AnyVboDbnFiles = false;
				return;
			}

			var worker = new BackgroundWorker();
			worker.DoWork += (s, e) =>
			{
				// The extra EndsWith filter is needed because a three-letter pattern such as
				// "*.vbo" also matches longer extensions that begin with those letters. The .vbo
				// names come before the .dbn names, each sorted, and this order drives the
				// grouping chain.
				IEnumerable<FileInfo> vboFiles = Directory.GetFiles(SDDrive, "*.vbo").Where(f => f.ToLowerInvariant().EndsWith(".vbo")).OrderBy(f => f).Select(f => new FileInfo(f)).ToArray();
				IEnumerable<FileInfo> dbnFiles = Directory.GetFiles(SDDrive, "*.dbn").Where(f => f.ToLowerInvariant().EndsWith(".dbn")).OrderBy(f => f).Select(f => new FileInfo(f)).ToArray();
				this.vboDbnFileNames = vboFiles.Concat(dbnFiles).Select(f => f.FullName).ToArray();
				
				IEnumerable<FileInfo> aviFiles = Directory.GetFiles(SDDrive, "*.avi").Where(f => f.ToLowerInvariant().EndsWith(".avi")).OrderBy(f => f).Select(f => new FileInfo(f)).ToArray();
				IEnumerable<FileInfo> mp4Files = Directory.GetFiles(SDDrive, "*.mp4").Where(f => f.ToLowerInvariant().EndsWith(".mp4")).OrderBy(f => f).Select(f => new FileInfo(f)).ToArray();
				// The size total covers .vbo, .avi and .mp4 files; .dbn sizes are not included.
				long totalFileSize = vboFiles.Concat(aviFiles).Concat(mp4Files).Select(fi => fi.Length).Sum();

				CreateFileGroups();
				DisplaySDDriveContent(vboFiles.Count(), dbnFiles.Count(), aviFiles.Count(), mp4Files.Count(), totalFileSize);
			};
			worker.RunWorkerAsync();
		}

		private void CreateFileGroups()
		{
			// With no .vbo/.dbn files this returns early, leaving earlier groups and the
			// initializing flag as they were.
			if (vboDbnFileNames == null || !vboDbnFileNames.Any())
			{
				return;
			}

			using (fileGroupsLock.Lock())
			{
				fileGroups.Clear();
				this.isInitializingFileGroups = true;
			}

			// Starts the chain at the first name; each callback starts the read for the next name.
			MelmevoDataFile.ReadAviFiles(vboDbnFileNames.FirstOrDefault(), OnReadAviFilesCompleted);
		}

		/// <summary>
		/// Adds one group per file read and moves to the name after it. For example, with names
		/// [a.vbo, b.vbo, c.dbn] the reads go a, b, c, then find no next name and finish. A null
		/// TheFile also ends the chain early.
		/// </summary>
		private void OnReadAviFilesCompleted(MelmevoDataFile.ReadAviFilesCompleteEventArgs args)
		{
			string nextFilename = null;
			if (args.TheFile != null)
			{
				string vboDbnFileName = args.TheFile.FullName;
				fileGroups.Add(new string[] { vboDbnFileName }.Concat(args.AviFileNames).ToArray());
				nextFilename = vboDbnFileNames.SkipWhile(f => f != vboDbnFileName).Skip(1).FirstOrDefault();
			}

			if (!string.IsNullOrEmpty(nextFilename))
			{
				MelmevoDataFile.ReadAviFiles(nextFilename, OnReadAviFilesCompleted);
				return;
			}
			using (fileGroupsLock.Lock())
			{
				// Finishing runs on the UI thread, where the initializing flag is cleared and any
				// deferred transfer starts.
				this.Dispatcher.BeginInvoke(new Action(() =>
					{
						isInitializingFileGroups = false;
						if (IsCopyRequested)
						{
							IsCopyRequested = false;
							Copy();
						}
					}));
			}
		}

		private void DisplaySDDriveContent(int vboFileCount, int dbnFileCount, int aviFileCount, int mp4FileCount, long totalFileSize)
		{
			string format = (string)Application.Current.Resources["SDDriveContentFormat"];
			// The resource format string takes five arguments: the four counts and the formatted
			// total size.
			string info = string.Format(format, vboFileCount, dbnFileCount, aviFileCount, mp4FileCount, totalFileSize.ToFileSizeString());
			if (this.CheckAccess())
			{
				SDDriveContentInfo = info;
				AnyVboDbnFiles = vboFileCount + dbnFileCount > 0;
			}
			else
			{
				// Invoke waits until the bound properties have been set on the UI thread.
				this.Dispatcher.Invoke(new Action(() =>
				{
					SDDriveContentInfo = info;
					AnyVboDbnFiles = vboFileCount + dbnFileCount > 0;
				}));
			}
		}

		/// <returns>
		/// true if the SD card cannot be found and SDDrive has been updated to the new location
		/// </returns>
		private bool UpdateSourceFolderIfNecessary()
		{
			// Exits without scanning while a scan is running, or while a hand-picked folder still
			// exists.
			if ((sourceDriveSelectedManually && Directory.Exists(SDDrive)) || updatingSourceFolder)
			{
				return false;
			}
			updatingSourceFolder = true;

			// Once a hand-picked folder is gone, automatic detection takes over again.
			sourceDriveSelectedManually = false;

			IEnumerable<DriveInfo> allDrives = DiskUtils.GetDrives(DriveType.Removable, true);
			string sourceRootDir = Directory.Exists(SDDrive) ? Directory.GetDirectoryRoot(SDDrive) : null;

			// Keeps the current folder when it exists, holds .vbo files and sits on one of the
			// listed removable drives.
			if (Directory.Exists(SDDrive) && Directory.GetFiles(SDDrive, "*.vbo").Where(f => f.ToLowerInvariant().EndsWith(".vbo")).Any() &&
				allDrives.Any(d => d.RootDirectory.FullName == sourceRootDir))
			{
				updatingSourceFolder = false;
				return false;
			}

			// Otherwise looks for a "media" folder at the root of each removable drive. It takes
			// the first one with .vbo files, else the first one found, else null.
			var mediaDirs = new List<DirectoryInfo>();
			foreach (DriveInfo d in allDrives)
			{
				DirectoryInfo mediaDir = d.RootDirectory.GetDirectories("media").FirstOrDefault();
				if (mediaDir != null)
				{
					mediaDirs.Add(mediaDir);
				}
			}
			DirectoryInfo dirWithVboFiles = mediaDirs.FirstOrDefault(d => d.GetFiles("*.vbo").Any());
			if (dirWithVboFiles == null)
			{
				dirWithVboFiles = mediaDirs.FirstOrDefault();
			}
			string newDirPath = dirWithVboFiles != null ? dirWithVboFiles.FullName : null;
			// No change, including null to null, leaves SDDrive untouched and reports false.
			if (newDirPath == SDDrive)
			{
				updatingSourceFolder = false;
				return false;
			}

			// SDDrive's setter updates UI-bound properties, so it is assigned on the dispatcher
			// thread.
			if (this.CheckAccess())
			{
				SDDrive = newDirPath;
			}
			else
			{
				this.Dispatcher.Invoke(() => SDDrive = newDirPath);
			}
			updatingSourceFolder = false;
			return true;
		}

		/// <summary>
		/// Tries the sorted .vbo files starting at fileIndex. First it reads the "circuit " line of
		/// the "[circuit details]" section; for example, "circuit Alpha Loop" gives "Alpha", so
		/// TodaysDirectory becomes the date stamp, a space and "Alpha". If that fails, it loads the
		/// data and asks StartFinishWizard.GetCircuit. If that also fails, it moves to the next
		/// file.
		/// </summary>
		private void AppendFirstFileCircuitNameToTodaysDirectory(int fileIndex = 0)
		{
			defaultFileValues.TodaysDirectory = defaultFileValues.GetFileDateStamp();

			if (Directory.Exists(SDDrive))
			{
				string[] vboFiles = Directory.GetFiles(SDDrive, "*.vbo").Where(f => f.ToLowerInvariant().EndsWith(".vbo")).OrderBy(f => f).ToArray();
				string vboFile = vboFiles.ElementAtOrDefault(fileIndex);
				if (vboFile != null)
				{
					MelmevoDataFile.ReadFileSection(vboFile, "[circuit details]",
						(largs) =>
						{
							if (largs.FileSections != null && largs.FileSections.Any())
							{
								string circuitLine = largs.FileSections.First().Lines.FirstOrDefault(l => l.StartsWith("circuit "));
								if (circuitLine != null)
								{
									string circuitName = circuitLine.Substring("circuit ".Length).Trim();
									// An empty separator array splits on whitespace, so only the
									// first word of a multi-word name is kept.
									string[] tokens = circuitName.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
									if (tokens.Length > 1)
									{
										circuitName = tokens[0];
									}
									if (!string.IsNullOrWhiteSpace(circuitName))
									{
										defaultFileValues.TodaysDirectory = defaultFileValues.GetFileDateStamp() + " " + circuitName;
										return;
									}
								}
							}
							// Otherwise, detect the circuit from the logged data.
							MelmevoDataFile.Load(vboFile, (largs2) =>
							{
								if (largs2.ParsedData?.Details?.LineCount > 0)
								{
									FileData fileData = new FileData();
									fileData.Data = largs2.ParsedData;
									int lapCount;
									double fastestLapTime;
									double fastestLapDistance;
									int fastestLapStartIndex;
									int fastestLapEndIndex;
									IList<CountryInfo> countries = new List<CountryInfo>();
									Point? point;
									StartFinishWizard.GetCircuit(false, fileData, ref countries, out point, out lapCount, out fastestLapTime, out fastestLapDistance, out fastestLapStartIndex, out fastestLapEndIndex);
										
									if (lapCount > 0 && countries.Any() && countries.First().SplitFiles.Any())
									{
										string circuitName = countries.First().SplitFiles.First().Name;
										string[] tokens = circuitName.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
										if (tokens.Length > 1)
										{
											circuitName = tokens[0];
										}
										if (!string.IsNullOrWhiteSpace(circuitName))
										{
											defaultFileValues.TodaysDirectory = defaultFileValues.GetFileDateStamp() + " " + circuitName;
											return;
										}
									}
								}
								// Tries the next file. The chain stops when ElementAtOrDefault
								// returns null, leaving only the date stamp.
								AppendFirstFileCircuitNameToTodaysDirectory(fileIndex + 1);
							});
						});
				}
				else
				{
					defaultFileValues.TodaysDirectory = defaultFileValues.GetFileDateStamp();
				}
			}
			else
			{
				defaultFileValues.TodaysDirectory = defaultFileValues.GetFileDateStamp();
			}
		}

		private void Change_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new FolderBrowserDialog();
			// Each button's Tag holds its current folder. The browser starts there, or on the
			// desktop when that folder is missing.
			if (Directory.Exists((string)((Button)sender).Tag))
			{
				dlg.FileName = (string)((Button)sender).Tag;
			}
			else
			{
				dlg.FileName = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			}
			if (dlg.ShowDialog() == true)
			{
				Button btn = (Button)sender;
				btn.Tag = dlg.FileName;

				// If EditSourceDirButton then user has selected manually.
				if (btn == EditSourceDirButton)
				{
					sourceDriveSelectedManually = true;
					SDDrive = dlg.FileName;
				}
			}
		}

		private void OnChangeDirectoryButtonClick(object sender, RoutedEventArgs e)
		{
			if (sender == ChangeTodaysDirectory)
			{
				TodaysDirEdit = true;
			}
			else if (sender == ChangeSessionDirectory)
			{
				SessionDirEdit = true;
			}
		}

		private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
		{
			// Enter commits the edit and Escape reverts it; both mark the key handled.
			if (e.Key == Key.Enter || e.Key == Key.Return)
			{
				e.Handled = true;
				EditBoxAccepted(sender, true);
			}
			else if (e.Key == Key.Cancel || e.Key == Key.Escape)
			{
				e.Handled = true;
				EditBoxAccepted(sender, false);
			}
		}

		private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			EditBoxAccepted(sender, true);
		}

		private void EditBoxAccepted(object sender, bool accepted)
		{
			// Commits only when the box is in edit mode and its text differs from the matching
			// TextBlock; unchanged text is handled as a cancel. Committing pushes the text to the
			// binding source, then leaves edit mode through the property setter. Cancelling
			// restores the TextBlock text.
			TextBox tb = (TextBox)sender;

			if (tb.Text.IndexOf(Environment.NewLine) >= 0)
			{
				tb.Text = tb.Text.Remove(tb.Text.IndexOf(Environment.NewLine));
			}

			if (accepted)
			{
				if (sender == TodaysDirectoryEdit)
				{
					if (TodaysDirEdit && tb.Text != TodaysDirectoryTextBlock.Text)
					{
						tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
						todaysFolderSelectedManually = true;
						TodaysDirEdit = false;
					}
					else
					{
						accepted = false;
					}
				}
				else if (sender == SessionDirectoryEdit)
				{
					if (SessionDirEdit && tb.Text != SessionDirectoryTextBlock.Text)
					{
						tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
						defaultFileValues.AllowSessionDirAutoIncrement = false;
						SessionDirEdit = false;
					}
					else
					{
						accepted = false;
					}
				}
			}

			if (!accepted)
			{
				if (sender == TodaysDirectoryEdit)
				{
					if (TodaysDirEdit)
					{
						tb.Text = TodaysDirectoryTextBlock.Text;
						TodaysDirEdit = false;
					}
				}
				else if (sender == SessionDirectoryEdit)
				{
					if (SessionDirEdit)
					{
						tb.Text = SessionDirectoryTextBlock.Text;
						SessionDirEdit = false;
					}
				}
			}
		}

		#endregion Event Handlers

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null, bool beginInvoke = false)
		{
			PropertyChanged.Raise(this, propertyName, beginInvoke);
		}
		protected void OnPropertyChangedUI([System.Runtime.CompilerServices.CallerMemberName]String propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
		{
			PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
		}

		/// <summary>
		/// Drops every PropertyChanged subscriber.
		/// </summary>
		protected void ClearPropertyChanged()
		{
			PropertyChanged = null;
		}

		#endregion

		private void Move_Click(object sender, RoutedEventArgs e)
		{
			TransferFiles(Helper.TransferFileOptions.Move);
		}

		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			TransferFiles(Helper.TransferFileOptions.Copy);
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void AbortButton_Click(object sender, RoutedEventArgs e)
		{
			if (fileCopy != null)
			{
				fileCopy.Abort();
			}
		}

		private void TransferFiles(Helper.TransferFileOptions transferType)
		{
			// The transfer type is kept so that OnFileTransferCompleted knows whether to delete
			// sources.
			this.lastTransferType = transferType;

			// Polling stops so the source folder cannot change during the transfer.
			driveDetectionTimer.Stop();

			transferString = transferType == Helper.TransferFileOptions.Move ? (string)Application.Current.Resources["Moving"] : (string)Application.Current.Resources["Copying"];

			// Closing both edit boxes commits pending edits, so the destination path uses the
			// values shown.
			SessionDirEdit = false;
			TodaysDirEdit = false;

			using (fileGroupsLock.Lock())
			{
				if (this.isInitializingFileGroups)
				{
					this.IsCopyRequested = true;
				}
				else
				{
					Copy();
				}
			}
		}

		private void Copy()
		{
			// Destination is LocalDirectory\TodaysDirectory\SessionDirectory; it is created if
			// missing and remembered as CustomOpenDialogDirectory.
			string path = Path.Combine(defaultFileValues.LocalDirectory, defaultFileValues.TodaysDirectory);
			path = Path.Combine(path, defaultFileValues.SessionDirectory);

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			defaultFileValues.CustomOpenDialogDirectory = path;

			skippedFiles.Clear();
			// A new FileCopy is made for each transfer; AbortButton_Click reaches it through this
			// field until completion sets it to null.
			fileCopy = new FileCopy();
			fileCopy.ProgressChanged += OnProgressChanged;
			fileCopy.ItemProgressChanged += OnItemProgressChanged;
			fileCopy.Completed += OnFileTransferCompleted;
			fileCopy.CopyFileGroups(this.fileGroups, path);
		}

		private void OnFileTransferCompleted(object sender, FileCopyCompletedEventArgs e)
		{
			// A real error asks the user what to do. Yes means Retry and No means Skip, and both
			// return with the choice left on e. Any other answer sets Abort and falls through to
			// the completion steps.
			if (e.Error != null && !e.Cancelled)
			{
				string messageFormat = (string)Application.Current.Resources["FileCopyErrorFormat"];
				string title = (string)Application.Current.Resources["Error"];
				string retryString = (string)Application.Current.Resources["Retry"] ?? "Retry";
				string skipString = (string)Application.Current.Resources["Skip"] ?? "Skip";
				string cancelString = (string)Application.Current.Resources["Cancel"] ?? "Cancel";

				MessageBoxResult result = MessageBoxResult.Cancel;
				Action showMessage = () => result = CustomMessageBox.ShowYesNoCancel(string.Format(messageFormat, Path.GetFileName(e.FileName), e.Error.Message), title, retryString, skipString, cancelString, MessageBoxImage.Error);
				if (this.CheckAccess())
				{
					showMessage();
				}
				else
				{
					this.Dispatcher.Invoke(showMessage);
				}
				switch (result)
				{
					case MessageBoxResult.Yes:
						e.UserAction = FileCopyAction.Retry;
						return;
					case MessageBoxResult.No:
						e.UserAction = FileCopyAction.Skip;
						skippedFiles.Add(e.FileName);
						return;
					default:
						e.UserAction = FileCopyAction.Abort;
						break;
				}
			}

			ProgressValue = 0;
			ItemProgress = null;
			FileNameProgress = null;

			// The session number goes up after every completion, whether it succeeded or not.
			IncreaseSessionNumber();
			if (e.Cancelled || e.Error != null)
			{
				// After a failure or cancel the dialog stays open, rescans the drive and resumes
				// polling.
				UpdateSourceFolderIfNecessary();
				ReadSDDriveContentInfo();
				driveDetectionTimer.Start();
			}
			else
			{
				// On successful move, try deleting copied files.
				if (lastTransferType == Helper.TransferFileOptions.Move)
				{
					bool success = true;
					// Deletes every grouped source file not skipped. Failed deletions are
					// collected into one warning instead of stopping the loop.
					foreach (string filename in fileGroups.SelectMany(g => g).Except(skippedFiles))
					{
						try
						{
							File.Delete(filename);
						}
						catch
						{
							success = false;
							continue;
						}
					}
					if (!success)
					{
						string message = (string)Application.Current.Resources["DeleteSDCardError"];
						string title = (string)Application.Current.Resources["Error"];
						MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
				}

				// Setting DialogResult closes the dialog as successful.
				DialogResult = true;
			}

			fileCopy = null;
		}

		private void IncreaseSessionNumber()
		{
			// Checks ever shorter suffixes until one parses as an integer, then replaces that
			// suffix with the next number padded to two digits. For example, "Run07" becomes
			// "Run08" and "Run99" becomes "Run100". An empty name is left unchanged.
			for (string s = defaultFileValues.SessionDirectory; s.Length > 0; s = s.Substring(1))
			{
				int n;
				if (int.TryParse(s, out n))
				{
					n++;
					defaultFileValues.SessionDirectory = defaultFileValues.SessionDirectory.Remove(defaultFileValues.SessionDirectory.Length - s.Length) + n.ToString("00");
					break;
				}
			}
		}

		private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressValue = e.ProgressPercentage;
		}

		private void OnItemProgressChanged(object sender, ItemProgressEventArgs e)
		{
			// Shows a label such as "<Copying> 3/10" built from the localized Moving or Copying
			// string.
			ItemProgress = string.Format(transferString + " {0}/{1}", e.ProcessedItemCount, e.TotalItemCount);
			// The item is a file group, so its first entry, the .vbo/.dbn file, is shown.
			FileNameProgress = Path.GetFileName((e.Item as IEnumerable<string>)?.FirstOrDefault());
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			// Escape closes the window only when no edit box has focus; inside an edit box it
			// cancels the edit instead.
			if (e.Key == Key.Escape && !TodaysDirectoryEdit.IsKeyboardFocused && !SessionDirectoryEdit.IsKeyboardFocused)
			{
				this.Close();
			}
		}
	}
}
