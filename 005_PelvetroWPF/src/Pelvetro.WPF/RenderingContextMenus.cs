/*
 * Two context menus, for rendering groups and rendering definitions, both built on
 * AddRenderingContextMenu. Both create addFunction and addRendering, so the inherited
 * Update(group) can set the function item's add or remove command and rebuild the rendering
 * submenu. The definition menu also adds a properties entry.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Windows.Controls;

namespace Pelvetro.WPF;
public class ObjectModuleRenderingGroupContextMenu : AddRenderingContextMenu
{
    public static ObjectModuleRenderingGroupContextMenu Menu = new();

    protected override void Setup()
    {
        Items.Add(new MenuItem { Command = CommandList.AddRenderingNameCommand });
        // Starts with the add command; UpdateAddFunction swaps in the remove command when the
        // definition has two parameters.
        addFunction = new MenuItem { Command = CommandList.AddRenderingFunctionCommand };
        Items.Add(addFunction);
        Items.Add(new Separator());
        addRendering = new MenuItem { Header = "Add rendering..." };
        Items.Add(addRendering);
        Items.Add(new Separator());
        MenuCutCopyPasteDelete();
    }
}

public class ObjectModuleRenderingDefinitionMenu : AddRenderingContextMenu
{
    public static ObjectModuleRenderingDefinitionMenu Menu = new();

    protected override void Setup()
    {
        Items.Add(new MenuItem { Command = CommandList.AddRenderingNameCommand });
        // Kept in the inherited field so Update can switch its command between adding and
        // removing.
        addFunction = new MenuItem { Command = CommandList.AddRenderingFunctionCommand };
        Items.Add(addFunction);
        Items.Add(new Separator());
        // Only the header is set here; UpdateAddRendering fills the submenu each time before
        // display.
        addRendering = new MenuItem { Header = "Add rendering..." };
        Items.Add(addRendering);
        Items.Add(new Separator());
        MenuCutCopyPasteDelete();
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.PropertiesShowCommand });
    }
}
