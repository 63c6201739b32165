/*
 * Runs a launcher window that first checks whether the launcher itself is out of date, then checks
 * the client's version, then downloads, unzips and starts the client. Startup loads the embedded
 * settings and the local launcher version file, starts a dispatcher timer and queues
 * GetLauncherSetting. Each download callback queues its next step with AddJob, so that step runs
 * on a later timer tick on the UI thread. A newer launcher is saved beside the running exe and
 * handed to a batch file. Otherwise the client version JSON supplies the zip name and executable,
 * and CheckVersionData chooses between Install, Launch and auto-launch. Shared fields such as
 * _localClientZipPath, _clientDownloadJob and _cancelZipExtraction carry state between these
 * steps, so each must be set before a later step reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Ionic.Zip;
using MiniJSON;

namespace POCPCLauncher
{
    public partial class MainWindow
    {
        #region Action

        /// <summary>
        /// States of the main action button; SetActionButtonState keeps _actionButtonState and the
        /// button's look in step, and ActionButton_OnClick switches on the stored value.
        /// </summary>
        internal enum ActionButtonState
        {
            /// <summary>
            /// Shown while the version checks run: the button is disabled, though its text still
            /// reads as install.
            /// </summary>
            Ready,
            Install,
            /// <summary>
            /// Shown while the client downloads or extracts; a click stops whichever of the two is
            /// running.
            /// </summary>
            Cancel,
            Launch
        }

        #endregion

        #region Field

        /// <summary>
        /// Pending timer jobs; every add and every scan by the tick takes this lock so the two
        /// never touch the list at once.
        /// </summary>
        private readonly List<TimerJob> _jobs = new List<TimerJob>();

        /// <summary>
        /// Decides what the next action button click does; it is written only by
        /// SetActionButtonState.
        /// </summary>
        private ActionButtonState _actionButtonState;

        /// <summary>
        /// Server target name taken from the command line; it selects which pair of URLs from
        /// _setting is used.
        /// </summary>
        private string _mode;

        /// <summary>
        /// URL of the client version JSON, fetched once the launcher is known to be current.
        /// </summary>
        private string _versionJsonUrl;

        /// <summary>
        /// Base URL under which both LauncherVersion.json and the newer launcher exe are fetched.
        /// </summary>
        private string _launcherVersionJsonUrl;

        private const string LauncherSettingResourceName = @"LauncherSetting.json";

        private const string LauncherVersionFileName = @"LauncherVersion.json";

        private const string LauncherLocalizationFileName = @"localization.json";

        /// <summary>
        /// The batch text comes from an embedded resource and is written to the working directory
        /// before it is started.
        /// </summary>
        private const string UpdaterBatchFile = @"update-launcher.bat";

        /// <summary>
        /// Cached banner image: it is read at construction and overwritten after a fresh banner
        /// download, so the next start can show it before the network answers.
        /// </summary>
        private const string MainTitleImageFile = @"MainTitle.bytes";

        private LauncherSetting _setting;

        /// <summary>
        /// Read from LauncherVersion.json in the working directory, or created with defaults and
        /// written there; it also holds the persisted AutoLaunch toggle.
        /// </summary>
        private LauncherVersionData _localLauncherVersionData;

        /// <summary>
        /// Remote launcher version data, compared against the local copy through
        /// MyExtension.CheckUpdated.
        /// </summary>
        private LauncherVersionData _latestLauncherVersionData;

        /// <summary>
        /// Only ClientChecksum is filled here, from the local client exe.
        /// </summary>
        private POCpcVersion _localClientVersion;

        private POCpcVersion _latestClientVersion;

        /// <summary>
        /// Relative file name of the client zip, the last '/' segment of ClientUrl; for example
        /// "a/b/Client.zip" gives "Client.zip". If this file exists, CheckVersionData treats the
        /// install as unfinished.
        /// </summary>
        private string _localClientZipPath;

        /// <summary>
        /// Set by a cancel click, read by the extraction progress handler to abort ExtractAll, and
        /// read again afterwards to decide whether extraction succeeded.
        /// </summary>
        private bool _cancelZipExtraction;

        /// <summary>
        /// Client download in progress; it is kept so a cancel click can stop it, and cleared on
        /// success or cancel.
        /// </summary>
        private WebDownLoader.DownloadJob _clientDownloadJob;

        private string _appID = "D7C8D3E8-3160-46E3-86EF-0B61D9B7916B";

        /// <summary>
        /// Passed as the only argument when the client process is started.
        /// </summary>
        private string _clientArgument = "hippopotomonstrosesquippedaliophobia";

        #endregion

        #region Method

        public MainWindow()
        {
            InitializeComponent();

            // Runs before any event handler is attached, with the app id and the window title.
            MyExtension.CheckGlobalMutex(_appID, Title);

            Loaded += OnLoaded;
            Closed += OnClosed;
            // Any mouse press on the window starts a drag of the borderless window.
            MouseDown += (a, b) => DragMove();

            // Passes null data, so nothing changes when the cached banner file is absent.
            SetMainTitleImage(null, MainTitleImageFile);
        }

        private void OnClosed(object sender, EventArgs e)
		{
        }

        /// <summary>
        /// A 1 ms interval makes the timer tick as often as the dispatcher allows. Because the
        /// timer is created from OnLoaded, every queued job runs on the UI thread.
        /// </summary>
        private void StartTimer()
        {
            var timer = new DispatcherTimer();
            timer.Tick += TimerOnElapsed;
            timer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            timer.Start();
        }

        /// <summary>
        /// Copies the due jobs and drops due one-shot jobs under the lock, then runs the copies
        /// outside it. A job may therefore call AddJob without changing the list being scanned. If
        /// one job throws, the rest of that batch is skipped, and one-shot jobs already removed are
        /// not retried.
        /// </summary>
        private void TimerOnElapsed(object sender, EventArgs e)
        {
            try
            {
                List<TimerJob> jobs;
                var now = DateTime.UtcNow;
                lock (_jobs)
                {
                    jobs = _jobs.Where(x => x.Next <= now).ToList();
                    _jobs.RemoveAll(x => !x.Repeat && x.Next <= now);
                }

                jobs.ForEach(x =>
                {
                    x.Action.Invoke();
                    // A repeating job is rescheduled from the moment it finished running. A
                    // one-shot job keeps Next unchanged because it has already left the list.
                    x.Next = x.Repeat ? DateTime.UtcNow.Add(x.Interval) : x.Next;
                });
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }
        }

        /// <summary>
        /// A null interval becomes zero, so the job runs on the next tick; ErrorExit, for example,
        /// passes 3 seconds so the exit happens about 3 s later.
        /// </summary>
        public void AddJob(Action action, TimeSpan? interval = null, bool repeat = false)
        {
            var job = new TimerJob
            {
                Action = action,
                Interval = interval ?? new TimeSpan(),
                Repeat = repeat
            };
            job.Next = DateTime.UtcNow.Add(job.Interval);
            lock (_jobs)
            {
                _jobs.Add(job);
            }
        }

        public void HideNotice()
        {
            NoticeTextBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Marshals to the UI thread so the unzip task can call it. It only sets the text; it does
        /// not undo HideNotice.
        /// </summary>
        private void ShowNotice(string notice)
        {
            Application.Current.Dispatcher.Invoke(() => { NoticeTextBox.Text = notice; });
        }

        /// <summary>
        /// Shows the message, then exits the process after the given delay, 3 seconds by default,
        /// so the user can read it.
        /// </summary>
        private void ErrorExit(string notice, TimeSpan? duration = null)
        {
            ShowNotice(notice);
            AddJob(() => Environment.Exit(0), duration ?? new TimeSpan(0, 0, 0, 3));
        }

        /// <summary>
        /// Shows a modal dialog on the UI thread; Dispatcher.Invoke blocks the caller until the
        /// dialog closes. With exit set, the process ends about 2 s after closing.
        /// </summary>
        private void ErrorDialog(LauncherErrorCode code, bool exit = false)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new ErrorPopupDialogWindow
                {
                    ErrorCode = (int)code,
                    ErrorText = MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_ERROR_NOTICE01"),
                    CustomerCenterUrl = MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_CUSTOMER_SERVICE_URL")
                };
                dialog.ShowDialog();

                if (exit)
                {
                    AddJob(() => Environment.Exit(0), new TimeSpan(0, 0, 0, 2));
                }
            });
        }

        /// <summary>
        /// Used both for download bytes and for zip entry counts, and it must run on the UI thread.
        /// The text uses integer math, so 512 of 2048 shows "25%"; the bar uses float math for a
        /// smoother value.
        /// </summary>
        private void DownloadProgress(long received, long totalBytes)
        {
            ProgressTextBox.Visibility = Visibility.Visible;
            ProgressTextBox.Text = $@"{received * 100 / totalBytes}%";
            ActionProgressBar.Value = received * 100f / totalBytes;
        }

        /// <summary>
        /// The file test button is disabled in the Ready and Cancel states, so the client folder
        /// cannot be deleted before versions are known or during a download.
        /// </summary>
        private void SetFileTestButton(bool enable)
        {
            FileTestButton.IsEnabled = enable;
            FileTestButtonDisabledImage.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
        }

        private void SetAutoLaunchButton()
        {
            AutoLauncherTextBox.Foreground = _localLauncherVersionData.AutoLaunch ? Brushes.White : Brushes.Gray;
            AutoLaunchButtonCheckedImage.Visibility = _localLauncherVersionData.AutoLaunch ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Runs on the UI thread through Invoke, so it can be called from download callbacks and
        /// from the unzip continuation.
        /// </summary>
        private void SetActionButtonState(ActionButtonState state)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (state)
                {
                    case ActionButtonState.Ready:
                        _actionButtonState = ActionButtonState.Ready;
                        ActionDisabledImage.Visibility = Visibility.Visible;
                        ActionButton.IsEnabled = false;
                        SetFileTestButton(false);
                        ActionTextBox.Text = MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_INSTALL");

                        break;
                    case ActionButtonState.Install:
                        _actionButtonState = ActionButtonState.Install;
                        ActionDisabledImage.Visibility = Visibility.Hidden;
                        ActionButton.IsEnabled = true;
                        SetFileTestButton(true);
                        ActionTextBox.Text = MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_INSTALL");
                        break;
                    case ActionButtonState.Cancel:
                        _actionButtonState = ActionButtonState.Cancel;
                        ActionDisabledImage.Visibility = Visibility.Hidden;
                        ActionButton.IsEnabled = true;
                        SetFileTestButton(false);
                        ActionTextBox.Text = MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_CANCEL");
                        break;
                    case ActionButtonState.Launch:
                        _actionButtonState = ActionButtonState.Launch;
                        ActionDisabledImage.Visibility = Visibility.Hidden;
                        ActionButton.IsEnabled = true;
                        SetFileTestButton(true);
                        ActionTextBox.Text = MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_LAUNCH");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(state), state, null);
                }
            });
        }

        /// <summary>
        /// An existing file takes precedence over the passed data; any decode or read error is only
        /// logged and the current image stays.
        /// </summary>
        private void SetMainTitleImage(byte[] data, string file = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    data = File.ReadAllBytes(file);
                }
                if (data == null)
                {
                    return;
                }
                TitleBannerImage.Source = Utils.ConvertByteArrayToBitmapImage(data);
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
            }
        }

        private void WriteMainTitleImage(byte[] data)
        {
            try
            {
                File.WriteAllBytes(MainTitleImageFile, data);
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Order matters here: settings must load before GetLauncherSetting reads them, local
        /// version data before SetAutoLaunchButton reads AutoLaunch, localization before any
        /// Localize call, and the timer before the queued job can run.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _setting = MiniJsonHelper.Deserialize<LauncherSetting>(Utility.GetResourceText(LauncherSettingResourceName));

                _localClientVersion = new POCpcVersion();

                LoadLauncherVersionData();

                LocalizationHandler.Instance.Load(LauncherLocalizationFileName);

                ActionProgressBar.Maximum = 100d;
                ActionProgressBar.Minimum = 0d;
                ProgressTextBox.Visibility = Visibility.Hidden;

                StartTimer();

                SetActionButtonState(ActionButtonState.Ready);
                SetAutoLaunchButton();
                ShowNotice(MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_CONFIRMING"));
                // Applies localized text to this window's own elements.
                MyExtension.Localize(this);

                AddJob(GetLauncherSetting);
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Ends the process at once, even during a download or extraction.
            Environment.Exit(0);
        }

        /// <summary>
        /// Picks the server target, then starts the launcher version download whose callback
        /// continues the chain.
        /// </summary>
        private void GetLauncherSetting()
        {
            try
            {
				string[] args = Environment.GetCommandLineArgs();

				// The mode is taken only when exactly one argument follows the program path;
				// anything else uses Live.
				if (args != null && args.Length == 2)
				{
					_mode = args[1];
				}
                else
                {
                    _mode = @"Live";
                }

				_mode = _mode ?? @"qa";
                // Matching trims and ignores case, so " QA " selects the QA URLs. Any unknown
                // value falls through to the live URLs.
                switch (_mode.Trim().ToLower())
                {
                    case @"review":
                        ServerTargetTextBox.Visibility = Visibility.Visible;
                        ServerTargetTextBox.Text = @"Review";
                        _versionJsonUrl = _setting.VersionJsonUrlReview;
						_launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlReview;
						break;
                    case @"qa":
                        ServerTargetTextBox.Visibility = Visibility.Visible;
                        ServerTargetTextBox.Text = @"QA";
                        _versionJsonUrl = _setting.VersionJsonUrlQA;
						_launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlQA;
						break;
                    case @"livebackup":
                        ServerTargetTextBox.Visibility = Visibility.Visible;
                        ServerTargetTextBox.Text = @"LiveBackup";
                        _versionJsonUrl = _setting.VersionJsonUrlLivebackup;
						_launcherVersionJsonUrl = _setting.LauncherVersionJsonUrlLivebackup;
						break;
                    case @"live":
                    default:
                        // Only the live branch tolerates a null _setting, by using built-in URLs;
                        // it also leaves the server target label hidden.
                        _versionJsonUrl = _setting?.VersionJsonUrlLive ?? "https://launcher-cdn.example/Launcher/PC/Live/Version.json";
						_launcherVersionJsonUrl = _setting?.LauncherVersionJsonUrlLive ?? "https://launcher-cdn.example/Launcher/Version/Live";
                        break;
                }
                WebDownLoader.Instance.GetDataAsync(Path.Combine(_launcherVersionJsonUrl, LauncherVersionFileName), ProcessLauncherVersionData);
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                ErrorDialog(LauncherErrorCode.LauncherSettingNotFound);
            }
        }

        /// <summary>
        /// A failure shows a dialog and stops the chain. Otherwise the bytes are parsed and the
        /// version check is queued.
        /// </summary>
        private void ProcessLauncherVersionData(DownloadResult result, byte[] bytes)
        {
            if (result == DownloadResult.Fail)
            {
                ErrorDialog(LauncherErrorCode.LauncherDownloadFail);
                return;
            }

            try
            {
                _latestLauncherVersionData = MiniJsonHelper.Deserialize<LauncherVersionData>(System.Text.Encoding.UTF8.GetString(bytes));
                // The banner fetch runs on its own; if it fails, the cached or current image
                // simply stays.
                WebDownLoader.Instance.GetDataAsync(_latestLauncherVersionData.MainTitleImageURL,
                    (r, data) =>
                    {
                        if (r == DownloadResult.Success)
                        {
                            SetMainTitleImage(data);
                            WriteMainTitleImage(data);
                        }
                    });
                AddJob(CheckLauncherVersionData);
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                ErrorDialog(LauncherErrorCode.VersionFileCorrupted);
            }
        }

        private string GetLauncherExeName()
        {
            // The running exe's file name, used both to fetch the newer launcher and to name its
            // ".new" copy.
            return AppDomain.CurrentDomain.FriendlyName;
        }

        /// <summary>
        /// If the launcher is out of date, its exe is downloaded with progress shown. Otherwise the
        /// client version JSON is fetched next.
        /// </summary>
        private void CheckLauncherVersionData()
        {
            try
            {
                if (MyExtension.CheckUpdated(_localLauncherVersionData, _latestLauncherVersionData))
                {
                    ShowNotice(MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_DOWNLODING"));
                    WebDownLoader.Instance.GetDataAsync(Path.Combine(_launcherVersionJsonUrl, GetLauncherExeName()),
                        ProcessLauncherData, DownloadProgress);
                }
                else
                {
                    ShowNotice(MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_GAMEVERSION_CONFIRMING"));
                    WebDownLoader.Instance.GetDataAsync(_versionJsonUrl, ProcessClientVersionData);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                ErrorDialog(LauncherErrorCode.VersionFileCorrupted);
            }
        }

        /// <summary>
        /// If the file is missing or cannot be parsed, control falls through to
        /// WriteLauncherVersionData, which writes defaults.
        /// </summary>
        private void LoadLauncherVersionData()
        {
            try
            {
                if (File.Exists(LauncherVersionFileName))
                {
                    var content = File.ReadAllBytes(LauncherVersionFileName);
                    _localLauncherVersionData = MiniJsonHelper.Deserialize<LauncherVersionData>(System.Text.Encoding.UTF8.GetString(content));
                    return;
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
            }
            WriteLauncherVersionData();
        }

        private void WriteLauncherVersionData()
        {
            try
            {
                // After this line _localLauncherVersionData is never null, which
                // SetAutoLaunchButton and the AutoLaunch toggle depend on.
                _localLauncherVersionData = _localLauncherVersionData ?? new LauncherVersionData();
                File.WriteAllText(LauncherVersionFileName, Json.Serialize(_localLauncherVersionData));
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }
        }

        /// <summary>
        /// Saves the new exe as "&lt;exe&gt;.new", writes the batch from the resource, and starts
        /// it with the exe name as its argument. The updated version data goes to a ".new" file, so
        /// the current version file is left as it is.
        /// </summary>
        private void ProcessLauncherData(DownloadResult result, byte[] bytes)
        {
            try
            {
                if (result == DownloadResult.Fail)
                {
                    ErrorDialog(LauncherErrorCode.LauncherDownloadFail);
                }
                else
                {
                    ShowNotice(MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_UPDATE"));
                    File.WriteAllBytes(GetLauncherExeName() + ".new", bytes);
                    var batch = Utility.GetResourceText(UpdaterBatchFile);
                    File.WriteAllText(UpdaterBatchFile, batch);

                    Process.Start(new ProcessStartInfo(UpdaterBatchFile)
                    {
                        Arguments = GetLauncherExeName(),
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        WorkingDirectory = Directory.GetCurrentDirectory()
                    });
                    MyExtension.Update(_localLauncherVersionData, _latestLauncherVersionData);
                    File.WriteAllText(LauncherVersionFileName + ".new", Json.Serialize(_localLauncherVersionData));
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                // A failure while writing or starting the update enables the Install button
                // instead of showing a dialog.
                SetActionButtonState(ActionButtonState.Install);
            }
        }

        /// <summary>
        /// A cancelled download returns silently. On success, the client exe name and the zip file
        /// name come from the server version, and the check is queued.
        /// </summary>
        private void ProcessClientVersionData(DownloadResult result, byte[] bytes)
        {
            if (result == DownloadResult.Fail)
            {
                ErrorDialog(LauncherErrorCode.VersionDownloadFail);
                return;
            }
            if (result == DownloadResult.Cancel)
            {
                return;
            }

            try
            {
                _latestClientVersion = MiniJsonHelper.Deserialize<POCpcVersion>(System.Text.Encoding.UTF8.GetString(bytes));
                _setting.ClientExecutable = _latestClientVersion.ClientExeFileName;
                _localClientZipPath = _latestClientVersion.ClientUrl.Split('/').Last();
                ShowNotice(string.Empty);
                AddJob(CheckVersionData);
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                ErrorDialog(LauncherErrorCode.VersionFileCorrupted);
            }
        }

        /// <summary>
        /// Called from the timer and again after extraction. A leftover zip, a missing client exe
        /// or a checksum mismatch leads to Install. Otherwise the client auto-launches or the
        /// button shows Launch.
        /// </summary>
        private void CheckVersionData()
        {
            try
            {
                if (File.Exists(_localClientZipPath) || !GetLocalClientVersion())
                {
                    SetActionButtonState(ActionButtonState.Install);
                    return;
                }
                if (_localLauncherVersionData.AutoLaunch)
                {
                    LaunchClient();
                }
                else
                {
                    SetActionButtonState(ActionButtonState.Launch);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                ErrorDialog(LauncherErrorCode.VersionFileCorrupted);
            }
        }

        /// <summary>
        /// Success clears the job and queues extraction. Both failure and cancel return to Install
        /// so the user can try again.
        /// </summary>
        private void ProcessClientData(DownloadResult result, string path)
        {
            switch (result)
            {
                case DownloadResult.Success:
				    _clientDownloadJob = null;
                    AddJob(UnzipClient);
                    break;
                case DownloadResult.Fail:
                    SetActionButtonState(ActionButtonState.Install);
                    break;
                case DownloadResult.Cancel:
                    SetActionButtonState(ActionButtonState.Install);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        /// <summary>
        /// Extraction runs on a pool task, and unzipSuccess stays false if cleanup fails, an
        /// exception occurs or a cancel arrives. Because ErrorDialog blocks, a cleanup failure
        /// reaches the Install state only after the dialog closes.
        /// </summary>
        private void UnzipClient()
        {
            var unzipSuccess = false;
            _cancelZipExtraction = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if(!CleanUpFolder())
                    {
                        ErrorDialog(LauncherErrorCode.CleanUpFolderFail);
                        return;
                    }

                    ShowNotice(MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_DECOMPRESSING"));

                    using (var zip = new ZipFile(_localClientZipPath))
                    {
                        zip.ExtractProgress += (sender, args) =>
                        {
                            if (args.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry ||
                                args.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
                            {
                                // Copies the cancel flag into the event before and after each
                                // entry, so a cancel click stops ExtractAll at the next entry.
                                args.Cancel = _cancelZipExtraction;
                                Application.Current.Dispatcher.Invoke(() => { DownloadProgress(args.EntriesExtracted, args.EntriesTotal); });
                            }
                        };
                        // Extracts into the ClientFolder under the current directory, overwriting
                        // any file left there.
                        zip.ExtractAll(Path.Combine(Environment.CurrentDirectory, _setting.ClientFolder),
                            ExtractExistingFileAction.OverwriteSilently);
                    }
					unzipSuccess = !_cancelZipExtraction;
				}
                catch (Exception err)
                {
                    Console.WriteLine(err);
                }
            }).ContinueWith(task =>
            {
                if (!unzipSuccess)
                {
                    SetActionButtonState(ActionButtonState.Install);
                    return;
                }
                ShowNotice(MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_INSTALL_COMPLETE"));
                // Deleting the zip matters: CheckVersionData treats an existing zip as an
                // unfinished install, and it runs next to verify the checksum.
                File.Delete(_localClientZipPath);
                CheckVersionData();
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Needs _latestClientVersion to be set. The result is true only when the client exe exists
        /// and its checksum equals the server's.
        /// </summary>
        private bool GetLocalClientVersion()
        {
            if(!File.Exists(_setting.ClientPath)) { return false; }

            _localClientVersion.ClientChecksum = Utility.GetChecksum(_setting.ClientPath);

            if (_localClientVersion.ClientChecksum != _latestClientVersion.ClientChecksum)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the client folder recursively; it returns true when the folder is gone or never
        /// existed, and false when the delete throws.
        /// </summary>
        private bool CleanUpFolder()
        {
            try
            {
                if (Directory.Exists(_setting.ClientFolder))
                {
                    Directory.Delete(_setting.ClientFolder, true);
                }
                return true;
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }
            
            return false;
        }

        /// <summary>
        /// Environment.Exit does not return, so the LaunchGameFail dialog is reached only when
        /// Process.Start throws.
        /// </summary>
        private void LaunchClient()
        {
            if (!File.Exists(_setting.ClientPath))
            {
                ErrorDialog(LauncherErrorCode.ZipFileCorrupted);
                return;
            }

            try
            {
                Process.Start(_setting.ClientPath, _clientArgument);
                Environment.Exit(0);
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }
            ErrorDialog(LauncherErrorCode.LaunchGameFail);
        }

        #endregion

        #region Events

        private void MinimizeButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The click's effect depends on the stored state. The Cancel click does not change the
        /// button itself; Install comes back later through ProcessClientData or the unzip
        /// continuation.
        /// </summary>
        private void ActionButton_OnClick(object sender, RoutedEventArgs e)
        {
            switch (_actionButtonState)
            {
                case ActionButtonState.Ready:
                    break;
                case ActionButtonState.Install:
                    SetActionButtonState(ActionButtonState.Cancel);
                    ShowNotice(MyExtension.Localize(@"TEXT_SYSTEM_LAUNCHER_GAMEDOWNLODING"));

                    // Saves into _localClientZipPath, reporting progress through DownloadProgress
                    // and the result through ProcessClientData.
                    _clientDownloadJob = WebDownLoader.Instance.GetFileAsync(_latestClientVersion.ClientUrl, _localClientZipPath, ProcessClientData, DownloadProgress);
                    break;
                case ActionButtonState.Cancel:
                    _clientDownloadJob?.StopDownload();
                    _clientDownloadJob = null;
                    // Set as well, so a cancel that arrives during extraction also stops it.
                    _cancelZipExtraction = true;
                    break;
                case ActionButtonState.Launch:
                    LaunchClient();
                    break;
            }
        }

        #endregion

        private void CheckFileButton_OnClick(object sender, RoutedEventArgs e)
        {
            // OnCheckFile is given as the dialog's yes handler.
            new ConfirmDialogWindow()
            {
                OnYes = OnCheckFile,
                Caption = "TEXT_SYSTEM_LAUNCHER_FILETEST_NOTICE"
            }.ShowDialog();
        }

        /// <summary>
        /// Removes the client folder and the zip and returns to Install, so the next click
        /// downloads the client again. A failed folder delete is ignored here.
        /// </summary>
        private void OnCheckFile()
        {
            try
            {
                CleanUpFolder();
                if (!string.IsNullOrEmpty(_localClientZipPath) && File.Exists(_localClientZipPath))
                {
                    File.Delete(_localClientZipPath);
                }
                SetActionButtonState(ActionButtonState.Install);
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }
        }

        private void AutoLauncherCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The toggle is written to disk at once, so it survives a restart.
                _localLauncherVersionData.AutoLaunch = !_localLauncherVersionData.AutoLaunch;
                WriteLauncherVersionData();
                SetAutoLaunchButton();
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }
        }
    }

    /// <summary>
    /// A queued action for the window's timer. Interval is both the delay before the first run and
    /// the gap between repeats, and Next is kept in UTC.
    /// </summary>
    public class TimerJob
    {
        public Action Action { get; set; }

        public bool Repeat { get; set; }

        public TimeSpan Interval { get; set; }

        public DateTime Next { get; set; }
    }
}
