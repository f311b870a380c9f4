/*
 * Holds naming rules and on-disk locations. The static constructor fills the allowed-character
 * sets and reads the user's personal folder. It then creates the application folder and its
 * Documents subfolder before any member is used. Every path property recomputes its path with
 * Path.Combine on each read. ValidName routes an item kind to one of two checks, which return null
 * on success or a single ErrorMessage for the first rule broken.
 */
using System.IO;
using System.Linq;

namespace Zenlavik.Engine
{
    public static class NameManager
    {
        /// <summary>
        /// Upper bound on name length, applied by ValidNonMathName to both kinds of name.
        /// </summary>
        public const int MaxNameLen = 60;

        public const string FileExtension = "equ";
        public const char QuoteChar = '\"';

        public const string VersionAttr = "Version";
        public const string LocalVersion = "(local)";

        /// <summary>
        /// Extra non-alphanumeric characters allowed after the first character. ValidFolderNameChar
        /// adds space to the name set.
        /// </summary>
        public static readonly char[] ValidNameChar;
        public static readonly char[] ValidFolderNameChar;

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

        // Online services
        public const string BaseUrl = "http://publisher.example/";
        public const string LocationUrl = BaseUrl + "Locations/Published/";
        public const string LibraryUrl = LocationUrl + "Libraries";
        public const string DocumentUrl = LocationUrl + "Documents";


        /// <summary>
        /// Both are set in the static constructor, and every folder path below derives from them.
        /// </summary>
        private static readonly string appName;
        private static readonly string myDocumentsDirectory;
        public static string SymDirectory
        {
            get { return Path.Combine(myDocumentsDirectory, appName); }
        }

        public static string SymDocumentsDirectory
        {
            get { return Path.Combine(SymDirectory, documentsDirectory); }
        }

        public static string ExportDirectory
        {
            get { return Path.Combine(SymDirectory, exportDirectory); }
        }

        public static string CachedLibraryDirectory
        {
            get { return Path.Combine(SymDirectory, cachedOnlineFilesDirectory); }
        }

        /// <summary>
        /// If creating either directory fails, the exception surfaces as a
        /// TypeInitializationException on first use of NameManager. Only these two folders are
        /// created here; the export, cache and log folders are not.
        /// </summary>
        static NameManager()
        {
            ValidNameChar = new char[] { '_', '-' };
            ValidFolderNameChar = new char[] { '_', '-', ' ' };

            appName = "Sym";
            myDocumentsDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            // Runs after the field assignments because SymDirectory combines appName and
            // myDocumentsDirectory.
            VerifyDirectoryExists(SymDirectory);
            VerifyDirectoryExists(SymDocumentsDirectory);
        }
        public static string DefaultScreenConfigFile
        {
            get
            {
                // Resolved against the application's base directory rather than the user folder.
                return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DefaultScreen.config");
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders. An existing folder is
        /// left untouched.
        /// </summary>
        public static void VerifyDirectoryExists(string dir)
        {
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        public static IErrorMessage ValidName(string name)
        {
            return ValidName(name, MemberType.ModuleItem);
        }

        /// <summary>
        /// Folders, both unit-test kinds and object modules use the folder rules, which also allow
        /// spaces. Every other kind uses the stricter math-name rules. Example: "my data" passes as
        /// a Folder but fails as a ModuleItem at the space.
        /// </summary>
        public static IErrorMessage ValidName(string name, MemberType objectType)
        {
            if (objectType == MemberType.Folder ||
                objectType == MemberType.FunctionUnitTest ||
                objectType == MemberType.RenderingUnitTest ||
                objectType == MemberType.ObjectModule)
                return ValidNonMathName(name, ValidFolderNameChar);

            return ValidMathName(name, ValidNameChar);
        }

        /// <summary>
        /// Checks run in order (empty, length, first character, remaining characters) and stop at
        /// the first failure, so only one message comes back. char.IsLetterOrDigit accepts any
        /// Unicode letter or digit, not only the ASCII ranges named in the messages.
        /// </summary>
        private static IErrorMessage ValidNonMathName(string objectName, char[] validNameChars)
        {
            IErrorMessage retValue = null;

            if (objectName == null || objectName.Length == 0)
                retValue = new ErrorMessage("The name can't be empty");
            else
            {
                if (objectName.Length > MaxNameLen)
                    retValue = new ErrorMessage(string.Format("The name can't be greater than {0} characters", MaxNameLen));
                else
                {
                    if (!char.IsLetterOrDigit(objectName[0]))
                        retValue = new ErrorMessage("The first character in the name must be a letter or digit (a - z, A - Z, 0 - 9)");
                    else
                    {
                        // Starts at 1 because the first character was checked above. The loop
                        // breaks on the first bad character, so the message names that one.
                        int i = 1;

                        while (i < objectName.Length)
                        {
                            if (!char.IsLetterOrDigit(objectName[i]) && !validNameChars.Contains(objectName[i]))
                            {
                                retValue = new ErrorMessage(string.Format("The character '{0}' isn't valid in this name", objectName[i]));
                                break;
                            }

                            i++;
                        }
                    }
                }
            }

            return retValue;
        }

        private static IErrorMessage ValidMathName(string objectName, char[] validNameChars)
        {
            // Runs the shared checks first. A null result guarantees a non-empty name, so
            // objectName[0] below is in range. Example: "2x" passes the shared checks but fails
            // here because it starts with a digit.
            IErrorMessage retValue = ValidNonMathName(objectName, validNameChars);

            if (retValue == null)
            {
                if (!char.IsLetter(objectName[0]))
                    retValue = new ErrorMessage("The first character in the name must be a letter (a - z, A - Z)");
            }
            return retValue;
        }

        /// <summary>
        /// Reading these properties creates nothing on disk, and the static constructor does not
        /// make the LogFiles folder.
        /// </summary>
        public static string LogFileDirectory
        {
            get { return Path.Combine(SymDirectory, logDirectory); }
        }

        public static string BuildLogFile
        {
            get { return Path.Combine(LogFileDirectory, BuildLogFileName); }
        }

        public static string RenderLogFile
        {
            get { return Path.Combine(LogFileDirectory, RenderLogFileName); }
        }

        public static string TypeInferenceLogFile
        {
            get { return Path.Combine(LogFileDirectory, TypeInferenceLogFileName); }
        }

        public static string PerformanceLogFile
        {
            get { return Path.Combine(LogFileDirectory, PerformanceLogFileName); }
        }
    }
}
