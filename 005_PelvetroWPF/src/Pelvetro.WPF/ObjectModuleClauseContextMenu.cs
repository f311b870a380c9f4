/*
 * Context menu for a clause in an object module, used as one shared static instance. Update
 * relabels its disable item for the clause at hand.
 */
using Pelvetro.Engine;
using System.Windows.Controls;

namespace Pelvetro.WPF;

public class ObjectModuleClauseContextMenu : SymContextMenu
{
    public static ObjectModuleClauseContextMenu Menu = new();

    private MenuItem disableClause;

    protected override void Setup()
    {
        Items.Add(new MenuItem { Command = CommandList.GoToDefinition });
        disableClause = new MenuItem { Command = CommandList.DisableClauseCommand };
        Items.Add(disableClause);
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.SetNamespace });
        Items.Add(new Separator());
        MenuCutCopyPasteDelete();
        Items.Add(new Separator());
    }

    public void Update(ObjectClause clause)
    {
        // The command stays DisableClauseCommand; only the header changes, following
        // clause.Enabled.
        disableClause.Header = clause.Enabled ? "Disable clause" : "Enable clause";
    }
}
