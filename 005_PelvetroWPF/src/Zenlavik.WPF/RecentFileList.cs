/*
 * Tracks the currently open file and a most-recent-first list of earlier files, capped at 16, and
 * persists both as XML. Opening a file pushes the previous current file to the front of the list
 * when it still exists on disk, and also registers it in the Windows jump list. The newly opened
 * file is then removed from the list, so it appears only as the current file. When written, the
 * current file is the first RecentFile element, which is how reading tells it apart from the rest.
 */
using System.Linq;

namespace Zenlavik.WPF
{
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Shell;
    using System.Xml.Linq;

    using Zenlavik.Engine;

    public class RecentFileList : XMLRegistered
    {
        #region Private fields

        private readonly List<RecentFile> list = new List<RecentFile>();

        private readonly int maxRecentFiles = 16;

        #endregion Private fields

        #region Public Properties

        public DirectoryInfo CurrentDocumentPath
        {
            get
            {
                // The initial current file has an empty name, so no directory is known until a
                // file is set.
                if (this.CurrentFile.FileName == string.Empty)
                {
                    return null;
                }

                var docFile = new FileInfo(this.CurrentFile.FileName);
                return docFile.Directory;
            }
        }

        public RecentFile CurrentFile { get; private set; } = new RecentFile(string.Empty);

        public IEnumerable<RecentFile> Items => this.list;

        #endregion Public Properties

        #region Internal Methods

        /// <summary>
        /// The index must lie within Items; an out-of-range index throws from the list indexer.
        /// </summary>
        internal RecentFile Get(int index)
        {
            return this.list[index];
        }

        #endregion Internal Methods

        #region Public Methods

        public void SetCurrentFile(SymFileInfo fileInfo)
        {
            if (this.CurrentFile.FileName != string.Empty)
            {
                // A previous file deleted from disk since it was opened is dropped rather than
                // listed.
                if (new FileInfo(this.CurrentFile.FileName).Exists)
                {
                    this.list.Insert(0, this.CurrentFile);
                    var filePath = new JumpPath { Path = this.CurrentFile.FileName };
                    JumpList.AddToRecentCategory(filePath);

                    // For example, with 16 entries an insert makes 17, and one pass removes the
                    // last entry, which is the oldest.
                    while (this.list.Count > this.maxRecentFiles)
                    {
                        this.list.Remove(this.list.Last());
                    }
                }
            }

            this.CurrentFile = new RecentFile(fileInfo);
            // Removing every entry with the new file's name keeps it from showing both as current
            // and in the list.
            this.Remove(this.CurrentFile.FileName);
        }

        /// <inheritdoc cref="IXmlPersistable" />
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            var foundCurrentFile = true;
            foreach (var element in xml.Elements("RecentFile"))
            {
                // The first RecentFile element becomes the current file, and later ones are
                // appended in stored order.
                if (foundCurrentFile)
                {
                    this.CurrentFile = XMLHelper.BuildObject<RecentFile>(element);
                    foundCurrentFile = false;
                }
                else
                {
                    var recentFile = XMLHelper.BuildObject<RecentFile>(element);
                    this.list.Add(recentFile);
                }
            }
        }

        /// <inheritdoc cref="IXmlPersistable" />
        public override XElement ToXml()
        {
            var element = base.ToXml();
            if (this.CurrentFile != null)
            {
                element.Add(this.CurrentFile.ToXml());
            }

            foreach (var file in this.list)
            {
                element.Add(file.ToXml());
            }

            return element;
        }

        public void Remove(string fileName)
        {
            RecentFile file;
            do
            {
                // Repeats the search after each removal, so every entry with this name is removed;
                // the loop stops once a search finds nothing that can be removed.
                file = this.list.FirstOrDefault(r => r.FileName == fileName);
            }
            while (this.list.Remove(file));
        }

        #endregion Public Methods
    }
}
