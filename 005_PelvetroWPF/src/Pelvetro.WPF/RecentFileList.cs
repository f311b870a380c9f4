/*
 * Keeps the currently open file apart from a most-recent-first history of up to 16 earlier files,
 * and persists both as RecentFile child elements. SetCurrentFile moves the previous current file
 * to the head of the history, if it still exists on disk. It also registers that file with the
 * Windows jump list, trims the tail, and removes the new file from the history so it appears only
 * as current. ToXml writes the current file first, and FromXml relies on that order to tell it
 * apart from the history.
 */
using Pelvetro.Engine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Shell;
using System.Xml.Linq;

namespace Pelvetro.WPF
{
    public class RecentFileList : XMLRegistered
    {
        public RecentFile CurrentFile { get; private set; } = new RecentFile(string.Empty);

        public DirectoryInfo CurrentDocumentPath
        {
            get
            {
                // An empty name means no file is current, which gives null rather than a
                // directory.
                if (CurrentFile.FileName == string.Empty)
                {
                    return null;
                }

                var fileInfo = new FileInfo(CurrentFile.FileName);
                return fileInfo.Directory;
            }
        }

        public IEnumerable<RecentFile> Items
        {
            get { return list; }
        }

        private readonly List<RecentFile> list = new List<RecentFile>();
        private readonly int maxRecentFiles = 16;

        public RecentFileList()
        {

        }

        internal RecentFile Get(int index)
        {
            return list[index];
        }

        public void SetCurrentFile(SymFileInfo fileInfo)
        {
            // A previous file whose name is empty or that is no longer on disk is dropped instead
            // of entering the history.
            if (CurrentFile.FileName != string.Empty && new FileInfo(CurrentFile.FileName).Exists)
            {
                list.Insert(0, CurrentFile);
                JumpList.AddToRecentCategory(new JumpPath { Path = CurrentFile.FileName });

                // Example: with 16 entries, inserting the previous file makes 17, and the oldest,
                // at the end, is removed.
                while (list.Count > maxRecentFiles)
                {
                    list.Remove(list.Last());
                }
            }

            CurrentFile = new RecentFile(fileInfo);
            // Removes every history entry with the new file's name, so reopening a recent file
            // takes it out of the list.
            Remove(CurrentFile.FileName);

        }

        public void Remove(string fileName)
        {
            RecentFile? repeatedItem;

            do
            {
                repeatedItem = list.FirstOrDefault(r => r.FileName == fileName);
            }
            while (list.Remove(repeatedItem!));
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            bool firstElement = true;
            foreach (var element in xml.Elements("RecentFile"))
            {
                // The first RecentFile element is the current file written by ToXml; later ones
                // are appended to the history in stored order.
                if (firstElement)
                {
                    this.CurrentFile = XMLHelper.BuildObject<RecentFile>(element)!;
                    firstElement = false;
                }
                else
                {
                    var file = XMLHelper.BuildObject<RecentFile>(element)!;
                    list.Add(file);
                }
            }
        }

        public override XElement ToXml()
        {
            var element = base.ToXml();

            if (CurrentFile != null)
            {
                element.Add(CurrentFile.ToXml());
            }

            foreach (var item in list)
            {
                element.Add(item.ToXml());
            }

            return element;
        }
    }
}
