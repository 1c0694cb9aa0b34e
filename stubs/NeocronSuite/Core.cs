// Stand-in for the host program's core library (NeocronSuite.Core.*): only the members that the
// plug-in calls, written from its callers.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using NeocronSuite.Contracts.Logging;
using NeocronSuite.Contracts.Messages;
using NeocronSuite.Contracts.PluginEnums;
using NeocronSuite.Contracts.Services;
using NeocronSuite.Core.EventArgs;

namespace NeocronSuite.Core
{
    /// <summary>
    /// What the host shares with every plug-in.
    /// </summary>
    public static class Statics
    {
        /// <summary>
        /// Set by the host before it starts the plug-ins.
        /// </summary>
        public static IHostCommunicationManager HostCommunicationManager { get; set; }

        /// <summary>
        /// Queues the action on the application's dispatcher at the given priority.
        /// </summary>
        public static void ExecuteInUiThread(Action action, DispatcherPriority priority)
        {
            Application.Current.Dispatcher.InvokeAsync(action, priority);
        }
    }
}

namespace NeocronSuite.Core.Messages
{
    /// <summary>
    /// Asks the host for a file of the game's data; the host fills Data on Read.
    /// </summary>
    public class FileIoMessage : INeocronSuitePluginMessage
    {
        public PluginMessageType Type { get; set; }
        public string FileName { get; set; }
        public IoActionType Action { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Content offered to or handed to a plug-in. ContentType is the content's file name, and
    /// FileContextMessage the request that read the content.
    /// </summary>
    public class HandleContentMessage : INeocronSuitePluginMessage
    {
        public PluginMessageType Type { get; set; }
        public string ContentType { get; set; }
        public byte[] Content { get; set; }
        public FileIoMessage FileContextMessage { get; set; }
        public PluginMessageTypeState State { get; set; }
    }
}

namespace NeocronSuite.Core.EventArgs
{
    public class AppClosingEventArgs : System.EventArgs
    {
    }

    public class LoginHasChangedEventArgs : System.EventArgs
    {
    }

    public class SessionVerifiationEventArgs : System.EventArgs
    {
    }
}

namespace NeocronSuite.Core.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged through Notify.
    /// </summary>
    public class ViewModel<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A view model that the host's events reach and that works through the host.
    /// </summary>
    public abstract class ManagedViewModel<T> : ViewModel<T>
    {
        protected abstract void ApplicationIsClosing(AppClosingEventArgs appClosingEventArgs);

        protected abstract void LoginHasChanged(LoginHasChangedEventArgs loginHasChangedEventArgs);

        protected abstract void HasVerifiedSession(SessionVerifiationEventArgs sessionVerifiationEvent);

        protected void ExecuteInUiThread(Action action, DispatcherPriority priority)
        {
            Statics.ExecuteInUiThread(action, priority);
        }

        protected void RequestAction(INeocronSuitePluginMessage message)
        {
            Statics.HostCommunicationManager.RequestAction(message);
        }

        protected void Log(string text, LogLevel level)
        {
            Statics.HostCommunicationManager.Log(text, level);
        }

        /// <summary>
        /// Sets the host busy with the status text and runs the work on a worker thread, then
        /// onCompleted if given; with resetBusy the host is then set not busy and "Ready.".
        /// </summary>
        protected void DoBusyAction(Action work, Action onCompleted, string statusText, bool resetBusy = true)
        {
            var host = Statics.HostCommunicationManager;
            host.SetIsBusy(true);
            host.SetStatus(statusText);
            Task.Run(() =>
            {
                try
                {
                    work();
                    onCompleted?.Invoke();
                }
                finally
                {
                    if (resetBusy)
                    {
                        host.SetIsBusy(false);
                        host.SetStatus("Ready.");
                    }
                }
            });
        }
    }
}

namespace NeocronSuite.Core.Helpers
{
    /// <summary>
    /// Stores settings objects as XML, one file per type, in the user's application-data folder.
    /// </summary>
    public static class SettingsManager
    {
        public static T GetSettings<T>() where T : new()
        {
            var file = GetFileName(typeof(T));
            if (!File.Exists(file))
            {
                return new T();
            }
            using (var stream = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void SaveSettings<T>(T settings)
        {
            var file = GetFileName(typeof(T));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, settings);
            }
        }

        private static string GetFileName(Type type)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "NeocronSuite", type.FullName + ".xml");
        }
    }
}
