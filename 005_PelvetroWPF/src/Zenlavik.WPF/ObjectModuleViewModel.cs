/*
 * Wraps an object-module document's content for display; the content and this view model point at
 * each other. The view model attaches to a view only when Connect receives an ObjectModuleView: it
 * stores the view, subscribes keyboard and mouse handlers, then brings the content into view.
 * Disconnect removes the same handlers. Focus and scroll targets are read through the stored view,
 * so both are null until a matching Connect.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Pelvetro.WPF;
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    public class ObjectModuleViewModel : ModuleViewModelBase
    {
        private readonly ObjectModuleContent docContent;
        private ObjectModuleView objModuleView;

        public override ContentBase Content => docContent;

        /// <summary>
        /// Returns the content's own collection, so bindings see items added or removed through the
        /// content.
        /// </summary>
        public ObservableCollection<ObjectModuleNamespaceViewModel> ItemList { get => docContent.Items; }

        public override FrameworkElement KeyboardFocusedControl => this.objModuleView?.objectModuleScrollViewer;

        public override ScrollViewer Scroller => this.objModuleView?.objectModuleScrollViewer;

        public ObjectModuleViewModel(ObjectModuleContent docContent)
            : base(docContent)
        {
            this.docContent = docContent;
            // This back-link lets the content reach the view model that displays it.
            this.docContent.ViewModel = this;
            // The menu is one static instance shared by every object-module view model.
            this.CurrentMenu = ObjectModuleContextMenu.Menu;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Any other element type is ignored, leaving handlers unattached and the stored view
            // unchanged.
            if (frameworkElement is ObjectModuleView wd)
            {
                base.Connect(frameworkElement);
                objModuleView = wd;

                frameworkElement.TextInput += new TextCompositionEventHandler(TextInput);
                frameworkElement.PreviewKeyDown += new KeyEventHandler(PreviewKeyDown);
                frameworkElement.KeyDown += new KeyEventHandler(KeyDown);
                frameworkElement.MouseLeftButtonDown += new MouseButtonEventHandler(MouseLeftButtonDown);
                frameworkElement.MouseLeftButtonUp += new MouseButtonEventHandler(MouseLeftButtonUp);
                frameworkElement.MouseRightButtonDown += new MouseButtonEventHandler(MouseRightButtonDown);

                Content.BringIntoView();
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);

            // Removing a handler that was never added does nothing on WPF events, so this also
            // works after Connect skipped a non-matching element.
            frameworkElement.TextInput -= TextInput;
            frameworkElement.PreviewKeyDown -= PreviewKeyDown;
            frameworkElement.KeyDown -= KeyDown;
            frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
        }

        protected override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Because the menu is shared, it is refreshed from this document's content before the
            // base handling runs.
            ObjectModuleContextMenu.Update(this.docContent);

            base.ContextMenuOpening(sender, e);
        }
    }
}
