/*
 * Keeps one process-wide UserConfig and moves it between memory and a JSON file under the user's
 * roaming application data folder. LoadConfig replaces the in-memory instance with the file's
 * contents, or, when there is no file, with a fresh config seeded from the default screen layout.
 * UpdateAndSaveConfig refreshes both string fields from the live form layout and
 * UICommon.Configuration before writing, so the saved file reflects current state.
 */
using Newtonsoft.Json;
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.IO;
using System.Xml.Linq;

namespace Pelvetro.WPF
{
    public static class ConfigurationManager
    {
        public static UserConfig UserConfig { get; private set; } = new UserConfig();

        private static string GetConfigFilePath()
        {
            var localUserPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Sysania\Sym");
            // CreateDirectory does nothing when the folder already exists, so loading and saving
            // can both call this without checking first.
            Directory.CreateDirectory(localUserPath);
            return Path.Combine(localUserPath, @"symConfig.json");
        }

        public static void LoadConfig()
        {
            var configPath = GetConfigFilePath();

            if (File.Exists(configPath))
            {
                var deserializedObj = JsonConvert.DeserializeObject<UserConfig>(File.ReadAllText(configPath));
                // A file that deserializes to null, such as one holding only the JSON literal
                // null, leaves the current instance in place.
                if (deserializedObj != null)
                {
                    UserConfig = deserializedObj;
                }
            }
            else
            {
                UserConfig nuConfig = new UserConfig();
                nuConfig.GetDefaultScreenConfigFile();
                UserConfig = nuConfig;
            }
        }

        public static void UpdateAndSaveConfig(IDataProvider dataProvider)
        {
            UserConfig.ScreenConfig = dataProvider.FormManager.GetScreenLayoutString();

            ConfigurationData.UpdateJumpList(true);

            XDocument doc = new XDocument();

            doc.Add(UICommon.Configuration.ToXml());

            UserConfig.SymConfig = doc.ToString();

            var configPath = GetConfigFilePath();

            string jsonString = JsonConvert.SerializeObject(UserConfig, Formatting.Indented);

            File.WriteAllText(configPath, jsonString);

         }
    }
}
