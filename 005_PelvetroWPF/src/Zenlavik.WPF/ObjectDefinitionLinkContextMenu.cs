/*
 * Context menu offering Go To Definition and Find Expression commands, with one shared instance
 * kept in the static Menu field.
 */
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    public class ObjectDefinitionLinkContextMenu : ContextMenu
    {
        public static ObjectDefinitionLinkContextMenu Menu = new ObjectDefinitionLinkContextMenu();

        public ObjectDefinitionLinkContextMenu()
            : base()
        {
            this.Items.Add(new MenuItem() { Command = CommandList.GoToDefinition });
            this.Items.Add(new MenuItem() { Command = CommandList.FindExpression });
        }
    }
}
