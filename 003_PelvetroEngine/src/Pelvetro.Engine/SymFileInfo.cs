/*
 * Holds a file's path, online flag, link and version, and builds a display title from the file's
 * name.
 */
using System.IO;

namespace Pelvetro.Engine;

public class SymFileInfo
{
    public string FileName { get; private set; }

    public bool OnlineDoc { get; private set; }

    public string URL { get; private set; }

    public string Version { get; private set; }

    public string FileNameOnly { get; private set; }

    /// <summary>
    /// Example: path "docs/guide.sym", online, version "2" gives "guide.sym (Version: 2)"; offline
    /// or with an empty version the title is just "guide.sym".
    /// </summary>
    public string Title
    {
        get
         {
            string version = FileNameOnly;
            if (OnlineDoc && Version != string.Empty)
            {
                version += string.Format(" (Version: {0})", Version);
            }

            return version;
        }
    }

    public SymFileInfo(string fileName, bool onlineDoc, string url, string version = "")
    {
        FileName = fileName;
        OnlineDoc = onlineDoc;
        URL = url;
        Version = version;
        FileNameOnly = Path.GetFileName(FileName);
    }

    /// <summary>
    /// Copies the other object's fields and derives FileNameOnly again from FileName, with the same
    /// rule as the main constructor.
    /// </summary>
    public SymFileInfo(SymFileInfo fileInfo)
    {
        FileName = fileInfo.FileName;
        OnlineDoc = fileInfo.OnlineDoc;
        URL = fileInfo.URL;
        Version = fileInfo.Version;
        FileNameOnly = Path.GetFileName(FileName);
    }
}
