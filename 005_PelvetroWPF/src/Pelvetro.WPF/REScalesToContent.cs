/*
 * Builds a leaf node under a scaling node for one scale target, labelled from the target's name
 * each time it is read. UpdateData passes the target's direction to the shared context menu.
 */
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// A node in the tree view that represents a selected scaling node
    /// </summary>
    public class REScalesToContent : REDisplayTextContent
    {
        public SymScaleObj ScalesTo;
        /// <summary>
        /// For example, a target named "h" shows as Scales to "h".
        /// </summary>
        public override string DisplayName => "Scales to \"" + ScalesTo.Name + "\"";

        public REScalesToContent(SymScaleObj scalesTo, ContentBase parentContent) : base(RESpecialNodeType.ScalesTo, null, parentContent)
        {
            this.ScalesTo = scalesTo;
            imageSource = UICommon.GetImageString(ImageType.RenderingScaleTo);
            CurrentMenu = RenderingEditorScalesToContextMenu.Menu;
            // The menu is set on the view model as well as on the node.
            ViewModel.CurrentMenu = CurrentMenu;
        }

        public override void UpdateData()
        {
            // ScalesTo is a public field and may be null, so the menu update is skipped then.
            if (ScalesTo != null)
            {
                RenderingEditorScalesToContextMenu.Update(ScalesTo.Dir);
            }
        }
    }
}
