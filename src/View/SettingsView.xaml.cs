using System.Windows.Controls;

namespace NeocronSuite.Plugins.NeocronIntegration.View
{
    /// <summary>
    /// The settings pane; its DataContext is a SettingsViewModel.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
