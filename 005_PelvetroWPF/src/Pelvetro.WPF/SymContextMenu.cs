/*
 * Builds a WPF context menu of entries bound to shared routed commands, grouped into sections with
 * separators between them. The constructor calls the virtual Setup, which appends each group in
 * turn through helper methods, so the order of calls in Setup is the order shown on screen. Most
 * items set just a Command, so each takes its label and shortcut text from that command. The four
 * link items and the separator after them are also kept in protected fields so subclasses can
 * reach them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    public abstract class SymContextMenu : ContextMenu
    {
        /// <summary>
        /// These link fields and linkSeparator are set only in MenuLink, so they stay null if an
        /// override of Setup does not call the base Setup.
        /// </summary>
        protected MenuItem createLink;
        protected MenuItem openLink;
        protected MenuItem editLink;
        protected MenuItem removeLink;
        protected Separator linkSeparator;

        /// <summary>
        /// Setup is virtual and runs here, so a subclass override runs before the subclass
        /// constructor body and can rely only on its field initializers.
        /// </summary>
        public SymContextMenu()
        {
            Setup(); // Sets up the menu
        }

        /// <summary>
        /// Static helper used by the reference-search and image groups; unlike the other items,
        /// these also get left and centred content alignment.
        /// </summary>
        protected static MenuItem BuildMenuItem(ICommand command)
        {
            MenuItem newMenuItem = new MenuItem
            {
                Command = command,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center,
            };

            return newMenuItem;

        }

        #region Build Menu

        /// <summary>
        /// Items.Add appends, so this sequence fixes the layout: edit, namespace, link, reference
        /// search, image, export, then the autocomplete toggle after a final separator.
        /// </summary>
        protected virtual void Setup()
        {
            MenuCutCopyPasteDelete();
            Items.Add(new Separator());

            MenuNamespaceGotoDefinition();
            Items.Add(new Separator());

            MenuLink();
            linkSeparator = new Separator();
            Items.Add(linkSeparator);

            MenuReferenceSearch();
            Items.Add(new Separator());

            MenuImage();
            Items.Add(new Separator());

            MenuExport();
            Items.Add(new Separator());

            // Autocomplete enable menu.
            Items.Add(new MenuItem
            {
                Command = CommandList.AutocompleteUpdate,
                Header = "Show autocomplete",
            });
        }

        protected void MenuNamespaceGotoDefinition()
        {
            Items.Add(new MenuItem
            {
                Command = CommandList.SetNamespace,
            });

            Items.Add(new MenuItem
            {
                Command = CommandList.GoToDefinition,
            });
        }

        protected void MenuCutCopyPasteDelete()
        {
            Items.Add(new MenuItem
            {
                Command = CommandList.CutCommand,
            });

            Items.Add(new MenuItem
            {
                Command = CommandList.CopyCommand,
            });

            Items.Add(new MenuItem
            {
                Command = CommandList.PasteCommand,
            });

            Items.Add(new MenuItem
            {
                Command = CommandList.DeleteCommand,
            });
        }

        /// <summary>
        /// Private, so subclasses cannot rebuild this group; they reach its items only through the
        /// protected fields assigned here.
        /// </summary>
        private void MenuLink()
        {
            createLink = new MenuItem
            {
                Command = CommandList.CreateLink,
            };

            openLink = new MenuItem
            {
                Command = CommandList.OpenLink,
            };

            editLink = new MenuItem
            {
                Command = CommandList.EditLink,
            };

            removeLink = new MenuItem
            {
                Command = CommandList.RemoveLink,
            };

            Items.Add(createLink);
            Items.Add(openLink);
            Items.Add(editLink);
            Items.Add(removeLink);
        }

        private void MenuReferenceSearch()
        {
            Items.Add(BuildMenuItem(ReferenceListCommands.ReferenceSearchCommand));
            Items.Add(BuildMenuItem(ReferenceListCommands.AddDocumentReferencesCommand));
        }

        protected void MenuImage()
        {
            Items.Add(BuildMenuItem(CommandList.InsertImageCommand));
            Items.Add(BuildMenuItem(CommandList.SaveImageAsCommand));
        }

        protected void MenuExport()
        {
            Items.Add(new MenuItem
            {
                Command = CommandList.Export,
            });
        }
        #endregion
    }
}
