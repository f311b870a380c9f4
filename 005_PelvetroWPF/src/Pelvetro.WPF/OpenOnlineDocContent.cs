/*
 * Runs the Open Online Document dialog. The constructor builds a tree of the configured locations,
 * expands and selects the location named by the key URI if one is given, and then creates the view
 * model. The open-document command and OK share one handler, which is enabled only while the
 * tree's active node is a document. Opening downloads and extracts that node's version, closes the
 * current file and queues a file-open task for the extracted file, tagged with the location URI
 * and version. It then processes a notify command and closes the dialog with a true result.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The Open Online Document dialog: the documents of the online locations (the one named by keyUri opened);
    /// opening one downloads the published version that holds it and opens it as an online document.
    /// </summary>
    public class OpenOnlineDocContent : LocationsContentBase
    {
        public OpenOnlineDocContent(string keyUri, IDataProvider dataProvider)
            : base(dataProvider)
        {
            TreeContent = new LocationsTreeContent(this, UICommon.Configuration.PelvetroLocations.Items, LocationTreeType.OpenOnlineDoc, dataProvider);
            // A null or empty keyUri, an unknown URI, or a location the tree does not hold all
            // leave the tree as it was built.
            if (!string.IsNullOrEmpty(keyUri))
            {
                SymLocation location = UICommon.Configuration.PelvetroLocations.GetLocation(keyUri);
                LibraryLocationsItemViewModel locationItem = location != null ? TreeContent.FindLocation(location) : null;
                if (locationItem != null)
                {
                    locationItem.IsExpanded = true;
                    locationItem.IsSelected = true;
                }
            }
            ViewModel = new OpenOnlineDocViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commands = base.SetupCommands();
            // OK and the open-document command use the same execute and can-execute handlers, so
            // they behave the same.
            commands.Add(new CommandBinding(LocationsCommands.OpenDocCommand, ExecuteOpenDoc, CanExecuteOpenDoc));
            commands.Add(new CommandBinding(CommandList.OkCommand, ExecuteOpenDoc, CanExecuteOpenDoc));
            return commands;
        }

        private LibraryTreeNodeContent SelectedDocument()
        {
            // Any other node type, or no active content, yields null and keeps both commands
            // disabled.
            if (TreeContent.ActiveContent is LibraryTreeNodeContent nodeContent && nodeContent.NodeType == LibraryTreeNodeType.Document)
                return nodeContent;
            return null;
        }

        private void CanExecuteOpenDoc(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedDocument() != null;
            e.Handled = true;
        }

        private void ExecuteOpenDoc(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryTreeNodeContent nodeContent = SelectedDocument();
            SymLocation location = nodeContent?.GetLocation();
            // A missing selection or a node without a location ends here without any message.
            if (location == null)
                return;

            FileInfo file = location.DownloadAndExtract(nodeContent.Version, nodeContent.RelativeName);
            // Failure is detected by the file not existing on disk; the user gets a message and
            // the dialog stays open for another choice.
            if (!file.Exists)
            {
                MessageBox.Show($"The document {nodeContent.RelativeName} version {nodeContent.Version} couldn't be downloaded from {location.LocationName}.",
                    "Open online document");
                return;
            }

            // close the current file, ignoring any return codes from it
            dataProvider.ProcessCommand(new FileClose());
            // Besides the extracted path, the file information carries the location's absolute URI
            // and the node's version.
            SymFileInfo fileInfo = new SymFileInfo(file.FullName, true, location.LocationUri.AbsoluteUri, nodeContent.Version);
            // The open is queued on the standard threaded queue rather than run here, and
            // dataProvider is cast to IContentEditor, which throws if it is not one.
            new FileOpenTask(fileInfo, (IContentEditor)dataProvider, new Canceler()).QueueTask(ThreadedTaskProcessorQueue.Standard);
            ProcessCommand(new NotifyOpenOnlineDocCommand(nodeContent));

            // When the view is a Window, setting DialogResult also closes a dialog that was shown
            // with ShowDialog.
            if (View is Window view)
                view.DialogResult = true;
            e.Handled = true;
        }
    }

    /// <summary>
    /// The view model of the Open Online Document dialog: the dialog and the locations tree it shows.
    /// </summary>
    public class OpenOnlineDocViewModel : ViewModelBase
    {
        private readonly OpenOnlineDocContent content;
        public override ContentBase Content => content;

        public ViewModelBase TreeViewModel => content.TreeContent.ViewModel;

        public OpenOnlineDocViewModel(OpenOnlineDocContent content)
        {
            this.content = content;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Only an OpenOnlineDocDlg is passed on to the base; Connect and Disconnect ignore any
            // other element.
            if (frameworkElement is OpenOnlineDocDlg)
                base.Connect(frameworkElement);
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is OpenOnlineDocDlg)
                base.Disconnect(frameworkElement);
        }
    }
}
