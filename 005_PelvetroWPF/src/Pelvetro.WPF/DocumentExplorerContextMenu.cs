using System.Windows.Controls;

namespace Pelvetro.WPF;

/// <summary>
/// The context menu of an item of the document explorer: the commands that DocumentExplorerContent.SetupCommands
/// binds, run on the selected item (add a module, folder or unit tests, view, rename, delete, edit references,
/// save the library, plug-in configuration, properties).
/// </summary>
public class DocumentExplorerContextMenu : SymContextMenu
{
    /// <summary>
    /// One shared instance; DocumentExplorerViewModel sets CurrentMenu to it, so every explorer
    /// view shows this same menu object.
    /// </summary>
    public static DocumentExplorerContextMenu Menu = new();

    /// <summary>
    /// Items appear in the order added. The separators split the add commands, the commands on the
    /// selected item, the library commands, and configuration and properties.
    /// </summary>
    protected override void Setup()
    {
        Items.Add(new MenuItem { Command = CommandList.AddDocumentModule });
        Items.Add(new MenuItem { Command = CommandList.AddObjectModule });
        Items.Add(new MenuItem { Command = CommandList.AddUnitTestDoc });
        Items.Add(new MenuItem { Command = CommandList.AddFolder });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.ViewContainer });
        Items.Add(new MenuItem { Command = CommandList.RenameMember });
        Items.Add(new MenuItem { Command = CommandList.DeleteCommand });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.EditReferences });
        Items.Add(new MenuItem { Command = CommandList.SaveLibrary });
        Items.Add(new MenuItem { Command = CommandList.SaveLibraryAs });
        Items.Add(new Separator());
        Items.Add(new MenuItem { Command = CommandList.EditPluginConfiguration });
        Items.Add(new MenuItem { Command = CommandList.ShowProperties });
    }
}
