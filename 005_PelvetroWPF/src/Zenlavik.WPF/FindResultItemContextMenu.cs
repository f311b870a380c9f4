/*
 * Defines two shared context menus for result rows. One holds only the replace command. The one
 * for expression rows adds a separator and GoToExpression. Each class keeps a single static Menu
 * instance that rows can reuse.
 */
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    public class FindResultItemContextMenu : ContextMenu
    {
        public static FindResultItemContextMenu Menu = new FindResultItemContextMenu();

        public FindResultItemContextMenu()
        {
            Items.Add(new MenuItem() { Command = CommandList.FindResultsReplaceCommand });
        }

    }
    public class FindResultExpressionContextMenu : ContextMenu
    {
        public static FindResultExpressionContextMenu Menu = new FindResultExpressionContextMenu();

        public FindResultExpressionContextMenu()
        {
            Items.Add(new MenuItem() { Command = CommandList.FindResultsReplaceCommand });
            Items.Add(new Separator());
            Items.Add(new MenuItem() { Command = CommandList.GoToExpression });
        }

    }
}
