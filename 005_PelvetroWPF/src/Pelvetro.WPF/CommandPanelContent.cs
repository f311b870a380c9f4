/*
 * Fills two observable lists from command-list notifications sent by the data provider. A clear
 * notification empties both lists. The default notification lists every command with a shortcut,
 * sorted by display text. A group notification lists the commands of one command name. Each item
 * holds a callback to Pick, which sends NotifyCommandPanelCommand back through the provider so the
 * active editor runs it. The content registers with the provider when it is built and unregisters
 * in Shutdown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF;

/// <summary>
/// The command list tool window: the commands that have a shortcut, and the commands of the group the user is typing.
/// Picking one tells the active editor to run it (NotifyCommandPanelCommand).
/// </summary>
public class CommandPanelContent : ContentBase
{
    private readonly IDataProvider dataProvider;

    public ObservableCollection<CommandPanelItem> Commands { get; } = new ObservableCollection<CommandPanelItem>();
    public ObservableCollection<CommandPanelItem> Group { get; } = new ObservableCollection<CommandPanelItem>();

    public override IDataProvider DataProvider => dataProvider;

    public CommandPanelContent(IDataProvider dataProvider) : base(null)
    {
        this.dataProvider = dataProvider;
        ViewModel = new CommandPanelViewModel(this);
        dataProvider.AddCommandProcessor(this);
    }

    public override void ProcessCommand(IActionCommand command)
    {
        // Commands this content processes are forwarded to the data provider after UpdateCommand.
        UpdateCommand(command);
        dataProvider.ProcessCommand(command);
    }

    public override void ExternalCommandComplete(IActionCommand command)
    {
        switch (command)
        {
            case NotifyCommandListClearCommand:
                Commands.Clear();
                Group.Clear();
                break;
            // The default list replaces both lists, while a group notification replaces only Group
            // and leaves Commands as it was.
            case NotifyCommandListDefaultCommand:
                ShowDefault();
                break;
            case NotifyCommandListGroupCommand groupCommand:
                ShowGroup(groupCommand.CommandNameId);
                break;
        }
    }

    private void ShowDefault()
    {
        Commands.Clear();
        Group.Clear();
        // With no open document, both lists stay empty.
        if (dataProvider.Doc == null)
            return;
        // The data provider must also be an IContentEditor here, or the cast throws
        // InvalidCastException. Commands with a null Shortcut are left out.
        foreach (PelvetroCommand command in ((IContentEditor)dataProvider).IndexManager.GetAllCommands()
                     .Where(cmd => cmd.Shortcut != null).OrderBy(cmd => cmd.ToString()))
            Commands.Add(new CommandPanelItem(command, Pick));
    }

    private void ShowGroup(int commandNameId)
    {
        Group.Clear();
        PelvetroCommand command = dataProvider.GetCommand(commandNameId);
        // A multiple command expands to its command list, built from an empty container list. A
        // single command gives one entry, and an unknown id (null) leaves Group empty.
        IEnumerable<PelvetroCommand> commands = command is PelvetroCommandMultiple multiple
            ? multiple.GetCommandList(new List<MemberContainer>())
            : command != null ? new[] { command } : Enumerable.Empty<PelvetroCommand>();
        foreach (PelvetroCommand groupCommand in commands)
            Group.Add(new CommandPanelItem(groupCommand, Pick));
    }

    private void Pick(CommandPanelItem item)
    {
        // The editor gets the command's name id wrapped in a MathOnlyObj, plus a flag saying
        // whether it is a multiple command.
        dataProvider.ProcessCommand(new NotifyCommandPanelCommand(new MathOnlyObj(item.Command.NameID), item.Command is PelvetroCommandMultiple));
    }

    public override void Shutdown()
    {
        dataProvider.RemoveCommandProcessor(this);
        base.Shutdown();
    }
}

/// <summary>
/// A command in the command list: its shortcut and name, and the action that picks it.
/// </summary>
public class CommandPanelItem : ICommand
{
    private readonly Action<CommandPanelItem> pick;

    public PelvetroCommand Command { get; }
    /// <summary>
    /// With a shortcut the text is the shortcut, two spaces, then the name. Without one it is just
    /// the name.
    /// </summary>
    public string DisplayString => Command.Shortcut != null ? $"{Command.Shortcut.DisplayString}  {MathCommon.NameList.GetName(Command.NameID)}" : MathCommon.NameList.GetName(Command.NameID);
    public ICommand PickCommand => this;

    /// <summary>
    /// CanExecute is always true, so there is never a change to report and the accessors do
    /// nothing.
    /// </summary>
    public event EventHandler CanExecuteChanged { add { } remove { } }

    public CommandPanelItem(PelvetroCommand command, Action<CommandPanelItem> pick)
    {
        Command = command;
        this.pick = pick;
    }

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter) => pick(this);

    public override string ToString() => DisplayString;
}

public class CommandPanelViewModel : KeyViewModelBase
{
    private readonly CommandPanelContent content;

    public override ContentBase Content => content;
    public ObservableCollection<CommandPanelItem> Commands => content.Commands;
    public ObservableCollection<CommandPanelItem> Group => content.Group;

    // no control of its own takes the keyboard: the editor that was active stays the one a picked command goes to
    public override System.Windows.FrameworkElement KeyboardFocusedControl => null;

    public CommandPanelViewModel(CommandPanelContent content)
    {
        this.content = content;
    }
}
