/*
 * Saves the active document and any changed libraries to disk, asks the user where needed, and
 * reports the outcome as a SaveStatus. ValidatedSaveAll, SaveWithPrompt and SaveAs set the static
 * SaveInProgress flag while they run and clear it in a finally block. PromptAndSave lists the
 * unsaved items and passes an OK or Yes answer to SaveAll, which saves the document first and then
 * each changed library. Every write goes through XMLHelper.Store, whose non-null return is error
 * text that is shown in a message box. The Changed list collects the containers written by the
 * latest save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Zenlavik.Core;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController
{
    public class SaveController
    {
        private readonly ActiveDocument document;
        /// <summary>
        /// The flag is static, so every SaveController in the process shares it rather than keeping
        /// one per document.
        /// </summary>
        public static bool SaveInProgress { get; private set; }
        /// <summary>
        /// This is recomputed on every read, and its library part scans all libraries through
        /// GetChangedLibraries.
        /// </summary>
        public bool HasChanged { get { return document.HasChanged || GetChangedLibraries().Count > 0; } }

        public bool LibrariesChanged { get { int changedLibCount = GetChangedLibraries().Count; return (changedLibCount > 0); } }

        /// <summary>
        /// Cleared at the start of each save, then filled with the SymEquDoc container and each
        /// library container that was written successfully, so callers can read it after a save
        /// returns.
        /// </summary>
        public List<MemberContainer> Changed = new List<MemberContainer>();

        public SaveController(ActiveDocument document)
        {
            this.document = document;
        }
        public SaveStatus ValidatedSaveAll()
        {
            SaveStatus status = SaveStatus.None;
            try
            {
                SaveInProgress = true;
                Changed.Clear();
                // If any library has changed, the whole save goes through the OK/Cancel prompt,
                // and SaveAll then also saves the document if it changed. The document is saved
                // without asking only when no library has changed.
                if(LibrariesChanged)
                {
                    status = PromptAndSave(System.Windows.MessageBoxButton.OKCancel);
                    return status;
                }
                // No library has changed at this point, so this is true only when the document
                // itself has.
                if(HasChanged)
                {
                    status = SaveDoc();
                    if(status == SaveStatus.Success )
                    {
                        Changed.Add(document.ActiveLinkList.GetSingleNode(MemberType.SymEquDoc).Child);
                    }   
                }
            }
            finally
            {
                SaveInProgress = false;
            }
            return status;
        }
        /// <summary>
        /// Unlike ValidatedSaveAll, this always shows the prompt, even when nothing has changed;
        /// extraString appears above the item list.
        /// </summary>
        public SaveStatus SaveWithPrompt(System.Windows.MessageBoxButton whichButtons, string extraString = null)
        {
            SaveStatus status = SaveStatus.None;
            try
            {
                SaveInProgress = true;
                status = PromptAndSave(whichButtons, extraString);
            }
            finally
            {
                SaveInProgress = false;
            }
            return status;
        }
        /// <summary>
        /// Returns Success without writing anything when the document has no changes. An online
        /// document is sent through SaveOnlineDoc instead of being written to its FileName, and
        /// that path can end in SaveAs or Cancelled.
        /// </summary>
        public SaveStatus SaveDoc()
        {
            SaveStatus status = SaveStatus.Success;
            Changed.Clear();
            if (document.HasChanged)
            {
                if (document.FileInfo.OnlineDoc)
                    status = SaveOnlineDoc();
                else
                    status = SaveDocFile(document.FileInfo.FileName);
                if ( status == SaveStatus.Success )
                {
                    Changed.Add(document.ActiveLinkList.GetSingleNode(MemberType.SymEquDoc).Child);
                }
            }
            return status;
        }

        public SaveStatus SaveAs()
        {
            SaveStatus status;
            try
            {
                SaveInProgress = true;
                // The dialog opens in the documents directory unless the document is local and its
                // folder still exists, in which case that folder is used.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(document.FileInfo.FileName);
                string initialDir = NameManager.SymDocumentsDirectory;
                if (!document.FileInfo.OnlineDoc)
                {
                    if (fileInfo.Directory.Exists)
                        initialDir = fileInfo.Directory.FullName;
                }
              
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.DefaultExt = ".equ";
                dlg.Filter = "EQU files (*.equ)|*.equ|All files (*.*)|*.*";
                dlg.Title = "Save as";
                dlg.FileName = document.FileInfo.FileNameOnly;
                dlg.InitialDirectory = initialDir;

                // ShowDialog returns a nullable bool, so both false and null count as Cancelled.
                if (dlg.ShowDialog() == true)
                {
                    status = SaveDocAs(dlg.FileName);
                    if (status == SaveStatus.Success)
                    {
                        // SaveDocAs has already set this file info; it is rebuilt here and also
                        // recorded as the current file in the configuration.
                        document.FileInfo = new SymFileInfo(dlg.FileName, false, string.Empty);
                        MathCommon.Configuration.SetCurrentFile(document.FileInfo);
                    }
                }
                else
                    status = SaveStatus.Cancelled;
            }
            finally
            {
                SaveInProgress = false;
            }
            return status;
        }

        /// <summary>
        /// Stops at the first failure. A document status other than Success, such as Cancelled for
        /// an online document, is returned before any library is saved. A library failure returns
        /// Error, with earlier libraries already written and listed in Changed.
        /// </summary>
        public SaveStatus SaveAll()
        {
            Changed.Clear();
            if(document.HasChanged)
            {
                SaveStatus status = SaveDoc();
                if( status != SaveStatus.Success)
                    return status;
            }
            foreach (MemberContainer libraryContainer in GetChangedLibraries())
            {
                if(SaveLibrary(document.ActiveLinkList, libraryContainer))
                {
                    Changed.Add(libraryContainer);
                } 
                else
                {
                    return SaveStatus.Error;
                }
            }
            return SaveStatus.Success;
        }

        /// <summary>
        /// Writes the library to its own FileName and returns true on success; on failure it shows
        /// the error and returns false. libraryContainer must hold a LibraryMember, or the cast
        /// throws.
        /// </summary>
        public bool SaveLibrary(DocumentLinkList activeLinkList, MemberContainer libraryContainer)
        {
            bool changed = false;
            LibraryMember lib = (LibraryMember)libraryContainer.Member;
            LibraryContent libContent = new LibraryContent(activeLinkList, libraryContainer);
            string err = XMLHelper.Store(lib.FileName, libContent);
            if (err != null)
            {
                System.Windows.MessageBox.Show(err, "Error saving library file", System.Windows.MessageBoxButton.OK);
            }
            else
            {
                changed = true;
            }
            return changed;
        }
        public SaveStatus SaveLibraryAs(DocumentLinkList activeLinkList, MemberContainer libraryContainer)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(((LibraryMember)libraryContainer.Member).FileName);
            string initialDir = NameManager.SymDocumentsDirectory;
            // Strips the extension to get the dialog's default name. For "trig.eql", Name has
            // length 8 and Extension has length 4, so fileNameOnly is "trig".
            int nameWithoutExtLength = fileInfo.Name.Length - fileInfo.Extension.Length;
            string fileNameOnly = fileInfo.Name.Substring(0, nameWithoutExtLength);
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".eql";
            dlg.Filter = "EQL files (*.eql)|*.eql|All files (*.*)|*.*";
            dlg.Title = "Save as";
            dlg.FileName = fileNameOnly;
            // Unlike SaveAs, this dialog always opens in the documents directory, not the
            // library's current folder.
            dlg.InitialDirectory = initialDir;
            SaveStatus status;
            if (dlg.ShowDialog() == true)
            {
                status = SaveLibraryFileAs(dlg.FileName, activeLinkList, libraryContainer);
            }
            else
                status = SaveStatus.Cancelled;
            return status;
        }
        /// <summary>
        /// Item paths are shortened to 55 characters in the prompt. OK and Yes both mean save
        /// everything, and any result other than OK, Yes, No or Cancel throws
        /// NotImplementedException.
        /// </summary>
        private SaveStatus PromptAndSave(System.Windows.MessageBoxButton whichButtons, string extraString = null)
        {
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(BuildPromptText(55, extraString), 
                "Save changes to the following items?", whichButtons);
            switch (result)
            {
                case System.Windows.MessageBoxResult.OK:
                case System.Windows.MessageBoxResult.Yes:
                    return SaveAll();
                case System.Windows.MessageBoxResult.No:
                    return SaveStatus.No;
                case System.Windows.MessageBoxResult.Cancel:
                    return SaveStatus.Cancelled;
                default:
                    throw new NotImplementedException("Invalid dialog result");
            }
        }

        private SaveStatus SaveOnlineDoc()
        {
            string msg = "This document was opened from an online location so it can only be saved using Save As";
            // A false answer from this dialog returns Cancelled; otherwise SaveAs asks for a new
            // path.
            if (!MathCommon.MessageDialog.MessageBox(msg, "Online document", "Save as", "Cancel"))
                return SaveStatus.Cancelled;
            return SaveAs();
        }

        private SaveStatus SaveLibraryFileAs(string fileName, DocumentLinkList activeLinkList, MemberContainer libraryContainer)
        {
            SaveStatus status;
            LibraryContent libContent = new LibraryContent(activeLinkList, libraryContainer);
            string err = XMLHelper.Store(fileName, libContent);
            if (err != null)
            {
                System.Windows.MessageBox.Show(err, "Error saving library file", System.Windows.MessageBoxButton.OK);
                status = SaveStatus.Error;
            }
            else
            {
                status = SaveStatus.Success;
            }
            return status;
        }

        // Create a message with the file paths
        private string BuildPromptText(int maxLength, string extraString)
        {
            // The text lists, in this order, the optional extra string, the main document under
            // "Main document:" when it has changed, and each changed library under "Libraries:",
            // each entry indented by three spaces. An online document shows its title instead of a
            // shortened path.
            string tab = "   ";
            StringBuilder sb = new StringBuilder();
            if (extraString != null)
            {
                sb.AppendLine(extraString);
                sb.AppendLine();
            }
            if (document.HasChanged)
            {
                sb.AppendLine("Main document:");
                if(!document.FileInfo.OnlineDoc)
                  sb.AppendLine(tab + FileUtilities.PathShortener(document.FileInfo.FileName, maxLength));
                else
                    sb.AppendLine(tab + document.FileInfo.Title);
                sb.AppendLine();
            }

            List<MemberContainer> changedLibraries = GetChangedLibraries();
            if (changedLibraries.Count > 0)
            {
                sb.AppendLine("Libraries:");
                foreach (MemberContainer libraryContainer in changedLibraries)
                {
                    LibraryMember lib = (LibraryMember)libraryContainer.Member;
                    sb.AppendLine(tab + FileUtilities.PathShortener(lib.FileName, maxLength));
                }
            }

            return sb.ToString();
        }
        /// <summary>
        /// Each container from GetLibraries must hold a LibraryMember, because the as-cast yields
        /// null otherwise and reading HasChanged then throws. The result keeps the order
        /// GetLibraries gives.
        /// </summary>
        private List<MemberContainer> GetChangedLibraries()
        {
            List<MemberContainer> changedLibraries = new List<MemberContainer>();
            List<MemberContainer> libraries = document.ActiveLinkList.GetLibraries();
            foreach (MemberContainer libraryContainer in libraries)
            {
                if (((libraryContainer.Member as LibraryMember).HasChanged))
                {
                    changedLibraries.Add(libraryContainer);
                }
            }
            return changedLibraries;
        }

        /// <summary>
        /// XMLHelper.Store returns null on success; any other value is shown to the user and mapped
        /// to Error. The document's FileInfo is not changed here.
        /// </summary>
        private SaveStatus SaveDocFile(string fileName)
        {
            SaveStatus status = SaveStatus.Success;
            string err = XMLHelper.Store(fileName, document);
            if (err != null)
            {
                System.Windows.MessageBox.Show(err, "Error saving file", System.Windows.MessageBoxButton.OK);
                status = SaveStatus.Error;
            }
            return status;

        }
        /// <summary>
        /// The document's file info switches to the new path only after a successful write, so a
        /// failed Save As keeps the old file name.
        /// </summary>
        private SaveStatus SaveDocAs(string fileName)
        {
            SaveStatus status = SaveDocFile(fileName);
            if(status == SaveStatus.Success)
            {
                document.FileInfo = new SymFileInfo(fileName, false, string.Empty);
            }
            return status;
        }

    }
}
