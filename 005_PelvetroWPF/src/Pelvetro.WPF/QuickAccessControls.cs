/*
 * Find-result expression used for quick access. It resolves its container from the document's
 * active link list once, at construction, and gives its view model the quick-access context menu.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class QuickAccessDisplayItem : FindResultsItemExpression
    {
        private readonly MemberContainer container;

        public override MemberContainer Container { get { return container; } }
        public QuickAccessDisplayItem(FindItem item, ContentBase parentContent) :
            base(item, FindReplaceMode.Find, parentContent) {
            container = DataProvider.Doc.ActiveLinkList.Get(item.ContainerID);
            ViewModel.CurrentMenu = QuickAccessContextMenu.Menu;
        }

        internal QuickAccessDisplayItem GetContent(object parameter)
        {
            var result = ActiveContent as QuickAccessDisplayItem;
            // A FindResultsItemViewModel parameter takes precedence over the active content. If
            // that view model's content is some other type, the result is null rather than the
            // active content.
            if(parameter is FindResultsItemViewModel vm)
            {
                result = vm.Content as QuickAccessDisplayItem;
            }
            return result;
        }
    }
}
