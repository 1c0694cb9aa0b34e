// Stand-in for the host program's contracts library (NeocronSuite.Contracts.*): only the members
// that the plug-in calls, written from its callers.
using System;
using System.Windows;
using System.Windows.Media;
using NeocronSuite.Contracts.Logging;
using NeocronSuite.Contracts.Messages;
using NeocronSuite.Contracts.Services;
using NeocronSuite.Contracts.ViewModels;
using NeocronSuite.Core.ViewModels;
using uneX.Hurricane.Plugins;

namespace NeocronSuite.Contracts
{
    /// <summary>
    /// A plug-in that the host loads, hands a communication manager and starts.
    /// </summary>
    public interface INeocronSuitePlugin
    {
        string Name { get; }
        string DisplayName { get; }
        Version Version { get; }
        ImageSource Icon { get; }
        IHostCommunicationManager CommunicationManager { get; set; }
        bool SupressStandardUiCreation { get; set; }
        void Start();
        void Stop();
        void Show();
        void Hide();
        void HandlePluginMessage(INeocronSuitePluginMessage pluginMessage);
        CanHandleRequestResult CanHandleMessage(INeocronSuitePluginMessage pluginMessage);
        void SaveNow();
    }
}

namespace NeocronSuite.Contracts.Messages
{
    /// <summary>
    /// A message between the host and its plug-ins.
    /// </summary>
    public interface INeocronSuitePluginMessage
    {
        PluginEnums.PluginMessageType Type { get; set; }
    }
}

namespace NeocronSuite.Contracts.PluginEnums
{
    public enum PluginMessageType
    {
        FileIo,
        FileContent,
        HandleContent
    }

    public enum IoActionType
    {
        Read
    }

    public enum PluginMessageTypeState
    {
        NotHandled,
        Handled
    }
}

namespace NeocronSuite.Contracts.Logging
{
    public enum LogLevel
    {
        Debug
    }
}

namespace NeocronSuite.Contracts.Services
{
    /// <summary>
    /// What the host offers a plug-in: panes, ribbon buttons, file requests, the log and the status bar.
    /// </summary>
    public interface IHostCommunicationManager
    {
        DockManagerPaneViewModel CreateView(string title, FrameworkElement view, ImageSource icon, string group, bool isVisible);
        object GeneralTab();
        RibbonButtonViewModel CreateRibbonButton(object tab, string label, ImageSource icon, Action<object> onClick, int order);
        void RequestAction(INeocronSuitePluginMessage message);
        void Log(string text, LogLevel level);
        void SetStatusColor(System.Drawing.Color color);
        void ResetStatusColor();
        void SetIsBusy(bool isBusy);
        void SetStatus(string status);
    }

    /// <summary>
    /// Shows a message in the host's status bar.
    /// </summary>
    public interface IStatusUpdateService
    {
        /// <summary>
        /// Shows the text; with log set it is also written to the host's log.
        /// </summary>
        void ShowMessage(string text, bool log);
    }
}

namespace NeocronSuite.Contracts.ViewModels
{
    /// <summary>
    /// A pane that the host shows while IsVisible is true.
    /// </summary>
    public class DockManagerPaneViewModel : ViewModel<DockManagerPaneViewModel>
    {
        private bool _isVisible;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                Notify("IsVisible");
            }
        }
    }

    /// <summary>
    /// A ribbon button whose icon the host binds to.
    /// </summary>
    public class RibbonButtonViewModel : ViewModel<RibbonButtonViewModel>
    {
        private ImageSource _icon;

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                Notify("Icon");
            }
        }
    }
}
