/*
 * Publishes an editable location as a zip archive. It gathers the files under the location's
 * EditablePath, and a modal dialog lets the user choose the files, version and file name. The zip
 * is written into a Published subfolder, and the location's list is updated with the new version
 * and the published files. Afterwards the tree item's version text is refreshed from
 * DevelopmentVersion. Exceptions in these steps are shown in a message box, and library
 * reconciliation and Success follow on every path except an existing zip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class PublishLocationCommand : LocationCommandBase
    {
        private readonly LibraryLocationsItemContent publishedLocation;

        public PublishLocationCommand(LibraryLocationsItemContent publishedLocation, ContentBase parentContent) : base(ActionCommandType.LocationPublish, parentContent)
        {
            this.publishedLocation = publishedLocation;
        }

        public override void Execute()
        {
            SymLocation location = this.publishedLocation.Location;
            // The file list is gathered before the try, so a failure while reading EditablePath is
            // not caught by the handler below.
            List<FileInfo> allFiles = PublishManager.GetLocationFiles(new DirectoryInfo(location.EditablePath)).ToList();
            
            try
            {
                PublishLocationContent content = new PublishLocationContent(this.parentContent,allFiles,location);

                PublishLocationDlg dialog = new PublishLocationDlg
                {
                    Owner = this.parentContent.View as Window,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = true,
                    ResizeMode = System.Windows.ResizeMode.NoResize,
                    DataContext = content.ViewModel
                };

                if (dialog.ShowDialog() == true)
                {
                    // A dialog confirmed with no files included only informs the user; nothing is
                    // zipped, but the version text is still refreshed.
                    if (!content.IncludedFiles.Any())
                    {
                        MessageBox.Show("No modified files", string.Format("Publish {0}", this.publishedLocation.DisplayName));
                    }
                    else
                    {
                        DirectoryInfo destInfo = new DirectoryInfo(Path.Combine(location.EditablePath, "Published"));
                        if (!destInfo.Exists)
                        { Directory.CreateDirectory(destInfo.FullName); }

                        FileInfo destFileInfo = new FileInfo(Path.Combine(destInfo.FullName, content.FileName));
                        // An archive with the same name is never overwritten; the command stops
                        // with Error and skips library reconciliation.
                        if (destFileInfo.Exists)
                        {
                            MessageBox.Show(string.Format("The file {0} already exists.", destFileInfo.Name), "Error: Zip file already exists");
                            Status = ActionCommandStatus.Error;
                            return;
                        }

                        List<PublishedFile> publishedFiles = PublishManager.MakeZipFile(content.IncludedFiles, new DirectoryInfo(location.EditablePath), destFileInfo.FullName);
                        location.UpdateSymList(content.Version, destFileInfo, publishedFiles);
                    }
                    // D4 pads the number to four digits, so a DevelopmentVersion of 7 becomes
                    // "0007".
                    this.publishedLocation.Version = location.DevelopmentVersion.ToString("D4");
                    this.publishedLocation.ViewModel.OnPropertyChanged("DisplayName3");
                }
            
            }
            catch (System.Exception e)
            {
                string msg = string.Format("Error message: {0}", e.Message);
                string caption = string.Format("Error during publish of {0}", location.LocationName);
                MessageBox.Show(msg, caption, MessageBoxButton.OK);
            }

            this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);

            Status = ActionCommandStatus.Success;
        }
    }
}
