// Stand-in for the host program: creates the plug-in, hands it the host and starts it, and offers
// each content file named on the command line as the host's file browser would.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NeocronSuite.Contracts;
using NeocronSuite.Contracts.Logging;
using NeocronSuite.Contracts.PluginEnums;
using NeocronSuite.Contracts.Services;
using NeocronSuite.Core;
using NeocronSuite.Core.Messages;
using uneX.Hurricane;

namespace NeocronSuite.Host
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var window = new Window { Title = "NeocronSuite (host stand-in)", Width = 640, Height = 420 };
            application.MainWindow = window;

            var host = new HostCommunicationManager(window);
            Statics.HostCommunicationManager = host;
            IoC.Register<IStatusUpdateService>(host);

            var plugin = new Plugins.NeocronIntegration.NeocronIntegration { CommunicationManager = host };
            plugin.Start();

            var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            header.Children.Add(new Image { Source = plugin.Icon, Width = 40, Height = 40 });
            header.Children.Add(new TextBlock { Text = $"{plugin.DisplayName} {plugin.Version}", VerticalAlignment = VerticalAlignment.Center });
            host.Body.Children.Add(header);
            foreach (var path in args)
            {
                AddContentButton(host, plugin, path);
            }

            application.Run(window);
        }

        /// <summary>
        /// Reads the content file, asks the plug-in what it offers for it and adds a button that
        /// hands the content to the plug-in.
        /// </summary>
        private static void AddContentButton(HostCommunicationManager host, INeocronSuitePlugin plugin, string path)
        {
            var fileMessage = new FileIoMessage { Type = PluginMessageType.FileIo, FileName = path, Action = IoActionType.Read };
            host.RequestAction(fileMessage);
            if (fileMessage.Data == null)
            {
                host.Log($"No such content file: {path}", LogLevel.Debug);
                return;
            }
            var name = Path.GetFileName(path);
            var offer = plugin.CanHandleMessage(new HandleContentMessage
            {
                Type = PluginMessageType.FileContent,
                ContentType = name,
                Content = fileMessage.Data,
                FileContextMessage = fileMessage
            });
            var button = new Button { Content = offer?.ActionDescription ?? "Open " + name, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Left };
            button.Click += (sender, e) =>
            {
                var message = new HandleContentMessage
                {
                    Type = PluginMessageType.HandleContent,
                    ContentType = name,
                    Content = fileMessage.Data,
                    FileContextMessage = fileMessage
                };
                plugin.HandlePluginMessage(message);
                if (message.State != PluginMessageTypeState.Handled)
                {
                    host.SetStatus($"No plug-in handled '{name}'.");
                }
            };
            host.Body.Children.Add(button);
        }
    }
}
