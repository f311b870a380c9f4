/*
 * Two shared context menus for the results tree, each created once as a static instance. One has
 * only a replace item; the expression menu adds a separator and a go-to-expression item. The items
 * set only Command, so WPF takes each header from the command.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF
{
	public class FindResultItemContextMenu : ContextMenu
	{
		public static FindResultItemContextMenu Menu = new FindResultItemContextMenu();

		public FindResultItemContextMenu() : base()
		{
			MenuItem replace = new MenuItem()
			{
				Command = CommandList.FindResultsReplaceCommand,
			};
			Items.Add(replace);
		}
	}

	public class FindResultExpressionContextMenu : ContextMenu
	{
		public static FindResultExpressionContextMenu Menu = new FindResultExpressionContextMenu();

		public FindResultExpressionContextMenu() : base()
		{
			MenuItem replace = new MenuItem()
			{
				Command = CommandList.FindResultsReplaceCommand,
			};
			Items.Add(replace);

			Items.Add(new Separator());

			MenuItem goToExpr = new MenuItem()
			{
				Command = CommandList.GoToExpression,
			};
			Items.Add(goToExpr);
		}
	}
}
