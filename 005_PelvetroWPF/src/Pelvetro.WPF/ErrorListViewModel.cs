/*
 * Exposes ErrorListContent to the error list view: the Errors collection, the three filter flags
 * and the selection pass straight through to the content, while the count labels are recomputed on
 * each read. Connect attaches only to an ErrorListView and hooks its double-click, which forwards
 * the selected message to the content for navigation while a document is open.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class ErrorListViewModel : KeyViewModelBase
    {
        private readonly ErrorListContent content;

        // List of Errors in ErrorListContent
        public ObservableCollection<IErrorMessage> Errors => content.Errors;

        // ShowErrors, ShowWarnings and ShowMessages pass through to the content object
        public bool ShowErrors
        {
            get => content.ShowErrors;
            set => content.ShowErrors = value;
        }
        public bool ShowWarnings
        {
            get => content.ShowWarnings;
            set => content.ShowWarnings = value;
        }

        public bool ShowMessages
        {
            get => content.ShowMessages;
            set => content.ShowMessages = value;
        }

        /// <summary>
        /// Recomputed from the content's full list on every read, for example three stored errors
        /// give "3 Errors"; the content raises PropertyChanged for these names whenever the list
        /// changes.
        /// </summary>
        public string ErrorsText => $"{content.ErrorCount(ErrorMessageLevel.Error)} Errors";

        public string WarningsText => $"{content.ErrorCount(ErrorMessageLevel.Warning)} Warnings";
        public string MessagesText => $"{content.ErrorCount(ErrorMessageLevel.Info)} Messages";

        public IErrorMessage SelectedItem
        {
            get => content.SelectedItem;
            set => content.SelectedItem = value;
        }

        public override ContentBase Content => content;

        /// <summary>
        /// Null until Connect has attached an ErrorListView.
        /// </summary>
        public override FrameworkElement? KeyboardFocusedControl => errListDoc?.listViewErrors;

        public ErrorListViewModel(ErrorListContent content)
        {
            this.content = content;
            // Every instance uses the same static menu from ErrorListContextMenu.
            CurrentMenu = ErrorListContextMenu.Menu;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Any other element is ignored, and then the base Connect is not called either.
            if (frameworkElement is not ErrorListView view) return;
            
            base.Connect(frameworkElement);
            errListDoc = view;
            errListDoc.MouseDoubleClick += MouseDoubleClick;
        }

        private void MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled before the checks, so it stops here even when no
            // navigation happens.
            e.Handled = true;
            if (Content.DataProvider.Doc != null && SelectedItem != null)
            {
                content.MouseDoubleClick(SelectedItem);
            }
        }

        // **** Storage Items ****
        private ErrorListView? errListDoc;
    }
}
