using System;
using System.IO;

namespace Pelvetro.DataController
{
    /// <summary>
    /// Path helpers for file names shown to the user and stored relative to a location.
    /// </summary>
    public static class FileUtilities
    {
        private const string ellipsis = "...";

        /// <summary>
        /// Shortens a path to at most maxLength characters by replacing its middle folders with "...",
        /// keeping the root and as many of the last folders (and the file name) as fit.
        /// </summary>
        public static string PathShortener(string path, int maxLength)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= maxLength)
            {
                return path;
            }

            string root = Path.GetPathRoot(path) ?? string.Empty;
            string[] parts = path.Substring(root.Length).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string tail = parts[parts.Length - 1];
            for (int i = parts.Length - 2; i >= 0; i--)
            {
                string longer = parts[i] + Path.DirectorySeparatorChar + tail;
                if (root.Length + ellipsis.Length + 1 + longer.Length > maxLength)
                {
                    break;
                }
                tail = longer;
            }

            string result = root + ellipsis + Path.DirectorySeparatorChar + tail;
            if (result.Length > maxLength)
            {
                // Even the file name alone does not fit: keep its end.
                int keep = Math.Max(0, maxLength - ellipsis.Length);
                result = ellipsis + path.Substring(path.Length - keep);
            }
            return result;
        }

        /// <summary>
        /// The path of a file relative to a base folder.
        /// </summary>
        public static string MakeRelativePath2(string fileName, string basePath)
        {
            return Path.GetRelativePath(basePath, fileName);
        }

        /// <summary>
        /// The path of a folder relative to a base folder.
        /// </summary>
        public static string MakeRelativeDirPath(string dirPath, string basePath)
        {
            return Path.GetRelativePath(basePath, dirPath);
        }
    }
}
