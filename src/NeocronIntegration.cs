/*
 * Adds a plugin to the host that opens a settings pane, starts client maps and shows diagnostics
 * for a running client. The constructor sets the plugin's name, version and icon. `Start` then
 * creates the settings pane, which starts hidden, and two ribbon buttons: one toggles the pane,
 * and the other asks the host to read a fixed BSP file and hands its bytes to the settings view
 * model. `CommunicationManager` must be set before `Start`, because `Start` uses it right away.
 * Host messages go to the settings view model, and `CanHandleMessage` offers actions for content
 * whose type ends in .bsp, .3dt or .map.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NeocronSuite.Contracts;
using NeocronSuite.Contracts.Messages;
using NeocronSuite.Contracts.PluginEnums;
using NeocronSuite.Contracts.Services;
using NeocronSuite.Contracts.ViewModels;
using NeocronSuite.Core;
using NeocronSuite.Core.Messages;
using NeocronSuite.Plugins.NeocronIntegration.View;
using NeocronSuite.Plugins.NeocronIntegration.ViewModel;
using uneX.Hurricane.Plugins;
using uneX.Hurricane.Xaml;
using Point = System.Windows.Point;
using System.Windows.Threading;


namespace NeocronSuite.Plugins.NeocronIntegration
{
    public class NeocronIntegration : INeocronSuitePlugin
    {
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public Version Version { get; private set; }
        public ImageSource Icon { get; private set; }

        public IHostCommunicationManager CommunicationManager { get; set; }
        public bool SupressStandardUiCreation { get; set; }

        private DockManagerPaneViewModel _paneViewModel;
        private SettingsViewModel _settingsViewModel;

        public NeocronIntegration()
        {
            Name = "Neocron Integration Service";
            DisplayName = "Neocron Integration Service";
            Version = GetType().Assembly.GetName().Version;
            Icon = ImageSourceHelper.GetResourceImage("/Assets/Icons/icon_40.png");
            SupressStandardUiCreation = true;
        }

        public void Start()
        {
            var settingsView = new SettingsView();
            // `CreateView` returns the pane's view model, and the settings view model below needs
            // it, so this call has to come first.
            _paneViewModel = CommunicationManager.CreateView("Neocron Integration Settings", settingsView, Icon, string.Empty, true);


            // The settings view model gets both the plugin and the pane, and then becomes the
            // binding source of the view that was registered above.
            _settingsViewModel = new SettingsViewModel(this,_paneViewModel);
            settingsView.DataContext = _settingsViewModel;

            // The pane starts hidden, so the first click on the ribbon button below shows it.
            _paneViewModel.IsVisible = false;


            CommunicationManager.CreateRibbonButton(
              CommunicationManager.GeneralTab(),
              "Neocron Integration",
               ImageSourceHelper.GetResourceImage("/Assets/Icons/settings.png"),
              (x) =>
              {
                  _paneViewModel.IsVisible = !_paneViewModel.IsVisible;
              }, 0);

            // The returned button view model is stored on the settings view model, so that view
            // model holds this ribbon button.
            _settingsViewModel.StartButtonViewModel = CommunicationManager.CreateRibbonButton(
              CommunicationManager.GeneralTab(),
              "Start Development-Client",
               ImageSourceHelper.GetResourceImage("/Assets/Icons/play.png"),
              (x) =>
              {
                  var msg = new FileIoMessage
                  {
                      Type = PluginMessageType.FileIo,
                      FileName = "worlds/plaza/plaza_p1.bsp",
                      Action = IoActionType.Read
                  };

                  // `Data` is read straight after the call, so the read's bytes are expected back
                  // in the same message object; null or empty `Data` makes the click do nothing.
                  CommunicationManager.RequestAction(msg);
                  if (msg.Data != null && msg.Data.Length > 0)
                  {
                      _settingsViewModel.OpenBsp(msg.Data, null);
                  }
              }, 0);
        }



        
        public void Stop()
        {

        }

        public void Show()
        {

        }

        public void Hide()
        {

        }
        public void HandlePluginMessage(INeocronSuitePluginMessage pluginMessage)
        {
            // Before `Start` has run, `_settingsViewModel` is null and the message is dropped.
            _settingsViewModel?.ProcessMessage(pluginMessage);
        }
        public CanHandleRequestResult CanHandleMessage(INeocronSuitePluginMessage pluginMessage)
        {
            // Only `FileContent` messages are checked, and every other type falls through to the
            // null result.
            switch (pluginMessage.Type)
            {
                case PluginMessageType.FileContent:
                    {
                        // The cast assumes that every `FileContent` message is a
                        // `HandleContentMessage`. The content type is lowercased before the suffix
                        // test, so "Plaza.BSP" matches ".bsp" and gets the BSP action.
                        var typedMessage = (HandleContentMessage)pluginMessage;
                      
                        if (typedMessage.ContentType.ToLower().EndsWith(".bsp"))
                        {
                            return new CanHandleRequestResult(actionDescription: "Open BSP in Almachim...");
                        }
                        else if (typedMessage.ContentType.ToLower().EndsWith(".3dt"))
                        {
                            return new CanHandleRequestResult(actionDescription: "Compile map...");
                        }
                        else if (typedMessage.ContentType.ToLower().EndsWith(".map"))
                        {
                            return new CanHandleRequestResult(actionDescription: "Compile map...");
                        }
                    }
                    break;

            }

            // Null tells the host that this plugin offers no action for the message.
            return null;
        }

        public void SaveNow()
        {
        }

        public void ShowDiagnostics(Process process)
        {
            try
            {
                // The view is built on the UI thread at Background priority, because WPF controls
                // belong to the thread that creates them. Putting the process id in the title
                // gives each client its own pane, and a null process makes no pane.
                Statics.ExecuteInUiThread(() =>
                {
                    if (process != null)
                    {
                        var view = new NeocronDiagnostics();
                        var model = new NeocronDiagnosticsViewModel(process);
                        view.DataContext = model;
                        CommunicationManager.CreateView("Neocron Diagnostics PID - " + process.Id, view, Icon, "Neocron Diagnostics", true);
                    }
                }, DispatcherPriority.Background);
            }
            catch (Exception)
            {

            }
        }
    }
}
