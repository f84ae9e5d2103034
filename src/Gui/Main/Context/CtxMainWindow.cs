using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls.Primitives;
using De.Selveria.ZRobocopy.Gui.Config;
using De.Selveria.ZRobocopy.Gui.Helper;
using De.Selveria.ZRobocopy.Gui.Info;
using De.Selveria.ZRobocopy.Gui.TrayBallon;
using De.Selveria.ZRobocopy.Robo;
using De.Selveria.ZRobocopy.Robo.Jobs;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;

namespace De.Selveria.ZRobocopy.Gui.Main.Context
{
    /// <summary>
    /// View model of the main window. It mirrors the ZRobocopyRoot session (jobs, log, update info,
    /// tray icon) into bindable properties. Timer ticks run off the UI thread, so the shared
    /// collections are guarded by _itemsLock.
    /// </summary>
    public class CtxMainWindow : ContextBase, IDisposable
    {
        /// <summary>
        /// Timer to check the status of ZRobocopy jobs
        /// </summary>
        private Timer _QueryStateCheckTimer;

        /// <summary>
        /// Text (Robocopy output) of the console tab at the main window
        /// </summary>
        private string _consoleOutput;

        /// <summary>
        /// Lock for the cross-thread access to the log and job entries
        /// </summary>
        private readonly object _itemsLock = new object();

        /// <summary>
        /// Public resource path for ICON for TaskIcon 
        /// </summary>
        public const string IconSourceWait =
            @"/Resources/images/TrayIcons/wait.ico";

        /// <summary>
        /// Public resource path for ICON for TaskIcon 
        /// </summary>
        public const string IconSourceWaitForUpload =
            @"/Resources/images/TrayIcons/Wait_for_upload.ico";

        /// <summary>
        /// Public resource path for ICON for TaskIcon 
        /// </summary>
        public const string IconSourceUpload1 =
            @"/Resources/images/TrayIcons/Upload1.ico";

        /// <summary>
        /// Public resource path for ICON for TaskIcon 
        /// </summary>
        public const string IconSourceUpload2 =
            @"/Resources/images/TrayIcons/Upload2.ico";

        /// <summary>
        /// Public resource path for ICON for TaskIcon 
        /// </summary>
        public const string IconSourceUpload3 =
            @"/Resources/images/TrayIcons/Upload3.ico";

        /// <summary>
        /// Public resource path for ICON for TaskIcon 
        /// </summary>
        public const string IconSourceUpload4 =
            @"/Resources/images/TrayIcons/Upload4.ico";

        /// <summary>
        /// Icon source for the icon at the taskBar
        /// </summary>
        private string _trayIconSource = IconSourceWait;

        /// <summary>
        /// Tooltip of the tray icon
        /// </summary>
        private string _trayTooltip = "ZRobocopy is starting";

        /// <summary>
        /// Currently selected log items
        /// </summary>
        private CtxLogItem _selectedLogItem;

        /// <summary>
        /// Show the message that no jobs were configured
        /// </summary>
        private Visibility _showNoJobsConfigured;

        /// <summary>
        /// Show the message that no job was executed until now
        /// </summary>
        private Visibility _showNoExecutionLog;

        /// <summary>
        /// Instance of the backend and Robocopy object
        /// </summary>
        private  ZRobocopyRoot _zRobocopy;

        /// <summary>
        /// Show Visibility.Visible if a new version is available
        /// </summary>
        private Visibility _showUpdate;

        /// <summary>
        /// Version number of the available update
        /// </summary>
        private string _updateVersion;

        /// <summary>
        /// Link of the new version
        /// </summary>
        private string _updateLink;


        /// <summary>
        /// Entrys of the log depending on the tabs selected
        /// </summary>
        public ObservableCollection<CtxLogItem> LogEntries { get; } = new ObservableCollection<CtxLogItem>();

        /// <summary>
        /// Entrys of the jobs
        /// </summary>
        public ObservableCollection<CtxJobItem> JobEntries { get; } = new ObservableCollection<CtxJobItem>();

        /// <summary>
        /// MainWindow (for forward Gui methodes like Invoke)
        /// </summary>
        private MainWindow _mainWindow;

        /// <summary>
        /// Show the job that is currently uploading
        /// </summary>
        private Visibility _showRunningJob;

        /// <summary>
        /// Text for the currently running job
        /// </summary>
        private string _currentRunningJobText;

        // **************************************************************************************
        //  eigene Eigenschaften
        // **************************************************************************************
        /// <summary>
        /// Icon source for the icon at the taskBar
        /// </summary>
        public string TrayIconSource
        {
            get => _trayIconSource;
            set
            {
                // PropertyChanged is raised only on a real change, so the one-second timer
                // rewriting the same values causes no binding refresh. The other setters follow
                // the same pattern.
                if (value != _trayIconSource)
                {
                    _trayIconSource = value;
                    OnPropertyChanged(nameof(TrayIconSource));
                }
            }
        }

        /// <summary>
        /// Tooltip of the icon at the tray taskBar
        /// </summary>
        public string TrayToolTip
        {
            get => _trayTooltip;
            set
            {
                if (value != _trayTooltip)
                {
                    _trayTooltip = value;
                    OnPropertyChanged(nameof(TrayToolTip));
                }
            }
        }

        /// <summary>
        /// Currently selected log items
        /// </summary>
        public CtxLogItem SelectedLogItem
        {
            get => _selectedLogItem;
            set
            {
                if (value != _selectedLogItem)
                {
                    _selectedLogItem = value;
                    OnPropertyChanged(nameof(SelectedLogItem));
                }
            }
        }


        /// <summary>
        /// Instance of the backend and Robocopy object
        /// </summary>
        public ZRobocopyRoot ZRobocopy => _zRobocopy;

        /// <summary>
        /// Show the message that no jobs were configured
        /// </summary>
        public Visibility ShowNoJobsConfigured
        {
            get => _showNoJobsConfigured;
            set
            {
                if (value != _showNoJobsConfigured)
                {
                    _showNoJobsConfigured = value;
                    OnPropertyChanged(nameof(ShowNoJobsConfigured));
                }
            }
        }

        /// <summary>
        /// Show the message that no job was executed until now
        /// </summary>
        public Visibility ShowNoExecutionLog
        {
            get => _showNoExecutionLog;
            set
            {
                if (value != _showNoExecutionLog)
                {
                    _showNoExecutionLog = value;
                    OnPropertyChanged(nameof(ShowNoExecutionLog));
                }
            }
        }

        /// <summary>
        /// Show the job that is currently uploading
        /// </summary>
        public Visibility ShowRunningJob
        {
            get => _showRunningJob;
            set
            {
                if (value != _showRunningJob)
                {
                    _showRunningJob = value;
                    OnPropertyChanged(nameof(ShowRunningJob));
                }
            }
        }

        /// <summary>
        /// Text for the currently running job
        /// </summary>
        public string CurrentRunningJobText
        {
            get => _currentRunningJobText;
            set
            {
                if (value != _currentRunningJobText)
                {
                    _currentRunningJobText = value;
                    OnPropertyChanged(nameof(CurrentRunningJobText));
                }
            }
        }

        /// <summary>
        /// Text (Robocopy output) of the console tab at the main window
        /// </summary>
        public string ConsoleOutput
        {
            get => _consoleOutput;
            set
            {
                if (value != _consoleOutput)
                {
                    _consoleOutput = value;
                    OnPropertyChanged(nameof(ConsoleOutput));
                }
            }
        }

        /// <summary>
        /// Show Visibility.Visible if a new version is available
        /// </summary>
        public Visibility ShowUpdate
        {
            get => _showUpdate;
            set
            {
                if (value != _showUpdate)
                {
                    _showUpdate = value;
                    OnPropertyChanged(nameof(ShowUpdate));
                }
            }
        }

        /// <summary>
        /// Show prefer text to show the new version
        /// </summary>
        public string UpdateVersion
        {
            get => _updateVersion;
            set
            {
                if (value != _updateVersion)
                {
                    _updateVersion = value;
                    OnPropertyChanged(nameof(UpdateVersion));
                }
            }
        }

        /// <summary>
        /// Link of the new version
        /// </summary>
        public string UpdateLink
        {
            get => _updateLink;
            set
            {
                if (value != _updateLink)
                {
                    _updateLink = value;
                    OnPropertyChanged(nameof(UpdateLink));
                }
            }
        }


        /// <summary>
        /// Generic initialization routine for the entire main window
        /// </summary>
        /// <param name="window">The parent <see cref="MainWindow"/> object that contains this context</param>
        /// <param name="args"></param>
        public void Initialize(MainWindow window, string[] args)
        {

            // The window and the timer must exist before StartZRobocopy runs. That method stops
            // and restarts the timer and uses the window's visibility, tray icon and dispatcher.
            _mainWindow = window;

            // Create the Timer to refresh the job Status
            _QueryStateCheckTimer = new Timer()
            {
                Interval = 1000
            };
            // System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms, not on the
            // UI thread.
            _QueryStateCheckTimer.Elapsed += QueryStateTimer_Elapsed;

            // No update until we check for it
            ShowUpdate = Visibility.Hidden;

            // Enable cross-thread observablecollection manupulation
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(LogEntries, _itemsLock);

            // Start the robocopy
            StartZRobocopy(args);
        }


        /// <summary>
        /// After the window show event - the first check for a update
        /// </summary>
        internal async void WindowOnShown()
        {
            // Continuing on the captured context keeps the property setters after the await on the
            // UI thread.
            const bool _CONTINUE_ON_CAPTURED_CONTEXT = true;
            // When the check returns false, the update banner keeps its current state.
            if (await ZRobocopy.ZRoboVersion.CheckForUpdateAsync().ConfigureAwait(_CONTINUE_ON_CAPTURED_CONTEXT))
            {
                if (ZRobocopy.ZRoboVersion.RUpdateAvailable)
                {
                    UpdateVersion = ZRobocopy.ZRoboVersion.RUpdateVersionStr;
                    UpdateLink = ZRobocopy.ZRoboVersion.RUpdateLink;
                    ShowUpdate = Visibility.Visible;
                }
                else
                {
                    ShowUpdate = Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// Restart the robocopy session with the current configuration file
        /// </summary>
        public void RestartZRobocopy()
        {
            // Restarting without a session is a no-op.
            if (_zRobocopy != null)
            {
                // The same instance is stopped and then started again with its own configuration
                // file as the only argument. StartZRobocopy reuses it because it is not null.
                _zRobocopy.Stop();

                StartZRobocopy( new string[]{_zRobocopy.ConfigurationFile});
            }
        }

        /// <summary>
        /// Start
        /// </summary>
        /// <param name="args"></param>
        public void StartZRobocopy(string[] args)
        {
            // A null array throws. An empty array starts the session with a null file name, and
            // only args[0] is ever used.
            if (args == null) throw new ArgumentNullException(nameof(args));

            // first stopp the status timer
            _QueryStateCheckTimer.Stop();

            // Create the Robocopy session
            if (_zRobocopy == null)
                _zRobocopy = new ZRobocopyRoot();

            if (args.Length == 0)
                _zRobocopy.Start(null);
            else
                _zRobocopy.Start(args[0]);

            _zRobocopy.RoboLog.OnAddNewEntry += OnAddNewEntry;

            // Check the gui status settings based on the backend result
            if (_zRobocopy.Jobs.Count == 0)
                ShowNoJobsConfigured = Visibility.Visible;
            else
                ShowNoJobsConfigured = Visibility.Hidden;

            // The empty-log hint stays visible until OnAddNewEntry hides it for the first new
            // entry.
            if (_zRobocopy.RoboLog.Entries.Count == 0)
                ShowNoExecutionLog = Visibility.Visible;
            else
                ShowNoExecutionLog = Visibility.Hidden;

            // setup the job entries, not while the timer reads them
            lock (_itemsLock)
            {
                // The rebuild runs under the lock because the timer tick enumerates JobEntries
                // under the same lock. Changing the collection mid-enumeration would throw
                // InvalidOperationException.
                JobEntries.Clear();
                foreach (var ent in _zRobocopy.Jobs)
                {
                    JobEntries.Add(new CtxJobItem(ent));
                }
            }

            // start the timer again
            _QueryStateCheckTimer.Start();

            // if no jobs are configured, show the window with help info and a link to the configuration dialog
            if (JobEntries.Count == 0)
            {
                // With no jobs, the window is shown so the help text is seen. With jobs, only the
                // tray balloon appears and the window visibility is left as it is.
                _mainWindow.Visibility = Visibility.Visible;

                ConsoleOutput =
                    "ZRobocopy\r\n" +
                    "------------------------------------------\r\n" +
                    "No jobs configured, please add new jobs to the configuration.\r\n" +
                    "If you add a job, ZRobocopy start next time hidden in the system tray!\r\n" +
                    "\r\n" +
                    "To shutdown Robocopy right click the tray icon and choose 'Exit'.\r\n" +
                    "\r\n"+
                    "Getting help, see: https://project.example/zrobocopy/wiki/Home/\r\n" +
                    "If you need support go to the website: https://project.example/zrobocopy/support\r\n" +
                    "\r\n" +
                    "Have fun\r\nAlex \r\n";
            }
            else
            {
                ShowTrayHiddenRun();
            }

            // This fills LogEntries from the session log now that the session is started.
            RefreshLogEntries();
        }

        /// <summary>
        /// Read the resource text file of path
        /// </summary>
        /// <param name="path">path to the resource file</param>
        /// <returns>The resource content as string</returns>
        public string ReadStringResource(string path)
        {
            // The path is resolved as a relative URI against the application resources. Disposing
            // the reader also closes the resource stream.
            using (var reader = 
                new StreamReader(
                    Application.GetResourceStream(new Uri(path, UriKind.Relative)).Stream))
            {
                return reader.ReadToEnd();
            }
        }


        /// <summary>
        /// Refresh the list of all log entries
        /// </summary>
        public void RefreshLogEntries()
        {
            // This returns quietly before any session exists or while its log is null.
            if( _zRobocopy?.RoboLog == null )
                return;

            // The selection is captured before the rebuild, because all CtxLogItem objects are
            // replaced by new ones below.
            var selected = SelectedLogItem;

            // This is the same lock registered with EnableCollectionSynchronization in Initialize,
            // so WPF reads LogEntries safely while it is rebuilt from a non-UI thread.
            lock (_itemsLock)
            {
                LogEntries.Clear();
                // Numbers restart at 1 on each rebuild and follow the log order. For example,
                // after ClearLogEntries and two new runs, the items are numbered 1 and 2.
                int counter = 1;
                foreach (var lEnt in _zRobocopy.RoboLog.Entries)
                {
                    LogEntries.Add(new CtxLogItem(counter++, lEnt));
                }
            }


            // Invoke blocks the caller until the UI thread restores the selection. When already on
            // the UI thread, as from OnAddNewEntry, it runs inline.
            _mainWindow.Dispatcher.Invoke(
                new System.Action(() =>
                    {
                        if (selected != null)
                        {
                            // Items are matched by start time, so with equal start times the first
                            // one wins. If nothing matches, the selection is left unchanged.
                            var match = LogEntries
                                .FirstOrDefault(elem => elem.StartDateTime == selected.StartDateTime);
                            if (match != null)
                            {
                                SelectedLogItem = match;
                            }
                        }
                    }
                ));
        }

        /// <summary>
        /// Clear all log entries
        /// </summary>
        public void ClearLogEntries()
        {
            // This requires a started session.
            _zRobocopy.RoboLog.Clear();

            ConsoleOutput = "Log entries are cleared";

            RefreshLogEntries();
        }

        /// <summary>
        /// Show the modal info window and hide the main window
        /// </summary>
        /// <param name="parent"></param>
        public void ShowInfoModal(Window parent)
        {
            Window window = new InfoWindow(_zRobocopy);
            window.Owner = parent;
            window.ShowDialog();
        }

        /// <summary>
        /// Show the configuration modal window and hide the main window
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public bool ShowConfigModal(Window parent)
        {
            Window window = new ConfigMain(_zRobocopy.ConfigurationFile);
            window.Owner = parent;
            // ShowDialog returns a nullable bool, and null counts as false. The result is true
            // only when the config dialog saved successfully.
            return window.ShowDialog() ?? false;
        }

        /// <summary>
        /// Open the log file with the standard text editor
        /// </summary>
        public void OpenLog()
        {

            // Only the first FileAppender on the root logger is opened. Without one, FileName is
            // empty and Process.Start throws because no file name is set.
            FileAppender logFile = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().FirstOrDefault();
            string sLogs = logFile != null ? logFile.File : string.Empty;
            // Shell execute opens the file with the program associated with its extension.
            // Disposing the Process only releases the handle, and the editor keeps running.
            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = sLogs
                };
                p.Start();
            }
        }


        // **************************************************************************************
        //  Different GUI Status messages
        // **************************************************************************************
        /// <summary>
        /// Show a ballon to inform that robocopy is running in system tray hidden
        /// </summary>
        public void ShowTrayHiddenRun()
        {
            var balloon = new TrayBalloonStartup();
            // The balloon slides in and closes after 4000 ms.
            _mainWindow.NotifyIcon.ShowCustomBalloon(balloon, PopupAnimation.Slide, 4000);
        }


        // **************************************************************************************
        //  Clean up tasks
        // **************************************************************************************
        /// <summary>
        /// Dispose the context main object - should be called when the apps shutdown
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IDispouse implementation
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // This also works before Initialize, since every member is null-checked.
            _zRobocopy?.Dispose();
            _QueryStateCheckTimer?.Stop();
            _QueryStateCheckTimer?.Dispose();
        }

        // **************************************************************************************
        //  Delegates
        // **************************************************************************************
        /// <summary>
        /// When a new Logentry is added by robocopy session
        /// </summary>
        /// <param name="entry"></param>
        private void OnAddNewEntry(RobocopyLogEntry entry)
        {
            // Null entries are ignored.
            if (entry == null) return;
            // This marshals to the UI thread because bound properties and the window are touched.
            // Invoke blocks the raising thread until the refresh and any error display finish.
            _mainWindow.Dispatcher.Invoke(
                new System.Action(() =>
                    {
                        ShowNoExecutionLog = Visibility.Hidden;

                        RefreshLogEntries();

                        // Only entries whose exit code type is Error open the error display. All
                        // others just refresh the list.
                        if (entry.RobocopyExitCode.ExitCodeType == EExitCodeType.Error)
                        {
                            _mainWindow.ShowError(entry);
                        }
                    }
                ));
        }

        /// <summary>
        /// The event raised on every elapsed interval to read the status from robocopy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueryStateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped at the start and restarted in finally, so a slow tick never
            // overlaps the next. An exception still resumes polling, with the next tick 1 s after
            // this one ends.
            _QueryStateCheckTimer.Stop();

            try
            {
                // check if a update is available
                if (_zRobocopy.ZRoboVersion.RUpdateAvailable)
                {
                    UpdateVersion = _zRobocopy.ZRoboVersion.RUpdateVersionStr;
                    ShowUpdate = Visibility.Visible;
                }

                // Update the currently uploading jobs info
                var currentUploadingJobs = _zRobocopy.CurrentUploadingJobs();
                if (currentUploadingJobs.Length > 0)
                {
                    // For example, jobs "A" and "B" give "currently uploading 2 jobs.\n Jobs:A
                    // ,B", using the separator exactly as written.
                    var uploadJobs = string.Join(" ,", currentUploadingJobs);
                    CurrentRunningJobText =
                        $"currently uploading {currentUploadingJobs.Length} jobs.\n" +
                        " Jobs:" + uploadJobs;

                    ShowRunningJob = Visibility.Visible;
                }
                else
                {
                    ShowRunningJob = Visibility.Hidden;
                }

                // Update the tray icon tooltip info and icon
                var activeJobs = _zRobocopy.QueryCurrentStatus();
                // With no active jobs, the icon and tooltip keep their last values. Only the first
                // active job decides the icon.
                if (activeJobs.Length > 0)
                {
                    var sb = new System.Text.StringBuilder();

                    switch (activeJobs[0].Status)
                    {
                        case JobStatus.Upload:
                            // Each one-second tick during an upload advances the icon
                            // Upload1→2→3→4→1, so a full cycle takes four seconds. Any other
                            // current icon restarts the cycle at Upload1.
                            if (TrayIconSource == IconSourceUpload1)
                            {
                                TrayIconSource = IconSourceUpload2;
                            }
                            else if (TrayIconSource == IconSourceUpload2)
                            {
                                TrayIconSource = IconSourceUpload3;
                            }
                            else if (TrayIconSource == IconSourceUpload3)
                            {
                                TrayIconSource = IconSourceUpload4;
                            }
                            else
                            {
                                TrayIconSource = IconSourceUpload1;
                            }
                            break;

                        case JobStatus.Wait:
                            TrayIconSource = IconSourceWait;
                            break;

                        case JobStatus.WaitForUpdate:
                            TrayIconSource = IconSourceWaitForUpload;
                            break;
                    }

                    sb.AppendLine("Job status:");
                    // refresh the Wait / Upload ProgressBar on the main window
                    lock (_itemsLock)
                    {
                        // The lock is needed because StartZRobocopy may clear and refill
                        // JobEntries at the same moment.
                        foreach (var ent in JobEntries)
                        {
                            ent.Refresh();
                            sb.AppendLine(ent.JobToolTip);
                        }
                    }

                    // The tooltip reads "Job status:" followed by one line per job.
                    TrayToolTip = sb.ToString();
                }
            }
            finally
            {
                _QueryStateCheckTimer.Start();
            }
        }
    }
}
