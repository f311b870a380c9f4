/*
 * Lists plugins, finds a plugin container by file name, and applies configuration items to a
 * selected plugin.
 */
using System.Collections.Generic;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    public interface IPluginManager
    {
        IEnumerable<IPlugin> Plugins { get; }
        PluginContainer GetPlugin(string fileName);
        void UpdateConfiguration(PluginContainer selectedPlugin, IEnumerable<PluginConfigurationItem> configurationItems);
    }
}
