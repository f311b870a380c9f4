/*
 * Presents an ErrorListContent to its ErrorListView. It forwards the filter flags, the visible
 * errors and the selection to the content, and turns the content's level counts into summary
 * texts. The content raises property changes for those texts when errors arrive or are cleared.
 */
using Zenlavik.Engine;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public class ErrorListViewModel : KeyViewModelBase
    {
        private readonly ErrorListContent content;

        private ErrorListView errListDoc;

        public ObservableCollection<IErrorMessage> Errors => this.content.Errors;

        public bool ShowErrors { get => this.content.ShowErrors; set => this.content.ShowErrors = value; }
        public bool ShowWarnings { get => this.content.ShowWarnings; set => this.content.ShowWarnings = value; }
        public bool ShowMessages { get => this.content.ShowMessages; set => this.content.ShowMessages = value; }

        /// <summary>
        /// Produces text such as "2 Errors", and the plural is used for every count, including 1.
        /// </summary>
        public string ErrorsText => $"{this.content.ErrorCount(ErrorMessageLevel.Error)} Errors";
        public string WarningsText => $"{this.content.ErrorCount(ErrorMessageLevel.Warning)} Warnings";
        public string MessagesText => $"{this.content.ErrorCount(ErrorMessageLevel.Message)} Messages";
        public IErrorMessage SelectedItem { get => this.content.SelectedItem; set => this.content.SelectedItem = value; }
        public override ContentBase Content => this.content;
        /// <summary>
        /// This reads the view stored by Connect, so it is null until Connect has received an
        /// ErrorListView.
        /// </summary>
        public override FrameworkElement KeyboardFocusedControl => this.errListDoc.listViewErrors;

        public ErrorListViewModel(ErrorListContent content)
        {
            this.content = content;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Any other kind of element is ignored completely, including the base connection.
            if(frameworkElement is ErrorListView errorListDoc)
            {
                base.Connect(frameworkElement);
                this.errListDoc = errorListDoc;
                this.errListDoc.MouseDoubleClick += this.MouseDoubleClick;
            }
        }

        private void MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The event is always marked handled. Navigation happens only when the provider has a
            // document loaded and an item is selected.
            e.Handled = true;
            if (this.Content.DataProvider.Doc != null && SelectedItem != null)
            {
                this.content.MouseDoubleClick(this.SelectedItem);
            }
        }
    }
}
