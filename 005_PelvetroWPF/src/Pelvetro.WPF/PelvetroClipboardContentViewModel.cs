/*
 * Connects the clipboard content to its WPF user control. The view model reads its item list and
 * content straight from the PelvetroClipboardContent it is given, and hooks keyboard handlers only
 * onto the element named "pelvetroClipboardUserControl". The focus target and the scroller both
 * resolve to that control's scroll viewer, so both stay null until Connect has seen a
 * SymClipboardView.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    public class PelvetroClipboardViewModel : ModuleViewModelBase
    {
        private readonly PelvetroClipboardContent docContent;
        /// <summary>
        /// Set in Connect; null until then, or when the named element is not a SymClipboardView.
        /// </summary>
        private SymClipboardView clipboardDoc;

        public ObservableCollection<PelvetroClipboardItemViewModel> Items
        {
            get { return docContent.Items; }
        }

        public override ContentBase Content
        {
            get { return docContent; }
        }

        public override FrameworkElement KeyboardFocusedControl
        { 
            get { return clipboardDoc?.clipboardScrollViewer; }
        }

        public override ScrollViewer Scroller
        { 
            get { return clipboardDoc?.clipboardScrollViewer; }
        }

        public PelvetroClipboardViewModel(PelvetroClipboardContent docContent) : base(docContent)
        { 
            this.docContent = docContent;
            // Sets the back reference from the content to this view model.
            this.docContent.ViewModel = this;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Elements with any other name are ignored entirely, including the base connect, so no
            // handlers are attached to them.
            if (frameworkElement.Name == "pelvetroClipboardUserControl")
            {
                base.Connect(frameworkElement);
                clipboardDoc = frameworkElement as SymClipboardView;

                frameworkElement.TextInput += TextInput;
                frameworkElement.PreviewKeyDown += PreviewKeyDown;
                frameworkElement.KeyDown += KeyDown;
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement.Name == "pelvetroClipboardUserControl")
            {
                base.Disconnect(frameworkElement);

                frameworkElement.TextInput -= TextInput;
                frameworkElement.PreviewKeyDown -= PreviewKeyDown;
                frameworkElement.KeyDown -= KeyDown;
            }
        }
    }
}
