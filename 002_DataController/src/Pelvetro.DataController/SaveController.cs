/*
 * Saves the active document and its changed library files, prompting the user through WPF message
 * boxes and save dialogs. The public entry points decide whether to prompt, then route to SaveAll,
 * SaveDoc or the Save As paths, each of which writes XML through XMLHelper.Store and shows any
 * returned error. Changed is cleared at the start of most saves and then lists the containers
 * written, with the document's root child standing for the main document. The static
 * SaveInProgress flag is raised while the prompting entry points and SaveAs run, and it is reset
 * in finally blocks so an exception cannot leave it set.
 */
using Microsoft.Win32;
using Pelvetro.Engine;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Pelvetro.DataController
{
    public class SaveController
    {
        private readonly ActiveDocument document;

        /// <summary>
        /// Static, so it is shared by every SaveController instance and can be read from elsewhere
        /// to tell that a save is under way.
        /// </summary>
        public static bool SaveInProgress { get; private set; } = false;
        /// <summary>
        /// Both properties rescan the libraries on every read, so they reflect the current state
        /// rather than a cached one.
        /// </summary>
        public bool HasChanged => document.HasChanged || GetChangedLibraries().Count > 0;
        public bool LibrariesChanged => GetChangedLibraries().Count > 0;

        /// <summary>
        /// Holds the containers written by the latest save; after a failed SaveAll it keeps those
        /// saved before the failure.
        /// </summary>
        public List<MemberContainer> Changed = new List<MemberContainer>();

        public SaveController(ActiveDocument document)
        {
            this.document = document;
        }

        public SaveStatus ValidatedSaveAll()
        {
            SaveStatus result = SaveStatus.None;
            try
            {
                SaveInProgress = true;
                Changed.Clear();
                // Changed libraries force a prompt with OK and Cancel, and OK saves the document
                // and every library; a change to the document alone is saved without asking.
                if (LibrariesChanged)
                {
                    result = PromptAndSave(MessageBoxButton.OKCancel);
                }
                else if (HasChanged)
                {
                    result = SaveDoc();
                    if (result == SaveStatus.Success)
                    {
                        Changed.Add(document.ActiveLinkList.GetSingleNode(MemberType.Root).Child);
                    }
                }
            }
            finally
            {
                SaveInProgress = false;
            }

            return result;
        }

        public SaveStatus SaveWithPrompt(MessageBoxButton whichButtons, string extraString = null)
        {
            SaveStatus result = SaveStatus.None;
            try
            {
                SaveInProgress = true;
                result = PromptAndSave(whichButtons, extraString);
            }
            finally
            {
                SaveInProgress = false;
            }

            return result;
        }

        public SaveStatus SaveDoc()
        {
            SaveStatus result = SaveStatus.Success;
            Changed.Clear();
            // Returns Success without writing anything when the document has no changes.
            if (document.HasChanged)
            {
                // Online documents cannot be written in place and go to the Save As flow after a
                // confirmation; other documents are written to their current file name.
                result = document.FileInfo.OnlineDoc ? SaveOnlineDoc() : SaveDocFile(document.FileInfo.FileName);

                if (result == SaveStatus.Success)
                {
                    Changed.Add(document.ActiveLinkList.GetSingleNode(MemberType.Root).Child);
                }
            }

            return result;
        }

        public SaveStatus SaveAs()
        {
            try
            {
                SaveInProgress = true;
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(document.FileInfo.FileName);
                string directory = NameManager.SymDocumentsDirectory;
                // Starts the dialog in the document's own folder when it is a local file whose
                // folder still exists, and otherwise in the default documents folder.
                if (!document.FileInfo.OnlineDoc && fileInfo.Directory.Exists)
                {
                    directory = fileInfo.Directory.FullName;
                }

                SaveFileDialog dialog = new SaveFileDialog
                {
                    DefaultExt = ".equ",
                    Filter = "EQU files (*.equ)|*.equ|All files (*.*)|*.*",
                    Title = "Save as",
                    FileName = document.FileInfo.FileNameOnly,
                    InitialDirectory = directory
                };

                // ShowDialog returns a nullable bool, so only an explicit true counts; closing the
                // dialog returns Cancelled.
                if (dialog.ShowDialog() == true)
                {
                    SaveStatus status = SaveDocAs(dialog.FileName);
                    if (status != SaveStatus.Success)
                    {
                        return status;
                    }

                    // After a successful write the document's file info is rebuilt from the chosen
                    // name and handed to the configuration as the current file.
                    document.FileInfo = new SymFileInfo(dialog.FileName, false, string.Empty, "");
                    MathCommon.Configuration.SetCurrentFile(document.FileInfo);
                    Changed.Clear();
                    Changed.Add(document.ActiveLinkList.GetSingleNode(MemberType.Root).Child);
                }
                else
                {
                    return SaveStatus.Cancelled;
                }
            }
            finally
            {
                SaveInProgress = false;
            }

            return SaveStatus.Success;
        }

        public SaveStatus SaveAll()
        {
            Changed.Clear();
            // The document is saved before the libraries, and the first failure stops the
            // sequence, leaving the later libraries unsaved.
            if (document.HasChanged)
            {
                SaveStatus status = SaveDoc();
                if (status != SaveStatus.Success)
                {
                    return status;
                }
            }

            foreach (MemberContainer libraryContainer in GetChangedLibraries())
            {
                if (SaveLibrary(document.ActiveLinkList, libraryContainer))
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

        public bool SaveLibrary(DocumentLinkList activeLinkList, MemberContainer libraryContainer)
        {
            bool result = false;
            // Assumes the container holds a LibraryMember; the library is written back to its
            // existing file name.
            LibraryMember member = (LibraryMember)libraryContainer.Member;
            LibraryContent libContent = new LibraryContent(activeLinkList, libraryContainer);

            // Store returns null on success or an error message, which is shown to the user and
            // turns the result into false.
            string error = XMLHelper.Store(member.FileName, libContent);
            if (error != null)
            {
                MessageBox.Show(error, "Error saving library file");
            }
            else
            {
                result = true;
            }

            return result;
        }

        public SaveStatus SaveLibraryAs(DocumentLinkList activeLinkList, MemberContainer libraryContainer)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(((LibraryMember)libraryContainer.Member).FileName);
            string directory = NameManager.SymDocumentsDirectory;
            // Strips the extension to form the suggested name: "lib.eql" has a Name length of 7
            // and an Extension length of 4, which gives "lib".
            int name = fileInfo.Name.Length - fileInfo.Extension.Length;
            string fileName = fileInfo.Name.Substring(0, name);
            SaveFileDialog dialog = new SaveFileDialog
            {
                DefaultExt = ".eql",
                Filter = "EQL files (*.eql)|*.eql|All files (*.*)|*.*",
                Title = "Save as",
                FileName = fileName,
                InitialDirectory = directory
            };

            // The dialog always opens in the default documents folder, and any result other than
            // true cancels.
            return dialog.ShowDialog() != true ? SaveStatus.Cancelled : SaveLibraryFileAs(dialog.FileName, activeLinkList, libraryContainer);
        }

        private SaveStatus PromptAndSave(MessageBoxButton whichButtons, string extraString = null)
        {
            // 55 is passed to PathShortener as the length limit for each listed file path.
            string text = BuildPromptText(55, extraString);
            // OK and Yes both save everything; any result other than OK, Yes, No or Cancel throws.
            switch (MessageBox.Show(text, "Save changes to the following items?", whichButtons))
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return SaveAll();
                case MessageBoxResult.No:
                    return SaveStatus.No;
                case MessageBoxResult.Cancel:
                    return SaveStatus.Cancelled;
                default:
                    throw new NotImplementedException("Invalid dialog result");
            }
        }

        private SaveStatus SaveOnlineDoc()
        {
            string message = "This document was opened from an online location so it can only be saved using Save As";
            // A false result from the two-button dialog cancels; otherwise the full SaveAs flow
            // runs, including its own file dialog.
            if (!MathCommon.MessageDialog.MessageBox(message, "Online document", "Save as", "Cancel"))
            {
                return SaveStatus.Cancelled;
            }

            return SaveAs();
        }

        private SaveStatus SaveLibraryFileAs(string fileName, DocumentLinkList activeLinkList, MemberContainer libraryContainer)
        {
            SaveStatus result;

            // Unlike SaveLibrary, this writes to the chosen file name and reports a SaveStatus
            // rather than a bool.
            LibraryContent libContent = new LibraryContent(activeLinkList, libraryContainer);

            string error = XMLHelper.Store(fileName, libContent);
            if (error != null)
            {
                MessageBox.Show(error, "Error saving library file");
                result = SaveStatus.Error;
            }
            else
            {
                result = SaveStatus.Success;
            }

            return result;
        }

        private string BuildPromptText(int maxLength, string extraString)
        {
            string indent = "   ";
            StringBuilder result = new StringBuilder();

            // The prompt is laid out as optional extra text and a blank line, then the main
            // document section if it changed, then one indented line per changed library.
            if (extraString != null)
            {
                result.AppendLine(extraString);
                result.AppendLine();
            }

            if (document.HasChanged)
            {
                result.AppendLine("Main document:");
                // Online documents are listed by their title, and local ones by their shortened
                // file path.
                if (!document.FileInfo.OnlineDoc)
                {
                    result.AppendLine(indent + FileUtilities.PathShortener(document.FileInfo.FileName, maxLength));
                }
                else
                {
                    result.AppendLine(indent + document.FileInfo.Title);
                }
                result.AppendLine();
            }

            List<MemberContainer> libraries = GetChangedLibraries();
            if (libraries.Count > 0)
            {
                result.AppendLine("Libraries:");
                foreach (MemberContainer library in libraries)
                {
                    LibraryMember libMember = (LibraryMember)library.Member;
                    result.AppendLine(indent + FileUtilities.PathShortener(libMember.FileName, maxLength));
                }
            }

            return result.ToString();
        }

        private List<MemberContainer> GetChangedLibraries()
        {
            List<MemberContainer> result = new List<MemberContainer>();

            foreach (MemberContainer contaier in document.ActiveLinkList.GetLibraries())
            {
                // Every container returned by GetLibraries is treated as holding a LibraryMember.
                if ((contaier.Member as LibraryMember).HasChanged)
                {
                    result.Add(contaier);
                }
            }

            return result;
        }

        private SaveStatus SaveDocFile(string fileName)
        {
            SaveStatus result = SaveStatus.Success;
            // Store returns null on success; any other value is an error message that is shown to
            // the user and mapped to Error.
            string error = XMLHelper.Store(fileName, document);
            if (error != null)
            {
                MessageBox.Show(error, "Error saving file");
                result = SaveStatus.Error;
            }

            return result;
        }

        private SaveStatus SaveDocAs(string fileName)
        {
            SaveStatus result = SaveDocFile(fileName);
            if (result == SaveStatus.Success)
            {
                // Only a successful write points the document's file info at the new name, so a
                // failed write keeps the old file info.
                document.FileInfo = new SymFileInfo(fileName, false, string.Empty, "");
            }

            return result;
        }
    }
}
