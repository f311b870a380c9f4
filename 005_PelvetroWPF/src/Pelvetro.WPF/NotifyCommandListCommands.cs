using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Sent by the command panel when the user picks a command (the active editor runs it) or a group of commands.
    /// </summary>
    public class NotifyCommandPanelCommand : NotifyCommand
    {
        /// <summary>
        /// When IsGroup is true, the expression identifies a group to open, not a command to run.
        /// </summary>
        public MathOnlyObj CommandExpr { get; }
        public bool IsGroup { get; }

        public NotifyCommandPanelCommand(MathOnlyObj commandExpr, bool isGroup)
            : base(ActionCommandType.NotifyCommandListCommand)
        {
            CommandExpr = commandExpr;
            IsGroup = isGroup;
        }
    }

    /// <summary>
    /// Tells the command panel to show the commands of the group named by CommandNameId.
    /// </summary>
    public class NotifyCommandListGroupCommand : NotifyCommand
    {
        public int CommandNameId { get; }

        public NotifyCommandListGroupCommand(int commandNameId)
            : base(ActionCommandType.NotifyCommandListGroupUpdate)
        {
            CommandNameId = commandNameId;
        }
    }

    /// <summary>
    /// Tells the command panel to show its default list of commands.
    /// </summary>
    public class NotifyCommandListDefaultCommand : NotifyCommand
    {
        /// <summary>
        /// Carries no data; the command type alone tells the panel what to do.
        /// </summary>
        public NotifyCommandListDefaultCommand()
            : base(ActionCommandType.NotifyCommandListDefault)
        {
        }
    }

    /// <summary>
    /// Tells the command panel to empty its list (a build is starting).
    /// </summary>
    public class NotifyCommandListClearCommand : NotifyCommand
    {
        /// <summary>
        /// Carries no data, like the default-list command.
        /// </summary>
        public NotifyCommandListClearCommand()
            : base(ActionCommandType.NotifyCommandListClear)
        {
        }
    }
}
