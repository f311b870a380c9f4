/*
 * View model that ties an object module's content to its WPF view. The constructor links content
 * and view model in both directions and sets the module context menu as the default. Connect, when
 * given an ObjectModuleView, subscribes keyboard, text and mouse handlers and scrolls the content
 * into view; Disconnect removes those handlers. The scroller and focus lookups go through the
 * connected view, so they return null until Connect has succeeded.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pelvetro.WPF;

public class ObjectModuleViewModel : ModuleViewModelBase
{
    private readonly ObjectModuleContent docContent;
    /// <summary>
    /// Assigned only in Connect; the view-backed properties use ?. so they yield null while it is
    /// unset.
    /// </summary>
    ObjectModuleView objModuleView;

    public override ContentBase Content => docContent;

    public ObservableCollection<ObjectModuleNamespaceViewModel> ItemList => docContent.Items;

    public override FrameworkElement KeyboardFocusedControl => objModuleView?.objectModuleScrollViewer;
    public override ScrollViewer Scroller => objModuleView?.objectModuleScrollViewer;

    public ObjectModuleViewModel(ObjectModuleContent docContent) : base(docContent)
    {
        this.docContent = docContent;
        // Back-reference so the content can reach this view model.
        this.docContent.ViewModel = this;
        CurrentMenu = ObjectModuleContextMenu.Menu;
    }

    public override void Connect(FrameworkElement frameworkElement)
    {
        // Any other element type is ignored completely, including the base connection and the
        // scroll into view.
        if (frameworkElement is ObjectModuleView documentEditorView)
        {
            base.Connect(frameworkElement);
            this.objModuleView = documentEditorView;

            // Connect and Disconnect must be paired, since connecting the same element twice
            // subscribes every handler twice.
            frameworkElement.TextInput += new TextCompositionEventHandler(TextInput);
            frameworkElement.PreviewKeyDown += new KeyEventHandler(PreviewKeyDown);
            frameworkElement.KeyDown += new KeyEventHandler(KeyDown);
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown += MouseRightButtonDown;
            frameworkElement.MouseWheel += MouseWheel;

            Content.BringIntoView();
        }
    }


    public override void Disconnect(FrameworkElement frameworkElement)
    {
        base.Disconnect(frameworkElement);
        // Fresh delegate instances still unsubscribe, because delegates compare equal by target
        // and method.
        frameworkElement.TextInput -= new TextCompositionEventHandler(TextInput);
        frameworkElement.PreviewKeyDown -= new KeyEventHandler(PreviewKeyDown);
        frameworkElement.KeyDown -= new KeyEventHandler(KeyDown);
        frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
        frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
        frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
        frameworkElement.MouseWheel -= MouseWheel;
    }

    protected override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Refreshes the menu before the base handler goes on with the opening.
        ObjectModuleContextMenu.Update(docContent);
        base.ContextMenuOpening(sender, e);
    }
}
