
/*
 * View model for the clipboard document, exposing the clipboard content's item collection and
 * registering itself as that content's ViewModel. Connect and Disconnect act only on the element
 * named symClipboardUserControl, calling the base method and attaching or detaching the TextInput,
 * PreviewKeyDown and KeyDown handlers. The connected view's scroll viewer serves as both keyboard
 * focus target and scroller, and is null until a matching view has connected.
 */
namespace Zenlavik.WPF
{
    public class SymClipboardViewModel : DocumentViewModelBase
    {
        private readonly SymClipboardContent docContent;
        private SymClipboardView clipboardDoc;

        public System.Collections.ObjectModel.ObservableCollection<PelvetroClipboardItemViewModel> Items
        {
            get { return docContent.Items; }
        }

        public override ContentBase Content
        {
            get { return docContent; }
        }

        public override System.Windows.FrameworkElement KeyboardFocusedControl
        {
            get { return clipboardDoc?.clipboardScrollViewer; }
        }

        public override System.Windows.Controls.ScrollViewer Scroller
        {
            get { return clipboardDoc?.clipboardScrollViewer; }
        }

        public SymClipboardViewModel(SymClipboardContent docContent) : base(docContent)
        {
            this.docContent = docContent;
            this.docContent.ViewModel = this;
        }

        public override void Connect(System.Windows.FrameworkElement frameworkElement)
        {
            if (frameworkElement.Name == "symClipboardUserControl")
            {
                base.Connect(frameworkElement);
                // The as cast yields null for an element of another type, which leaves
                // KeyboardFocusedControl and Scroller null.
                clipboardDoc = frameworkElement as SymClipboardView;
                frameworkElement.TextInput += (TextInput);
                frameworkElement.PreviewKeyDown += (PreviewKeyDown);
                frameworkElement.KeyDown += (KeyDown);
            }
        }
        public override void Disconnect(System.Windows.FrameworkElement frameworkElement)
        {
            if (frameworkElement.Name == "symClipboardUserControl")
            {
                base.Disconnect(frameworkElement);
                // Removes exactly the handlers added in Connect, so a disconnected element no
                // longer forwards its input here.
                frameworkElement.TextInput -= (TextInput);
                frameworkElement.PreviewKeyDown -= (PreviewKeyDown);
                frameworkElement.KeyDown -= (KeyDown);
            }
        }
    }
}
