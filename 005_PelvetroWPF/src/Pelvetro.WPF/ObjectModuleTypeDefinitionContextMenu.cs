/*
 * Context menu for a type definition, built once in Setup. It offers going to the definition,
 * setting its namespace, the MenuCutCopyPasteDelete entries, and properties.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF;

public class ObjectModuleTypeDefinitionContextMenu : SymContextMenu
{
    public static ObjectModuleTypeDefinitionContextMenu Menu = new();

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
