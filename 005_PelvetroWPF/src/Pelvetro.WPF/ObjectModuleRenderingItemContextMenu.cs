/*
 * Context menu for a rendering item, offering rendering editing, an add-rendering submenu, editing
 * entries, explorer selection and properties. It creates only addRendering and leaves addFunction
 * null, so UpdateAddFunction skips the function item for this menu.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Windows.Controls;

namespace Pelvetro.WPF;

public class ObjectModuleRenderingItemContextMenu : AddRenderingContextMenu
{
    public static ObjectModuleRenderingItemContextMenu Menu = new();

    protected override void Setup()
    {
        Items.Add(new MenuItem { Command = CommandList.EditRenderingCommand });
        Items.Add(new Separator());
        addRendering = new MenuItem { Header = "Add rendering..." };
        Items.Add(addRendering);
        Items.Add(new Separator());
        MenuCutCopyPasteDelete();
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.SelectItemInDocumentExplorer });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.PropertiesShowCommand });
    }
}
