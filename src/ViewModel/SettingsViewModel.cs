/*
 * Backs the plugin's settings pane and also opens or compiles game content handed to it by the
 * host. The constructor loads NeocronIntegrationSettings into bindable properties, the Select
 * commands fill them from file, folder or color dialogs, and SaveCommand copies them back and
 * saves them. ProcessMessage routes content by extension to CompileMap, OpenBsp or OpenAct, which
 * write the bytes to temporary files and launch an external program through StartApplication.
 * StartApplication tracks a single running process in _runningProcess, waits for it to exit and
 * then resets the host's status and the start button icon.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using NeocronSuite.Contracts.Messages;
using NeocronSuite.Contracts.PluginEnums;
using NeocronSuite.Contracts.Services;
using NeocronSuite.Contracts.ViewModels;
using NeocronSuite.Core.EventArgs;
using NeocronSuite.Core.Helpers;
using NeocronSuite.Core.Messages;
using NeocronSuite.Core.ViewModels;
using NeocronSuite.Plugins.NeocronIntegration.Settings;
using uneX.Hurricane;
using uneX.Hurricane.Extensions;
using uneX.Hurricane.Xaml;

namespace NeocronSuite.Plugins.NeocronIntegration.ViewModel
{
    public class SettingsViewModel : ManagedViewModel<SettingsViewModel>
    {
        readonly NeocronIntegration _neocronIntegration;
        readonly DockManagerPaneViewModel _paneViewModel;
        /// <summary>
        /// Loaded once in the constructor; ProcessMessage and the launch methods read it, so edits
        /// apply there only after SaveCommand copies them in.
        /// </summary>
        readonly NeocronIntegrationSettings _settings;
        string _almachimPath;
        string _genesisEditPath;
        string _actorViewerPath;
        string _cliCompilerPath;
        bool _isRetailCompileEnabled;
        /// <summary>
        /// Set by every property setter except IsDirty itself, and cleared after loading and after
        /// saving.
        /// </summary>
        bool _isDirty;
        bool _isNconEnabled;
        string _textureLibraryPath;
        private string _headersPath;
        private SolidColorBrush _defaultColor;

        public UiCommand CancelCommand { get; set; }
        public UiCommand SaveCommand { get; set; }
        public UiCommand SelectAlmachimPathCommand { get; set; }
        public UiCommand SelectGenesisEditPathCommand { get; set; }
        public UiCommand SelectActorViewPathCommand { get; set; }
        public UiCommand SelectBspCliCompilerPathCommand { get; set; }
        public UiCommand SelectTextureLibraryPathCommand { get; set; }
        public UiCommand SelectHeadersPathCommand { get; set; }
        public UiCommand SelectDefaultLighting { get; set; }

        /// <summary>
        /// Holds the lighting color used both for display and, via GetDefaultColorValue, for the
        /// compiler's -l argument and the saved settings.
        /// </summary>
        public SolidColorBrush DefaultColor
        {
            get { return _defaultColor; }
            set
            {
                _defaultColor = value;
                Notify("DefaultColor");
                IsDirty = true;
            }
        }

        public string AlmachimPath
        {
            get { return _almachimPath; }
            set
            {
                _almachimPath = value;
                Notify("AlmachimPath");
                IsDirty = true;
            }
        }

        public string GenesisEditPath
        {
            get { return _genesisEditPath; }
            set
            {
                _genesisEditPath = value;
                Notify("GenesisEditPath");
                IsDirty = true;
            }
        }

        public string ActorViewerPath
        {
            get { return _actorViewerPath; }
            set
            {
                _actorViewerPath = value;
                Notify("ActorViewerPath");
                IsDirty = true;
            }
        }

        public string CliCompilerPath
        {
            get { return _cliCompilerPath; }
            set
            {
                _cliCompilerPath = value;
                Notify("CliCompilerPath");
                IsDirty = true;
            }
        }

        public bool IsRetailCompileEnabled
        {
            get { return _isRetailCompileEnabled; }
            set
            {
                _isRetailCompileEnabled = value;
                Notify("IsRetailCompileEnabled");
                IsDirty = true;
            }
        }

        public bool IsNconEnabled
        {
            get { return _isNconEnabled; }
            set
            {
                _isNconEnabled = value;
                Notify("IsNconEnabled");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Setting it does not touch any other property, so it can be reset to false after a batch
        /// of setters have raised it.
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;
                Notify("IsDirty");
            }
        }

        public string TextureLibraryPath
        {
            get { return _textureLibraryPath; }
            set
            {
                _textureLibraryPath = value;
                Notify("TextureLibraryPath");
                IsDirty = true;
            }
        }

        public string HeadersPath
        {
            get { return _headersPath; }
            set
            {
                _headersPath = value;
                Notify("HeadersPath");
                IsDirty = true;
            }
        }

        /// <summary>
        /// May be null; the launch code checks it before swapping its icon between stop and play.
        /// </summary>
        public RibbonButtonViewModel StartButtonViewModel { get; set; }

        public SettingsViewModel(NeocronIntegration neocronIntegration, DockManagerPaneViewModel paneViewModel)
        {
            _neocronIntegration = neocronIntegration;
            _paneViewModel = paneViewModel;
            // If loading throws, the pane starts from empty default settings instead of failing to
            // construct.
            try
            {
                _settings = SettingsManager.GetSettings<NeocronIntegrationSettings>();
            }
            catch (Exception)
            {
                _settings = new NeocronIntegrationSettings();
            }
            CancelCommand = new UiCommand();
            // Cancel only hides the pane; edited values stay in this view model and are not
            // written to _settings.
            CancelCommand.DoAction(x =>
            {
                _paneViewModel.IsVisible = false;
            });
            SaveCommand = new UiCommand();
            SaveCommand.OnExecution += SaveCommand_OnExecution;
            SelectAlmachimPathCommand = new UiCommand();
            SelectAlmachimPathCommand.OnExecution += SelectAlmachimPathCommand_OnExecution;
            SelectGenesisEditPathCommand = new UiCommand();
            SelectGenesisEditPathCommand.OnExecution += SelectGenesisEditPathCommand_OnExecution;
            SelectActorViewPathCommand = new UiCommand();
            SelectActorViewPathCommand.OnExecution += SelectActorViewPathCommand_OnExecution;
            SelectBspCliCompilerPathCommand = new UiCommand();
            SelectBspCliCompilerPathCommand.OnExecution += SelectBspCliCompilerPathCommand_OnExecution;
            SelectTextureLibraryPathCommand = new UiCommand();
            SelectTextureLibraryPathCommand.OnExecution += SelectTextureLibraryPathCommand_OnExecution;
            SelectHeadersPathCommand = new UiCommand();
            SelectHeadersPathCommand.OnExecution += SelectHeadersPathCommand_OnExecution;
            SelectDefaultLighting = new UiCommand();
            SelectDefaultLighting.OnExecution += SelectDefaultLighting_OnExecution;
            // These assignments run the property setters, which raise change notifications and
            // mark the pane dirty.
            TextureLibraryPath = _settings.TextureLibraryPath;
            HeadersPath = _settings.HeadersPath;
            AlmachimPath = _settings.AlmachimPath;
            GenesisEditPath = _settings.GenesisEditPath;
            ActorViewerPath = _settings.ActorViewerPath;
            CliCompilerPath = _settings.CliCompiler;
            IsRetailCompileEnabled = _settings.IsRetailCompileEnabled;
            IsNconEnabled = _settings.IsNconEnabled;
            // Without a stored color, dark grey RGB 25,25,25 is used.
            if (string.IsNullOrWhiteSpace(_settings.DefaultLightingColor))
            {
                DefaultColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(25, 25, 25));
            }
            else
            {
                // The stored text is split on ';', so "25;40;200" gives R=25, G=40, B=200; at
                // least three parts are needed.
                var values = _settings.DefaultLightingColor.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries);
                DefaultColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(values[0].ParseTo<byte>(),
                    values[1].ParseTo<byte>(), values[2].ParseTo<byte>()));
            }
            // Undoes the dirty flag raised by the loading assignments above, so a freshly opened
            // pane counts as unchanged.
            IsDirty = false;
        }

        private void SelectDefaultLighting_OnExecution(object sender, UiCommandEventArgs<object> e)
        {
            // The Windows Forms dialog returns a System.Drawing color, so its R, G and B bytes are
            // copied into a WPF color; alpha is not carried over.
            var colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DefaultColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B));
            }
        }

        private void SelectHeadersPathCommand_OnExecution(object sender, UiCommandEventArgs<object> e)
        {
            // Headers and the Almachim location are folders, chosen with SelectPath; the other
            // paths are files chosen with SelectFile.
            HeadersPath = SelectPath();
        }

        private void SelectTextureLibraryPathCommand_OnExecution(object sender, UiCommandEventArgs<object> e)
        {
            TextureLibraryPath = SelectFile();
        }

        private void SelectBspCliCompilerPathCommand_OnExecution(object sender, UiCommandEventArgs<object> e)
        {
            CliCompilerPath = SelectFile();
        }

        private void SelectActorViewPathCommand_OnExecution(object sender, UiCommandEventArgs<object> e)
        {
            ActorViewerPath = SelectFile();
        }

        private void SaveCommand_OnExecution(object sender, UiCommandEventArgs<object> e)
        {
            // Each bound value is copied back, with the color flattened to its R;G;B text, before
            // the whole object is saved and the pane marked clean.
            _settings.AlmachimPath = AlmachimPath;
            _settings.GenesisEditPath = GenesisEditPath;
            _settings.ActorViewerPath = ActorViewerPath;
            _settings.CliCompiler = CliCompilerPath;
            _settings.TextureLibraryPath = TextureLibraryPath;
            _settings.HeadersPath = HeadersPath;
            _settings.IsRetailCompileEnabled = IsRetailCompileEnabled;
            _settings.IsNconEnabled = IsNconEnabled;
            _settings.DefaultLightingColor = GetDefaultColorValue();
            SettingsManager.SaveSettings(_settings);
            IsDirty = false;
        }

        /// <summary>
        /// Reads a frozen copy of the brush inside InvokeAction and formats its bytes, e.g. RGB
        /// 25,40,200 becomes "25;40;200"; the result stays empty unless the action assigns it.
        /// </summary>
        private string GetDefaultColorValue()
        {
            string value = string.Empty;
            DefaultColor.InvokeAction(() =>
            {
                // GetCurrentValueAsFrozen yields a frozen brush, whose color can be read from any
                // thread.
                var color = (SolidColorBrush)DefaultColor.GetCurrentValueAsFrozen();
                value = $"{color.Color.R};{color.Color.G};{color.Color.B}";
            });
            return value;
        }

        private void SelectGenesisEditPathCommand_OnExecution(object sender, UiCommandEventArgs<object> e)
        {
            GenesisEditPath = SelectFile();
        }

        private void SelectAlmachimPathCommand_OnExecution(object sender, UiCommandEventArgs<object> e)
        {
            AlmachimPath = SelectPath();
        }

        /// <summary>
        /// Returns the chosen folder, or string.Empty when the dialog is cancelled, which callers
        /// store as the new path.
        /// </summary>
        private string SelectPath()
        {
            var browserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (browserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return browserDialog.SelectedPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same contract as SelectPath, but for a single file.
        /// </summary>
        private string SelectFile()
        {
            var browserDialog = new System.Windows.Forms.OpenFileDialog();
            if (browserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return browserDialog.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// No work is done for these host notifications.
        /// </summary>
        protected override void ApplicationIsClosing(AppClosingEventArgs appClosingEventArgs)
        {
        }

        protected override void LoginHasChanged(LoginHasChangedEventArgs loginHasChangedEventArgs)
        {
        }

        protected override void HasVerifiedSession(SessionVerifiationEventArgs sessionVerifiationEvent)
        {
        }


        /// <summary>
        /// Only HandleContent messages are acted on; the content type is compared by lower-cased
        /// extension, and each branch runs only when its guarding tool path is set, then marks the
        /// message Handled.
        /// </summary>
        public void ProcessMessage(INeocronSuitePluginMessage pluginMessage)
        {
            if (_settings == null)
                return;
            switch (pluginMessage.Type)
            {
                    case PluginMessageType.HandleContent:
                        {
                            HandleContentMessage message = (HandleContentMessage)pluginMessage;
                            if (message.ContentType.ToLower().EndsWith(".bsp") && !string.IsNullOrWhiteSpace(_settings.AlmachimPath))
                            {
                                _neocronIntegration.CommunicationManager.Log($"Almachim Path: {_settings.AlmachimPath}", Contracts.Logging.LogLevel.Debug);
                                // The companion .tfl sits beside the source file with the same
                                // base name, e.g. C:\maps\town.bsp gives C:\maps\town.tfl; it is
                                // requested through a FileIo read and its Data handed to OpenBsp.
                                var localTflFile = Path.Combine(Path.GetDirectoryName(message.FileContextMessage.FileName),
                                    Path.GetFileNameWithoutExtension(message.FileContextMessage.FileName) + ".tfl");
                                var tflIoMessage = new FileIoMessage
                                {
                                    Type = PluginMessageType.FileIo,
                                    FileName = localTflFile,
                                    Action = IoActionType.Read
                                };
                                RequestAction(tflIoMessage);
                                OpenBsp(message.Content, tflIoMessage.Data);
                                message.State = PluginMessageTypeState.Handled;
                            }
                            if (message.ContentType.ToLower().EndsWith(".3dt") && !string.IsNullOrWhiteSpace(_settings.GenesisEditPath))
                            {
                                CompileMap(message.Content, true);
                                message.State = PluginMessageTypeState.Handled;
                            }
                            if (message.ContentType.ToLower().EndsWith(".act") && !string.IsNullOrWhiteSpace(_settings.ActorViewerPath))
                            {
                                OpenAct(message.Content);
                                message.State = PluginMessageTypeState.Handled;
                            }
                            if (message.ContentType.ToLower().EndsWith(".map") && !string.IsNullOrWhiteSpace(_settings.CliCompiler))
                            {
                                CompileMap(message.Content);
                                message.State = PluginMessageTypeState.Handled;
                            }
                        }
                        break;
            }
        }

        /// <summary>
        /// Compiles map source to a world file in temporary files, then offers to open and save the
        /// result, or says that compiling failed. Both temporary files are deleted afterwards.
        /// </summary>
        private void CompileMap(byte[] data, bool is3dt = false)
        {
            // GetTempFileName creates both files empty, so bspFile exists before the compiler
            // runs; the length check below is what tells a failed compile apart.
            string mapFile = Path.GetTempFileName();
            string bspFile = Path.GetTempFileName();
            // The first delegate writes the source and runs the compiler; the second shows the
            // outcome on the UI thread at Background priority and removes both temporary files.
            DoBusyAction(() =>
            {
                try
                {
                    File.WriteAllBytes(mapFile, data);
                    string parameters3Dt = is3dt ? "--3dt" : string.Empty;
                    // Retail mode passes -d, otherwise -q. For example, without --3dt, retail off
                    // and color 25;25;25 the arguments read -m"<map>" -b"<bsp>" -l"25;25;25"  -q
                    // -c.
                    var compilerArguments = _settings.IsRetailCompileEnabled
                        ? $@"-m""{mapFile}"" -b""{bspFile}"" -l""{GetDefaultColorValue()}"" {parameters3Dt} -d -c"
                        : $@"-m""{mapFile}"" -b""{bspFile}"" -l""{GetDefaultColorValue()}"" {parameters3Dt} -q -c";
                    // StartApplication waits for the compiler to exit, so the output is complete
                    // when the second delegate runs; if another process is still tracked, this
                    // call stops it instead and nothing is compiled.
                    StartApplication(_settings.CliCompiler, compilerArguments);
                }
                catch (Exception exception)
                {
                    Log($"Compiling failed: {exception.Message}", Contracts.Logging.LogLevel.Debug);
                }
            },()=>
            {
                ExecuteInUiThread(() =>
                {
                    try
                    {
                        if (!File.Exists(bspFile))
                        {
                            return;
                        }

                        // A zero-length file means the compiler wrote no output.
                        if (new FileInfo(bspFile).Length == 0)
                        {
                            System.Windows.Forms.MessageBox.Show("The compile process failed.", "Map Compiler", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            return;
                        }
                        if (System.Windows.Forms.MessageBox.Show("The compile process is completed. Do you want to open the map?", "Map Compiler", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                        {
                            // The bytes are read here before the call, so removing bspFile in the
                            // finally block does not affect the opened copy.
                            OpenBsp(File.ReadAllBytes(bspFile));
                        }
                        if (System.Windows.Forms.MessageBox.Show("Do you want to save the map?", "Map Compiler", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                        {
                            var saveFileDialog = new System.Windows.Forms.SaveFileDialog
                            {
                                Filter = "Neocron World File (*.bsp)|*.bsp|All files (*.*)|*.*",
                                RestoreDirectory = true
                            };
                            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                File.WriteAllBytes(saveFileDialog.FileName, File.ReadAllBytes(bspFile));
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every path, including the early returns, so neither temporary
                        // file outlives the prompt sequence.
                        if (File.Exists(mapFile))
                        {
                            File.Delete(mapFile);
                        }
                        if (File.Exists(bspFile))
                        {
                            File.Delete(bspFile);
                        }
                    }
                },DispatcherPriority.Background);
            }, "Compiling world...");
        }

        /// <summary>
        /// Starts the actor viewer on a temporary copy of the content, passing its quoted path.
        /// </summary>
        private void OpenAct(byte[] data)
        {
            OpenFile(data, file =>
            {
                StartApplication(_settings.ActorViewerPath, $"\"{file}\"");
            });
        }
        /// <summary>
        /// Rewrites lines starting with TextureLib or HeadersDir, in any case, to the configured
        /// paths with backslashes doubled, e.g. C:\tex\lib.txl becomes "C:\\tex\\lib.txl", keeps
        /// other lines, and opens the result in GenesisEdit using the temporary file's 8.3 path.
        /// </summary>
        private void Open3Dt(byte[] data)
        {
            // Splitting uses Environment.NewLine, and the same separator is used to rejoin.
            var lines = data.ToEncodedString(System.Text.Encoding.ASCII)
                .Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            var newLines = new System.Collections.Generic.List<string>();
            foreach (var line in lines)
            {
                if (line.ToLower().StartsWith("texturelib"))
                {
                    newLines.Add($"TextureLib \"{_settings.TextureLibraryPath.Replace("\\", "\\\\")}\"");
                }
                else if (line.ToLower().StartsWith("headersdir"))
                {
                    newLines.Add($"HeadersDir \"{_settings.HeadersPath.Replace("\\", "\\\\")}\"");
                }
                else
                {
                    newLines.Add(line);
                }
            }
            data = string.Join(Environment.NewLine, newLines).ToBytes(System.Text.Encoding.ASCII);
            OpenFile(data, file =>
            {
                StartApplication(_settings.GenesisEditPath, uneX.Hurricane.IO.PathHelper.Get8Point3Path(file));
            });
        }

        /// <summary>
        /// Writes data to a new temporary file, runs action on its path inside DoBusyAction, then
        /// deletes the file; exceptions from writing or from action are swallowed, and deletion
        /// happens once action returns, which for launches is after the program exits.
        /// </summary>
        private void OpenFile(byte[] data, Action<string> action, string statusText = "Working...")
        {
            DoBusyAction(() =>
            {
                var tmpFile = Path.GetTempFileName();
                try
                {
                    File.WriteAllBytes(tmpFile, data);
                    action(tmpFile);
                }
                catch (Exception)
                {
                }
                if (File.Exists(tmpFile))
                {
                    File.Delete(tmpFile);
                }
            },null, "Opening content...",false);
        }

        /// <summary>
        /// Points the game client at a temporary copy of the world file and runs it. Any tflData is
        /// written beside that copy under the same base name, e.g. C:\Temp\tmpA1.tmp gives
        /// C:\Temp\tmpA1.tfl.
        /// </summary>
        public void OpenBsp(byte[] data, byte[] tflData = null)
        {
            OpenFile(data, file =>
            {
                var tfl = Path.Combine(Path.GetDirectoryName(file),
                    Path.GetFileNameWithoutExtension(file) + ".tfl");
                if (tflData != null)
                {
                    File.WriteAllBytes(tfl, tflData);
                }
                // Without neocron.ini in AlmachimPath the client is not started.
                var configFile = Path.Combine(_settings.AlmachimPath, "neocron.ini");
                if (!File.Exists(configFile))
                {
                    return;
                }
                var content = File.ReadAllLines(configFile);
                // The first line starting with worldfile1=, in any case, is replaced with the
                // quoted temp path and the file rewritten before launch.
                for (int i = 0; i < content.Length; i++)
                {
                    if (!content[i].ToLower().StartsWith("worldfile1="))
                    {
                        continue;
                    }
                    content[i] = $"WORLDFILE1=\"{file}\"";
                    File.WriteAllLines(configFile, content);
                    StartClient();
                    if (File.Exists(tfl))
                    {
                        File.Delete(tfl);
                    }

                    // Returning here skips the prepend path below, which is only for an ini with
                    // no WORLDFILE1 entry.
                    return;
                }
                // No entry was found, so one is added as the first line.
                var newContent = new System.Collections.Generic.List<string> {$"WORLDFILE1=\"{file}\""};
                newContent.AddRange(content);
                File.WriteAllLines(configFile, newContent);
                StartClient();
                if (File.Exists(tfl))
                {
                    File.Delete(tfl);
                }
            },"Running client...");
        }

        /// <summary>
        /// Acts as a start/stop toggle: if the tracked process is still running it is killed and
        /// the state reset instead of starting anything. Otherwise it starts exePath in its own
        /// folder, updates status and diagnostics, and blocks the calling thread until the process
        /// exits. Every exception is swallowed, so a bad path or missing file just leaves nothing
        /// running.
        /// </summary>
        private void StartApplication(string exePath, string arguments)
        {
            try
            {
                if (_runningProcess != null && !_runningProcess.HasExited)
                {
                    _runningProcess.Kill();
                    ResetProcessState();
                    return;
                }
                if (StartButtonViewModel != null)
                {
                    StartButtonViewModel.Icon =
                        ImageSourceHelper.GetResourceImage("/Assets/Icons/red-stop-32.png");
                }
                _neocronIntegration.CommunicationManager.Log($"Trying to start '{exePath}' with arguments '{arguments}'",
                    Contracts.Logging.LogLevel.Debug);
                // The program runs with its own folder as working directory, e.g.
                // C:\game\neocronclient.exe runs in C:\game.
                var startInfo = new ProcessStartInfo(exePath, arguments)
                {
                    WorkingDirectory = Path.GetDirectoryName(exePath)
                };
                _runningProcess = Process.Start(startInfo);
                Log($"Starting application: {exePath} {arguments}", Contracts.Logging.LogLevel.Debug);
                _neocronIntegration.CommunicationManager.SetStatusColor(System.Drawing.Color.OrangeRed);
                IoC.Get<IStatusUpdateService>(false)?.ShowMessage($"Neocron Client running - PID {_runningProcess.Id}", true);
                _neocronIntegration.ShowDiagnostics(_runningProcess);
                // Blocking here is what lets callers treat the run as finished, e.g. CompileMap
                // reading the compiler output and OpenFile deleting its temp file.
                _runningProcess.WaitForExit();
                ResetProcessState();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The one process this view model tracks; StartApplication uses it both to launch and to
        /// stop.
        /// </summary>
        private Process _runningProcess;

        /// <summary>
        /// Returns the host status to idle: default color, not busy, "Ready.", and the start button
        /// back to the play icon.
        /// </summary>
        private void ResetProcessState()
        {
            _neocronIntegration.CommunicationManager.ResetStatusColor();
            _neocronIntegration.CommunicationManager.SetIsBusy(false);
            _neocronIntegration.CommunicationManager.SetStatus("Ready.");
            if (StartButtonViewModel != null)
            {
                StartButtonViewModel.Icon =
                    ImageSourceHelper.GetResourceImage("/Assets/Icons/play.png");
            }
        }

        private void StartClient()
        {
            // Relies on AlmachimPath being the client's folder; the world file to load comes from
            // the edited neocron.ini.
            StartApplication(Path.Combine(_settings.AlmachimPath,"neocronclient.exe"), "-TestNeocronNow");
        }
    }
}
