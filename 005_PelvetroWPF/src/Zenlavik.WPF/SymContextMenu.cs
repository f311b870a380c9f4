/*
 * Builds a context menu of command-bound items, appended by the virtual Setup that the constructor
 * calls. The menu starts with the AllCommands item, followed by namespace, edit, image and export
 * groups split by separators. It ends with the autocomplete toggle, followed directly by OpenLink
 * with no separator between them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable enable annotations

namespace Zenlavik.WPF {

    public abstract class SymContextMenu : ContextMenu {

        /// <summary>
        /// Setup runs from the base constructor, so an override executes before any subclass
        /// constructor body.
        /// </summary>
        public SymContextMenu() {
            Setup();
        }

        /// <summary>
        /// Only items made here get left and centred content alignment; the others use MenuItem
        /// defaults.
        /// </summary>
        protected MenuItem BuildMenuItem(ICommand command) {
            return new MenuItem { Command = command, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Center };
        }

        protected virtual void Setup() {
            Items.Add(BuildMenuItem(CommandList.AllCommands));

            Items.Add(new Separator());
            MenuNamespaceGotoDefinition();

            Items.Add(new Separator());
            MenuCutCopyPasteDelete();

            Items.Add(new Separator());
            MenuImage();

            Items.Add(new Separator());
            MenuExport();

            Items.Add(new Separator());
            // Header is set explicitly, so this item shows that text instead of the command's own
            // text.
            Items.Add(new MenuItem { Command = CommandList.AutocompleteUpdate, Header = "Show autocomplete" });

            Items.Add(new MenuItem { Command = CommandList.OpenLink });
        }

        protected void MenuNamespaceGotoDefinition() {
            Items.Add(new MenuItem { Command = CommandList.SetNamespace });
            Items.Add(new MenuItem { Command = CommandList.GoToDefinition });
        }

        protected void MenuCutCopyPasteDelete() {
            Items.Add(new MenuItem { Command = CommandList.CutCommand });
            Items.Add(new MenuItem { Command = CommandList.CopyCommand });
            Items.Add(new MenuItem { Command = CommandList.PasteCommand });
            Items.Add(new MenuItem { Command = CommandList.DeleteCommand });
        }

        protected void MenuImage() {
            Items.Add(BuildMenuItem(CommandList.InsertImageCommand));
            Items.Add(BuildMenuItem(CommandList.SaveImageAsCommand));
        }

        protected void MenuExport() {
            Items.Add(new MenuItem { Command = CommandList.Export });
        }

    }

}
