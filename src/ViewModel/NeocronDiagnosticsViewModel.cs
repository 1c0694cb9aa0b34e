/*
 * Tracks a running client process for a diagnostics view. The constructor hooks the process's
 * `Exited` event and then builds the client's folder paths from the directory of its executable.
 * It also starts a file watcher on that directory, a two-second status timer and, if
 * logs/error.log exists, a tail parser on that file. Watcher, timer and parser events arrive off
 * the UI thread, so anything that touches the bound collections or the host status is posted to
 * the UI thread first. When the process exits, the timer is disposed, the parser and watcher are
 * stopped, and the host status is reset. `NeocronFileAccessViewModel` is one row of the
 * file-access list, stamped when it is created.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows.Threading;
using NeocronSuite.Contracts.Services;
using NeocronSuite.Core;
using NeocronSuite.Core.ViewModels;
using uneX.Hurricane;
using uneX.Hurricane.IO.Parser;
using uneX.Hurricane.Xaml;
using ErrorEventArgs = System.IO.ErrorEventArgs;

namespace NeocronSuite.Plugins.NeocronIntegration.ViewModel
{
    public class NeocronDiagnosticsViewModel : ManagedViewModel<NeocronDiagnosticsViewModel>
    {
        private readonly Process _process;
        /// <summary>
        /// This stays null when error.log did not exist at the time `Start` ran.
        /// </summary>
        private TailParser _errorLogParser;
        public ObservableCollection<NeocronFileAccessViewModel> FileAccess { get; set; }
        public ObservableCollection<string> ErrorLog { get; set; }
        /// <summary>
        /// The path properties raise no change notice; they are set once inside the constructor,
        /// before any view can bind to them.
        /// </summary>
        public string ScreenShotPath { get; set; }
        public string IniPath { get; set; }
        public string DatabasePath { get; set; }
        public string LogPath { get; set; }
        public string ClientPath { get; set; }
        public string BasePath { get; set; }
        private string _errorLogText;

        /// <summary>
        /// Unlike the path properties, this one notifies bindings whenever it is set.
        /// </summary>
        public string ErrorLogText
        {
            get { return _errorLogText; }
            set
            {
                _errorLogText = value;
                Notify("ErrorLogText");
            }
        }

        /// <summary>
        /// A `System.Timers.Timer` raises `Elapsed` on a thread-pool thread, not on the UI thread.
        /// </summary>
        private Timer _timer = new Timer();
        public NeocronDiagnosticsViewModel(Process process)
        {
            _process = process;
            // Without `EnableRaisingEvents` the `Exited` event is never raised, and the cleanup in
            // `_process_Exited` would not run.
            _process.EnableRaisingEvents = true;
            _process.Exited += _process_Exited;

            FileAccess = new ObservableCollection<NeocronFileAccessViewModel>();
            ErrorLog = new ObservableCollection<string>();
            Start();
        }

        private void Start()
        {
            try
            {
                // If any step here throws, such as reading `MainModule`, the catch ends `Start`
                // early, so the later steps (watcher, timer or parser) may never be set up.
                BasePath = Path.GetDirectoryName(_process.MainModule.FileName);
                ClientPath = Path.Combine(BasePath, "NeocronClient.exe");
                LogPath = Path.Combine(BasePath, "logs");
                DatabasePath = Path.Combine(BasePath, "defs");
                IniPath = Path.Combine(BasePath, "ini");
                ScreenShotPath = Path.Combine(BasePath, "shots");

                var consoleLogFile = Path.Combine(LogPath, "console.log");
                var errorLogFile = Path.Combine(LogPath, "error.log");

                // `IncludeSubdirectories` keeps its default of false, so only entries directly in
                // the client folder are reported, not those in logs, defs, ini or shots.
                _fileSystemWatcher = new FileSystemWatcher(BasePath);
                _fileSystemWatcher.Changed += _fileSystemWatcher_Changed;
                _fileSystemWatcher.Created += _fileSystemWatcher_Created;
                _fileSystemWatcher.Deleted += _fileSystemWatcher_Deleted;
                _fileSystemWatcher.Error += _fileSystemWatcher_Error;
                _fileSystemWatcher.Renamed += _fileSystemWatcher_Renamed;
                _fileSystemWatcher.EnableRaisingEvents = true;


                // The interval is in milliseconds, so a status update is posted every two seconds.
                _timer.Interval = 2000;
                _timer.Elapsed += _timer_Elapsed;
                _timer.Enabled = true;

                // The check runs only once, so an error.log created later is not followed.
                if (File.Exists(errorLogFile))
                {
                    _errorLogParser = new TailParser(errorLogFile);
                    _errorLogParser.OnChange += _errorLogParser_OnChange;
                    _errorLogParser.IsEnabled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // After the process exits, no more status updates are posted, because its figures are
            // no longer readable. They are read here on the timer thread: if the process exits
            // after the check, the timer swallows the exception instead of the UI thread.
            if (_process == null || _process.HasExited) return;
            var message = string.Format("Instance running - Name: {0} PID: {1} Threads: {2} Handles: {3} Prio: {4}", _process.ProcessName,
                _process.Id, _process.Threads.Count, _process.HandleCount, _process.PriorityClass);
            ExecuteInUiThread(() =>
            {
                Statics.HostCommunicationManager.SetStatusColor(System.Drawing.Color.OrangeRed);
                IoC.Get<IStatusUpdateService>(false)?.ShowMessage(message, false);
            }, DispatcherPriority.Background);

        }

        /// <summary>
        /// Rename events record the old relative name, while the other handlers record the full
        /// path, and the filter tests the old name's extension.
        /// </summary>
        private void _fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (IsFiltered(e.OldName)) return;
            ExecuteInUiThread(() =>
            {
                FileAccess.Add(new NeocronFileAccessViewModel()
                {
                    File = e.OldName,
                    Message = "Renamed to '" + Path.GetFileName(e.Name)+"'",
                });
            }, DispatcherPriority.Background);
        }

        private bool IsFiltered(string fileName)
        {
            // For example, "Chat.TXT" gives ".txt" and is filtered, while a name with no extension
            // gives an empty string and is kept.
            var ext = Path.GetExtension(fileName).ToLower();
            if (ext == ".txt")
                return true;
            return false;
        }

        private void _fileSystemWatcher_Error(object sender, ErrorEventArgs e)
        {
        }

        private void _fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (IsFiltered(e.FullPath)) return;
            ExecuteInUiThread(() =>
            {
                FileAccess.Add(new NeocronFileAccessViewModel()
                {
                    File = e.FullPath,
                    Message = "Deleted '" + Path.GetFileName(e.Name)+"'",
                });
            }, DispatcherPriority.Background);
        }

        private void _fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            if (IsFiltered(e.FullPath)) return;
            ExecuteInUiThread(() =>
            {
                FileAccess.Add(new NeocronFileAccessViewModel()
                {
                    File = e.FullPath,
                    Message = "Created '" + Path.GetFileName(e.Name)+"'",

                });
            }, DispatcherPriority.Background);
        }

        private void _fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (IsFiltered(e.FullPath)) return;
            ExecuteInUiThread(() =>
            {
                FileAccess.Add(new NeocronFileAccessViewModel()
                {
                    File = e.FullPath,
                    Message = "Changed '" + Path.GetFileName(e.Name)+"'",

                });
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Only the text is used, and `buffer` is ignored.
        /// </summary>
        private void _errorLogParser_OnChange(byte[] buffer, string text)
        {
            ExecuteInUiThread(() =>
            {
                // Lines are split on "\r" and on "\n", so "a\r\nb", "a\nb" and "a\rb" each give
                // the entries "a" and "b".
                var lines = text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    // Each line is stamped with the time the UI thread handles it, not the time it
                    // was written to the file.
                    ErrorLog.Add(string.Format("[{0}] {1}", DateTime.Now, line));
                }
            }, DispatcherPriority.Background);

        }

        private FileSystemWatcher _fileSystemWatcher;
        /// <summary>
        /// `Exited` is raised on a thread-pool thread. Disposing the timer stops further status
        /// updates, and the host calls below run directly on that thread.
        /// </summary>
        private void _process_Exited(object sender, EventArgs e)
        {
            _timer.Dispose();
            if (_errorLogParser != null)
                _errorLogParser.IsEnabled = false;
            _fileSystemWatcher?.Dispose();


            Statics.HostCommunicationManager.ResetStatusColor();
            Statics.HostCommunicationManager.SetStatus("Client closed.");

        }

        protected override void ApplicationIsClosing(NeocronSuite.Core.EventArgs.AppClosingEventArgs appClosingEventArgs)
        {

        }

        protected override void LoginHasChanged(NeocronSuite.Core.EventArgs.LoginHasChangedEventArgs loginHasChangedEventArgs)
        {

        }

        protected override void HasVerifiedSession(NeocronSuite.Core.EventArgs.SessionVerifiationEventArgs sessionVerifiationEvent)
        {

        }
    }

    public class NeocronFileAccessViewModel : ViewModel<NeocronFileAccessViewModel>
    {
        public string File { get; set; }
        public string Message { get; set; }
        public string TimeStamp { get; set; }
        public System.Windows.Media.ImageSource Icon { get; set; }

        public NeocronFileAccessViewModel()
        {
            // The time is taken at construction, which for watcher rows is when the posted
            // UI-thread action runs. It is formatted in the current culture.
            TimeStamp = DateTime.Now.ToString();
        }

    }
}
