/*
 * Defines the right-click menu shared by every reference result line; a single static instance is
 * built, and its items fire routed commands that ReferenceSearchContent binds.
 */
using Zenlavik.WPF.Platform.CommonUI;
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    public class ReferenceSearchContextMenu : SymContextMenu
    {
        public static ReferenceSearchContextMenu Menu = new ReferenceSearchContextMenu();

        protected override void Setup()
        {
            // The shared CommandList copy command copies the active tab's highlighted lines, not
            // the header.
            Items.Add(new MenuItem {Header = "Copy selected references",  Command = WPF.CommandList.CopyCommand});
            Items.Add(new Separator());
            Items.Add(new MenuItem { Header = "Search on this ID", Command = WPF.ReferenceSearchContent.SearchOnIDCommand });
            Items.Add(new Separator());
            Items.Add(new MenuItem { Header = "Clear highlights", Command = WPF.ReferenceSearchContent.ClearHighlightsCommand });
        }
    }
}
