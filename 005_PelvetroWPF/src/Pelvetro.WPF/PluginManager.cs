/*
 * Loads plugin assemblies on demand, one per file name, and caches every outcome. As a result,
 * each file is confirmed, loaded and initialized at most once unless its entry is removed.
 * GetPlugin asks the user on the UI thread, loads through AssemblyLoader and instantiates the
 * first concrete IPlugin type. It then applies stored configuration and calls Initialize,
 * reporting failures to the data provider's error list instead of throwing. A failed load still
 * gets a container, with a null plugin. UpdateConfiguration stores new settings and forces a
 * reload, and a process-exit handler shuts the plugins down and unloads their assemblies.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Pelvetro.WPF
{
    public class PluginManager : IPluginManager
    {
        private readonly IDataProvider dataProvider;
        /// <summary>
        /// One loader is shared by all plugins, so OnProcessExit can unload every assembly with a
        /// single call.
        /// </summary>
        private readonly AssemblyLoader assemblyLoader = new();
        /// <summary>
        /// Keyed by the file name passed to GetPlugin. Failed loads are cached too, so the same
        /// file does not prompt or load again.
        /// </summary>
        private readonly Dictionary<string, PluginContainer?> plugins = new();

        public IEnumerable<IPlugin?> Plugins => plugins.Values.Select(item => item.Plugin);

        public PluginManager(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
            // OnProcessExit calls Shutdown on each cached plugin before unloading the shared
            // loader.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        }

        public PluginContainer? GetPlugin(string fileName)
        {
            // A cached entry is returned even when its plugin is null, so a refused or failed file
            // stays failed until its entry is removed, as UpdateConfiguration does.
            if (plugins.TryGetValue(fileName, out PluginContainer? plugin))
            {
                return plugin;
            }

            bool canLoad = false;
            // The dialog must run on the dispatcher thread. Invoke blocks the calling thread until
            // the user answers, so GetPlugin may be called from a background thread.
            Application.Current.Dispatcher.Invoke(() => { canLoad = ConfirmLoad(fileName); });

            Assembly? pluginAssembly = null;
            if (canLoad)
            {
                pluginAssembly = LoadAssembly(fileName);
            }

            PluginContainer? pluginContainer = null;
            string versionInfo = string.Empty;

            if (pluginAssembly != null)
            {
                Type? type = null;
                try
                {
                    // Picks the first non-interface type assignable to IPlugin. GetTypes throws
                    // when some types can't be loaded; that is logged and leaves type null, which
                    // falls through to the empty container.
                    type = pluginAssembly!.GetTypes().FirstOrDefault(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Exception reading types from {0}: {1}", fileName, ex.Message);
                    dataProvider.AddErrorToErrorList(new ErrorMessage(message));
                }

                if (type != null)
                {
                    try
                    {
                        if (Activator.CreateInstance(type) is IPlugin pl)
                        {
                            try
                            {
                                // The container is only built after this line succeeds. An
                                // exception here leaves pluginContainer null, and that null is
                                // what gets cached and returned.
                                versionInfo = pluginAssembly!.GetName().Version.ToString();

                                pluginContainer = new PluginContainer(versionInfo, fileName, pl);
                                //Get any setting
                                var configuration = GetConfiguration(pluginContainer);

                                // Items are applied only when there is at least one, and before
                                // Initialize, so the plugin starts with its stored settings.
                                if (configuration.Any())
                                {
                                    pl.SetConfigurationItems(configuration);
                                }

                                pl.Initialize();
                                // A Fail status is reported only when the plugin supplied a
                                // message. The plugin is still cached and returned either way.
                                if (pl.Status == PluginStatus.Fail && pl.ErrorMessage.Length > 0)
                                {
                                    string message = string.Format("Error initializing {0} from {1}: {2}", pl.Namespace + "." + pl.Name, fileName, pl.ErrorMessage);
                                    dataProvider.AddErrorToErrorList(new ErrorMessage(message));
                                }
                            }
                            catch (Exception ex)
                            {
                                string message = string.Format("Exception initializing {0} from {1}: {2}", pl.Namespace + "." + pl.Name, fileName, ex.Message);
                                dataProvider.AddErrorToErrorList(new ErrorMessage(message));
                            }
                            // Reached even after an initialization exception, so a plugin whose
                            // initialization threw stays in the cache with its instance attached.
                            plugins.Add(fileName, pluginContainer);
                            return pluginContainer;
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("Exception creating instance of {0} from {1}: {2}", type, fileName, ex.Message);
                        dataProvider.AddErrorToErrorList(new ErrorMessage(message));
                    }
                }
            }

            // Every path that produced no plugin instance ends here: refused confirmation, load
            // errors, no matching type, or a failed or non-plugin construction. versionInfo is
            // still empty in these cases.
            pluginContainer = new PluginContainer(versionInfo, fileName, null);
            plugins.Add(fileName, pluginContainer);
            return pluginContainer;
        }

        private IEnumerable<PluginConfigurationItem> GetConfiguration(PluginContainer plugin)
        {
            // Settings held in the current document take precedence; the application-wide store is
            // consulted only when the document has no set for this plugin.
            var configurationSet = dataProvider.Doc.Settings.GetPluginConfigurationData(plugin);
            if (configurationSet != null)
            {
                foreach (var item in configurationSet.Items)
                {
                    yield return item;
                }
            }
            else
            {
                configurationSet = UICommon.Configuration.PluginConfigurationData.GetConfigurationData(plugin);
                if (configurationSet != null)
                {
                    foreach (var item in configurationSet.Items)
                    {
                        yield return item;
                    }
                }
            }
        }

        private static bool ConfirmLoad(string pluginFullFileName)
        {
            string message = string.Format("Sym is going to load an external DLL: \n    {0}\nthis could pose a security risk. Please ensure that you trust the source before proceeding.", pluginFullFileName);

            var content = new ConfirmationMessageContent(null, "Security Warning", message, pluginFullFileName);

            //If it doesn't show the message it will load the assembly safely
            if (content.DontShow)
            {
                return true;
            }

            var messageView = new ConfirmationMessage
            {
                DataContext = content.ViewModel
            };

            // ShowDialog returns a nullable bool, and both false and null count as refusal.
            if (messageView.ShowDialog() == true)
            {
                return true;
            }

            return false;

        }

        private Assembly? LoadAssembly(string pluginFullFileName)
        {
            Assembly? pluginAssembly = null;

            try
            {
                // the load was confirmed on the UI thread (ConfirmLoad)
                SymAssemblyLoadContent? asmLoadContent = assemblyLoader.LoadAssembly(pluginFullFileName);

                if (asmLoadContent != null)
                {
                    // The assembly is used only when the loader reported no errors. Otherwise each
                    // message is logged and null is returned.
                    if (asmLoadContent.ErrorMessages.Count == 0)
                    {
                        pluginAssembly = asmLoadContent.Assembly;
                    }
                    else
                    {
                        foreach (var error in asmLoadContent.ErrorMessages)
                        {
                            dataProvider.AddErrorToErrorList(new ErrorMessage(error));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                dataProvider.AddErrorToErrorList(new ErrorMessage(string.Format("Exception loading assembly {0}: {1}", pluginFullFileName, ex.Message)));
            }
            return pluginAssembly;
        }

        private void OnProcessExit(object? sender, EventArgs e)
        {
            // The catch keeps exit handling from throwing. An exception from one plugin's Shutdown
            // skips the remaining plugins and the unload.
            try
            {
                foreach (var plugin in plugins.Values)
                {
                    plugin?.Plugin?.Shutdown();
                }

                assemblyLoader.Unload();
            }
            catch { }
        }

        public void UpdateConfiguration(PluginContainer selectedPlugin, IEnumerable<PluginConfigurationItem> configurationItems)
        {
            // Because GetConfiguration reads document settings first, the items stored here reach
            // the plugin only when the current document holds no configuration set for it.
            UICommon.Configuration.PluginConfigurationData.SetConfigurationData(selectedPlugin, configurationItems);
            //The plugin has to be reloaded with the new configuration set up
            this.plugins.Remove(selectedPlugin.PluginFileName);
            // With the cache entry gone, GetPlugin loads the file anew, showing the confirmation
            // dialog again unless it is suppressed.
            _ = GetPlugin(selectedPlugin.PluginFileName);
        }
    }
}
