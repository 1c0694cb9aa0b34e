using System.Windows.Controls;

namespace NeocronSuite.Plugins.NeocronIntegration.View
{
    /// <summary>
    /// A diagnostics pane for one running tool; its DataContext is a NeocronDiagnosticsViewModel.
    /// </summary>
    public partial class NeocronDiagnostics : UserControl
    {
        public NeocronDiagnostics()
        {
            InitializeComponent();
        }
    }
}
