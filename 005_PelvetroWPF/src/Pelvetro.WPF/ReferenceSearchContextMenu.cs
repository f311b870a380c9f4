/*
 * Builds the two right-click menus for reference lines: one for search results and one for the
 * document's own reference list. Each is a shared static instance whose Setup adds items bound to
 * routed commands that ReferenceSearchContent handles.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF
{
  public class ReferenceSearchContextMenu : SymContextMenu
  {
    /// <summary>
    /// Shared instance handed to result lines, such as the one ExecuteSearchByID builds.
    /// </summary>
    public static ReferenceSearchContextMenu Menu = new ReferenceSearchContextMenu();
    protected override void Setup()
    {
      Items.Add(new MenuItem { Header = "Copy selected",
                               Command = CommandList.CopyCommand});
      Items.Add(new MenuItem { Header = "Add selected to document reference list",
                               Command = ReferenceSearchContent.AddSelectedCommand});
      Items.Add(new Separator());
      Items.Add(new MenuItem { Header = "Search on this ID",
                               Command = ReferenceSearchContent.SearchOnIDCommand});
      Items.Add(new Separator());
      Items.Add(new MenuItem { Header = "Clear highlights",
                               Command = ReferenceSearchContent.ClearHighlightsCommand});
    }
  }

  public class DocumentReferenceContextMenu : SymContextMenu
  {
    public static DocumentReferenceContextMenu Menu = new DocumentReferenceContextMenu();
    protected override void Setup()
    {
      Items.Add(new MenuItem { Header = "Copy selected",
                               Command = CommandList.CopyCommand});
      // Delete replaces Add here; its handler acts only on tab 2.
      Items.Add(new MenuItem { Header = "Delete selected",
                               Command = ReferenceSearchContent.DeleteSelectedCommand});
      Items.Add(new Separator());
      Items.Add(new MenuItem { Header = "Search on this ID",
                               Command = ReferenceSearchContent.SearchOnIDCommand});
      Items.Add(new Separator());
      Items.Add(new MenuItem { Header = "Clear highlights",
                               Command = ReferenceSearchContent.ClearHighlightsCommand});
    }
  }
}
