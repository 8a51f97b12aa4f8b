/*
 * Shows a preview of the data file picked in a custom file dialog and lets the user edit its
 * session data, rename it or delete it along with its video files. Picking a file starts a chain
 * of asynchronous reads: the session data section, then circuit details, then file details, then
 * the full data load, then the split points. Each callback first checks that its file is still the
 * selected one; if not, it ends the chain and starts a new one for the current selection. While
 * loading, the control changes the shared splits collection, BasePoint and gate width, so the
 * constructor snapshots them and RestoreBasePoint puts them back after CancelLoading on unload.
 * Video paths go through a debounce timer so quick changes of selection swap the preview only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.LapTiming;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls;
using WpfCustomFileDialog;

namespace CircuitTools
{
	public partial class FileInfoPanel : UserControl, IWindowExt, INotifyPropertyChanged, IDisposable
	{
		#region Constants

		/// <summary>
		/// Debounce window in milliseconds; video path changes that arrive within it are merged and
		/// only the last one is applied.
		/// </summary>
		private const double aviFilePathTimerInterval = 550.0;
		/// <summary>
		/// Marks "no pending path". It is needed as a separate value because null is a valid
		/// pending path that clears the video.
		/// </summary>
		private const string noAviFilePathId = "#";

		#endregion

		#region Fields

		private string selectedFile;
		/// <summary>
		/// Non-null while a load chain is running. The SelectedFile setter starts a new chain only
		/// when this is null, and FinishLoading resets it.
		/// </summary>
		private string analyzedFile;
		private string currentFolder;
		private string vboFileName;
		private string aviFilePath;
		private IEnumerable<string> allAviFilePaths;

		private bool isBusy;
		private bool hasSessionData;
		private bool hasTotalTime;
		private bool hasLapCount;
		private bool hasBestLapTime;
		private bool hasCircuit;
		private bool unknownLogRate;
		private bool isPlaying;

		private SessionData sessionData = new SessionData();

		/// <summary>
		/// Serialises RestoreBasePoint, which runs on a BackgroundWorker thread started by
		/// CancelLoading.
		/// </summary>
		private readonly SyncedLock restoreBasePointLock = new SyncedLock("RestoreBasePointLock", 5000);
		/// <summary>
		/// Timer used by SetAviFilePath to debounce video path changes.
		/// </summary>
		private readonly DispatcherTimer aviFilePathTimer = new DispatcherTimer(DispatcherPriority.DataBind);
		/// <summary>
		/// Set by FinishLoading; CancelLoading waits on it while full loads are still outstanding.
		/// </summary>
		private readonly AutoResetEvent loadingFinishedEvent = new AutoResetEvent(false);

		private HwndSource source;
		private IFileDlgExt parentDlg;
		/// <summary>
		/// Snapshot of the shared lap timing state, taken in the constructor and written back by
		/// RestoreBasePoint.
		/// </summary>
		private readonly ObservableCollection<SplitPoint> originalSplits;
		private readonly LatitudeMinutes basePointLatitude;
		private readonly LongitudeMinutes basePointLongitude;
		private readonly DistanceMetres basePointAltitude;
		private readonly DistanceMetres originalGateWidth;
		/// <summary>
		/// Holds the full load result between OnLoadDataFileCompleted and OnLoadSplitsComplete;
		/// FinishLoading clears it.
		/// </summary>
		private MelmevoDataFile.ParsedData parsedData;
		/// <summary>
		/// Number of full data loads started and not yet finished. It goes up before
		/// MelmevoDataFile.Load and down in FinishLoading.
		/// </summary>
		private int loadCount;
		private string nextAviFilePath = noAviFilePathId;

		#endregion

		#region Constructors

		public FileInfoPanel()
		{
			// Set before InitializeComponent so the XAML bindings resolve against this control.
			DataContext = this;
			InitializeComponent();

			double titleBarHeight = 0;
			double bottomMargin = SystemParameters.BorderWidth;
			double bottomMarginWhenFailure = 2 * SystemParameters.BorderWidth;

			// Windows releases with a major version below 6 get a few extra pixels of padding.
			if (Environment.OSVersion.Version.Major < 6)
			{
				titleBarHeight += 2;
				bottomMargin += 2;
				bottomMarginWhenFailure += 6;
			}
			
			Padding = new Thickness(0, titleBarHeight, bottomMargin, bottomMarginWhenFailure);
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			aviFilePathTimer.Interval = TimeSpan.FromMilliseconds(aviFilePathTimerInterval);
			aviFilePathTimer.Tick += OnAviFilePathTimerTick;
			VideoPreviewBox.Volume = 0.25;

			// The global keeps a copy while the original collection is held here, so the Clear
			// calls made during loading only empty the copy.
			originalSplits = Global.Instance.Splits;
			Global.Instance.Splits = new ObservableCollection<SplitPoint>(originalSplits);
			basePointLatitude = BasePoint.Latitude;
			basePointLongitude = BasePoint.Longitude;
			basePointAltitude = BasePoint.Altitude;
			originalGateWidth = Global.Instance.GateWidthMetres;
		}

		#endregion

		#region Properties

		public string SelectedFile
		{
			get { return selectedFile; }
			private set
			{
				selectedFile = value;
				VBOFileName = value;

				// While a chain is running the new value is only stored. The running chain later
				// sees the mismatch and restarts. Example: select A, then B; A's first callback
				// sees A is not B, calls FinishLoading, and reassigns SelectedFile, which now
				// starts B's chain.
				if (analyzedFile == null)
				{
					analyzedFile = value;
					// Resets every flag so nothing from the previous file shows while the new one
					// loads.
					SessionData = new SessionData();
					IsBusy = true;
					HasSessionData = false;
					HasTotalTime = false;
					HasLapCount = false;
					HasBestLapTime = false;
					HasCircuit = false;
					UnknownLogRate = false;
					AviFilePath = null;

					// VBOFileName is null unless the format is VBO or DBN, so only those formats
					// start a read, beginning with the session data section.
					if (File.Exists(selectedFile) && VBOFileName != null)
					{
						SessionData.FileName = VBOFileName;
						MelmevoDataFile.ReadFileSection(SelectedFile, "[session data]", OnReadSessionDataSectionComplete);
					}
					else
					{
						// No chain is started, so the load is ended right away. FinishLoading
						// clears IsBusy and sets the Has flags.
						OnPropertyChanged();
						FinishLoading();
						return;
					}
				}

				OnPropertyChanged();
			}
		}

		public string CurrentFolder
		{
			get { return currentFolder; }
			private set
			{
				currentFolder = value;
				// Changing folder drops the selection. With no chain running, this goes straight
				// to FinishLoading.
				SelectedFile = null;
				OnPropertyChanged();
			}
		}

		public string VBOFileName
		{
			get { return vboFileName; }
			private set
			{
				// Keeps only the bare file name for display. Both VBO and DBN are shown, but only
				// VBO is marked editable.
				if (!string.IsNullOrWhiteSpace(value))
				{
					FileFormat format = Helper.GetFileFormat(value);

					if (format == FileFormat.VBO || format == FileFormat.DBN)
					{
						vboFileName = Path.GetFileName(value);
						CanEditFile = format == FileFormat.VBO;
					}
					else
					{
						vboFileName = null;
						CanEditFile = false;
					}
				}
				else
				{
					vboFileName = null;
					CanEditFile = false;
				}

				OnPropertyChanged();
				// HasVBOFile is derived from this value, so its binding is refreshed too.
				OnPropertyChanged("HasVBOFile");
			}
		}

		public string AviFilePath
		{
			get { return aviFilePath; }
			private set
			{
				// Pauses playback before the source changes so the old media stops.
				if (IsPlaying && VideoPreviewBox.LoadedBehavior == MediaState.Manual && (VideoPreviewBox.HasVideo || VideoPreviewBox.HasAudio))
				{
					VideoPreviewBox.Pause();
				}

				IsPlaying = false;

				aviFilePath = null;

				if (File.Exists(value))
				{
					string fileExtension = Path.GetExtension(value);

					if (!string.IsNullOrWhiteSpace(fileExtension))
					{
						string extension = fileExtension.ToUpper();

						// The extension check ignores case, so ".mp4" and ".MP4" are both
						// accepted. Any other path, or a file that does not exist, leaves the
						// video cleared.
						if (extension == ".AVI" || extension == ".MP4")
						{
							aviFilePath = value;

							// With AutoPlay on, the element plays once it loads. With it off,
							// Manual mode makes it wait for the play button.
							if (AutoPlay)
							{
								IsPlaying = true;
							}
							else
							{
								VideoPreviewBox.LoadedBehavior = MediaState.Manual;
							}
						}
					}
				}

				OnPropertyChanged();
			}
		}

		public IEnumerable<string> AllAviFilePaths 
		{
			get { return allAviFilePaths; }
			set
			{
				allAviFilePaths = value;
				OnPropertyChanged();
			}
		}

		public SessionData SessionData
		{
			get { return sessionData; }
			set
			{
				sessionData = value;
				OnPropertyChanged();
			}
		}

		public bool HasTotalTime
		{
			get { return hasTotalTime; }
			set
			{
				hasTotalTime = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// True only while a VBO or DBN file name is set.
		/// </summary>
		public bool HasVBOFile
		{
			get { return !string.IsNullOrWhiteSpace(VBOFileName); }
		}
		
		public bool IsBusy
		{
			get { return isBusy; }
			set
			{
				isBusy = value;
				OnPropertyChanged();
			}
		}

		public bool HasSessionData
		{
			get { return hasSessionData; }
			set
			{
				hasSessionData = value;
				OnPropertyChanged();
			}
		}

		public bool HasLapCount
		{
			get { return hasLapCount; }
			set
			{
				hasLapCount = value;
				OnPropertyChanged();
			}
		}

		public bool HasBestLapTime
		{
			get { return hasBestLapTime; }
			set
			{
				hasBestLapTime = value;
				OnPropertyChanged();
			}
		}

		public bool HasCircuit
		{
			get { return hasCircuit; }
			set
			{
				hasCircuit = value;
				OnPropertyChanged();
			}
		}

		public bool IsPlaying
		{
			get { return isPlaying; }
			private set
			{
				isPlaying = value;
				OnPropertyChanged();
			}
		}

		public bool AutoPlay
		{
			// Reads the setting from the application-wide resource each time, not from a field.
			get
			{
				ApplicationSettings settings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
				return settings.AutoPlayVideoPreview;
			}
			private set
			{
				ApplicationSettings settings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
				settings.AutoPlayVideoPreview = value;
				
				OnPropertyChanged();

				// Turning autoplay on marks the preview as playing only when media is already open
				// and has video or audio.
				if (value)
				{
					VideoPreviewBox.LoadedBehavior = MediaState.Play;

					if (VideoPreviewBox.Source != null && !string.IsNullOrWhiteSpace(VideoPreviewBox.Source.AbsolutePath) && (VideoPreviewBox.HasVideo || VideoPreviewBox.HasAudio))
					{
						IsPlaying = true;
					}
				}
				else
				{
					// When playback was running, Play is called in Manual mode so the element
					// matches IsPlaying, which stays true.
					VideoPreviewBox.LoadedBehavior = MediaState.Manual;
					
					if (IsPlaying)
					{
						VideoPreviewBox.Play();
					}
				}
			}
		}

		public bool UnknownLogRate
		{
			get { return unknownLogRate; }
			set
			{
				unknownLogRate = value;
				OnPropertyChanged();
			}
		}

		public bool CanEditFile
		{
			get { return canEditFile; }
			set
			{
				canEditFile = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Event Handlers

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Removing before adding means repeated Loaded events never attach duplicate handlers.
			// ParentDlg must be assigned before the control loads.
			parentDlg.EventFileNameChanged -= OnSelectedFileChanged;
			parentDlg.EventFileNameChanged += OnSelectedFileChanged;

			parentDlg.EventFolderNameChanged -= OnCurrentFolderChanged;
			parentDlg.EventFolderNameChanged += OnCurrentFolderChanged;

			// Changing IsChecked can raise the Checked or Unchecked handlers, which write the same
			// value back to AutoPlay.
			AutoPlayCheckBox.IsChecked = AutoPlay;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Clearing the selection stops the video and, when no chain is running, ends loading
			// at once.
			SelectedFile = null;
			
			// We need to cancel the loading on another thread as the call back are queued back
			// onto the main UI thread and without this the UI thread would just sit there
			// while we wait for the loading to cancel.
			CancelLoading();

			// We give it a little bit of time for the loads to be cancelled.
			Thread.Sleep(500);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Property Changed Implementation

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">The name of the property that changed.</param>
		/// <param name="beginInvoke">A value indicating whether to raise the event asynchronously.</param>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
		{
			PropertyChanged.Raise(this, propertyName, beginInvoke);
		}

		/// <summary>
		/// Raises the PropertyChanged event that will execute in the context of the main thread of
		/// the user interface.
		/// </summary>
		/// <param name="propertyName">The name of the property that changed.</param>
		/// <param name="invokeMode">A value indicating whether to raise the event asynchronously or wait for the result.</param>
		protected void OnPropertyChangedUI([CallerMemberName] string propertyName = null, InvokeMode invokeMode = InvokeMode.WaitForResult)
		{
			PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
		}

		/// <summary>
		/// Removes all event handlers subscribed to the PropertyChanged event.
		/// </summary>
		protected void ClearPropertyChanged()
		{
			PropertyChanged = null;
		}

		#endregion

		/// <summary>
		/// Puts the shared lap timing state back to the constructor snapshot. The base point is
		/// cleared and recalculated before the splits and gate width are restored.
		/// CalculateVirtualGateInformation runs last because it uses all of them.
		/// </summary>
		private void RestoreBasePoint()
		{
			using (restoreBasePointLock.Lock())
			{
				BasePoint.Clear();
				BasePoint.ResetOldGateTimes();
				BasePoint.Calculate(basePointLatitude, basePointLongitude, basePointAltitude);
				Global.Instance.Splits = originalSplits;
				Global.Instance.GateWidthMetres = originalGateWidth;
				LapTiming.CalculateVirtualGateInformation();
			}
		}

		private void OnCurrentFolderChanged(IFileDlgExt sender, string folderPath)
		{
			CurrentFolder = folderPath;
		}

		/// <summary>
		/// The path is either one existing file or a string of quoted names. For example, "D:\Logs"
		/// "a.vbo" "b.avi" splits into the folder D:\Logs, the " " separators and the two names.
		/// The separators form paths that do not exist and are dropped.
		/// </summary>
		private void OnSelectedFileChanged(IFileDlgExt sender, string path)
		{
			UnknownLogRate = false;

			if (File.Exists(path))
			{
				FileFormat format = Helper.GetFileFormat(path);
				// The OK button is enabled only for formats the preview can load.
				parentDlg.FileDlgEnableOkBtn = (format == FileFormat.VBO || format == FileFormat.DBN);
				SelectedFile = path;
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(path))
				{
					string[] split = path.Split('"').Where(p => !string.IsNullOrEmpty(p)).ToArray();
					string folderName = split.FirstOrDefault();

					if (Directory.Exists(folderName))
					{
						// Each name is joined to the folder, and only files that exist are kept.
						string[] fileNameStrings = split.Skip(1).Select(p => Path.Combine(folderName, p)).Where(f => File.Exists(f)).ToArray();

						if (fileNameStrings.Any())
						{
							// For a multi-selection, OK is enabled if any chosen file is VBO or
							// DBN. The preview still shows the first existing file, whatever its
							// format.
							parentDlg.FileDlgEnableOkBtn = fileNameStrings.Any(n =>
																				 {
																					 FileFormat format = Helper.GetFileFormat(n);
																					 return format == FileFormat.VBO || format == FileFormat.DBN;
																				 });
							SelectedFile = Path.Combine(folderName, fileNameStrings.First());
						}
						else
						{
							parentDlg.FileDlgEnableOkBtn = false;
						}
					}
					else
					{
						parentDlg.FileDlgEnableOkBtn = false;
					}
				}
				else
				{
					parentDlg.FileDlgEnableOkBtn = false;
				}
			}
		}

		/// <summary>
		/// The first call with the timer idle applies the path at once. Calls inside the window
		/// only store the path and restart the timer. Example: A at 0 ms is applied, B at 200 ms
		/// and C at 400 ms are stored, and the tick at 950 ms applies C.
		/// </summary>
		private void SetAviFilePath(string path)
		{
			if (aviFilePathTimer.IsEnabled)
			{
				aviFilePathTimer.Stop();
				nextAviFilePath = path;
			}
			else
			{
				AviFilePath = path;
			}

			aviFilePathTimer.Start();
		}

		private void OnAviFilePathTimerTick(object sender, EventArgs e)
		{
			aviFilePathTimer.Stop();

			// The sentinel check stops a tick with no pending change from overwriting the current
			// path.
			if (nextAviFilePath != noAviFilePathId)
			{
				AviFilePath = nextAviFilePath;
			}

			nextAviFilePath = noAviFilePathId;
		}

		/// <summary>
		/// First step of the chain. A Has flag is set only for a positive or non-empty header
		/// value. Those flags later stop OnLoadSplitsComplete from overwriting header values with
		/// computed ones.
		/// </summary>
		private void OnReadSessionDataSectionComplete(MelmevoDataFile.ReadFileSectionCompleteEventArgs e)
		{
			if (e.TheFile.FullName != SelectedFile)
			{
				FinishLoading();
				// FinishLoading has cleared analyzedFile, so assigning the current selection again
				// starts a fresh chain for it.
				SelectedFile = SelectedFile;
				return;
			}
			
			MelmevoDataFile.File.Section section = e.FileSections?.FirstOrDefault();

			if (section != null)
			{
				Helper.ReadSessionData(SessionData, section);

				if (SessionData.TotalTime > 0)
				{
					HasTotalTime = true;
				}

				if (SessionData.LapCount > 0)
				{
					HasLapCount = true;
				}

				if (SessionData.BestLapTime > 0)
				{
					HasBestLapTime = true;
				}

				if (!string.IsNullOrWhiteSpace(SessionData.UserCircuitName))
				{
					HasCircuit = true;
				}

				HasSessionData = true;
			}

			// Next step: the circuit details section of the same file.
			MelmevoDataFile.ReadFileSection(SelectedFile, "[circuit details]", OnReadCircuitDetailsSectionComplete);
		}

		private void OnReadCircuitDetailsSectionComplete(MelmevoDataFile.ReadFileSectionCompleteEventArgs e)
		{
			if (e.TheFile.FullName != SelectedFile)
			{
				FinishLoading();
				SelectedFile = SelectedFile;
				return;
			}

			MelmevoDataFile.File.Section section = e.FileSections?.FirstOrDefault();

			if (section != null)
			{
				Helper.ReadCircuitDetails(SessionData, section);

				if (!string.IsNullOrWhiteSpace(SessionData.CircuitName))
				{
					HasCircuit = true;
				}

				HasSessionData = true;
			}

			// Video file names are not read here. They come from the full load, or from
			// ReadAviFiles when the full load is skipped.
			MelmevoDataFile.GetFileDetails(SelectedFile, OnLoadFileDetailsCompleted, loadAviFiles: false);
		}

		private void OnLoadFileDetailsCompleted(MelmevoDataFile.LoadCompleteEventArgs e)
		{
			if (e.ParsedData?.Details != null && e.ParsedData.Details.TheFile != null && e.ParsedData.Details.TheFile.FullName != SelectedFile)
			{
				FinishLoading();
				SelectedFile = SelectedFile;
				return;
			}

			// A missing file or a log rate of 0 means the full data is not loaded. Video files are
			// still looked up when the file is known, and the chain ends here.
			if (e.ParsedData?.Details == null || e.ParsedData.Details.TheFile == null || e.ParsedData.Details.LogRateHz == 0)
			{
				if (e.ParsedData?.Details != null && e.ParsedData.Details.LogRateHz == 0)
				{
					UnknownLogRate = true;
				}

				if (e.ParsedData?.Details != null && e.ParsedData.Details.TheFile != null)
				{
					MelmevoDataFile.ReadAviFiles(e.ParsedData.Details.TheFile.FullName, OnReadAviFilesComplete);
				}

				FinishLoading();
			}
			else
			{
				// Counted before Load starts so CancelLoading waits for this load to finish.
				loadCount++;
				MelmevoDataFile.Load(e.ParsedData.Details.TheFile.FullName, OnLoadDataFileCompleted);
			}
		}

		private void OnReadAviFilesComplete(MelmevoDataFile.ReadAviFilesCompleteEventArgs e)
		{
			// An empty list gives null, which clears the video.
			SetAviFilePath(e.AviFileNames.FirstOrDefault());
		}

		private void OnLoadDataFileCompleted(MelmevoDataFile.LoadCompleteEventArgs e)
		{
			// The callback may arrive off the UI thread. Both branches run the same steps, the
			// second one marshalled through Dispatcher.Invoke.
			if (CheckAccess())
			{
				if (e.ParsedData?.Details != null && e.ParsedData.Details.TheFile != null && e.ParsedData.Details.TheFile.FullName != SelectedFile)
				{
					FinishLoading();
					SelectedFile = SelectedFile;
					return;
				}

				// Carries on only while the control is still loaded and visible and the load
				// produced a file; otherwise the chain ends.
				if (IsLoaded && IsVisible && e.ParsedData != null && e.ParsedData.Details != null && e.ParsedData.Details.TheFile != null)
				{
					if (e.ParsedData.Data.AviFiles != null && e.ParsedData.Data.AviFiles.Files.Any())
					{
						// The first listed video is resolved against the data file's folder.
						SetAviFilePath(Path.Combine(e.ParsedData.Details.TheFile.DirectoryName, e.ParsedData.Data.AviFiles.Files.First()));
					}
					else
					{
						SetAviFilePath(null);
					}

					parsedData = e.ParsedData;

					// The shared splits copy and the base point are cleared so they are rebuilt
					// for this file.
					Global.Instance.Splits.Clear();
					BasePoint.Clear();

					if (CheckAccess())
					{
						// On the UI thread, split loading goes to the thread pool so the
						// dispatcher is not blocked.
						ThreadPool.QueueUserWorkItem(x => SplitFile.Load(e.ParsedData.Details.TheFile.FullName, OnLoadSplitsComplete));
					}
					else
					{
						SplitFile.Load(e.ParsedData.Details.TheFile.FullName, OnLoadSplitsComplete);
					}
				}
				else
				{
					FinishLoading();
				}
			}
			else
			{
				Dispatcher.Invoke(() =>
				{
					if (e.ParsedData?.Details != null && e.ParsedData.Details.TheFile != null && e.ParsedData.Details.TheFile.FullName != SelectedFile)
					{
						FinishLoading();
						SelectedFile = SelectedFile;
						return;
					}

					if (IsLoaded && IsVisible && e.ParsedData != null && e.ParsedData.Details != null && e.ParsedData.Details.TheFile != null)
					{
						if (e.ParsedData.Data.AviFiles != null && e.ParsedData.Data.AviFiles.Files.Any())
						{
							SetAviFilePath(Path.Combine(e.ParsedData.Details.TheFile.DirectoryName, e.ParsedData.Data.AviFiles.Files.First()));
						}
						else
						{
							SetAviFilePath(null);
						}

						parsedData = e.ParsedData;

						Global.Instance.Splits.Clear();
						BasePoint.Clear();

						if (CheckAccess())
						{
							ThreadPool.QueueUserWorkItem(x => SplitFile.Load(e.ParsedData.Details.TheFile.FullName, OnLoadSplitsComplete));
						}
						else
						{
							SplitFile.Load(e.ParsedData.Details.TheFile.FullName, OnLoadSplitsComplete);
						}
					}
					else
					{
						FinishLoading();
					}
				});
			}
		}

		/// <summary>
		/// Last step of the chain. The file is checked through parsedData because split results do
		/// not carry the data file. Laps are counted only when the split file has a start/finish
		/// split.
		/// </summary>
		private void OnLoadSplitsComplete(SplitFile.LoadCompleteEventArgs e)
		{
			if (CheckAccess())
			{
				if (parsedData?.Details != null && parsedData.Details.TheFile != null && parsedData.Details.TheFile.FullName != SelectedFile)
				{
					FinishLoading();
					SelectedFile = SelectedFile;
					return;
				}

				// These starting values mean "no lap found". An infinite best time later becomes
				// empty text.
				int lapCount = -1;
				double bestTime = Double.PositiveInfinity;

				if (parsedData != null && parsedData.Data != null && e.SplitPoints != null)
				{
					if (e.SplitPoints.Any(s => s.Type == SplitType.Start_Finish))
					{
						Global.Instance.Splits = new ObservableCollection<SplitPoint>(e.SplitPoints);

						if (!BasePoint.Calculated)
						{
							// Fixes with a zero latitude or longitude are skipped, so the base
							// point comes from the first real position. The loop stops as soon as
							// BasePoint reports Calculated.
							for (int index = 0; index < parsedData.Data.LatitudeMinutes.Count; index++)
							{
								if ((double)parsedData.Data.LatitudeMinutes[index] != 0 && (double)parsedData.Data.LongitudeMinutes[index] != 0)
								{
									BasePoint.Calculate(parsedData.Data.LatitudeMinutes[index], parsedData.Data.LongitudeMinutes[index]);
								}

								if (BasePoint.Calculated)
								{
									break;
								}
							}
						}

						// Normally this must happen in Melmevo.FileRoutines.MelmevoDataFile.OnLoadSplitsComplete but this form doesn't load those splits
						// so it must be called here.
						LapTiming.CalculateVirtualGateInformation();

						LapData lapData = StartFinishWizard.GetLapData(parsedData);
						lapCount = lapData.LapCount;

						if (lapCount > 0)
						{
							int bestTimeIndex = StartFinishWizard.FindFastestValidLap(lapData.Time, lapData.Distance);
							bestTime = lapData.Time[bestTimeIndex];
						}
					}
				}

				// Falls back to a circuit lookup. Its lap count and best time are used only when
				// the splits gave no laps. Its first country and circuit names are used only when
				// the headers gave no circuit.
				if (lapCount <= 0 || !HasCircuit)
				{
					FileData fileData = new FileData();
					fileData.Data = parsedData;
					Point? centre;
					int historicLapCount;
					double historicBestTime;
					IList<CountryInfo> countryInfos = new List<CountryInfo>();

					StartFinishWizard.GetCircuit(false, fileData, ref countryInfos, out centre, out historicLapCount, out historicBestTime, out double existingCircuitLapDistance, out int fastestLapStartIndex, out int fastestLapEndIndex);

					if (lapCount <= 0)
					{
						lapCount = historicLapCount;
						bestTime = historicBestTime;
					}

					if (!HasCircuit)
					{
						if (countryInfos.Any())
						{
							SessionData.CountryName = countryInfos.First().Name;

							if (countryInfos.First().SplitFiles != null && countryInfos.First().SplitFiles.Any())
							{
								SessionData.CircuitName = countryInfos.First().SplitFiles.First().Name;
							}
						}

						HasCircuit = true;
					}
				}

				// Total time is taken from the last elapsed-time sample and replaces the header
				// value.
				if (parsedData != null && parsedData.CalculatedData != null && parsedData.CalculatedData.ElapsedTimeSeconds != null && parsedData.CalculatedData.ElapsedTimeSeconds.Any())
				{
					SessionData.TotalTime = (double)parsedData.CalculatedData.ElapsedTimeSeconds.LastOrDefault();
				}

				// A lap count from the header wins; otherwise the computed count is used, with a
				// negative count stored as 0.
				if (!HasLapCount)
				{
					SessionData.LapCount = lapCount > 0 ? lapCount : 0;
				}

				// Best lap text is filled only when there are laps and the header had no best
				// time.
				if (SessionData.LapCount > 0 && !HasBestLapTime)
				{
					SessionData.BestLapTimeText = Double.IsPositiveInfinity(bestTime) ? string.Empty : Helper.GetTimeStringWithUnits(bestTime, true);
				}

				FinishLoading();
			}
			else
			{
				// Same steps as the branch above, run synchronously on the UI thread.
				Dispatcher.Invoke(() =>
				{
					if (parsedData?.Details != null && parsedData.Details.TheFile != null && parsedData.Details.TheFile.FullName != SelectedFile)
					{
						FinishLoading();
						SelectedFile = SelectedFile;
						return;
					}

					int lapCount = -1;
					double bestTime = Double.PositiveInfinity;

					if (parsedData != null && parsedData.Data != null && e.SplitPoints != null)
					{
						if (e.SplitPoints.Any(s => s.Type == SplitType.Start_Finish))
						{
							Global.Instance.Splits = new ObservableCollection<SplitPoint>(e.SplitPoints);

							if (!BasePoint.Calculated)
							{
								for (int index = 0; index < parsedData.Data.LatitudeMinutes.Count; index++)
								{
									if ((double)parsedData.Data.LatitudeMinutes[index] != 0 && (double)parsedData.Data.LongitudeMinutes[index] != 0)
									{
										BasePoint.Calculate(parsedData.Data.LatitudeMinutes[index], parsedData.Data.LongitudeMinutes[index]);
									}

									if (BasePoint.Calculated)
									{
										break;
									}
								}
							}

							// Normally this must happen in Melmevo.FileRoutines.MelmevoDataFile.OnLoadSplitsComplete but this form doesn't load those splits
							// so it must be called here.
							LapTiming.CalculateVirtualGateInformation();

							LapData lapData = StartFinishWizard.GetLapData(parsedData);
							lapCount = lapData.LapCount;

							if (lapCount > 0)
							{
								int bestTimeIndex = StartFinishWizard.FindFastestValidLap(lapData.Time, lapData.Distance);
								bestTime = lapData.Time[bestTimeIndex];
							}
						}
					}

					if (lapCount <= 0 || !HasCircuit)
					{
						FileData fileData = new FileData();
						fileData.Data = parsedData;
						Point? centre;
						int historicLapCount;
						double historicBestTime;
						IList<CountryInfo> countryInfos = new List<CountryInfo>();

						StartFinishWizard.GetCircuit(false, fileData, ref countryInfos, out centre, out historicLapCount, out historicBestTime, out double existingCircuitLapDistance, out int fastestLapStartIndex, out int fastestLapEndIndex);

						if (lapCount <= 0)
						{
							lapCount = historicLapCount;
							bestTime = historicBestTime;
						}

						if (!HasCircuit)
						{
							if (countryInfos.Any())
							{
								SessionData.CountryName = countryInfos.First().Name;

								if (countryInfos.First().SplitFiles != null && countryInfos.First().SplitFiles.Any())
								{
									SessionData.CircuitName = countryInfos.First().SplitFiles.First().Name;
								}
							}

							HasCircuit = true;
						}
					}

					if (parsedData != null && parsedData.CalculatedData != null && parsedData.CalculatedData.ElapsedTimeSeconds != null && parsedData.CalculatedData.ElapsedTimeSeconds.Any())
					{
						SessionData.TotalTime = (double)parsedData.CalculatedData.ElapsedTimeSeconds.LastOrDefault();
					}

					if (!HasLapCount)
					{
						SessionData.LapCount = lapCount > 0 ? lapCount : 0;
					}

					if (SessionData.LapCount > 0 && !HasBestLapTime)
					{
						SessionData.BestLapTimeText = Double.IsPositiveInfinity(bestTime) ? string.Empty : Helper.GetTimeStringWithUnits(bestTime, true);
					}

					FinishLoading();
				});
			}
		}

		/// <summary>
		/// Ends the current chain. The Has flags are set to true so every field is shown, even if
		/// empty. loadCount is clamped at 0 because this is also called on paths that never raised
		/// it.
		/// </summary>
		private void FinishLoading()
		{
			analyzedFile = null;
			IsBusy = false;
			HasTotalTime = true;
			HasLapCount = true;
			HasBestLapTime = true;
			HasCircuit = true;
			parsedData = null;
			loadCount--;

			if (loadCount < 0)
			{
				loadCount = 0;
			}

			loadingFinishedEvent.Set();
		}

		/// <summary>
		/// Resets the event, asks for the load to be cancelled, then waits while loads are
		/// outstanding. It wakes on each FinishLoading or every 5 seconds to check again. After
		/// that it zeroes the count and restores the shared state.
		/// </summary>
		private void CancelLoading()
		{
			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += (s, e) =>
						 {
							 loadingFinishedEvent.Reset();
							 MelmevoDataFile.CancelLoad();

							 while (loadCount > 0)
							 {
								 loadingFinishedEvent.WaitOne(5000);
							 }

							 loadCount = 0;
							 RestoreBasePoint();
						 };
			bw.RunWorkerAsync();
		}

		private void OnEditButtonClick(object sender, RoutedEventArgs e)
		{
			if (HasVBOFile)
			{
				// The editor works on a clone, so cancelling leaves the shown data unchanged.
				SessionData editedSessionData = (SessionData)SessionData.Clone();
				SessionInformationEditor sessionInformationEditor = new SessionInformationEditor(editedSessionData);
				bool? result = sessionInformationEditor.ShowDialog();

				if (result ?? false)
				{
					SessionData = editedSessionData;
					HasSessionData = true;
					// The control is disabled with a wait cursor while the session data is saved
					// synchronously.
					IsEnabled = false;
					Cursor = Cursors.Wait;
					Helper.SaveSessionData(SelectedFile, SessionData);
					Cursor = Cursors.Arrow;
					IsEnabled = true;
				}
			}
		}

		private void OnRenameButtonClick(object sender, RoutedEventArgs e)
		{
			if (!File.Exists(SelectedFile))
			{
				return;
			}

			string previousAviFilePath = AviFilePath;
			// The video is released while the rename dialog is open. It is restored at the end
			// unless the rename succeeds.
			AviFilePath = null;

			string origFileName = SelectedFile;
			string fileNameNoExt = Path.GetFileNameWithoutExtension(SelectedFile);
			InputQuery inputQuery = new InputQuery((string)Application.Current.Resources["RenameVboFile"], (string)Application.Current.Resources["EnterNewFilename"], fileNameNoExt);
			bool? result = inputQuery.ShowDialog();

			// Names are compared without regard to case, so changing only the case of a name
			// counts as no change.
			if ((result ?? false) && fileNameNoExt.ToUpper() != inputQuery.UserText.ToUpper())
			{
				string newPath = Path.Combine(Path.GetDirectoryName(SelectedFile), inputQuery.UserText);
				string originalExtension = Path.GetExtension(SelectedFile);

				// The original extension is added when the user leaves it off. For example, "race"
				// for lap1.vbo becomes race.vbo, while "race.VBO" is kept as typed.
				if (Path.GetExtension(newPath).ToUpper() != originalExtension.ToUpper())
				{
					newPath += originalExtension;
				}

				// Overwriting an existing file needs a Yes in the confirmation box.
				if (newPath.ToUpper() != SelectedFile.ToUpper() && (File.Exists(newPath) == false || MessageBox.Show((string)Application.Current.Resources["ReplaceFileQuery"], (string)Application.Current.Resources["Confirmation"], MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
				{
					// The selection is cleared before renaming, and the code then polls every 500
					// ms for about 3 seconds until the file is writable.
					SelectedFile = null;

					bool isWritable = false;

					Stopwatch writableStopWatch = Stopwatch.StartNew();
					while (!isWritable && writableStopWatch.ElapsedMilliseconds < 3000)
					{
						isWritable = Helper.CheckIfWritable(origFileName, false);
						Thread.Sleep(500);
					}

					writableStopWatch.Stop();

					if (isWritable || Helper.CheckIfWritable(origFileName, true))
					{
						Helper.RenameFile(new FileInfo(origFileName), inputQuery.UserText, string.Empty, Helper.TransferFileOptions.Move);
						// The new path is rebuilt from the original folder and extension. For
						// example, D:\Logs\lap1.vbo renamed to "race" becomes D:\Logs\race.vbo.
						SelectedFile = Path.ChangeExtension(Path.Combine(Path.GetDirectoryName(origFileName), inputQuery.UserText), Path.GetExtension(origFileName));
						return;
					}
					else
					{
						// If the file never becomes writable, the original file is selected again.
						SelectedFile = origFileName;
					}
				}
			}

			AviFilePath = previousAviFilePath;
		}

		private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
		{
			// The confirmation box uses the file name as its title.
			if (MessageBox.Show((string)Application.Current.Resources["DeleteFileQuery"], VBOFileName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Video file names are looked up first so they can be deleted together with the
				// data file.
				MelmevoDataFile.ReadAviFiles(SelectedFile, OnFindAviFileNamesToDeleteComplete);
			}
		}

		private void OnFindAviFileNamesToDeleteComplete(MelmevoDataFile.ReadAviFilesCompleteEventArgs e)
		{
			SelectedFile = null;
			// Deletion is queued at ContextIdle priority, so it runs after the dispatcher has
			// handled higher-priority work such as the cleared selection. Only files that exist
			// are deleted.
			Dispatcher.Invoke(() =>
							  {
								  if (e.TheFile != null && File.Exists(e.TheFile.FullName))
								  {
									  File.Delete(e.TheFile.FullName);
								  }

								  if (e.AviFileNames != null)
								  {
									  foreach (string aviFilePath in e.AviFileNames.Where(f => File.Exists(f)))
									  {
										  File.Delete(aviFilePath);
									  }
								  }
							  }, DispatcherPriority.ContextIdle);
		}

		private void OnVideoPreviewBoxLoaded(object sender, RoutedEventArgs e)
		{
			// In Manual mode, Play followed by Stop opens the media and leaves it stopped at the
			// start.
			if (VideoPreviewBox.LoadedBehavior == MediaState.Manual)
			{
				VideoPreviewBox.Play();
				VideoPreviewBox.Stop();
			}
		}

		private void OnPlayPauseButtonClick(object sender, RoutedEventArgs e)
		{
			if (VideoPreviewBox.Source == null || string.IsNullOrWhiteSpace(VideoPreviewBox.Source.AbsolutePath))
			{
				return;
			}

			// Play and pause apply only in Manual mode; in Play mode the element plays by itself.
			if (VideoPreviewBox.LoadedBehavior == MediaState.Manual)
			{
				if (IsPlaying)
				{
					VideoPreviewBox.Pause();
				}
				else
				{
					VideoPreviewBox.Play();
				}

				IsPlaying = !IsPlaying;
			}
		}

		private void OnAutoPlayCheckBoxChecked(object sender, RoutedEventArgs e)
		{
			// Events not raised by a CheckBox are ignored.
			if (!(sender is CheckBox))
			{
				return;
			}

			AutoPlay = true;
		}

		private void OnAutoPlayCheckBoxUnchecked(object sender, RoutedEventArgs e)
		{
			if (!(sender is CheckBox))
			{
				return;
			}

			AutoPlay = false;
		}

		#region IWindowExt

		/// <summary>
		/// Assigned by the host dialog. OnLoaded needs it to subscribe to the dialog's events.
		/// </summary>
		public IFileDlgExt ParentDlg { set { parentDlg = value; } }

		public HwndSource Source { set { source = value; } }

		#endregion
		
		#region IDisposable Support

		private bool canEditFile;
		private bool disposedValue = false;

		/// <summary>
		/// disposedValue makes repeated calls do nothing. Only the wait handle is released here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					loadingFinishedEvent?.Dispose();
				}

				disposedValue = true;
			}
		}

		#endregion
	}
}
