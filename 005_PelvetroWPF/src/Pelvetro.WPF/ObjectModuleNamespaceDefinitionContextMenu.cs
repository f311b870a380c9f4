/*
 * Context menu for a namespace definition, fixed at setup. It offers navigation to the definition,
 * setting its namespace, the entries from MenuCutCopyPasteDelete, and properties.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF;

public class ObjectModuleNamespaceDefinitionContextMenu : SymContextMenu
{
    public static ObjectModuleNamespaceDefinitionContextMenu Menu = new();

    protected override void Setup()
    {
        Items.Add(new MenuItem { Command = CommandList.GoToDefinition });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.SetNamespace });
        Items.Add(new Separator());
        MenuCutCopyPasteDelete();
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.PropertiesShowCommand });
    }
}
