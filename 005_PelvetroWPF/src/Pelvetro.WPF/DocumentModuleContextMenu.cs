using System.Windows.Controls;

namespace Pelvetro.WPF;

/// <summary>
/// The context menu of a document module where no expression is highlighted: insert an expression, paste,
/// insert or delete space, switch the drag mode (its header shows the current mode), show and validate the positioners.
/// </summary>
public class DocumentModuleContextMenu : SymContextMenu
{
    /// <summary>
    /// A single shared instance. Update rewrites its drag-mode header for whichever document asks.
    /// </summary>
    public static DocumentModuleContextMenu Menu = new();

    private MenuItem dragMode;

    protected override void Setup()
    {
        Items.Add(new MenuItem { Header = "Insert expression", Command = CommandList.InsertCommand });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.PasteCommand });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.DocumentInsertSpace });
        Items.Add(new MenuItem { Command = CommandList.DocumentDeleteSpace });
        Items.Add(new Separator());
        // Kept in a field so Update can rewrite its header after the drag mode changes.
        dragMode = new MenuItem { Command = CommandList.DragModeCommand };
        Items.Add(dragMode);
        Items.Add(new MenuItem { Command = CommandList.ShowPositioners });
        Items.Add(new MenuItem { Command = CommandList.ValidatePositioners });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.SelectItemInDocumentExplorer });
    }

    public static void Update(DocumentModuleContent docContent)
    {
        // Content whose view model is not a DocumentModuleViewModel leaves the header unchanged.
        if (docContent.ViewModel is DocumentModuleViewModel viewModel)
            Menu.dragMode.Header = "Drag mode: " + viewModel.DragModeText;
    }
}
