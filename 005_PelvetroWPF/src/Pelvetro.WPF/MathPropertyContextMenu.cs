using System.Windows.Controls;

namespace Pelvetro.WPF;

/// <summary>
/// Builds a single shared context menu listing the three property commands, a separator, then
/// GoToDefinition. Each menu item takes its header and shortcut text from its routed command.
/// </summary>
static class MathPropertyContextMenu
{
    internal static ContextMenu Menu { get; private set; }

    static MathPropertyContextMenu()
    {
        Menu = new ContextMenu();
        // Insert comes before Add here, the reverse of the order the commands are declared in.
        Menu.Items.Add(new MenuItem { Command = MathPropertyCommandList.InsertPropertyCommand });
        Menu.Items.Add(new MenuItem { Command = MathPropertyCommandList.AddPropertyCommand });
        Menu.Items.Add(new MenuItem { Command = MathPropertyCommandList.DeletePropertyCommand });
        Menu.Items.Add(new Separator());
        Menu.Items.Add(new MenuItem { Command = CommandList.GoToDefinition });
    }
}
