/*
 * Context menu for an object item in an object module, built on AddRenderingContextMenu. Setup
 * creates the entries once, and Update fits them to the selected item before display. Update hides
 * the clause toggle when the item has no function and otherwise labels it by the clauses' enabled
 * state. It also switches the description label and rebuilds the add-rendering submenu.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF;

public class ObjectModuleItemContextMenu : AddRenderingContextMenu
{

    public static ObjectModuleItemContextMenu Menu = new();

    private MenuItem addDescription;
    private MenuItem disableFunction;

    protected override void Setup()
    {
        Items.Add(new MenuItem { Header = "Insert object", Command = CommandList.InsertCommand });
        Items.Add(new MenuItem { Header = "Insert object after", Command = CommandList.EnterCommand });
        Items.Add(new MenuItem { Command = CommandList.RenameObjectCommand });
        // Kept in a field because Update changes its visibility and header.
        disableFunction = new MenuItem { Command = CommandList.DisableClauseCommand };
        Items.Add(disableFunction);
        Items.Add(new Separator());
        Items.Add(new MenuItem { Header = "Add function", Command = CommandList.CtrlInsertCommand });
        Items.Add(new MenuItem { Command = CommandList.AddPropertyCommand });
        // Fills the inherited field that UpdateAddRendering populates. UpdateAddRendering also
        // sets its Command to null, so it acts only as a submenu parent.
        addRendering = new MenuItem { Header = "Add rendering..." };
        Items.Add(addRendering);
        addDescription = new MenuItem { Header = "Add description", Command = CommandList.EditObjectDescriptionCommand };
        Items.Add(addDescription);
        Items.Add(new Separator());
        MenuCutCopyPasteDelete();
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.SelectItemInDocumentExplorer });
    }

    internal void Update(ObjectModuleItemContent objectItem)
    {
        if (objectItem.ObjectItem.Item.Function == null)
        {
            disableFunction.Visibility = Visibility.Collapsed;
        }
        else
        {
            disableFunction.Visibility = Visibility.Visible;
            disableFunction.Header = objectItem.ClausesEnabled ? "Disable clauses" : "Enable clauses";
        }
        // Any non-empty description, even a single character, switches the label to "Edit
        // description".
        addDescription.Header = objectItem.ObjectItem.Item.Description.Length > 0 ? "Edit description" : "Add description";
        // Only the rendering submenu is refreshed, because this menu never creates addFunction.
        UpdateAddRendering(objectItem.ObjectItem);
    }
}
