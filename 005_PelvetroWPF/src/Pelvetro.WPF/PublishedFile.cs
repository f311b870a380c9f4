using System.IO;

namespace Pelvetro.WPF
{
    /// <summary>
    /// A library (.eql) or document (.equ) file put in a published location's zip file, with its path relative to the location.
    /// </summary>
    public class PublishedFile
    {
        public FileInfo Info { get; }
        public string RelativePath { get; }

        /// <summary>
        /// Both values are stored exactly as given; nothing here checks that the relative path
        /// matches the file's location.
        /// </summary>
        public PublishedFile(FileInfo info, string relativePath)
        {
            Info = info;
            RelativePath = relativePath;
        }
    }
}
