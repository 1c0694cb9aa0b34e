/*
 * Holds the plugin's saved paths, compile switches and default lighting color, loaded and written
 * through SettingsManager by SettingsViewModel.
 */
namespace NeocronSuite.Plugins.NeocronIntegration.Settings
{
    public class NeocronIntegrationSettings
    {
        public string AlmachimPath { get; set; }
        public string GenesisEditPath { get; set; }
        public string ActorViewerPath { get; set; }
        public string CliCompiler { get; set; }
        public bool IsRetailCompileEnabled { get; set; }
        public bool IsNconEnabled { get; set; }
        public string TextureLibraryPath { get; set; }
        public string HeadersPath { get; set; }
        /// <summary>
        /// Stored as "R;G;B" byte values, e.g. "25;25;25".
        /// </summary>
        public string DefaultLightingColor { get; set; }
    }
}
