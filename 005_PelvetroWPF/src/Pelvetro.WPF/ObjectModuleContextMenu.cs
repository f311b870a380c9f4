/*
 * Context menu for the background of an object module. It offers namespace insertion, paste and
 * selection in the document explorer, and its entries are all fixed in Setup.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF;

public class ObjectModuleContextMenu : SymContextMenu
{
    public static ObjectModuleContextMenu Menu = new();

    protected override void Setup()
    {
        Items.Add(new MenuItem { Header = "Insert namespace", Command = CommandList.InsertCommand });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.PasteCommand });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.SelectItemInDocumentExplorer });
    }

    public static void Update(ObjectModuleContent docContent)
    {

    }
}
