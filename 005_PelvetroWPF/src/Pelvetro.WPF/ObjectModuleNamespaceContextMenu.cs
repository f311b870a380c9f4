/*
 * Context menu for a namespace in an object module, with entries fixed at setup and no per-item
 * update. It labels Ctrl+Insert as inserting an object, and Insert and Enter as inserting a
 * namespace inside or after.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF;

public class ObjectModuleNamespaceContextMenu : SymContextMenu
{
    public static ObjectModuleNamespaceContextMenu Menu = new();

    protected override void Setup()
    {
        Items.Add(new MenuItem { Header = "Insert object", Command = CommandList.CtrlInsertCommand });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Header = "Insert namespace", Command = CommandList.InsertCommand });
        Items.Add(new MenuItem { Header = "Insert namespace after", Command = CommandList.EnterCommand });
        Items.Add(new Separator());
        MenuCutCopyPasteDelete();
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.SelectItemInDocumentExplorer });
    }
}
