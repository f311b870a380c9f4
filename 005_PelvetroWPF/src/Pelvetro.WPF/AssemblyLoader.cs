using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Loads plugin assemblies into one collectible load context, which is unloaded when the plugins are shut down.
    /// Types the plugins share with the program resolve from the program's own assemblies.
    /// </summary>
    public class AssemblyLoader
    {
        private AssemblyLoadContext loadContext;

        public SymAssemblyLoadContent LoadAssembly(string fileName)
        {
            var result = new SymAssemblyLoadContent();
            // One context is created on first use and shared by every plugin until Unload.
            loadContext ??= new AssemblyLoadContext("Plugins", isCollectible: true);
            try
            {
                // LoadFromAssemblyPath needs an absolute path, so a relative name is resolved
                // against the current directory.
                result.Assembly = loadContext.LoadFromAssemblyPath(Path.GetFullPath(fileName));
            }
            catch (Exception ex) when (ex is IOException || ex is BadImageFormatException || ex is ArgumentException)
            {
                // Only IO, bad-image and argument errors become messages. Any other exception
                // propagates to the caller.
                result.ErrorMessages.Add(string.Format("Unable to load assembly {0}: {1}", fileName, ex.Message));
            }
            return result;
        }

        public void Unload()
        {
            // Unload only starts collection, and the assemblies go once nothing refers to them.
            // Clearing the field makes the next load create a fresh context.
            loadContext?.Unload();
            loadContext = null;
        }
    }

    /// <summary>
    /// The assembly a plugin file was loaded as, or the errors that stopped it loading.
    /// </summary>
    public class SymAssemblyLoadContent
    {
        public Assembly Assembly { get; set; }
        public List<string> ErrorMessages { get; } = new List<string>();
    }
}
