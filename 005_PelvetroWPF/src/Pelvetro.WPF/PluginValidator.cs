/*
 * Loads plugin assemblies and instantiates their first concrete IPlugin type without asking the
 * user, configuring or initializing them, and caches the instance or null per file name. Every
 * failure is swallowed and yields null. UnloadAssemblies releases everything loaded through the
 * single AssemblyLoader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Pelvetro.WPF
{
    public class PluginValidator
    {
        private readonly AssemblyLoader assemblyLoader = new();

        private readonly Dictionary<string, IPlugin?> plugins = new();

        private Assembly? LoadAssembly(string pluginFullFileName)
        {
            Assembly? pluginAssembly = null;

            try
            {
                // Any failure, including a null result from the loader, lands in the empty catch
                // and leaves the assembly null. Loader error messages are not checked here.
                pluginAssembly = assemblyLoader.LoadAssembly(pluginFullFileName).Assembly;
            }
            catch { }

            return pluginAssembly;
        }

        public void UnloadAssemblies()
        {
            try
            {
                assemblyLoader.Unload();
            }
            catch { }
        }

        public IPlugin? GetPlugin(string fileName)
        {
            if (plugins.TryGetValue(fileName, out var plugin))
            {
                return plugin;
            }

            var pluginAssembly = LoadAssembly(fileName);

            Type? type = null;

            try
            {
                type = pluginAssembly?.GetTypes().FirstOrDefault(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface);
            }
            catch (ReflectionTypeLoadException) { }

            if (type != null)
            {
                try
                {
                    if (Activator.CreateInstance(type) is IPlugin pl)
                    {
                        plugins.Add(fileName, pl);
                        return pl;
                    }
                }
                catch { }
            }

            // Failures are cached as null, so later calls for the same file return null without
            // retrying.
            plugins.Add(fileName, null);
            return null;
        }
    }
}
