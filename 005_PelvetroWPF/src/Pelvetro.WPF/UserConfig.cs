/*
 * Holds the two strings stored in the user's JSON configuration file, the XML configuration and
 * the screen layout; GetDefaultScreenConfigFile seeds the layout from the default file when it
 * exists.
 */
using Newtonsoft.Json;
using Pelvetro.Engine;
using System.IO;

namespace Pelvetro.WPF
{
    public class UserConfig
    {
        [JsonProperty("symConfig")]
        public string SymConfig = String.Empty;

        [JsonProperty("screenConfig")]
        public string ScreenConfig = String.Empty;

        public void GetDefaultScreenConfigFile()
        {
            var defScreenConfig = NameManager.DefaultScreenConfigFile;
            if (File.Exists(defScreenConfig))
            {
                ScreenConfig = File.ReadAllText(defScreenConfig);
            }
        }
    }
}
