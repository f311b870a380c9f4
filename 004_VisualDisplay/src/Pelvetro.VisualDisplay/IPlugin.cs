using System.Collections.Generic;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// State of a plugin after it was initialized.
    /// </summary>
    public enum PluginStatus
    {
        None,
        Ok,
        Fail
    }

    /// <summary>
    /// What an external plugin assembly implements: the program finds the type in the loaded assembly,
    /// hands it its configuration, initializes it and shuts it down when the program exits.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }
        string Namespace { get; }
        PluginStatus Status { get; }
        string ErrorMessage { get; }

        void Initialize();
        void Shutdown();

        IEnumerable<PluginConfigurationItem> GetConfigurationItems();
        void SetConfigurationItems(IEnumerable<PluginConfigurationItem> configurationItems);
    }

    /// <summary>
    /// A loaded (or failed) plugin with the file it came from and its version.
    /// </summary>
    public class PluginContainer
    {
        public string VersionInfo { get; }
        public string PluginFileName { get; }
        public IPlugin Plugin { get; }

        public PluginContainer(string versionInfo, string pluginFileName, IPlugin plugin)
        {
            VersionInfo = versionInfo;
            PluginFileName = pluginFileName;
            Plugin = plugin;
        }
    }
}
