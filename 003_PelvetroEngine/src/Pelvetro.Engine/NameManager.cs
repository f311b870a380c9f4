/*
 * Sets naming rules and file-system locations: it validates user-entered names and builds paths
 * under an application folder inside the user's Documents directory. The static constructor runs
 * on first use of the type and creates the main folder and its documents, screen configuration and
 * export subfolders. Any member access can therefore create directories. The log and cached-file
 * paths are derived the same way but are not created here. Validation goes through one general
 * check, and a stricter letter-first check is added for math names.
 */
using System;
using System.Linq;
using System.IO;

namespace Pelvetro.Engine
{
    public static class NameManager
    {
        /// <summary>
        /// Upper bound applied by ValidNonMathName, which every ValidName path runs.
        /// </summary>
        public const int MaxNameLen = 60;
        public const string FileExtension = "equ";
        public const char QuoteChar = '"';
        public const string VersionAttr = "Version";
        public const string LocalVersion = "(local)";
        /// <summary>
        /// Extra characters allowed after the first one; the folder-style set also allows spaces.
        /// </summary>
        public static readonly char[] ValidNameChar = new char[] { '_', '-' };
        public static readonly char[] ValidFolderNameChar = new char[] { '_', '-', ' ' };

        public const string TypeInferencerLog = "TypeInferencerLog";
        public const string BuildLog = "BuildLog";
        public const string RenderLog = "RenderLog";
        private const string BuildLogFileName = "BuildLog.csv";
        private const string RenderLogFileName = "RenderLog.csv";
        private const string TypeInferenceLogFileName = "TypeInfLog.csv";
        private const string PerformanceLogFileName = "PerformanceLog.txt";
        private const string logDirectory = "LogFiles";
        private const string cachedOnlineFilesDirectory = "CachedOnlineFiles";
        private const string exportDirectory = "Export";
        private const string documentsDirectory = "Documents";
        private const string screenConfigDirectory = "ScreenConfigurations";

        public const string BaseUrl = "http://publisher.example/";
        public const string LocationUrl = $"{BaseUrl}Locations/Published/";
        public const string LibraryUrl = $"{LocationUrl}Libraries";
        public const string DocumentUrl = $"{LocationUrl}Documents";

        static readonly string appName = "Sym";
        /// <summary>
        /// Resolved once during type initialization. The directory properties below recombine their
        /// paths on every access.
        /// </summary>
        static readonly string myDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public static string SymDirectory => Path.Combine(myDocumentsDirectory, appName);
        public static string SymDocumentsDirectory => Path.Combine(SymDirectory, documentsDirectory);
        public static string SymScreenConfigDirectory => Path.Combine(SymDirectory, screenConfigDirectory);
        public static string ExportDirectory => Path.Combine(SymDirectory, exportDirectory);
        public static string CachedLibraryDirectory => Path.Combine(SymDirectory, cachedOnlineFilesDirectory);

        static NameManager()
        {
            VerifyDirectoryExists(SymDirectory);
            VerifyDirectoryExists(SymDocumentsDirectory);
            VerifyDirectoryExists(SymScreenConfigDirectory);
            VerifyDirectoryExists(ExportDirectory);
        }

        public static string DefaultScreenConfigFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultScreen.config");

        /// <summary>
        /// Creates the folder only when it is missing. Directory.CreateDirectory also creates any
        /// missing parent folders.
        /// </summary>
        public static void VerifyDirectoryExists(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        public static IErrorMessage ValidName(string name)
        {
            return ValidName(name, MemberType.ModuleItem);
        }

        /// <summary>
        /// Folders and document, unit-test, plugin and object modules use the looser folder rules,
        /// which allow spaces and a digit first. Every other member type, including the ModuleItem
        /// default used by the overload above, uses the math-name rules.
        /// </summary>
        public static IErrorMessage ValidName(string name, MemberType objectType)
        {
            switch(objectType)
            {
                case MemberType.Folder:
                case MemberType.DocumentModule:
                case MemberType.UnitTest:
                case MemberType.Plugin:
                case MemberType.ObjectModule:
                    return ValidNonMathName(name, ValidFolderNameChar);
                default:
                    return ValidMathName(name, ValidNameChar);
            }
        }

        /// <summary>
        /// Returns null for a valid name and otherwise reports the first problem found, in this
        /// order: null or empty, longer than 60 characters, a bad first character, then the first
        /// disallowed later character. char.IsLetterOrDigit accepts any Unicode letter or digit, so
        /// "9 a" passes with the folder character set.
        /// </summary>
        private static IErrorMessage ValidNonMathName(string objectName, char[] validNameChars)
        {
            IErrorMessage result = null;
            if (objectName == null || objectName.Length == 0)
            {
                result = new ErrorMessage("The name can't be empty");
            }
            else if (objectName.Length > MaxNameLen)
            {
                result = new ErrorMessage($"The name can't be greater than {MaxNameLen} characters");
            }
            else if (!char.IsLetterOrDigit(objectName[0]))
            {
                result = new ErrorMessage("The first character in the name must be a letter or digit (a - z, A - Z, 0 - 9)");
            }
            else
            {
                for (int i = 1; i <= objectName.Length - 1; i++)
                {
                    if (!char.IsLetterOrDigit(objectName[i]) && !validNameChars.Contains(objectName[i]))
                    {
                        result = new ErrorMessage($"The character '{objectName[i]}' isn't valid in this name");
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the general check first and then also requires a letter first: "9x" passes the
        /// general check but is rejected here, while "x-9" passes both.
        /// </summary>
        private static IErrorMessage ValidMathName(string objectName, char[] validNameChars)
        {
            var result = ValidNonMathName(objectName, validNameChars);
            if(result != null)
            {
                return result;
            }
            if (!char.IsLetter(objectName[0]))
            {
                result = new ErrorMessage("The first character in the name must be a letter (a - z, A - Z)");
            }
            return result;
        }

        /// <summary>
        /// Not one of the folders the static constructor creates, so the log files below may point
        /// into a folder that does not exist yet.
        /// </summary>
        public static string LogFileDirectory => Path.Combine(SymDirectory, logDirectory);

        public static string BuildLogFile => Path.Combine(LogFileDirectory, BuildLogFileName);

        public static string RenderLogFile => Path.Combine(LogFileDirectory, RenderLogFileName);

        public static string TypeInferenceLogFile => Path.Combine(LogFileDirectory, TypeInferenceLogFileName);

        public static string PerformanceLogFile => Path.Combine(LogFileDirectory, PerformanceLogFileName);
    }
}
