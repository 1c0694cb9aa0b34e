// Stand-in for the host program's communication manager: a strip of ribbon buttons, a window for
// each pane, file reads from the working folder (the game's data folder), a console log and a
// status bar.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using NeocronSuite.Contracts.Logging;
using NeocronSuite.Contracts.Messages;
using NeocronSuite.Contracts.PluginEnums;
using NeocronSuite.Contracts.Services;
using NeocronSuite.Contracts.ViewModels;
using NeocronSuite.Core.Messages;

namespace NeocronSuite.Host
{
    public class HostCommunicationManager : IHostCommunicationManager, IStatusUpdateService
    {
        private readonly Window _window;
        private readonly WrapPanel _ribbon = new WrapPanel();
        private readonly StatusBar _statusBar = new StatusBar();
        private readonly TextBlock _status = new TextBlock { Text = "Ready." };
        private readonly ProgressBar _busy = new ProgressBar { Width = 80, Height = 12, IsIndeterminate = true, Visibility = Visibility.Hidden };
        private readonly Brush _defaultStatusBackground;

        /// <summary>
        /// The main window's area between the ribbon and the status bar.
        /// </summary>
        public StackPanel Body { get; } = new StackPanel { Margin = new Thickness(6) };

        public HostCommunicationManager(Window window)
        {
            _window = window;
            _statusBar.Items.Add(_busy);
            _statusBar.Items.Add(_status);
            _defaultStatusBackground = _statusBar.Background;
            var layout = new DockPanel();
            DockPanel.SetDock(_ribbon, Dock.Top);
            DockPanel.SetDock(_statusBar, Dock.Bottom);
            layout.Children.Add(_ribbon);
            layout.Children.Add(_statusBar);
            layout.Children.Add(Body);
            window.Content = layout;
        }

        public DockManagerPaneViewModel CreateView(string title, FrameworkElement view, ImageSource icon, string group, bool isVisible)
        {
            var paneWindow = new Window { Title = title, Content = view, Icon = icon, Width = 600, Height = 450 };
            var pane = new DockManagerPaneViewModel();
            pane.PropertyChanged += (sender, e) =>
            {
                if (pane.IsVisible)
                {
                    paneWindow.Show();
                }
                else
                {
                    paneWindow.Hide();
                }
            };
            // Closing a pane hides it, so that it can be shown again.
            paneWindow.Closing += (sender, e) =>
            {
                e.Cancel = true;
                pane.IsVisible = false;
            };
            pane.IsVisible = isVisible;
            return pane;
        }

        public object GeneralTab()
        {
            return _ribbon;
        }

        public RibbonButtonViewModel CreateRibbonButton(object tab, string label, ImageSource icon, Action<object> onClick, int order)
        {
            var buttonViewModel = new RibbonButtonViewModel { Icon = icon };
            var image = new Image { Width = 32, Height = 32 };
            image.SetBinding(Image.SourceProperty, new Binding("Icon") { Source = buttonViewModel });
            var content = new StackPanel();
            content.Children.Add(image);
            content.Children.Add(new TextBlock { Text = label });
            var button = new Button { Content = content, Margin = new Thickness(2) };
            button.Click += (sender, e) => onClick(buttonViewModel);
            ((Panel)tab).Children.Add(button);
            return buttonViewModel;
        }

        /// <summary>
        /// Answers a file read with the bytes of the file, relative to the working folder; Data
        /// stays null when there is no such file.
        /// </summary>
        public void RequestAction(INeocronSuitePluginMessage message)
        {
            var fileMessage = message as FileIoMessage;
            if (fileMessage != null && fileMessage.Action == IoActionType.Read && File.Exists(fileMessage.FileName))
            {
                fileMessage.Data = File.ReadAllBytes(fileMessage.FileName);
            }
        }

        public void Log(string text, LogLevel level)
        {
            Console.WriteLine($"[{level}] {text}");
        }

        public void SetStatusColor(System.Drawing.Color color)
        {
            OnUiThread(() => _statusBar.Background = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B)));
        }

        public void ResetStatusColor()
        {
            OnUiThread(() => _statusBar.Background = _defaultStatusBackground);
        }

        public void SetIsBusy(bool isBusy)
        {
            OnUiThread(() => _busy.Visibility = isBusy ? Visibility.Visible : Visibility.Hidden);
        }

        public void SetStatus(string status)
        {
            OnUiThread(() => _status.Text = status);
        }

        public void ShowMessage(string text, bool log)
        {
            SetStatus(text);
            if (log)
            {
                Log(text, LogLevel.Debug);
            }
        }

        private void OnUiThread(Action action)
        {
            _window.Dispatcher.InvokeAsync(action);
        }
    }
}
